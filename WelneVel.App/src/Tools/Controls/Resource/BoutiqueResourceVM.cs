/*
 * Keeps a paged, filtered list of resources for the selected chapter, downloads an item on demand
 * and places files onto the whiteboard. Changing the chapter or any of the three filter choices
 * resets to page one and calls QueryResources, which fetches one page from MyResourceManager and
 * drops responses older than the newest query. Fetched items are merged into a cache keyed by
 * ProductCode, so an item keeps its download task and flags across re-queries. Downloads are
 * stored under a folder named by the MD5 of the download URL, and the same path decides whether an
 * item already exists locally. Download event handlers update the item's flags and, on success,
 * add the file to the current board.
 */
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.User;
using WelneVel.App.Modules.User.Model;
using WelneVel.App.Services;
using WelneVel.App.Tools.Controls.Resource.Model;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.ManageFileFolder;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.Transports;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace WelneVel.App.Tools.Controls.Resource
{
    /// <summary>
    /// Overrides the chapter and filter properties of ChapterTreeVM so that any change reloads the
    /// list from the first page.
    /// </summary>
    public class BoutiqueResourceVM : ChapterTreeVM
    {
        private Chapter selectedChapter;
        /// <summary>
        /// 当前选中章节或树节点
        /// </summary>
        public override Chapter SelectedChapter
        {
            get { return selectedChapter; }
            set
            {
                // Assigning the same chapter again does nothing, so selecting it twice in the tree
                // does not start another query.
                if (selectedChapter != value)
                {
                    selectedChapter = value;
                    // Paging restarts before the query, so a new chapter is never asked for an old
                    // page number; for example, page 3 of the old chapter against a new chapter
                    // with one page would return nothing.
                    PageIndex = 1;
                 
                    // QueryResources does nothing until the chapter and all three filters are
                    // non-null, so early selections before the option lists are set are ignored.
                    QueryResources();
                    this.OnPropertyChanged("SelectedChapter");
                }
            }
        }
        private MyResourceType param_classification;
        /// <summary>
        ///  分类
        /// </summary>
        public override MyResourceType Param_classification
        {
            get { return param_classification; }
            set
            {
                // The change check keeps a repeated selection of the same option from starting
                // another query.
                if (param_classification != value)
                {
                    param_classification = value;
                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_classification");
                }
            }
        }
        private MyResourceType param_resType;
        /// <summary>
        /// 文件类型
        /// </summary>
        public override MyResourceType Param_resType
        {
            get { return param_resType; }
            set
            {
                if (param_resType != value)
                {
                    param_resType = value;
                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_resType");
                }
            }
        }

        private MyResourceType param_orderBy;
        /// <summary>
        /// 排序
        /// </summary>
        public override MyResourceType Param_orderBy
        {
            get { return param_orderBy; }
            set
            {
                if (param_orderBy != value)
                {
                    param_orderBy = value;
                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_orderBy");
                }
            }
        }

        /// <summary>
        /// The three filter setters share this: reset to the first page, then query, because the
        /// old page count no longer applies after a filter changes.
        /// </summary>
        public void NotifyReLoad()
        {
            this.PageIndex = 1;
            this.QueryResources();
        }

        public DelegateCommand ReLoadChapterCommand
        {
            get
            {
                // Each read of this property builds a new command; the reload only runs while a
                // user is logged in.
                return new DelegateCommand(() =>
                {
                    if (UserService.Instance.IsLogin)
                    {
                        LoadIfLogin();
                    }
                });
            }
        }

        public DelegateCommand RefreshCommand
        {
            get
            {
                // Unlike NotifyReLoad, this keeps PageIndex, so it re-queries the page now shown.
                return new DelegateCommand(() =>
                {
                    QueryResources();
                });
            }
        }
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
        /// GetBoutiqueList返回数据
        /// </summary>
        public ObservableCollection<ExcellentResModel> SourceItems
        {
            get { return ( _SourceItems); }
            set
            {
                // Reference equality on the collection: QueryResources first sets null and
                // UpdateSourceItems then assigns a new collection, so both steps raise a change
                // notification.
                if (object.Equals(_SourceItems, value))
                {
                    return;
                }

                _SourceItems = value;
                OnPropertyChanged("SourceItems");
            }
        }
        #region 缓存
        //缓存 加载的资源集合
        public Dictionary<string, ExcellentResModel> cacheResourceDic = new Dictionary<string, ExcellentResModel>();

        /// <summary>
        /// Backing collection bound to the list; it starts empty rather than null.
        /// </summary>
        private ObservableCollection<ExcellentResModel> _SourceItems = new ObservableCollection<ExcellentResModel>();
        #endregion


        /// <summary>
        /// Takes the tree control from the view and fills the three filter option sources before
        /// any query can run.
        /// </summary>
        public BoutiqueResourceVM(BoutiqueResource view)
        {
            this.CurrentTreeView = view.treeView;
            this.InitTypeSource();
            this.InitEduResFormatSource();
            this.InitBoutiqueResSortSource();
        }
        private void OnPageIndexChanged()
        {
            //加载精品资源
            QueryResources();
        }
        /// <summary>
        /// 资源加载数据
        /// </summary>
        public void LoadData()
        {
            try
            {
                // The one-time LoadIfLogin runs only on the first call; the flag is cleared even
                // when no user is logged in, so a later call will not try it again.
                if (isFirstTime)
                {
                    if (UserService.Instance.IsLogin)
                    {
                        LoadIfLogin();
                    }
                    isFirstTime = false;
                }
                //查询资源
                if (UserService.Instance.IsLogin)
                {
                    QueryResources();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged here; the caller is not told the load failed.
                Logger.Log.Error(ex);
            }
        }
        /// <summary>
        /// 查询精品资源
        /// </summary>
        public void QueryResources()
        {
            if (SelectedChapter != null && Param_classification != null && Param_resType != null && Param_orderBy != null)
            {
                // User identity fields are read once here and captured by the request below.
                UserModel userInfo = UserService.Instance.CurrentUser;
                // Each query takes a new number and its callback compares it with the latest.
                // Example: query A gets 1, query B gets 2; when A's response arrives last, 1
                // differs from 2 and A's data is ignored, so an older page never overwrites a
                // newer one.
                var version = ++this.queryVersion;
                try
                {
                    // While loading, the connection and has-data flags are set true so the offline
                    // and empty indicators stay hidden until the outcome is known.
                    IndicaterIsBusy_res = true;
                    HasConnectNet_res = true;
                    ExistData_res = true;
                    // Filled through the out parameter inside the fetch delegate and read
                    // afterwards by the callback through the captured variable.
                    PageInfoAgent pageInfo = null;
                    List<ExcellentResModel> sourceItems = new List<ExcellentResModel>();
                    // Clearing the list removes the previous page's items while the new page
                    // loads.
                    SourceItems = null;
                    // The first delegate fetches the page and materialises it into a list; the
                    // second receives the outcome as e, with e.Error and e.Result.
                    AsyncHelper.DoAsync(() => MyResourceManager.GetBoutiqueList(ResourceQuery.CreateMyResourceQuery(userInfo.UserId, userInfo.SessionId, userInfo.PlatformCode, userInfo.LoginPlatform.LoginPlatformCode, SelectedChapter.ChapterId, Param_classification.Id, Param_resType.Id, "", Param_orderBy.Id, PageIndex, PageSize), out pageInfo).ToList(),
                        e =>
                        {
                            // A response from an older query is dropped once a newer query has started.
                            if (version != this.queryVersion)
                            {
                                return;
                            }
                            //非错误，则为成功获取到数据
                            if (e.Error == null && pageInfo != null)
                            {
                                // Page totals are updated even when the result is empty, so the
                                // pager can show zero.
                                PageCount = pageInfo.TotalPage;
                                TotalCount = pageInfo.RecordCount;
                                //当查询有数据时
                                if (pageInfo.RecordCount > 0)
                                {
                                    // UpdateSourceItems swaps entries of this same list for cached
                                    // instances, so the flags set in the loop below land on the
                                    // objects the list shows.
                                    sourceItems = e.Result;
                                    //缓存
                                    this.UpdateSourceItems(sourceItems);
                                    foreach (var items in sourceItems)
                                    {
                                        //如果格式为npc
                                        if (items.Extension == "npc")
                                        {
                                            // Items with extension "npc" are never checked on disk
                                            // and always show as not present.
                                            items.ResIsExist = false;
                                            items.ResIsNew = true;
                                            continue;
                                        }
                                        items.ResIsNew = true;
                                        // Same layout StartDownLoadAsync writes to: resource
                                        // folder, MD5 of the download URL, then the file name, so
                                        // a finished download is found here on the next query.
                                        string myResourcePath = Path.Combine(ConfigAppPath.MyResourcePath, items.DownloadUrl.GetMD5Hash(), Path.GetFileName(items.FileName));
                                        //资源是否存在的判断
                                        if (!File.Exists(myResourcePath))
                                        {
                                            items.ResIsExist = false;
                                        }
                                        else
                                        {
                                            items.ResIsExist = true;
                                        }
                                    }
                                    ExistData_res = true;
                                    HasConnectNet_res = true;
                                    IndicaterIsBusy_res = false;
                                }
                                else
                                {
                                    // An empty result is not an error: connection stays true and
                                    // only the no-data indicator shows.
                                    ExistData_res = false;
                                    HasConnectNet_res = true;
                                    IndicaterIsBusy_res = false;
                                    //无数据||页数为零
                                    Logger.Log.Debug("获取的资源数据为空");
                                }
                            }
                            else
                            {
                                // A failed fetch, or a missing pageInfo, shows the offline state;
                                // ExistData_res stays true so the empty-list state does not also
                                // appear.
                                IndicaterIsBusy_res = false;
                                HasConnectNet_res = false;
                                ExistData_res = true;
                                Logger.Log.Error("获取资源数据失败！");
                            }
                        });
                }
                catch (Exception ex)
                {
                    // Catches exceptions raised while building or starting the request; the
                    // outcome shown is the same as a failed fetch.
                    IndicaterIsBusy_res = false;
                    HasConnectNet_res = false;
                    ExistData_res = true;
                    Logger.Log.Error("获取资源数据失败！", ex);
                }
            }
        }
        /// <summary>
        /// 更新资源ui集合
        /// </summary>
        /// <param name="sourceItems">业务层返回数据</param>
        private void UpdateSourceItems(List<ExcellentResModel> sourceItems)
        {
            try
            {
                //缓存
                for (int i = 0; i < sourceItems.Count; i++)
                {
                    var item = sourceItems[i];
                    // Null items and items without a ProductCode stay in the list as they are and
                    // are not cached.
                    if (item == null || string.IsNullOrEmpty(item.ProductCode)) continue;
                    ExcellentResModel resource;
                    // On a cache hit only Title, Extension and Fid are refreshed; the cached
                    // object is kept, so its NetTask and IsDownloading survive, and its other
                    // fields keep their first-seen values.
                    if (cacheResourceDic.TryGetValue(item.ProductCode, out resource))
                    {
                        resource.Title = item.Title;
                        resource.Extension = item.Extension;
                        resource.Fid = item.Fid;

                        sourceItems[i] = resource;
                    }
                    else
                    {
                        // First sight of a ProductCode caches this instance; a later query with
                        // the same code will then reuse it.
                        cacheResourceDic[item.ProductCode] = item;
                    }
                }
                // A new collection is assigned so the list rebinds to this page's items.
                SourceItems = new ObservableCollection<ExcellentResModel>(sourceItems);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }
        public void CancelAllDownload()
        {
            //资源下载取消
            foreach (var item in cacheResourceDic.Values.ToList())
            {
                // Only tasks in the Downloading state are cancelled; tasks in any other state are
                // left alone.
                if (item.NetTask != null && item.NetTask.State == TaskState.Downloading)
                {
                    item.NetTask.Cancel();
                }
            }
        }

        /// <summary>
        /// 取消单个资源的下载
        /// </summary>
        /// <param name="resource"></param>
        public void CancelDownLoad(ExcellentResModel resource)
        {
            try
            {
                // Unlike CancelAllDownload, this cancels the task whatever its state; any
                // exception from Cancel is swallowed.
                if (resource != null && resource.NetTask != null)
                {
                    resource.NetTask.Cancel();
                }
            }
            catch { }
        }

        /// <summary>
        /// 选择本地文件并添加到白板
        /// </summary>
        public void OpenFile()
        {
            try
            {
                OpenFileDialog openFile = new OpenFileDialog();
                openFile.Title = "打开文件";
                var filter = new StringBuilder();
                // The dialog filter is a chain of label|patterns pairs joined by '|'; each Append
                // adds one pair, and the last has no trailing separator.
                filter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp;*txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx;*.mp3;*.wav;*.wma;*.m4a;*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.3gp;*.f4v;*.swf;*.tir;*.tirx;*.zip;*.rar|", "全部资源"));
                filter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp|", "图片文件"));
                filter.Append(string.Format("{0}|*.txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx|", "文档"));
                filter.Append(string.Format("{0}|*.mp3;*.wav;*.wma;*.m4a|", "音频文件"));
                filter.Append(string.Format("{0}|*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.f4v;*.3gp|", "视频文件"));
                filter.Append(string.Format("{0}|*.swf|", "动画文件"));
                filter.Append(string.Format("{0}|*.zip;*.rar", "压缩包文件"));
                openFile.Filter = filter.ToString();
                var result = openFile.ShowDialog();
                if (result == true)
                {
                    // The picked file is placed at the centre of the whiteboard viewbox.
                    double x = GlobalConstantCU.ViewboxWidth / 2;
                    double y = GlobalConstantCU.ViewboxHeight / 2;
                    Point AddResPoint = new Point(x, y);
                    // Added to the current board of the course, not to any stored drop target.
                    Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(openFile.FileName, AddResPoint, Course.Instance.CurrentBoard);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(ex);
            }
        }

        /// <summary>
        /// 开启下载
        /// </summary>
        /// <param name="resource">要下载的精品资源对象</param>
        public void StartDownLoadAsync(ExcellentResModel resource)
        {
            //更新一下文件地址
            ConfigAppPath.MyResourcePath = Path.Combine(ConfigAppPath.WelneVelTempDir, ConfigAppPath.FolderName_MyResource);
            // The folder path is rebuilt from the temp directory on every call, so the existence
            // check in QueryResources and this download use the same base.
            if (!Directory.Exists(ConfigAppPath.MyResourcePath))
            {
                //创建文件夹
                Directory.CreateDirectory(ConfigAppPath.MyResourcePath);
            }
            //资源路径/md5(下载路径)/fileName
            //文件路径
            string localPath = Path.Combine(ConfigAppPath.MyResourcePath, resource.DownloadUrl.GetMD5Hash(), Path.GetFileName(resource.FileName));
            //下载地址
            string downLoadUrl = resource.DownloadUrl;
            //如果文件存在，直接打开
            if (File.Exists(localPath))
            {
                OpenResource(resource, localPath);
                return;
            }

            DownloadInfo info = new DownloadInfo();
            //文件没有下载
            info.Create(downLoadUrl, resource.TitleEx, localPath, null, Guid.NewGuid().ToString(), null, null);
            // Tag carries the resource so the event handlers can recover it from the task.
            info.Tag = resource;
            info.FileSize = resource.FileLength;
            Downloader task = new Downloader(info);
            task.Start();
            resource.IsDownloading = true;
            // NetTask is what CancelAllDownload and CancelDownLoad check; ClearTaskEvent sets it
            // back to null once the task ends or is cancelled.
            resource.NetTask = task;
            resource.NetTask.StateChanged += NetTask_StateChanged;
            resource.NetTask.Canceled += task_Canceled;
            resource.NetTask.Completed += NetTask_Completed;
        }
        /// <summary>
        /// 解绑下载事件
        /// </summary>
        /// <param name="resource"></param>
        private void ClearTaskEvent(ExcellentResModel resource)
        {
            // Detaching all three handlers and clearing NetTask means a later cancel call finds no
            // task for this item.
            if (resource.NetTask != null)
            {
                resource.NetTask.StateChanged -= NetTask_StateChanged;
                resource.NetTask.Canceled -= task_Canceled;
                resource.NetTask.Completed -= NetTask_Completed;
                resource.NetTask = null;
            }
        }

        /// <summary>
        /// 下载状态变化
        /// </summary>
        private void NetTask_StateChanged(INetTask arg1, TaskState arg2)
        {
            // Any state other than Downloading clears IsDownloading. Failed also shows an error
            // notice.
            ExcellentResModel resource = arg1.Tag as ExcellentResModel;
            // IsDownloading follows the task state, so a pause or a failure clears the downloading
            // indicator.
            if (arg2 == TaskState.Downloading)
            {
                resource.IsDownloading = true;
            }
            else
            {
                resource.IsDownloading = false;
            }
            if (arg2 == TaskState.Failed)
            {
                MessageNotifier.Show("下载精品资源失败！", NotifyType.Error);
            }
        }

        /// <summary>
        /// 下载结束
        /// </summary>
        private void NetTask_Completed(INetTask obj)
        {
            ExcellentResModel resource = obj.Tag as ExcellentResModel;
            // Only a Completed state opens the file; in every case the flag is cleared and the
            // handlers are detached.
            if (obj.State == TaskState.Completed)
            {
                // The saved path comes from the task's DownloadInfo and is passed on with the
                // resource's own drop target.
                OpenResource(resource, (obj.TaskInfo as DownloadInfo).SaveFilePath);
            }
            resource.IsDownloading = false;
            ClearTaskEvent(resource);
        }

        /// <summary>
        /// 下载取消
        /// </summary>
        private void task_Canceled(INetTask obj)
        {
            ExcellentResModel resource = obj.Tag as ExcellentResModel;
            // A cancelled download only detaches its handlers; no partial file is opened.
            ClearTaskEvent(resource);
        }

        /// <summary>
        /// 复制到以ProductCode命名的文件夹下再打开
        /// </summary>
        /// <param name="resource">精品资源对象</param>
        /// <param name="localFilePath">本地文件路径</param>
        private void StartLocal(ExcellentResModel resource, string localFilePath)
        {
            // Copies the file into a folder named by ProductCode, overwriting any older copy, then
            // opens the copy.
            ConfigAppPath.MyResourcePath = Path.Combine(ConfigAppPath.WelneVelTempDir, ConfigAppPath.FolderName_MyResource);
            string folderPath = Path.Combine(ConfigAppPath.MyResourcePath, resource.ProductCode);
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
            string targetPath = Path.Combine(folderPath, Path.GetFileName(resource.FileName));
            try
            {
                // When the source file is missing no copy is made, yet targetPath is still opened.
                if (File.Exists(localFilePath))
                {
                    File.Copy(localFilePath, targetPath, true);
                }
            }
            catch (Exception ex)
            {
                // If the copy throws, the original file is opened instead and the failure is
                // logged as a warning.
                targetPath = localFilePath;
                Logger.Log.Warning("文件" + localFilePath + ex);
            }
            OpenResource(resource, targetPath);
        }

        /// <summary>
        /// 精品资源下载后的打开方式：TIR、NPC类型不添加；其它文件直接添加到白板
        /// </summary>
        /// <param name="resource">精品资源对象</param>
        /// <param name="sourcePath">所在路径</param>
        private void OpenResource(ExcellentResModel resource, string sourcePath)
        {
            AddResourceArgs args = new AddResourceArgs();
            args.ResourcePath = sourcePath;
            args.Ext = resource.Extension;
            args.DropPoint = resource.DropPoint;
            args.DropBoard = resource.DropBoard;
            args.ResId = resource.ProductCode;
            Mouse.Capture(null);//把鼠标状态还原，如果不还原EditRect就无法使用
            // The extension check ignores case, so "TIR" and "Npc" are also skipped; every other
            // file is added at the drop point and board stored on the resource.
            if (resource.Extension.ToLower() != "tir" && resource.Extension.ToLower() != "npc")
            {
                Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(sourcePath, resource.DropPoint, resource.DropBoard);
            }
        }

        /// <summary>
        /// Public flag read by LoadData; it gates the one-time LoadIfLogin call.
        /// </summary>
        public bool isFirstTime = true;
        /// <summary>
        /// Incremented by every QueryResources call and compared in its callback to discard stale
        /// responses.
        /// </summary>
        private int queryVersion;
    }
}
