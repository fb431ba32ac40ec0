/*
 * Hosts the whiteboard: it makes sure the course has a page, binds a BoardViewModel, and routes
 * content from global events and from the mobile terminal onto the course's pages. Global-event
 * handlers are registered in the constructor, the mobile-terminal handlers only on Loaded after
 * App.MobileInitTask is awaited, and both sets are removed on Closed. A file transfer runs through
 * shared fields: the first progress update creates a placeholder item, later updates set its
 * percentage, and completion or failure removes it, with IsStart marking when the next update
 * starts a new transfer. Page handling works on Course.Instance, whose BoardIndex counts from 1.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.PopWindow;
using WelneVel.DrawingBoard;
using WelneVel.DrawingBoard.BasicElements.FileControls;
using WelneVel.DrawingBoard.BasicElements.FileControls.View;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.DrawingBoard.Model.FileControls;
using TELNERIO.MobileTerminal.FileTransfer;
using WelneVel.App.Common;
using WelneVel.App.Core;
using WelneVel.App.Controls;
using DialogResult = System.Windows.Forms.DialogResult;
using WelneVel.DrawingBoard.Model;
using WelneVel.App.Tools;
using System.Collections.Generic;

namespace WelneVel.App.WhiteBoard
{
    /// <summary>
    /// BoardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BoardWindow : Window
    {
        /// <summary>
        /// Made an owned window of this board on Loaded, which keeps it above the board.
        /// </summary>
        Window parent;
        public BoardViewModel ViewModel { get; private set; }

        /// <summary>
        /// Filled through a ref argument by AddResourseByJXB; its ProgressPercentage is what the
        /// progress handler updates.
        /// </summary>
        private FileModel currentFileModel;

        /// <summary>
        /// The placeholder created when a transfer starts; it is deleted from the canvas on
        /// completion of a valid resource or on a transfer error.
        /// </summary>
        private DesignerItem currentUploadingItem;
        /// <summary>
        /// True while no transfer is in progress: the first progress update creates a placeholder
        /// and clears it, and the completion and error handlers set it back.
        /// </summary>
        bool IsStart = true;

        /// <summary>
        /// 标记当前是否是JXB查看PPT，是为true;
        /// </summary>
        public bool IsOpenByJXB_PPt = false;

        /// <summary>
        /// Set to the current board when a transfer starts, so the placeholder and the resource go
        /// to the page shown at that time.
        /// </summary>
        CourseBoard currentFileBoard = Course.Instance.CurrentBoard;

        public BoardWindow(Window p)
        {
            this.InitializeComponent();
            parent = p;
            // Runs before the view model is created; when the course has no pages it adds page 1
            // and makes it current.
            InitBoard();
            ViewModel = new BoardViewModel();
            this.DataContext = ViewModel;

            // The mobile-terminal handlers are attached in BoardWindow_Loaded because they must
            // wait for App.MobileInitTask.
            this.Loaded += BoardWindow_Loaded;
            this.Closed += BoardWindow_Closed;

            //白板响应主窗体添加进度成功消息
            GlobalEvent.On<string>("添加资源到白板", this.ViewModel.OnAddResource);
            // These three subscriptions are removed in BoardWindow_Closed through GlobalEvent.Un
            // with the view model as target.
            GlobalEvent.On<string>("添加全屏图片到白板", this.ViewModel.OnAddResourceFullScreenImage);
            GlobalEvent.On<string>("添加文本框到白板", this.ViewModel.OnAddText);

            this.ViewModel.OnImageDouleClick += new System.Action(DesingerCanvas_OnImageDouleClick);
        }

        #region Mobile 模块

        /// <summary>
        /// 上传发生错误
        /// </summary>
        /// <param name="obj"></param>
        private void MobileTerminalManager_FileReceiveExceptionOccured(Exception obj)
        {
            // Marshalled to the UI thread because the canvas and the shared transfer fields are
            // touched there.
            Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        try
                        {
                            IsStart = true;
                            // The placeholder is removed from the canvas of the board current at
                            // the time of the error.
                            if (currentUploadingItem != null && Course.Instance.CurrentBoard.DesingerCanvas != null)
                            {
                                // Clearing first leaves the placeholder as the only selection when
                                // Delete_Executed runs.
                                Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.ClearSelection();
                                Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.SelectItem(currentUploadingItem);
                                Course.Instance.CurrentBoard.DesingerCanvas.Delete_Executed(null, null);

                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error(e);
                        }
                    })
            );
        }

        /// <summary>
        /// 资源上传成功
        /// </summary>
        /// <param name="files"></param>
        private void MobileTerminalManager_FileReceiveProgressUpdated(List<FileReceiveData> files)
        {
            // Only files[0] is used below; an empty or null list is ignored without changing
            // IsStart.
            if (files == null || files.Count == 0) return;

            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    // First update of a new transfer: switch the tool window to whiteboard mode,
                    // bring this window forward and record the page that receives the file.
                    if (IsStart)
                    {
                        var toolWindow = Singleton<ToolWindow>.Instance;
                        toolWindow.WhiteBoardCommand.Execute(null);
                        this.Activate();
                        currentFileBoard = Course.Instance.CurrentBoard;

                        #region

                        // j counts terminal items already on the page, and each shifts the new
                        // placeholder by 15: with j = 2 the Point is (ViewboxWidth/4 + 30,
                        // ViewboxHeight*2/3 + 30), X taken from the width despite the variable
                        // names.
                        int j = Course.Instance.CurrentBoard.DesingerCanvas.Children.OfType<DesignerItem>().Where(item => item.ChildTypeExtend == DesignerItemType.Board_Terminal).Count();
                        double defaultTopPosition = GlobalConstantCU.ViewboxWidth / 4 + j * 15;
                        double defaultLeftPosition = GlobalConstantCU.ViewboxHeight * 2 / 3 + j * 15;
                        // Sets currentFileModel and currentUploadingItem through the ref
                        // arguments, which the lines below and the error handler rely on.
                        ViewModel.AddResourseByJXB(files[0].LocalFilePath, new Point(defaultTopPosition, defaultLeftPosition),
                            currentFileBoard, ref currentFileModel, ref currentUploadingItem);

                        #endregion

                        IsStart = false;
                    }

                    if (currentFileModel != null)
                    {
                        // For example 512 of 2048 bytes received gives 25; completion is triggered
                        // only when the computed value equals exactly 100.
                        currentFileModel.ProgressPercentage = 100d * files[0].HasReceivedSize / files[0].TotalSize;

                        if (currentFileModel.ProgressPercentage == 100d)
                        {
                            // Passes the board recorded at transfer start, so the finished
                            // resource goes to that page even if the user has moved on.
                            FileRecevieComplete(files[0], currentFileBoard, currentUploadingItem);
                        }
                    }
                })
            );
        }

        private void FileRecevieComplete(FileReceiveData file, CourseBoard currentBoard, DesignerItem currentUploadingItem)
        {
            // Queued again on the dispatcher, so it runs after the current progress callback has
            // returned.
            Dispatcher.BeginInvoke(
                       new Action(() =>
                       {
                           // Reset before any early return, so the next progress update always
                           // starts a new transfer.
                           IsStart = true;
                           string fileName = file.FileExtension;
                           if (string.IsNullOrEmpty(fileName.Trim()))
                           {
                               return;
                           }

                           // Takes the text after the last dot and lowercases it: ".MP4" and "mp4"
                           // both give "mp4".
                           string extensionName = fileName.Split('.').Last().ToLower();

                           bool isRes = GlobalMethod.IsValidResouce(extensionName);

                           if (currentUploadingItem != null)
                           {
                               // When the extension is not a valid resource, the placeholder stays
                               // on the board with only its loading state cleared.
                               currentUploadingItem.IsLoading = false;
                           }

                           if (isRes)
                           {
                               // The placeholder is deleted from the current page's canvas, while
                               // the real resource below is added to the board recorded when the
                               // transfer started.
                               if (Course.Instance.CurrentBoard.DesingerCanvas != null)
                               {
                                   Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.ClearSelection();
                                   Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.SelectItem(currentUploadingItem);
                                   Course.Instance.CurrentBoard.DesingerCanvas.Delete_Executed(null, null);
                               }

                               if (GlobalMethod.IsVideo(extensionName))
                               {
                                   BehaviorManager.Track("移动讲台上传视频");
                               }
                               // Places the finished resource at the centre: Point(ViewboxWidth/2,
                               // ViewboxHeight/2).
                               double defaultTopPosition = GlobalConstantCU.ViewboxWidth / 2;
                               double defaultLeftPosition = GlobalConstantCU.ViewboxHeight / 2;
                               ViewModel.AddResourse(file.LocalFilePath, new Point(defaultTopPosition, defaultLeftPosition), currentBoard);
                           }

                       })
               );
        }

        /// <summary>
        /// 打开资源（使用系统默认程序打开）、
        /// </summary>
        /// <param name="filename"></param>
        public void OpenFile(string filename)
        {
            try
            {
                // Process.Start runs on a pool thread, so launching the associated program does
                // not block the UI thread.
                ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        // For PowerPoint files the tool window is switched to desk mode on the UI
                        // thread, and IsOpenByJXB_PPt is then set from the pool thread.
                        if (Path.GetExtension(filename).ToLower() == ".ppt" || Path.GetExtension(filename).ToLower() == ".pptx")
                        {
                            App.Current.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                var toolWindow = Singleton<ToolWindow>.Instance;
                                toolWindow.DeskCommand.Execute(null);
                            }));
                            System.Diagnostics.Process.Start(filename);
                            IsOpenByJXB_PPt = true;
                        }
                        else
                        {
                            System.Diagnostics.Process.Start(filename);
                        }
                    }
                    catch
                    {
                        // When the shell cannot start the file, Windows' "Open with" dialog is
                        // shown through rundll32 instead.
                        System.Diagnostics.Process.Start("rundll32.exe", "shell32,OpenAs_RunDLL " + filename);
                    }
                });
            }
            catch
            {
                // This outer catch covers only a failure to queue the work item; errors inside the
                // work item are handled by the inner catch.
                App.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    new ConfirmPopWindow(ConfirmMessageType.ok, "打开资源失败！", "关  闭").ShowDialog();
                }));
            }
        }

        /// <summary>
        /// 截取jxb的图片
        /// </summary>
        /// <param name="obj"></param>
        private void MobileTerminalManager_ImageFilesReceived(List<byte[]> obj)
        {
            List<DisplayImg> listPath = new List<DisplayImg>();
            for (int i = 0; i < obj.Count; i++)
            {
                // Null or empty arrays are skipped, which leaves listPath shorter than obj.
                if (obj[i] != null && obj[i].Length > 0)
                {
                    string path = Saveimage(obj[i]);
                    if (string.IsNullOrEmpty(path))
                    {
                        break;
                    }
                    listPath.Add(new DisplayImg {Path = path});
                }
            }
            // Images are inserted only when every entry was saved: a batch of 3 with one empty
            // array gives 2 paths, so nothing is added.
            if (listPath.Count > 0 && listPath.Count == obj.Count)
            {
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    var toolWindow = Singleton<ToolWindow>.Instance;
                    toolWindow.WhiteBoardCommand.Execute(null);
                    this.Activate();
                    // A new page is added only when the current page has strokes or content.
                    JudgeAddBoard();
                    // One image goes through AddResourseImg, several through InsertImageList as a
                    // single list.
                    if (listPath.Count == 1)
                    {
                        ViewModel.AddResourseImg(listPath[0], SourceCategory.Image, 0);//加载图片
                    }
                    else
                    {
                        ViewModel.InsertImageList(listPath, SourceCategory.Image);//加载多图
                    }

                }));
            }
            // The queued lambda reads listPath, not obj, so clearing the caller's list here does
            // not affect the insertion.
            obj.Clear();
        }

        private string Saveimage(byte[] bytes)
        {
            var rootpath = Course.Instance.RootPath + @"\Resources";
            // Creates the Resources folder under the course root on first use.
            if (!Directory.Exists(rootpath))
            {
                Directory.CreateDirectory(rootpath);
            }
            // The file name is built by Utils.GetTickFilePath from the prefix and the .jpg
            // extension.
            string savePath = Utils.GetTickFilePath(rootpath, "MobilePalatform_", ".jpg");
            try
            {
                File.WriteAllBytes(savePath, bytes);
            }
            catch (Exception exe)
            {
                // A write failure is only logged; the path is still returned.
                Log.Error("Saveimage():" + exe);
            }

            return savePath;
        }
        #endregion

        private async void BoardWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Making the parent an owned window keeps it above the board.
            this.parent.Owner = this;
            this.parent.Activate();

            // The condition is false only for a canceled task, which is then not awaited; if the
            // task faulted, the await throws and none of the subscriptions below are made.
            if (!App.MobileInitTask.IsCompleted || !App.MobileInitTask.IsCanceled)
                await App.MobileInitTask;
            App.MobileTerminalManager.ImageFilesReceived += MobileTerminalManager_ImageFilesReceived;
            App.MobileTerminalManager.FileReceiveExceptionOccured += MobileTerminalManager_FileReceiveExceptionOccured;
            App.MobileTerminalManager.FileReceiveProgressUpdated += MobileTerminalManager_FileReceiveProgressUpdated;
            App.MobileTerminalManager.IcPlayerImageShoted += ViewModel.OnAddResource;
        }

        private void BoardWindow_Closed(object sender, EventArgs e)
        {
            // Removes the handlers registered in the constructor; the mobile-terminal handlers
            // below mirror those added in BoardWindow_Loaded.
            GlobalEvent.Un("添加资源到白板", this.ViewModel);
            GlobalEvent.Un("添加全屏图片到白板", this.ViewModel);
            GlobalEvent.Un("添加文本框到白板", this.ViewModel);

            App.MobileTerminalManager.ImageFilesReceived -= MobileTerminalManager_ImageFilesReceived;
            App.MobileTerminalManager.FileReceiveExceptionOccured -= MobileTerminalManager_FileReceiveExceptionOccured;
            App.MobileTerminalManager.FileReceiveProgressUpdated -= MobileTerminalManager_FileReceiveProgressUpdated;
            App.MobileTerminalManager.IcPlayerImageShoted -= ViewModel.OnAddResource;
        }
        #region 进入白板

        /// <summary>
        /// 进入白板
        /// </summary>
        private void InitBoard()
        {
            if (Course.Instance.BoardList.Count == 0)  //课件没有页数
            {
                AddBoard();
                // AddBoard already increments BoardIndex; it is set explicitly to 1 so the new
                // page is current.
                Course.Instance.BoardIndex = 1;
                Course.Instance.CurrentBoard.DesingerCanvas.LastRecordIndex = -1;
                Course.Instance.CurrentBoard.DesingerCanvas.IsChanged = true;
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// 添加页
        /// </summary>
        private void AddBoard()
        {
            CourseBoard board = new CourseBoard();
            // Numbers the page after the last one: with 3 pages the new page gets "4" and
            // "page_4".
            board.ThumbnailsNumber = (Course.Instance.BoardList.Count() + 1).ToString();
            board.PageName = "page_" + board.ThumbnailsNumber;
            board.DesingerCanvas.Background = Brushes.Transparent;
            if (Course.Instance.BackgroundImagePath != null)
            {
                board.BackgroundImagePath = (Course.Instance.BackgroundImagePath);
            }
            Course.Instance.BoardList.Add(board);
            // BoardIndex is incremented by one, not set to the new page's position.
            Course.Instance.BoardIndex++;
        }

        /// <summary>
        /// 插入页
        /// </summary>
        void InsertBoard()
        {
            CourseBoard mBoard = new CourseBoard();

            // Because BoardIndex counts from 1, list index BoardIndex is the slot after the
            // current page.
            mBoard.ThumbnailsNumber = (Course.Instance.BoardIndex + 1).ToString();
            mBoard.PageName = "page_" + mBoard.ThumbnailsNumber;

            // With 5 pages and BoardIndex 2, the page goes in at list index 2 numbered "3",
            // BoardIndex becomes 3, and the loop renumbers list indices 3 to 5 as "4" to "6".
            Course.Instance.BoardList.Insert(Course.Instance.BoardIndex, mBoard);
            Course.Instance.BoardIndex++;

            if (Course.Instance.BoardIndex < Course.Instance.BoardList.Count())
            {
                for (int i = Course.Instance.BoardIndex; i < Course.Instance.BoardList.Count(); i++)
                {
                    Course.Instance.BoardList[i].ThumbnailsNumber = (i + 1).ToString();
                    Course.Instance.BoardList[i].PageName = "page_" + Course.Instance.BoardList[i].ThumbnailsNumber;
                }
            }

        }

        #endregion

        #region PagePre  上/下 一页

        /// <summary>
        /// 上一页
        /// </summary>
        public void PagePre()
        {
            // Keeps BoardIndex at 1 or more.
            if (Course.Instance.BoardIndex > 1)
            {
                Course.Instance.BoardIndex--;
            }
        }
        /// <summary>
        /// 下一页
        /// </summary>
        public void PageNext()
        {
            // On the last page, a new page is added only when the current one has content or
            // dc.inkcanvas holds strokes; otherwise the index advances.
            if (Course.Instance.BoardIndex == Course.Instance.BoardCount)
            {
                if (!Course.Instance.CurrentBoard.IsEmpty() || dc.inkcanvas.Strokes.Count > 0)
                {
                    AddBoard();
                }
            }
            else
            {
                Course.Instance.BoardIndex++;
            }
        }
        #endregion

        #region 操作步骤

        /// <summary>
        /// 判断是否添加页
        /// </summary>
        /// <returns></returns>
        public bool IsCanvasChanged()
        {
            // False only when there are no strokes and the current page is empty.
            bool result = true;
            if (!dc.inkcanvas.Strokes.Any())
            {
                if (Course.Instance.CurrentBoard.IsEmpty())
                {
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// 添加页 时使用
        /// </summary>
        public void JudgeAddBoard()
        {
            if (IsCanvasChanged())
            {
                AddBoard();
            }
        }

        #endregion

        /// <summary>
        /// 双击资源时打开
        /// </summary>
        public void DesingerCanvas_OnImageDouleClick()
        {
            // Only a single selected item is opened; multiple or no selection does nothing.
            if (Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.CurrentSelection.Count != 1)
            {
                return;
            }
            DesignerItem designer = Course.Instance.CurrentBoard.DesingerCanvas.SelectionService.CurrentSelection.FirstOrDefault() as DesignerItem;

            if (designer == null)
            {
                return;
            }
            switch (designer.ChildTypeExtend)
            {
                case DesignerItemType.Board_Terminal:
                    {
                        var resource = designer.Content as ResourceDisplay;
                        if (resource != null)
                        {
                            var model = resource.DataContext as FileModel;
                            // Nothing opens while the file model is missing or still downloading.
                            if (model == null || model.IsDownloading)
                            {
                                return;
                            }

                            if (resource != null && IsOpenableResource(resource.mPath))
                            {
                                OpenFile(resource.mPath);
                            }
                        }
                        break;
                    }
                case DesignerItemType.Image:
                    {
                        var otherSource = designer.Content as OtherSourceDisplay;
                        if (otherSource != null)
                        {
                            var filePath = otherSource.mPath;
                            if (IsOpenableResource(filePath))
                            {
                                OpenFile(filePath);
                            }
                        }

                        break;
                    }

                case DesignerItemType.HyperLink:
                    {
                        var urlDisplay = designer.Content as UrlDisplayer;

                        if (urlDisplay != null)
                        {
                            // Bare addresses are turned into absolute http or https URLs; anything
                            // else gives null and nothing opens.
                            string webUrl = GetWebUrl(urlDisplay.Url);
                            if (webUrl != null)
                            {
                                OpenFile(webUrl);
                            }
                        }
                        break;
                    }
                default:
                    break;
            }
        }

        private static bool IsOpenableResource(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }
            string extension = Path.GetExtension(path);
            // Checks the extension without its dot, lowercased, in the same form
            // FileRecevieComplete passes: "C:\a\Lesson.PPTX" gives "pptx"; a path with no
            // extension gives false.
            return !string.IsNullOrEmpty(extension) && GlobalMethod.IsValidResouce(extension.TrimStart('.').ToLower());
        }

        private static string GetWebUrl(string url)
        {
            if (string.IsNullOrWhiteSpace(url))
            {
                return null;
            }
            url = url.Trim();
            Uri uri;
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                Uri.TryCreate("http://" + url, UriKind.Absolute, out uri);
            }
            if (uri != null && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return uri.AbsoluteUri;
            }
            return null;
        }
    }
}
