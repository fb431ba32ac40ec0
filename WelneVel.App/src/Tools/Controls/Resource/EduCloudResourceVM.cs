/*
 * Lists education-cloud resources for the selected textbook chapter and puts chosen resources onto
 * the current whiteboard. Changing the chapter or any of the three filters resets PageIndex to 1
 * and calls QueryResources, which fetches one page in the background and uses a version counter to
 * drop responses from older queries. InsertBoard adds a placeholder item for each resource. A file
 * already on disk is opened at once. Otherwise a Downloader is started, and its board, file model
 * and placeholder are stored by ProductCode so the progress, failure and completion handlers can
 * find them. On completion the file is opened through AutoOpenFile and ClearTaskEvent detaches the
 * handlers.
 */
using IntelligentClass.Core.Config;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Core;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Services;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.ManageFileFolder;
using WelneVel.DrawingBoard.BasicElements.FileControls.View;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.DrawingBoard.Model.FileControls;
using WelneVel.Services;
using WelneVel.Transports;
using Logger = WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// Extends ChapterTreeVM and overrides its chapter and filter properties so that each change
    /// reloads the list; the constructor uses the view only for its tree view.
    /// </summary>
    public class EduCloudResourceVM : ChapterTreeVM
    {
        /// <summary>
        /// 选择章节
        /// </summary>
        private WelneVel.App.Modules.User.Model.Chapter selectedChapter;
        /// <summary>
        /// A different chapter resets paging before the query, so the new chapter is not requested
        /// at a page number kept from the previous chapter; assigning the current value does
        /// nothing.
        /// </summary>
        public override WelneVel.App.Modules.User.Model.Chapter SelectedChapter
        {
            get
            {
                return selectedChapter;
            }
            set
            {
                if (selectedChapter != value)
                {
                    selectedChapter = value;
                    //重置
                    PageIndex = 1;
                    //重新绑定数据
                    QueryResources();
                    // The notification is raised after QueryResources has started the background
                    // fetch, or has returned early because a filter is still null.
                    this.OnPropertyChanged("SelectedChapter");
                }
            }
        }

        /// <summary>
        /// 资源分类
        /// </summary>
        private MyResourceType param_classification;

        /// <summary>
        /// 资源类型
        /// </summary>
        private MyResourceType param_resType;

        /// <summary>
        /// 排序方式
        /// </summary>
        private MyResourceType param_orderBy;

        /// <summary>
        /// 分类
        /// </summary>
        public override MyResourceType Param_classification
        {
            get { return param_classification; }
            set
            {
                // Same pattern as SelectedChapter: only a changed value goes through NotifyReLoad,
                // which resets to page 1 and queries again.
                if (param_classification != value)
                {
                    param_classification = value;
                    NotifyReLoad();
                    this.OnPropertyChanged("Param_classification");
                }
            }
        }

        /// <summary>
        /// 资源类型
        /// </summary>
        public override MyResourceType Param_resType
        {
            get { return param_resType; }
            set
            {
                if (param_resType != value)
                {
                    param_resType = value;
                    NotifyReLoad();
                    this.OnPropertyChanged("Param_resType");
                }
            }
        }

        /// <summary>
        /// 排序方式
        /// </summary>
        public override MyResourceType Param_orderBy
        {
            get { return param_orderBy; }
            set
            {
                if (param_orderBy != value)
                {
                    param_orderBy = value;
                    NotifyReLoad();
                    this.OnPropertyChanged("Param_orderBy");
                }
            }
        }

        /// <summary>
        /// Shared by the three filter setters and callable from outside; it always starts again
        /// from the first page, unlike RefreshCommand.
        /// </summary>
        public void NotifyReLoad()
        {
            //重置
            PageIndex = 1;
            //重新绑定数据
            QueryResources();
        }

        /// <summary>
        /// QueryResources sets this to null while a query runs and replaces it with a new
        /// collection only when the page has records, so the view sees null for both loading and
        /// empty results.
        /// </summary>
        private ObservableCollection<EduCloudResourceModel> resourceItems;
        public ObservableCollection<EduCloudResourceModel> ResourceItems
        {
            get { return resourceItems; }
            set
            {
                // Assigning the same instance, or null while already null, raises no change
                // notification.
                if (object.Equals(resourceItems, value))
                {
                    return;
                }

                resourceItems = value;

                this.OnPropertyChanged("ResourceItems");
            }
        }

        /// <summary>
        /// Each get returns a new command. On execution it reloads the textbook and chapter tree by
        /// the login state at that moment.
        /// </summary>
        public DelegateCommand ReLoadChapterCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (UserService.Instance.IsLogin)
                    {
                        LoadIfLogin();
                    }
                    else
                    {
                        LoadNotLogin();
                    }
                });
            }
        }

        /// <summary>
        /// The bound list is handed to InsertBoard unchanged; entries that are not
        /// EduCloudResourceModel are skipped there by OfType.
        /// </summary>
        public DelegateCommand<IList> InsertBoardCommand
        {
            get
            {
                return new DelegateCommand<IList>((list) =>
                {
                    InsertBoard(list);
                });
            }
        }

        /// <summary>
        /// Re-runs the query for the current page without resetting PageIndex.
        /// </summary>
        public DelegateCommand RefreshCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    QueryResources();
                });
            }
        }

        /// <summary>
        /// Re-queries while keeping the current page number, unlike NotifyReLoad.
        /// </summary>
        private void OnPageIndexChanged()
        {
            QueryResources();
        }

        /// <summary>
        /// Keyed by ProductCode. Inserting the same product again replaces the entry, so
        /// CancelAllDownload reaches only the latest model stored for each code.
        /// </summary>
        Dictionary<string, EduCloudResourceModel> cacheResourceDic = new Dictionary<string, EduCloudResourceModel>();
        /// <summary>
        /// Keeps the view's tree view so LoadNotLogin can select a container later, then fills the
        /// option sources for the three filters. No query runs yet because no chapter is selected.
        /// </summary>
        public EduCloudResourceVM(EduCloudResource view)
        {
            this.CurrentTreeView = view.treeView;
            InitTypeSource();
            InitEduResFormatSource();
            InitEduResSortSource();
        }

        /// <summary>
        /// The textbook and chapter tree are loaded only on the first LoadData call; later calls
        /// only re-query. The field is public, so outside code can set it to true again to force a
        /// full reload.
        /// </summary>
        public bool isFirstTime = true;
        /// <summary>
        /// Each QueryResources call that passes its null checks increments this. A callback applies
        /// its result only if the number it captured still matches. Example: query 1 starts, then
        /// query 2; when the response to 1 arrives, 1 != 2 and it is dropped.
        /// </summary>
        private int queryVersion;
        /// <summary>
        /// Exceptions from the first-time load or the query are logged and swallowed, so the panel
        /// keeps whatever state was set before the throw.
        /// </summary>
        public void LoadData()
        {
            try
            {
                if (isFirstTime)
                {
                    if (UserService.Instance.IsLogin)
                    {
                        LoadIfLogin();
                    }
                    else
                    {
                        LoadNotLogin();
                    }
                    // Cleared only after the load returns normally. If LoadIfLogin or LoadNotLogin
                    // throws, this is skipped and the next LoadData tries the full load again.
                    isFirstTime = false;
                }
                QueryResources();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Restores the last textbook and chapter from local files when the saved textbook file
        /// exists; otherwise the user is sent to the textbook picker.
        /// </summary>
        private void LoadNotLogin()
        {
            if (File.Exists(CloudResManager.Instance.LastTextBookPath))
            {
                // The same key is passed to the local textbook lookup and the chapter lookup
                // below, so the two files are read as one pair.
                SelectedTextbook = CloudResManager.Instance.GetLocalBookInfo("888888");
                SetSelectOption(SelectedTextbook);
                //根据历史章节id获取章节
                if (File.Exists(CloudResManager.Instance.LastChapterPath))
                {
                    List<Chapter> list = CloudResManager.Instance.GetLocalChapterInfo("888888");
                    if (list != null)
                    {
                        Chapter chapter = null;
                        // The saved id is searched in the flat chapter list before it is built
                        // into a tree.
                        chapter = list.FirstOrDefault(x => x.ChapterId == CustomConfiguration.LastChapterIdNotLogin);
                        var treeList = AssociateBookManager.Instance.GenTreeForChapters(list);
                        this.SelectedChapterTreeData = new ObservableCollection<Chapter>(treeList);
                        // If the saved id is not found, the first root of the generated tree is
                        // used. Either way the SelectedChapter setter resets paging and queries.
                        SelectedChapter = chapter == null ? this.SelectedChapterTreeData[0] : chapter;
                        // BeginInvoke defers the selection until the dispatcher has processed the
                        // new tree data, because ContainerFromIndex returns null before containers
                        // are generated; the null check covers that case. It marks the first
                        // top-level container as selected.
                        Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            TreeViewItem item = (TreeViewItem)this.CurrentTreeView.ItemContainerGenerator.ContainerFromIndex(0);
                            if (item != null)
                            {
                                item.IsSelected = true;
                            }
                        }));
                    }
                    else
                    {
                        //默认查询一次
                        QueryChapter(queryNotLogin, SelectedTextbook);
                    }
                }
                else
                {
                    //默认查询一次
                    QueryChapter(queryNotLogin, SelectedTextbook);
                }
                // Reads SelectOption after SetSelectOption has filled it. The title is the period
                // and subject names joined together, a middle dot, then the edition name.
                ShowSettingTitle = string.Format("{0}{1}·{2}", SelectOption.Period.PeriodName, SelectOption.Subject.SubjectName, SelectOption.Edition.EditionName);
                ShowVolumeName = SelectOption.Volume.VolumeName;
            }
            else
            {
                OpenTextbookSelect();
            }
        }

        /// <summary>
        /// 查询资源列表
        /// </summary>
        public void QueryResources()
        {
            // The query identity depends on login: logged-in users send their own credentials only
            // when App.ExistEduCloundRes is true; otherwise, and when logged out, the shared
            // queryNotLogin is used.
            UserQuery _query;
            // Nothing is fetched until a chapter and all three filters are set. Returning here
            // leaves queryVersion unchanged, so a query already running still has its result
            // applied.
            if (SelectedChapter == null || Param_classification == null || Param_resType == null || Param_orderBy == null)
            {
                return;
            }
            if (UserService.Instance.IsLogin)
            {
                bool isExistEduCloundRes = App.ExistEduCloundRes;
                UserModel user = UserService.Instance.CurrentUser;
                if (isExistEduCloundRes)
                {
                    _query = new UserQuery(user.UserId, user.SessionId, user.PlatformCode, user.LoginPlatform.LoginPlatformCode);
                }
                else
                {
                    _query = this.queryNotLogin;
                }
            }
            else
            {
                _query = this.queryNotLogin;
            }
            // Captured before the fetch starts; the callback compares it against the field to
            // detect newer queries.
            var version = ++this.queryVersion;
            try
            {
                // Puts the flags into the loading state and clears the list, so the view shows the
                // busy indicator instead of stale items.
                IndicaterIsBusy_res = true;
                HasConnectNet_res = true;
                ExistData_res = true;
                ResourceItems = null;
                //每次点击查询，都重新统计数量，如果章节和查询条件不变了，才可用
                PageInfoAgent _pageInfo = null;
                // The fetch fills _pageInfo through its out parameter and the callback reads it.
                // The closure reads SelectedChapter, the filters and PageIndex when it runs, not
                // when it is queued.
                AsyncHelper.DoAsync(() =>
                {
                    return CloudResManager.Instance.GetEduCloudResList(SelectedChapter.ChapterId, Param_classification.Id, Param_resType.Id, Param_orderBy.Id, _query, PageIndex, PageSize, out _pageInfo);
                }, (e) =>
                {
                    // A response from an older query is dropped once a newer query has started.
                    if (version != this.queryVersion)
                    {
                        return;
                    }
                    // Success needs no error and non-null page info. Zero records leave
                    // ResourceItems null and set ExistData_res false, which gives the empty state.
                    // Failure sets HasConnectNet_res false and keeps ExistData_res true, so the
                    // view shows a network problem rather than "no data".
                    if (e.Error == null && _pageInfo != null)
                    {
                        //必须要先设置总页数量
                        PageCount = _pageInfo.TotalPage;
                        TotalCount = _pageInfo.RecordCount;
                        if (_pageInfo.RecordCount > 0)
                        {
                            ExistData_res = true;
                            HasConnectNet_res = true;
                            IndicaterIsBusy_res = false;
                            ResourceItems = new ObservableCollection<EduCloudResourceModel>(e.Result);
                        }
                        else
                        {
                            ExistData_res = false;
                            HasConnectNet_res = true;
                            IndicaterIsBusy_res = false;
                            Logger.Log.Debug("获取的资源数据为空");
                        }
                    }
                    else
                    {
                        IndicaterIsBusy_res = false;
                        HasConnectNet_res = false;
                        ExistData_res = true;
                        Logger.Log.Error("获取资源数据失败！");
                    }
                });
            }
            catch (Exception ex)
            {
                // Exceptions thrown while starting the work get the same flags as a failed fetch.
                IndicaterIsBusy_res = false;
                HasConnectNet_res = false;
                ExistData_res = true;
                Logger.Log.Error("获取资源数据失败！", ex);
            }
        }

        private void InsertBoard(IList list)
        {
            // An empty selection returns before any folder or mouse work is done.
            if (list.Count == 0)
            {
                return;
            }
            // Releases any mouse capture before placeholders are added to the canvas.
            Mouse.Capture(null);
            // Rebuilds the resource folder path under the temp directory and creates the folder if
            // missing, so the save paths built below point to an existing root.
            ConfigAppPath.MyResourcePath = Path.Combine(ConfigAppPath.WelneVelTempDir, ConfigAppPath.FolderName_MyResource);
            if (!Directory.Exists(ConfigAppPath.MyResourcePath))
            {
                Directory.CreateDirectory(ConfigAppPath.MyResourcePath);
            }
            var resourceModels = list.OfType<EduCloudResourceModel>().ToArray();
            // These three maps are created on the first insert and kept, so downloads started by
            // an earlier insert keep their progress, failure cleanup and placeholder lookups.
            // cacheResourceDic is not reset either, so CancelAllDownload still reaches
            // those earlier downloads.
            dicFileModels = dicFileModels ?? new Dictionary<string, FileModel>();
            dicFileBoards = dicFileBoards ?? new Dictionary<string, CourseBoard>();
            dicUploadingItems = dicUploadingItems ?? new Dictionary<string, DesignerItem>();
            foreach (var resource in resourceModels)
            {
                // Cache layout is <resource folder>/<ProductCode>_<ModifyTimeEx>/<TitleExt>. For
                // example, code P1 with modify time T gives folder P1_T. A changed modify time
                // gives a new folder, so the updated resource is downloaded instead of reusing the
                // old file.
                string filepath = Path.Combine(ConfigAppPath.MyResourcePath, resource.ProductCode + "_" + resource.ModifyTimeEx, resource.TitleExt);
                //查看是否有重叠的。
                int existCount = Course.Instance.CurrentBoard.DesingerCanvas.Children.OfType<DesignerItem>().Where(child => child.ChildTypeExtend == DesignerItemType.FileShow).Count();
                // Each file item already on the current board shifts the new one 15 units right
                // and down. With 2 existing items: x = width/4 + 30, y = 2*height/3 + 30.
                double x = GlobalConstantCU.ViewboxWidth / 4.0 + existCount * 15;
                double y = GlobalConstantCU.ViewboxHeight * 2.0 / 3 + existCount * 15;
                CourseBoard currentFileBoard = Course.Instance.CurrentBoard;
                FileModel model = null;
                DesignerItem item = null;
                // The last dot-separated part, lowercased; ".PPTX" becomes "pptx", and a value
                // without a dot is used whole.
                string ext = resource.FileExt.Split('.').Last().ToLower();
                if (File.Exists(filepath))
                {
                    // The file is already cached: the placeholder is added, marked 100% and opened
                    // at once. No map entries are stored for this path.
                    Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourseByJXB(filepath, new Point(x, y), currentFileBoard, ref model, ref item);
                    model.ProgressPercentage = 100;
                    AutoOpenFile(filepath, currentFileBoard, ext, item);
                }
                else
                {
                    // Each download gets a new GUID id. Tag carries the resource so the handlers
                    // can recover its ProductCode. FileSize is set only when FileLength parses as
                    // a long.
                    DownloadInfo info = new DownloadInfo();
                    string downloadUrl = resource.DownloadUrl;
                    info.Create(downloadUrl,
                        resource.ProductName,
                        filepath,
                        null,
                        Guid.NewGuid().ToString(),
                        null, null);
                    info.Tag = resource;
                    long size;
                    if (long.TryParse(resource.FileLength, out size))
                    {
                        info.FileSize = size;
                    }
                    Downloader dl = new Downloader(info);
                    dl.Start();
                    resource.NetTask = dl;
                    // Removing each handler before adding it keeps one subscription per handler on
                    // this task.
                    resource.NetTask.ProgressChanged -= NetTask_ProgressChanged;
                    resource.NetTask.ProgressChanged += NetTask_ProgressChanged;
                    resource.NetTask.Canceled -= task_Canceled;
                    resource.NetTask.Canceled += task_Canceled;
                    resource.NetTask.Completed -= NetTask_Completed;
                    resource.NetTask.Completed += NetTask_Completed;

                    Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourseByJXB(filepath, new Point(x, y), currentFileBoard, ref model, ref item);
                    // Deleting the placeholder cancels its download, which reaches task_Canceled
                    // and detaches the handlers.
                    item.Deleted += (s1, e1) =>
                    {
                        if (resource != null && resource.NetTask != null)
                        {
                            resource.NetTask.Cancel();
                        }
                    };
                    // Keyed by ProductCode. Inserting the same product twice overwrites these
                    // entries, so handlers for the earlier download then find the later board,
                    // model and placeholder.
                    dicFileBoards[resource.ProductCode] = currentFileBoard;
                    dicFileModels[resource.ProductCode] = model;
                    dicUploadingItems[resource.ProductCode] = item;
                    cacheResourceDic[resource.ProductCode] = resource;
                }
            }
        }

        /// <summary>
        /// Cancellation only detaches handlers and clears NetTask. The map entries and any
        /// placeholder are left as they are.
        /// </summary>
        private void task_Canceled(INetTask obj)
        {
            ClearTaskEvent((obj.Tag as EduCloudResourceModel));
        }

        /// <summary>
        /// The model takes the task's Progress property, not the arg2 value. Failure is detected
        /// here through the task state; there is no separate failure event handler.
        /// </summary>
        private void NetTask_ProgressChanged(INetTask arg1, double arg2)
        {
            EduCloudResourceModel resource = arg1.Tag as EduCloudResourceModel;
            if (dicFileModels.ContainsKey(resource.ProductCode))
            {
                dicFileModels[resource.ProductCode].ProgressPercentage = arg1.Progress;
            }
            if (arg1.State == TaskState.Failed)
            {
                //已经下载失败，执行清理和删除控件。
                try
                {
                    // BeginInvoke moves the canvas and notification work onto the UI dispatcher.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        DesignerItem currentUploadingItem = null;
                        if (dicUploadingItems.ContainsKey(resource.ProductCode))
                        {
                            currentUploadingItem = dicUploadingItems[resource.ProductCode] as DesignerItem;
                        }
                        // Removes the placeholder by selecting only it and running the canvas
                        // delete command on the current board, which may differ from the board
                        // stored for this download.
                        if (Course.Instance.CurrentBoard.DesingerCanvas != null)
                        {
                            Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.ClearSelection();
                            Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.SelectItem(currentUploadingItem);
                            Course.Instance.CurrentBoard.DesingerCanvas.Delete_Executed(null, null);
                        }
                        MessageNotifier.Show("下载教育云资源失败！", NotifyType.Error);
                    }));
                }
                catch (Exception ex)
                {
                    Logger.Log.Error("NetTask_ProgressChanged:" + ex);
                }
            }
        }

        /// <summary>
        /// Iterates a copy of the values. Only tasks still in the Downloading state are cancelled;
        /// finished or failed ones are left alone.
        /// </summary>
        public void CancelAllDownload()
        {
            try
            {
                foreach (var item in cacheResourceDic.Values.ToList())
                {
                    if (item.NetTask != null && item.NetTask.State == TaskState.Downloading)
                    {
                        item.NetTask.Cancel();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }

        }

        /// <summary>
        /// Finds the placeholder and board stored for this product. The file is opened on the UI
        /// dispatcher only when the state is Completed, and handlers are detached in every case
        /// that gets this far.
        /// </summary>
        private void NetTask_Completed(INetTask obj)
        {
            try
            {
                EduCloudResourceModel resource = obj.Tag as EduCloudResourceModel;
                DesignerItem currentUploadingItem = null;
                CourseBoard currentFileBoard = null;
                if (dicUploadingItems.ContainsKey(resource.ProductCode))
                {
                    currentUploadingItem = dicUploadingItems[resource.ProductCode] as DesignerItem;
                }
                if (dicFileBoards.ContainsKey(resource.ProductCode))
                {
                    currentFileBoard = dicFileBoards[resource.ProductCode] as CourseBoard;
                }
                // SaveFilePath is the filepath given to DownloadInfo.Create in InsertBoard.
                string filepath = (obj.TaskInfo as DownloadInfo).SaveFilePath;
                TaskState state = obj.State;
                if (state == TaskState.Completed)
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        string ext = resource.FileExt.Split('.').Last().ToLower();
                        AutoOpenFile(filepath, currentFileBoard, ext, currentUploadingItem);
                    }));
                }
                ClearTaskEvent(resource);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        private void ClearTaskEvent(EduCloudResourceModel resource)
        {
            if (resource != null && resource.NetTask != null)
            {
                resource.NetTask.ProgressChanged -= NetTask_ProgressChanged;
                resource.NetTask.Canceled -= task_Canceled;
                resource.NetTask.Completed -= NetTask_Completed;
                resource.NetTask = null;
            }
        }

        /// <summary>
        /// First switches the tool window: ppt/pptx go to DeskCommand, every other extension to
        /// WhiteBoardCommand. Valid resource types then replace the placeholder with the real file
        /// at the board centre, except "tir", which is only removed. Other types are copied into
        /// the placeholder's own display path and opened there.
        /// </summary>
        private void AutoOpenFile(string filepath, CourseBoard currentBoard, string ext, DesignerItem designerItem)
        {
            try
            {
                if (ext == "ppt" || ext == "pptx")//如果是ppt课件
                {
                    Singleton<ToolWindow>.Instance.DeskCommand.Execute(null);
                }
                else
                {
                    Singleton<ToolWindow>.Instance.WhiteBoardCommand.Execute(null);
                }
                if (GlobalMethod.IsValidResouce(ext))
                {
                    //清除显示中的图标
                    Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.ClearSelection();
                    Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.SelectItem(designerItem);
                    Course.Instance.CurrentBoard.DesingerCanvas.Delete_Executed(null, null);
                    double x = GlobalConstantCU.ViewboxWidth / 2.0;
                    double y = GlobalConstantCU.ViewboxHeight / 2.0;

                    if (ext != "tir")
                    {
                        Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(filepath, new Point(x, y), currentBoard);
                    }
                }
                else
                {

                    try
                    {
                        ResourceDisplay rd = (designerItem.Content as ResourceDisplay);
                        if (rd == null)
                        {
                            return;
                        }
                        // File.Copy without overwrite throws if rd.mPath already exists; that
                        // exception and any open failure are only logged.
                        File.Copy(filepath, rd.mPath);
                        Singleton<ToolWindow>.Instance.whiteboard.OpenFile(rd.mPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error("Copy Or Open Error:" + ex);
                    }
                }
                // BoardIndex is one-based. A board at list index 2 gives BoardIndex 3. The step is
                // skipped when the board is not in BoardList, for example when no board was
                // stored.
                if (Course.Instance.BoardList.IndexOf(currentBoard) >= 0)
                {
                    Course.Instance.BoardIndex = Course.Instance.BoardList.IndexOf(currentBoard) + 1;
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("AutoOpenFile:" + ex);
            }
        }

        /// <summary>
        /// Each get returns a new command that opens the local file picker.
        /// </summary>
        public DelegateCommand OpenFileCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    OpenFile();
                });
            }
        }

        /// <summary>
        /// The dialog filter is label|patterns pairs joined by "|". The first entry combines the
        /// other groups and adds the tir and tirx types. A chosen file is added at the centre of
        /// the current board; cancelling the dialog does nothing.
        /// </summary>
        public void OpenFile()
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.Title = "打开文件";
                //设置对话框的过滤器文件类型  
                StringBuilder sbFilter = new StringBuilder();
                sbFilter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp;*txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx;*.mp3;*.wav;*.wma;*.m4a;*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.3gp;*.f4v;*.swf;*.tir;*.tirx;*.zip;*.rar|", "全部资源"));
                sbFilter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp|", "图片文件"));
                sbFilter.Append(string.Format("{0}|*.txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx|", "文档"));
                sbFilter.Append(string.Format("{0}|*.mp3;*.wav;*.wma;*.m4a|", "音频文件"));
                sbFilter.Append(string.Format("{0}|*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.f4v;*.3gp|", "视频文件"));
                sbFilter.Append(string.Format("{0}|*.swf|", "动画文件"));
                sbFilter.Append(string.Format("{0}|*.zip;*.rar", "压缩包文件"));
                openFileDialog.Filter = sbFilter.ToString();

                if (openFileDialog.ShowDialog() == true)
                {
                    double x = GlobalConstantCU.ViewboxWidth / 2.0;
                    double y = GlobalConstantCU.ViewboxHeight / 2.0;
                    Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(openFileDialog.FileName, new Point(x, y), Course.Instance.CurrentBoard);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// These three maps are filled only for downloads started in InsertBoard, keyed by
        /// ProductCode, and are never cleared here.
        /// </summary>
        private Dictionary<string, FileModel> dicFileModels;
        public Dictionary<string, CourseBoard> dicFileBoards;
        private Dictionary<string, DesignerItem> dicUploadingItems;
    }
}
