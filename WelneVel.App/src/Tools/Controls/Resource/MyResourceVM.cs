/*
 * Lists the signed-in user's resources for the selected chapter, filtered by classification,
 * resource type and sort order, one page at a time, and lets the user download, open or insert
 * files onto the whiteboard. Changing the chapter or any filter resets to page 1 and calls
 * QueryResources. QueryResources hands the remote query to AsyncHelper.DoAsync and, in its
 * callback, merges the returned items into a per-id cache, so an item's download state survives
 * re-queries. StartDownLoadAsync either opens a file already on disk or starts a Downloader whose
 * events update the item and open the file when it finishes. Local paths are built under the
 * resource folder, and CombineInFolder refuses any path that resolves outside it.
 */
namespace WelneVel.App.Tools.Controls.Resource
{
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using WelneVel.App.Common;
    using WelneVel.App.Controls;
    using WelneVel.App.Modules.User;
    using WelneVel.App.Modules.User.Model;
    using WelneVel.App.Services;
    using WelneVel.CommonUtils;
    using WelneVel.CommonUtils.Logger;
    using WelneVel.CommonUtils.ManageFileFolder;
    using WelneVel.DrawingBoard.Core;
    using PageManager = WelneVel.DrawingBoard.Core.PageManager;
    using WelneVel.Transports;

    public class MyResourceVM : ChapterTreeVM
    {
        /// <summary>
        /// Keyed by resource Id, it holds the first ResourceModel instance seen for each id. Later
        /// queries reuse that instance, so its NetTask and IsDownloading stay attached to what the
        /// list shows. CancelAllDownload walks it.
        /// </summary>
        public Dictionary<string, ResourceModel> cacheResourceDic = new Dictionary<string, ResourceModel>();
        private ObservableCollection<ResourceModel> sourceItems = new ObservableCollection<ResourceModel>();
        /// <summary>
        /// LoadData reads this so LoadIfLogin runs only on the first call, and it is cleared after
        /// that call even when nobody is logged in.
        /// </summary>
        public bool isFirstTime = true;
        /// <summary>
        /// Incremented by each QueryResources call that passes its null checks; the callback
        /// compares it with the value it captured.
        /// </summary>
        private int queryVersion;

        private Chapter selectedChapter;
        /// <summary>
        /// The new chapter is stored before QueryResources runs because the query reads
        /// SelectedChapter; PageIndex goes back to 1 so the new chapter opens on its first page.
        /// </summary>
        public override Chapter SelectedChapter
        {
            get { return selectedChapter; }
            set
            {
                if (selectedChapter != value)
                {
                    selectedChapter = value;

                    PageIndex = 1;
                    QueryResources();
                    this.OnPropertyChanged("SelectedChapter");
                }
            }
        }

        private MyResourceType param_classification;
        /// <summary>
        /// This setter and the two filter setters below all go through NotifyReLoad.
        /// </summary>
        public override MyResourceType Param_classification
        {
            get { return this.param_classification; }
            set
            {
                if (this.param_classification != value)
                {
                    this.param_classification = value;

                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_classification");
                }
            }
        }

        private MyResourceType param_resType;
        public override MyResourceType Param_resType
        {
            get { return this.param_resType; }
            set
            {
                if (this.param_resType != value)
                {
                    this.param_resType = value;

                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_resType");
                }
            }
        }

        private MyResourceType param_orderBy;
        public override MyResourceType Param_orderBy
        {
            get { return this.param_orderBy; }
            set
            {
                if (this.param_orderBy != value)
                {
                    this.param_orderBy = value;

                    this.NotifyReLoad();
                    this.OnPropertyChanged("Param_orderBy");
                }
            }
        }

        /// <summary>
        /// Resets to page 1 before querying, so a page number from the previous filter is not
        /// applied to a result set that may have fewer pages.
        /// </summary>
        public void NotifyReLoad()
        {
            PageIndex = 1;
            QueryResources();
        }

        /// <summary>
        /// Each read returns a new command; it does nothing while the user is logged out.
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
                });
            }
        }

        /// <summary>
        /// Re-queries with the current page and filters; unlike NotifyReLoad, it keeps PageIndex.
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

        public ObservableCollection<ResourceModel> SourceItems
        {
            get
            {
                return this.sourceItems;
            }
            set
            {
                // Assigning the same collection raises no change notification.
                if (Object.Equals(this.sourceItems, value))
                {
                    return;
                }
                this.sourceItems = value;
                OnPropertyChanged("SourceItems");
            }
        }

        /// <summary>
        /// Keeps the view's treeView as CurrentTreeView, then runs the three Init methods before
        /// any data is loaded.
        /// </summary>
        public MyResourceVM(MyResource view)
        {
            this.CurrentTreeView = view.treeView;

            this.InitTypeSource();
            this.InitEduResFormatSource();
            this.InitMyResSortSource();
        }

        /// <summary>
        /// Re-queries without resetting PageIndex, because the page itself is what changed.
        /// </summary>
        private void OnPageIndexChanged()
        {
            this.QueryResources();
        }

        /// <summary>
        /// Exceptions are logged, not rethrown. QueryResources returns early while the chapter or
        /// any filter is null, so this call can show nothing until all of them are set.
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
                    
                    isFirstTime = false;
                }
                this.QueryResources();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void QueryResources()
        {
            // With no chapter or any missing filter, nothing changes, not even the busy flag or
            // the version counter.
            if (this.SelectedChapter == null || this.Param_classification == null || this.Param_resType == null || this.Param_orderBy == null)
            {
                return;
            }
            var userInfo = UserService.Instance.CurrentUser;
            // Captured per call so the callback can tell whether it still belongs to the latest
            // query.
            var version = ++this.queryVersion;
            try
            {
                this.IndicaterIsBusy_res = true;
                this.HasConnectNet_res = true;
                this.ExistData_res = true;
                PageInfoAgent pageInfo = null;
                var sourceItems = new List<ResourceModel>();
                // Clearing the list shows it empty while loading; on failure it stays null.
                this.SourceItems = null;
                AsyncHelper.DoAsync(() =>
                {
                    // The lambda reads SelectedChapter, the filters and PageIndex through this
                    // when it runs, not when QueryResources was called. GetMyResourceList fills
                    // pageInfo through its out parameter.
                    return MyResourceManager.GetMyResourceList(ResourceQuery.CreateMyResourceQuery(userInfo.UserId, userInfo.SessionId, userInfo.PlatformCode, userInfo.LoginPlatform.LoginPlatformCode, this.SelectedChapter.ChapterId, this.Param_classification.Id, this.Param_resType.Id, "", this.Param_orderBy.Id, this.PageIndex, this.PageSize), out pageInfo).ToList();
                }, e =>
                {
                    // A response from an older query is dropped once a newer query has started.
                    if (version != this.queryVersion)
                    {
                        return;
                    }
                    // Three outcomes: records found shows the items; zero records sets
                    // ExistData_res false for the empty state; an error or null pageInfo sets
                    // HasConnectNet_res false and keeps ExistData_res true, so the no-connection
                    // state shows instead of the empty one.
                    if (e.Error == null && pageInfo != null)
                    {
                        this.PageCount = pageInfo.TotalPage;
                        this.TotalCount = pageInfo.RecordCount;
                        if (pageInfo.RecordCount > 0)
                        {
                            sourceItems = e.Result;
                            // UpdateSourceItems swaps cached instances into this same list in
                            // place, so the loop below marks the cached objects the UI is bound
                            // to.
                            UpdateSourceItems(sourceItems);
                            foreach (var item in sourceItems)
                            {
                                // The comparison is case-sensitive; "npc" items are never checked
                                // on disk and always show as not present.
                                if (item.Extension == "npc")
                                {
                                    item.ResIsExist = false;
                                    item.ResIsNew = true;
                                    continue;
                                }
                                item.ResIsNew = true;
                                // Uses the same layout as StartDownLoadAsync (resource folder, MD5
                                // of DownloadUrl, FileName), so a finished download shows as
                                // existing. Hashing the URL keeps two files with the same name
                                // from different URLs apart.
                                var filePath = Path.Combine(ConfigAppPath.MyResourcePath, item.DownloadUrl.GetMD5Hash(), item.FileName);
                                if (!File.Exists(filePath))
                                {
                                    item.ResIsExist = false;
                                }
                                else
                                {
                                    item.ResIsExist = true;
                                }
                            }

                            this.ExistData_res = true;
                            this.HasConnectNet_res = true;
                            this.IndicaterIsBusy_res = false;
                        }
                        else
                        {
                            this.ExistData_res = false;
                            this.HasConnectNet_res = true;
                            this.IndicaterIsBusy_res = false;
                            Log.Debug("获取的资源数据为空");
                        }
                    }
                    else
                    {
                        this.IndicaterIsBusy_res = false;
                        this.HasConnectNet_res = false;
                        this.ExistData_res = true;
                        Log.Error("获取资源数据失败！");
                    }
                });
            }
            catch (Exception ex)
            {
                this.IndicaterIsBusy_res = false;
                this.HasConnectNet_res = false;
                this.ExistData_res = true;
                Log.Error("获取资源数据失败！", ex);
            }
        }

        /// <summary>
        /// For an id already cached, copies MD5, Title, Extension and FileId onto the cached object
        /// and puts it in the list; other fields keep their cached values. Example: item "A" is
        /// downloading, and a re-query returns a new object for "A"; the list gets the old object,
        /// so its NetTask and IsDownloading remain bound. Items with a null or empty Id pass
        /// through uncached.
        /// </summary>
        private void UpdateSourceItems(List<ResourceModel> sourceItems)
        {
            try
            {
                for (int i = 0; i < sourceItems.Count; i++)
                {
                    var resId = sourceItems[i];
                    if (resId != null && !String.IsNullOrEmpty(resId.Id))
                    {
                        ResourceModel cacheRes;
                        if (cacheResourceDic.TryGetValue(resId.Id, out cacheRes))
                        {
                            cacheRes.MD5 = resId.MD5;
                            cacheRes.Title = resId.Title;
                            cacheRes.Extension = resId.Extension;
                            cacheRes.FileId = resId.FileId;
                            sourceItems[i] = cacheRes;
                        }
                        else
                        {
                            cacheResourceDic[resId.Id] = resId;
                        }
                    }
                }
                // If an exception occurs above, this is skipped and SourceItems stays null from
                // the start of the query.
                SourceItems = new ObservableCollection<ResourceModel>(sourceItems);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void CancelAllDownload()
        {
            // Iterates a copy of the values; only tasks in the Downloading state are cancelled,
            // and tasks in any other state are left alone.
            foreach (var item in cacheResourceDic.Values.ToList())
            {
                if (item.NetTask != null && item.NetTask.State == TaskState.Downloading)
                {
                    item.NetTask.Cancel();
                }
            }
        }

        public void CancelDownLoad(ResourceModel resource)
        {
            try
            {
                // Cancels whatever state the task is in; any exception from Cancel is ignored.
                if (resource != null && resource.NetTask != null)
                {
                    resource.NetTask.Cancel();
                }
            }
            catch
            {

            }
        }

        public void OpenFile()
        {
            try
            {
                OpenFileDialog dlg = new OpenFileDialog();
                dlg.Title = "打开文件";
                StringBuilder filter = new StringBuilder();
                // Filter entries are label|patterns pairs joined by '|'; the first entry combines
                // every type, and the last has no trailing '|'.
                filter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp;*txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx;*.mp3;*.wav;*.wma;*.m4a;*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.3gp;*.f4v;*.swf;*.tir;*.tirx;*.zip;*.rar|", "全部资源"));
                filter.Append(string.Format("{0}|*.jpg;*.png;*.gif;*.bmp|", "图片文件"));
                filter.Append(string.Format("{0}|*.txt;*.doc;*.docx;*.xls;*.xlsx;*.pdf;*.ppt;*.pptx;*.pps;*.ppsx|", "文档"));
                filter.Append(string.Format("{0}|*.mp3;*.wav;*.wma;*.m4a|", "音频文件"));
                filter.Append(string.Format("{0}|*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.f4v;*.3gp|", "视频文件"));
                filter.Append(string.Format("{0}|*.swf|", "动画文件"));
                filter.Append(string.Format("{0}|*.zip;*.rar", "压缩包文件"));
                dlg.Filter = filter.ToString();
                if (dlg.ShowDialog() == true)
                {
                    // Half the viewbox size is its centre, e.g. 1920x1080 gives (960, 540), where
                    // the chosen file is added on the current board.
                    var width = GlobalConstantCU.ViewboxWidth / 2;
                    var height = GlobalConstantCU.ViewboxHeight / 2;
                    Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(dlg.FileName, new System.Windows.Point(width, height), PageManager.Course.Instance.CurrentBoard);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        public void UpdateDownLoadRes(ResourceModel resource, bool isConfirmUpdate)
        {
        }

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; everything is logged here,
        /// including the InvalidOperationException from CombineInFolder when FileName would leave
        /// the resource folder.
        /// </summary>
        public async void StartDownLoadAsync(ResourceModel resource)
        {
            try
            {
                ConfigAppPath.MyResourcePath = Path.Combine(ConfigAppPath.WelneVelTempDir, ConfigAppPath.FolderName_MyResource);
                if (!Directory.Exists(ConfigAppPath.MyResourcePath))
                {
                    Directory.CreateDirectory(ConfigAppPath.MyResourcePath);
                }
                var localFilePath = CombineInFolder(ConfigAppPath.MyResourcePath, resource.DownloadUrl.GetMD5Hash(), resource.FileName);
                // The download URL is requested before the existence check, so even a file already
                // on disk opens only after this await returns.
                var missionId = await resource.GetDownloadUrlAsync();
                if (File.Exists(localFilePath))
                {
                    OpenResource(resource, localFilePath);
                    return;
                }

                DownloadInfo info = new DownloadInfo();
                info.Create(missionId, resource.TitleEx, localFilePath, null, Guid.NewGuid().ToString());
                // Tag links the task back to the item, which the three handlers read.
                info.Tag = resource;
                long fileSize;
                // A Filelength that is not a whole number leaves FileSize unset.
                if (long.TryParse(resource.Filelength, out fileSize))
                {
                    info.FileSize = fileSize;
                }
                Downloader task = new Downloader(info);
                task.Start();
                resource.IsDownloading = true;
                resource.NetTask = task;
                resource.NetTask.StateChanged += NetTask_StateChanged;
                resource.NetTask.Canceled += task_Canceled;
                resource.NetTask.Completed += NetTask_Completed;
                return;
            }
            catch (Exception ex)
            {
                Log.Error("下载我的资源异常", ex);
            }
        }

        /// <summary>
        /// Detaches the three handlers and drops NetTask, so CancelAllDownload no longer sees the
        /// item; does nothing when NetTask is already null.
        /// </summary>
        private void ClearTaskEvent(ResourceModel resource)
        {
            if (resource.NetTask != null)
            {
                resource.NetTask.StateChanged -= NetTask_StateChanged;
                resource.NetTask.Canceled -= task_Canceled;
                resource.NetTask.Completed -= NetTask_Completed;
                resource.NetTask = null;
            }
        }

        /// <summary>
        /// IsDownloading is true only in the Downloading state; every other state clears it, and
        /// Failed also shows an error notice.
        /// </summary>
        private void NetTask_StateChanged(INetTask arg1, TaskState arg2)
        {
            ResourceModel resource = arg1.Tag as ResourceModel;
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
                MessageNotifier.Show("下载我的资源失败！", NotifyType.Error);
            }
        }

        /// <summary>
        /// Opens the saved file only when the final state is Completed, but always clears
        /// IsDownloading and detaches the handlers.
        /// </summary>
        private void NetTask_Completed(INetTask obj)
        {
            ResourceModel resource = obj.Tag as ResourceModel;

            if (obj.State == TaskState.Completed)
            {
                resource.ResIsExist = true;
                OpenResource(resource, (obj.TaskInfo as DownloadInfo).SaveFilePath);
            }
            resource.IsDownloading = false;
            ClearTaskEvent(resource);
        }

        private void task_Canceled(INetTask obj)
        {
            ResourceModel resource = obj.Tag as ResourceModel;
            ClearTaskEvent(resource);
        }

        /// <summary>
        /// Copies the file into a per-CourseId folder, overwriting any existing copy. If the copy
        /// throws, the original path is opened instead. If the source is missing, no copy is made
        /// and the target path is still passed on. CombineInFolder runs outside the try, so an
        /// escaping CourseId throws to the caller.
        /// </summary>
        private void StartLocal(ResourceModel resource, string localFilePath)
        {
            ConfigAppPath.MyResourcePath = Path.Combine(ConfigAppPath.WelneVelTempDir, ConfigAppPath.FolderName_MyResource);
            var directoryPath = CombineInFolder(ConfigAppPath.MyResourcePath, resource.CourseId);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
            var targetFilePath = CombineInFolder(directoryPath, resource.FileName);
            try
            {
                if (File.Exists(localFilePath))
                {
                    File.Copy(localFilePath, targetFilePath, true);
                }
            }
            catch (Exception ex)
            {
                targetFilePath = localFilePath;
                Log.Warning("文件" + localFilePath + ex?.ToString());
            }
            OpenResource(resource, targetFilePath);
        }

        /// <summary>
        /// Both paths are made absolute, and the result must equal the base or start with base plus
        /// a separator, ignoring case. Example: base C:\Res with "ab" and "x.pdf" gives
        /// C:\Res\ab\x.pdf, which is accepted. ".." and "x" give C:\x, which is rejected, as is a
        /// rooted part such as D:\f, since Path.Combine drops everything before it. The added
        /// separator also rejects C:\Res2\x, which starts with C:\Res.
        /// </summary>
        private static string CombineInFolder(string baseFolder, params string[] parts)
        {
            var basePath = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var fullPath = Path.GetFullPath(Path.Combine(new[] { baseFolder }.Concat(parts).ToArray()));
            if (!string.Equals(fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar), basePath, StringComparison.OrdinalIgnoreCase)
                && !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("资源路径超出资源目录: " + fullPath);
            }
            return fullPath;
        }

        private void OpenResource(ResourceModel resource, string sourcePath)
        {
            var arg = new AddResourceArgs();
            arg.ResourcePath = sourcePath;
            arg.Ext = resource.Extension;
            arg.DropPoint = resource.DropPoint;
            arg.DropBoard = resource.DropBoard;
            arg.ResId = resource.Id;
            // Releases any WPF mouse capture before the resource is added.
            System.Windows.Input.Mouse.Capture(null);
            // Extensions are lower-cased here, so "TIR" or "Npc" are also kept off the whiteboard;
            // other types are placed at the item's DropPoint on its DropBoard.
            if (resource.Extension.ToLower() != "tir" && resource.Extension.ToLower() != "npc")
            {
                Singleton<ToolWindow>.Instance.whiteboard.ViewModel.AddResourse(sourcePath, resource.DropPoint, resource.DropBoard);
            }
        }
    }
}
