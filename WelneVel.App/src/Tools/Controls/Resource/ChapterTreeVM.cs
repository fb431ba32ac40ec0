/*
 * Holds the state behind a textbook chapter tree and a paged resource list, and raises change
 * notifications so a WPF view can bind to it. A textbook choice comes either from the current
 * user's first saved textbook (LoadIfLogin) or from a selection view opened by SettingCommand. The
 * selection path calls QueryTextbook, which on success passes the first textbook to QueryChapter;
 * LoadIfLogin calls QueryChapter directly. QueryChapter builds the tree data, selects its first
 * chapter and queues selection of the first TreeViewItem in CurrentTreeView, while each query
 * toggles the busy, connectivity and has-data flags for the chapter area. The Init methods fill
 * the filter and sort lists, and these must be filled before a textbook is picked in the selection
 * view, because that path resets each filter to its list's first item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.Services;
using WelneVel.App.Services;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Modules.User;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// Change notifications are raised with property names written as strings, so renaming a
    /// property means changing the matching string as well.
    /// </summary>
    public class ChapterTreeVM : INotifyPropertyChanged
    {
        /// <summary>
        /// Must be assigned before QueryChapter succeeds, because the queued selection step reads
        /// its item containers without checking the tree itself for null.
        /// </summary>
        public TreeView CurrentTreeView;
        /// <summary>
        /// Backs TextBookSettingContent: it holds the selection view while that view is open and is
        /// null otherwise.
        /// </summary>
        UserControl _TextBookSettingContent;
        UserControl _TextbookSelectContent;
        /// <summary>
        /// Reused across OpenTextbookSelect calls until one of the close handlers sets it back to
        /// null.
        /// </summary>
        TextbookSelectView textbookSelectView;
        TextBook selectedTextbook;
        Chapter selectedChapter;
        ObservableCollection<Chapter> selectedChapterTreeData;
        /// <summary>
        /// Created up front so SetSelectOption and the title formatting have an object to write
        /// into; it is replaced as a whole only in View_OnOkNotify.
        /// </summary>
        TextbookSelectOption _SelectOption = new TextbookSelectOption();
        string showSettingTitle;
        string showVolumeName;
        /// <summary>
        /// Current filter choices, each pointing at an item of its matching list; the Init methods
        /// and View_OnOkNotify reset them to index 0.
        /// </summary>
        MyResourceType param_classification;
        MyResourceType param_resType;
        MyResourceType param_orderBy;

        /// <summary>
        /// Defaults are has data, connected and not busy, so no empty, offline or loading state is
        /// reported before the first query runs.
        /// </summary>
        bool existData_chapter = true;
        bool hasConnectNet_chapter = true;
        bool indicaterIsBusy_chapter = false;
        bool existData_res = true;
        bool hasConnectNet_res = true;
        bool indicaterIsBusy_res = false;
        /// <summary>
        /// Starts at 0, which is outside the 1-based range that TurnPage keeps, until a caller sets
        /// it.
        /// </summary>
        int pageIndex;
        int pageSize = 20;
        int pageCount;
        int totalCount;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged in the same way as OnPropertyChanged but cannot be overridden;
        /// both reach the same subscribers.
        /// </summary>
        public void Notify(string name)
        {
            if (PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public TextBook SelectedTextbook
        {
            get { return selectedTextbook; }
            set
            {
                // Returning early when the same object is assigned again keeps bindings from
                // refreshing for no change.
                if (Equals(selectedTextbook, value))
                    return;
                selectedTextbook = value;
                OnPropertyChanged("SelectedTextbook");
            }
        }

        /// <summary>
        /// 当前选中的章节对象
        /// </summary>
        public virtual Chapter SelectedChapter
        {
            get { return selectedChapter; }
            set
            {
                if (Equals(selectedChapter, value))
                    return;
                selectedChapter = value;
                OnPropertyChanged("SelectedChapter");
            }
        }

        /// <summary>
        /// 当前绑定的章节树数据
        /// </summary>
        public ObservableCollection<Chapter> SelectedChapterTreeData
        {
            get { return selectedChapterTreeData; }
            set
            {
                if (Equals(selectedChapterTreeData, value))
                    return;
                selectedChapterTreeData = value;
                OnPropertyChanged("SelectedChapterTreeData");
            }
        }

        public TextbookSelectOption SelectOption
        {
            get { return _SelectOption; }
            set
            {
                if (object.Equals(_SelectOption, value))
                    return;
                _SelectOption = value;
                // Also raises a change for SettingCommand, so a binding re-reads the command
                // getter and receives a new DelegateCommand instance.
                this.OnPropertyChanged("SettingCommand");
                this.OnPropertyChanged("SelectOption");
            }
        }

        /// <summary>
        /// 设置显示
        /// </summary>
        public string ShowSettingTitle
        {
            get { return showSettingTitle; }
            set
            {
                // Ordinal comparison treats a value as unchanged only on an exact character match,
                // and null equals null.
                if (String.Equals(showSettingTitle, value, StringComparison.Ordinal))
                    return;
                showSettingTitle = value;
                OnPropertyChanged("ShowSettingTitle");
            }
        }

        /// <summary>
        /// 卷册显示
        /// </summary>
        public string ShowVolumeName
        {
            get { return showVolumeName; }
            set
            {
                if (String.Equals(showVolumeName, value, StringComparison.Ordinal))
                    return;
                showVolumeName = value;
                OnPropertyChanged("ShowVolumeName");
            }
        }

        public List<MyResourceType> ResourceTypeItems
        {
            get { return _ResourceTypeItems; }
            set
            {
                if (object.Equals(_ResourceTypeItems, value))
                    return;
                _ResourceTypeItems = value;
                this.OnPropertyChanged("SettingCommand");
                this.OnPropertyChanged("ResourceTypeItems");
            }
        }

        public virtual MyResourceType Param_classification
        {
            get { return param_classification; }
            set
            {
                if (object.Equals(param_classification, value))
                    return;
                param_classification = value;
                OnPropertyChanged("Param_classification");
            }
        }

        public List<MyResourceType> ResourceFormatItems
        {
            get { return _ResourceFormatItems; }
            set
            {
                if (object.Equals(_ResourceFormatItems, value))
                    return;
                _ResourceFormatItems = value;
                this.OnPropertyChanged("SettingCommand");
                this.OnPropertyChanged("ResourceFormatItems");
            }
        }

        public virtual MyResourceType Param_resType
        {
            get { return param_resType; }
            set
            {
                if (object.Equals(param_resType, value))
                    return;
                param_resType = value;
                OnPropertyChanged("Param_resType");
            }
        }

        public List<MyResourceType> ResourceSortItems
        {
            get { return _ResourceSortItems; }
            set
            {
                if (object.Equals(_ResourceSortItems, value))
                    return;
                _ResourceSortItems = value;
                this.OnPropertyChanged("SettingCommand");
                this.OnPropertyChanged("ResourceSortItems");
            }
        }
        
        public virtual MyResourceType Param_orderBy
        {
            get { return param_orderBy; }
            set
            {
                if (object.Equals(param_orderBy, value))
                    return;
                param_orderBy = value;
                OnPropertyChanged("Param_orderBy");
            }
        }

        /// <summary>
        /// 章节树是否存在数据
        /// </summary>
        public bool ExistData_chapter
        {
            get { return existData_chapter; }
            set
            {
                if (existData_chapter == value)
                    return;
                existData_chapter = value;
                OnPropertyChanged("ExistData_chapter");
            }
        }

        /// <summary>
        /// 章节树的数据访问时，是否连接网络正常
        /// </summary>
        public bool HasConnectNet_chapter
        {
            get { return hasConnectNet_chapter; }
            set
            {
                if (hasConnectNet_chapter == value)
                    return;
                hasConnectNet_chapter = value;
                OnPropertyChanged("HasConnectNet_chapter");
            }
        }

        /// <summary>
        /// 章节树数据繁忙时
        /// </summary>
        public bool IndicaterIsBusy_chapter
        {
            get { return indicaterIsBusy_chapter; }
            set
            {
                if (indicaterIsBusy_chapter == value)
                    return;
                indicaterIsBusy_chapter = value;
                OnPropertyChanged("IndicaterIsBusy_chapter");
            }
        }

        /// <summary>
        /// 资源是否存在数据
        /// </summary>
        public bool ExistData_res
        {
            get { return existData_res; }
            set
            {
                if (existData_res == value)
                    return;
                existData_res = value;
                OnPropertyChanged("ExistData_res");
            }
        }

        /// <summary>
        /// 资源的数据访问时，是否连接网络正常
        /// </summary>
        public bool HasConnectNet_res
        {
            get { return hasConnectNet_res; }
            set
            {
                if (hasConnectNet_res == value)
                    return;
                hasConnectNet_res = value;
                OnPropertyChanged("HasConnectNet_res");
            }
        }

        /// <summary>
        /// 资源数据繁忙时
        /// </summary>
        public bool IndicaterIsBusy_res
        {
            get { return indicaterIsBusy_res; }
            set
            {
                if (indicaterIsBusy_res == value)
                    return;
                indicaterIsBusy_res = value;
                OnPropertyChanged("IndicaterIsBusy_res");
            }
        }

        /// <summary>
        /// 资源列表当前页码
        /// </summary>
        public int PageIndex
        {
            get { return pageIndex; }
            set
            {
                if (pageIndex == value)
                    return;
                pageIndex = value;
                OnPropertyChanged("PageIndex");
            }
        }

        /// <summary>
        /// 资源列表每页数量
        /// </summary>
        public int PageSize
        {
            get { return pageSize; }
            set
            {
                if (pageSize == value)
                    return;
                pageSize = value;
                OnPropertyChanged("PageSize");
            }
        }

        /// <summary>
        /// Moves PageIndex by step within 1 to PageCount; false, with PageIndex unchanged, when
        /// that would leave the range. The caller then queries the new page.
        /// </summary>
        public bool TurnPage(int step)
        {
            // Example: with PageIndex 3 and PageCount 5, a step of 1 gives 4 and returns true,
            // while a step of 3 gives 6 and returns false. When PageCount is 0, every step fails.
            int page = PageIndex + step;
            if (page < 1 || page > PageCount)
                return false;
            PageIndex = page;
            return true;
        }

        /// <summary>
        /// 资源列表总页数
        /// </summary>
        public int PageCount
        {
            get { return pageCount; }
            set
            {
                if (pageCount == value)
                    return;
                pageCount = value;
                OnPropertyChanged("PageCount");
            }
        }

        /// <summary>
        /// 资源列表总记录数
        /// </summary>
        public string TotalCountString
        {
            get
            {
                // Built from TotalCount on every read, so it refreshes in the view only because
                // TotalCount's setter raises a change for it.
                return string.Format("共 {0} 个", TotalCount);
            }
        }

        /// <summary>
        /// 资源列表总记录数
        /// </summary>
        public int TotalCount
        {
            get { return totalCount; }
            set
            {
                if (totalCount == value)
                    return;
                totalCount = value;
                OnPropertyChanged("TotalCountString");
                OnPropertyChanged("TotalCount");
            }
        }

        public DelegateCommand SettingCommand
        {
            get
            {
                // A new command object is created on every read of this property.
                return new DelegateCommand(() =>
                {
                    this.OpenTextbookSelect();
                });
            }
        }

        public void InitTypeSource()
        {
            // Names and ids are split on the full-width comma and paired by position, giving seven
            // pairs; both strings must keep the same separator and count for the pairs to line up.
            string names = "教案，学案，课件，习题，微课，素材，拓展";
            string ids = "jl01，jl23，jl02，jl04，jl25，jl06，jl13";
            var nameArr = names.Split('，');
            var idArr = ids.Split('，');

            // An entry with an empty Id goes first as the "all" option, making eight items. Each
            // call appends again, so a second call duplicates the entries. The list instance stays
            // the same, so its setter raises no change here.
            this.ResourceTypeItems.Add(new MyResourceType { Id = "", Name = "全部" });
            for (int j = 0; j < nameArr.Length; j++)
            {
                this.ResourceTypeItems.Add(new MyResourceType { Id = idArr[j], Name = nameArr[j] });
            }

            // Index 0 is the "all" entry added above only when the list started out empty.
            this.Param_classification = this.ResourceTypeItems[0];
        }

        public void InitEduResFormatSource()
        {
            // Format ids are numeric strings from 0 to 5, with 0 as the "all" option.
            ResourceFormatItems.Add(new MyResourceType { Id = "0", Name = "全部" });
            ResourceFormatItems.Add(new MyResourceType { Id = "1", Name = "图片" });
            ResourceFormatItems.Add(new MyResourceType { Id = "2", Name = "文档" });
            ResourceFormatItems.Add(new MyResourceType { Id = "3", Name = "视频" });
            ResourceFormatItems.Add(new MyResourceType { Id = "4", Name = "音频" });
            ResourceFormatItems.Add(new MyResourceType { Id = "5", Name = "动画" });
            this.Param_resType = this.ResourceFormatItems[0];
        }

        public void InitEduResSortSource()
        {
            // Sort ids here are field names. All sort initialisers append to the same list, so
            // calling more than one keeps both sets, and Param_orderBy takes whichever item was
            // added first.
            ResourceSortItems.Add(new MyResourceType { Id = "createTime", Name = "上传时间" });
            ResourceSortItems.Add(new MyResourceType { Id = "collectedCount", Name = "收藏" });
            ResourceSortItems.Add(new MyResourceType { Id = "downCount", Name = "下载" });
            this.Param_orderBy = ResourceSortItems[0];
        }

        public void InitMyResSortSource()
        {
            // Same labels as the other sort initialisers, but with numeric ids in the order 3, 1,
            // 2.
            ResourceSortItems.Add(new MyResourceType { Id = "3", Name = "上传时间" });
            ResourceSortItems.Add(new MyResourceType { Id = "1", Name = "收藏" });
            ResourceSortItems.Add(new MyResourceType { Id = "2", Name = "下载" });
            this.Param_orderBy = ResourceSortItems[0];
        }

        public void InitBoutiqueResSortSource()
        {
            // Adds the same ids and names as InitEduResSortSource.
            ResourceSortItems.Add(new MyResourceType { Id = "createTime", Name = "上传时间" });
            ResourceSortItems.Add(new MyResourceType { Id = "collectedCount", Name = "收藏" });
            ResourceSortItems.Add(new MyResourceType { Id = "downCount", Name = "下载" });
            this.Param_orderBy = ResourceSortItems[0];
        }

        #region 数据请求

        public void QueryTextbook(UserQuery query, TextbookSelectOption option)
        {
            try
            {
                // Flags are reset to busy, connected and has-data before the fetch, so a stale
                // empty or offline state is cleared while loading.
                IndicaterIsBusy_chapter = true;
                HasConnectNet_chapter = true;
                ExistData_chapter = true;

                // The first delegate fetches textbooks for the option's subject, period, edition
                // and volume ids; the second receives the outcome through Error and Result. Only
                // the first textbook returned is used.
                AsyncHelper.DoAsync(() =>
                {
                    return AssociateBookManager.Instance.GetTextBook(option.Subject.SubjectId, option.Period.PeriodId, option.Edition.EditionId, option.Volume.VolumeId, query);
                },
                (e) =>
                {
                    if (e.Error == null && e.Result != null)
                    {
                        if (e.Result.Count > 0)
                        {
                            this.SelectedTextbook = e.Result[0];
                            if (UserService.Instance.IsLogin)
                            {
                                // Book info is saved only for a logged-in user.
                                CloudResManager.Instance.SaveBookInfo(this.SelectedTextbook, "888888");
                            }

                            // QueryChapter sets the busy flag again and clears it itself, so the
                            // busy flag stays on across both requests.
                            this.QueryChapter(query, this.SelectedTextbook);
                        }
                        else
                        {
                            // An empty result is the only path in this method that reports no
                            // data.
                            ExistData_chapter = false;
                            HasConnectNet_chapter = true;
                            IndicaterIsBusy_chapter = false;
                            Logger.Log.Debug("获取的教材数据为空");
                        }
                    }
                    else
                    {
                        // On an error or a null result, the connected and has-data flags stay
                        // true, so only the busy indicator changes.
                        IndicaterIsBusy_chapter = false;
                        HasConnectNet_chapter = true;
                        ExistData_chapter = true;
                        Logger.Log.Error("获取教材数据失败！");
                    }
                });
            }
            catch (Exception ex)
            {
                IndicaterIsBusy_chapter = false;
                HasConnectNet_chapter = true;
                ExistData_chapter = true;
                Logger.Log.Error("获取教材数据失败！", ex);
            }
        }

        public void QueryChapter(UserQuery query, TextBook book)
        {
            try
            {
                IndicaterIsBusy_chapter = true;
                HasConnectNet_chapter = true;
                ExistData_chapter = true;

                AsyncHelper.DoAsync(() =>
                {
                    // The returned list is passed to GenTreeForChapters below to build the tree
                    // data.
                    return AssociateBookManager.Instance.GetChapers(book, query);
                },
                (e) =>
                {
                    if (e.Error == null && e.Result != null)
                    {
                        if (e.Result.Count > 0)
                        {
                            ExistData_chapter = true;
                            HasConnectNet_chapter = true;
                            IndicaterIsBusy_chapter = false;

                            // The collection is replaced rather than modified, so the tree binding
                            // picks up the new data through SelectedChapterTreeData's change
                            // notification.
                            List<Chapter> chapters = AssociateBookManager.Instance.GenTreeForChapters(e.Result);
                            this.SelectedChapterTreeData = new ObservableCollection<Chapter>(chapters);
                            // The first item of the new list becomes the selected chapter before
                            // the tree view marks it.
                            this.SelectedChapter = SelectedChapterTreeData[0];

                            // Queued on the dispatcher because containers for the new items may
                            // not exist yet; ContainerFromIndex returns null until they are
                            // generated, in which case nothing is marked.
                            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                TreeViewItem currentItem = CurrentTreeView.ItemContainerGenerator.ContainerFromIndex(0) as TreeViewItem;
                                if (currentItem != null)
                                {
                                    currentItem.IsSelected = true;
                                }
                            }));

                            // Chapter info is saved only when the user is not logged in, which is
                            // the opposite condition to the book save in QueryTextbook.
                            if (UserService.Instance.IsLogin == false)
                            {
                                CloudResManager.Instance.SaveChapterInfo(chapters, "888888");
                            }
                        }
                        else
                        {
                            ExistData_chapter = false;
                            HasConnectNet_chapter = true;
                            IndicaterIsBusy_chapter = false;
                            Logger.Log.Debug("获取的章节数据为空");
                        }
                    }
                    else
                    {
                        // A chapter failure sets the connectivity flag to false, unlike the
                        // failure path in QueryTextbook.
                        IndicaterIsBusy_chapter = false;
                        HasConnectNet_chapter = false;
                        ExistData_chapter = true;
                        Logger.Log.Error("获取章节数据失败！");
                    }
                });
            }
            catch (Exception ex)
            {
                IndicaterIsBusy_chapter = false;
                HasConnectNet_chapter = false;
                ExistData_chapter = true;
                Logger.Log.Error("获取章节数据失败！", ex);
            }
        }

        #endregion

        public void LoadIfLogin()
        {
            // Because of null-conditional access, having no user, no textbook list or an empty
            // list leaves the view model untouched.
            var book = UserService.Instance.CurrentUser?.TextBookList?.FirstOrDefault();
            if (book != null)
            {
                // 保存教材选中视图选项
                SetSelectOption(book);

                var user = UserService.Instance.CurrentUser;
                //检索教材/章节数据
                var query = new UserQuery(user.UserId, user.SessionId, user.PlatformCode, user.LoginPlatform.LoginPlatformCode);
                // QueryChapter is called directly with the stored book, skipping the textbook
                // lookup that the selection path needs.
                this.QueryChapter(query, book);

                // Example: period "A", subject "B" and edition "C" give the title "AB·C".
                this.ShowSettingTitle = string.Format("{0}{1}·{2}", SelectOption.Period.PeriodName, SelectOption.Subject.SubjectName, SelectOption.Edition.EditionName);
                this.ShowVolumeName = SelectOption.Volume.VolumeName;
            }
        }

        /// <summary>
        /// 手动保存book到selectOption中
        /// </summary>
        public void SetSelectOption(TextBook tc)
        {
            // Writes into the nested Period, Subject, Edition and Volume objects, so these must
            // already exist. SelectOption keeps its reference, and this method raises no change
            // for it.
            SelectOption.Period.PeriodId = tc.PeriodId;
            SelectOption.Period.PeriodName = tc.PeriodName;

            SelectOption.Subject.SubjectId = tc.SubjectId;
            SelectOption.Subject.SubjectName = tc.SubjectName;

            SelectOption.Edition.EditionId = tc.EditionId;
            SelectOption.Edition.EditionName = tc.EditionName;

            SelectOption.Volume.VolumeId = tc.VolumeId;
            SelectOption.Volume.VolumeName = tc.VolumeName;
        }

        /// <summary>
        /// Query used when no user is logged in, built from App-wide default values.
        /// </summary>
        public UserQuery queryNotLogin = new UserQuery(App.AnyParamNoEmpty, App.AnyParamNoEmpty, App.DefaultPlatform, App.DefaultPlatform);
        /// <summary>
        /// These are plain lists, so Add raises no change notification; a view that has already
        /// read them does not see later additions, and View_OnOkNotify indexes [0] on each of them.
        /// </summary>
        private List<MyResourceType> _ResourceTypeItems = new List<MyResourceType>();
        private List<MyResourceType> _ResourceFormatItems = new List<MyResourceType>();
        private List<MyResourceType> _ResourceSortItems = new List<MyResourceType>();

        /// <summary>
        /// Holds the selection view while it is open; both close handlers reset it to null.
        /// </summary>
        public UserControl TextBookSettingContent
        {
            get { return _TextBookSettingContent; }
            set
            {
                if (object.Equals(_TextBookSettingContent, value))
                    return;
                _TextBookSettingContent = value;
                this.OnPropertyChanged("TextBookSettingContent");
            }
        }

        public UserControl TextbookSelectContent
        {
            get { return _TextbookSelectContent; }
            set
            {
                if (object.Equals(_TextbookSelectContent, value))
                    return;
                _TextbookSelectContent = value;
                this.OnPropertyChanged("TextbookSelectContent");
            }
        }

        public void OpenTextbookSelect()
        {
            // An open view is reused; a new one is created only after a close handler has cleared
            // the field.
            if (textbookSelectView == null)
            {
                textbookSelectView = new TextbookSelectView();
            }
            // Handlers are detached before attaching, so each stays attached once; each close
            // path detaches only its own event.
            this.textbookSelectView.OnCloseNotify -= View_OnCloseNotify;
            this.textbookSelectView.OnOkNotify -= View_OnOkNotify;
            this.textbookSelectView.OnCloseNotify += View_OnCloseNotify;
            this.textbookSelectView.OnOkNotify += View_OnOkNotify;
            this.TextBookSettingContent = textbookSelectView;
        }

        public void View_OnOkNotify(TextbookSelectOption obj)
        {
            try
            {
                this.textbookSelectView.OnOkNotify -= View_OnOkNotify;
                this.textbookSelectView = null;
                this.TextBookSettingContent = null;

                // If the view returns the same option object, the view closes without resetting
                // filters or querying again.
                if (object.ReferenceEquals(obj, this.SelectOption))
                    return;

                // Filters go back to their first items; this throws if a list is still empty, and
                // the catch below logs that.
                this.Param_classification = ResourceTypeItems[0];
                this.Param_resType = ResourceFormatItems[0];
                this.Param_orderBy = ResourceSortItems[0];
                // The option is replaced before the titles are formatted, since the titles read
                // SelectOption.
                this.SelectOption = obj;

                this.ShowSettingTitle = string.Format("{0}{1}·{2}", SelectOption.Period.PeriodName, SelectOption.Subject.SubjectName, SelectOption.Edition.EditionName);
                this.ShowVolumeName = SelectOption.Volume.VolumeName;
                // A logged-in user's own ids are used for the query; otherwise queryNotLogin is
                // used.
                if (UserService.Instance.IsLogin)
                {
                    var user = UserService.Instance.CurrentUser;
                    //检索教材/章节数据
                    var query = new UserQuery(user.UserId, user.SessionId, user.PlatformCode, user.LoginPlatform.LoginPlatformCode);
                    this.QueryTextbook(query, obj);
                }
                else
                {
                    this.QueryTextbook(queryNotLogin, obj);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown.
                Logger.Log.Error(ex);
            }
        }

        public void View_OnCloseNotify()
        {
            this.textbookSelectView.OnCloseNotify -= View_OnCloseNotify;
            // Dropping the view makes the next OpenTextbookSelect create a new one.
            this.textbookSelectView = null;
            this.TextBookSettingContent = null;
        }

        public virtual void OnPropertyChanged(string propertyName)
        {
            // The delegate is copied to a local so that a handler removed between the null check
            // and the call cannot cause a null invocation.
            var propertyChanged = this.PropertyChanged;
            if (propertyChanged != null)
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
