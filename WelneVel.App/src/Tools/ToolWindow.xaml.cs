/*
 * Floating toolbar window that switches the app between a whiteboard window, desktop annotation,
 * PPT slideshow and PDF modes, and drives recording, screenshots, camera images and resource
 * panels. The window is its own DataContext, so the XAML binds the ICommand properties here and
 * reads state through Model, the shared ToolViewModel. Commands change three kinds of state
 * together: Model flags (Type, IsDesk, IsDrawing, IsHide), the editing mode on
 * PageManager.Course.Instance, and external services such as PPTMonitor, PDFService and
 * RecorderService. Named GlobalEvent messages subscribed in InitTool and PenManager events
 * subscribed in the constructor let other parts of the app steer the toolbar; ToolWindow_Closing
 * removes them. Screenshots and camera images are saved as JPEG files under the course root path
 * and handed to the whiteboard through GlobalEvent messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Windows.Media;
using WelneVel.App.Common;
using WelneVel.App.Controls.Drawing;
using WelneVel.App.Modules.Camera;
using WelneVel.App.Modules.Edit.View;
using WelneVel.App.Modules.PDF;
using WelneVel.App.Modules.PPT;
using WelneVel.App.Modules.Record;
using WelneVel.App.Modules.User;
using WelneVel.App.Tools.Controls.Resource;
using WelneVel.App.WhiteBoard;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;
using TELNERIO.Device.Pen;
using TELNERIO.Device.Pen.Impl;
using WelneVel.DrawingBoard.Core.PageManager;
using PageManager = WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.App.Controls;
using System.Drawing;
using Newtonsoft.Json.Linq;

namespace WelneVel.App.Tools
{
    /// <summary>
    /// ToolWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ToolWindow : Window
    {
        /// <summary>
        /// Window handle of the whiteboard as an int, or -1 when no whiteboard exists yet;
        /// OnWhiteBoard passes it to App.SetHwnd. WindowInteropHelper.Handle is zero until the
        /// window's native handle has been created, which is one reason ToolWindow_Loaded shows and
        /// hides the board once.
        /// </summary>
        public int BoardHwnd
        {
            get
            {
                if (whiteboard == null)
                    return -1;
                return new WindowInteropHelper(whiteboard).Handle.ToInt32();
            }
        }
        /// <summary>
        /// TaskScheduler bound to this window's UI synchronization context, so tasks queued on it
        /// run on the dispatcher thread.
        /// </summary>
        public TaskScheduler Scheduler { get; private set; }

        /// <summary>
        /// Created lazily by ShowWhiteBoard, OnWhiteBoard or ToolWindow_Loaded, whichever runs
        /// first, and kept for the window's lifetime; most callers test it for null before use.
        /// </summary>
        public BoardWindow whiteboard;

        private ToolViewModel _model;
        /// <summary>
        /// Assigning the same instance again is ignored; the setter raises no change notification,
        /// so bindings read Model once after the constructor sets it.
        /// </summary>
        public ToolViewModel Model
        {
            get { return _model; }
            set
            {
                if (_model == value)
                    return;
                _model = value;
            }
        }

        public ToolWindow()
        {
            InitializeComponent();

            // FromCurrentSynchronizationContext throws InvalidOperationException when no
            // synchronization context is current, so the capture runs through the window's
            // dispatcher to bind the scheduler to its WPF context.
            Scheduler = this.Dispatcher.Invoke(()=> TaskScheduler.FromCurrentSynchronizationContext());
            //初始化命令
            OpenToolCommand = new DelegateCommand(OnOpenTool);
            HideCommand = new DelegateCommand(OnHide);
            RecordCommand = new DelegateCommand(OnRecord);
            StopRecordCommand = new DelegateCommand(OnStopRecord);
            PagePreCommand = new DelegateCommand(OnPagePre);
            PageNextCommand = new DelegateCommand(OnPageNext);
            PenCommand = new DelegateCommand(OnPen);
            ArrowCommand = new DelegateCommand(OnArrow);
            EraserCommand = new DelegateCommand(OnEraser);
            ShapeCommand = new DelegateCommand(OnShape);
            ResourceCommand = new DelegateCommand(OnResource);
            TextCommand = new DelegateCommand(OnText);
            ShotCommand = new DelegateCommand(OnShot);
            BackgroundCommand = new DelegateCommand(OnBackground);
            MaterialCommand = new DelegateCommand(OnMaterial);
            PhoneCommand = new DelegateCommand(OnPhone);
            CaptureCommand = new DelegateCommand(OnCapture);
            WhiteBoardCommand = new DelegateCommand(OnWhiteBoard);
            PPTCommand = new DelegateCommand(OnPPT);
            ExamCommand = new DelegateCommand(OnExam);
            DeskCommand = new DelegateCommand(OnDesk);
            PPTHideCommand = new DelegateCommand(OnPPTHide);
            // The PPT and PDF bars reuse OnRecord, OnStopRecord and OnCapture, so recording and
            // the camera behave the same from all three toolbars.
            PPTRecordCommand = new DelegateCommand(OnRecord);
            PPTStopRecordCommand = new DelegateCommand(OnStopRecord);
            PPTPagePreCommand = new DelegateCommand(OnPPTPagePre);
            PPTPageNextCommand = new DelegateCommand(OnPPTPageNext);
            PPTPenCommand = new DelegateCommand(OnPPTPen);
            PPTArrowCommand = new DelegateCommand(OnPPTArrow);
            PPTEraserCommand = new DelegateCommand(OnPPTEraser);
            PPTCaptureCommand = new DelegateCommand(OnCapture);
            PPTWhiteBoardCommand = new DelegateCommand(OnPPTWhiteBoard);
            PPTDeskCommand = new DelegateCommand(OnPPTDesk);
            PDFHideCommand = new DelegateCommand(OnPDFHide);
            PDFRecordCommand = new DelegateCommand(OnRecord);
            PDFStopRecordCommand = new DelegateCommand(OnStopRecord);
            PDFPrintCommand = new DelegateCommand(OnPDFPrint);
            PDFExportCommand = new DelegateCommand(OnPDFExport);
            PDFPenCommand = new DelegateCommand(OnPDFPen);
            PDFEraserCommand = new DelegateCommand(OnPDFEraser);
            PDFCaptureCommand = new DelegateCommand(OnCapture);
            PDFWhiteBoardCommand = new DelegateCommand(OnPDFWhiteBoard);
            PDFDeskCommand = new DelegateCommand(OnPDFDesk);

            //初始化ViewModel
            this.Model = ToolViewModel.Instance;
            // Binding to the window itself lets XAML reach the commands directly and view-model
            // state through the Model property path.
            this.DataContext = this;

            // Registers the GlobalEvent handlers; every name registered there must be removed by
            // the matching GlobalEvent.Un call in ToolWindow_Closing.
            InitTool();

            this.Loaded += ToolWindow_Loaded;
            this.Closing += ToolWindow_Closing;
            // PenManager is a singleton; removing each handler before adding it keeps this
            // instance to at most one subscription per event.
            PenManager.Instance.Connected -= PenManagerInstance_Connected;
            PenManager.Instance.Connected += PenManagerInstance_Connected;
            PenManager.Instance.Disconnected -= PenManagerInstance_Disconnected;
            PenManager.Instance.Disconnected += PenManagerInstance_Disconnected;
            PenManager.Instance.PowerChanged -= PenManagerInstance_PowerChanged;
            PenManager.Instance.PowerChanged += PenManagerInstance_PowerChanged;

            // Starts from the connection state; an N2Impl pen then overrides it from its power
            // reading, where 20 or more gives Working and, for example, 15 gives Low, the same
            // threshold the PowerChanged handler uses.
            Model.PenStatus = PenManager.Instance.IsConnected ? (int)PenStatus.Working : (int)PenStatus.NotConnected;
            if (PenManager.Instance.CurrentPen is N2Impl)
            {
                var power = N2Impl.GetPenPower();
                Model.PenStatus = power >= 20 ? (int)PenStatus.Working : (int)PenStatus.Low;
            }
        }

        /// <summary>
        /// Undoes what the constructor, InitTool and ToolWindow_Loaded set up; it also runs when
        /// OnStopRecord calls Close, before the whiteboard is closed.
        /// </summary>
        private void ToolWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            GlobalEvent.Un("摄像头全屏", this);
            GlobalEvent.Un("摄像头退出全屏", this);
            GlobalEvent.Un("停止录制", this);
            GlobalEvent.Un("PPT开始放映", this);
            GlobalEvent.Un("PPT退出放映", this);
            GlobalEvent.Un("导入摄像头图片", this);
            GlobalEvent.Un("PDF全屏", this);
            // This subscription is removed with Material.ViewModel as the owner rather than this
            // window.
            GlobalEvent.Un("添加高拍仪素材",Material.ViewModel);
            GlobalEvent.Un("倒计时隐藏工具栏", this);
            GlobalEvent.Un("WinD切换桌面", this);
            GlobalEvent.Un("关闭资源窗口", this);
            // 释放资源
            ToolViewModel.Dispose();
            // Pairs with KeyboardMonitor.Instance.Register in ToolWindow_Loaded.
            KeyboardMonitor.Instance.UnRegister();
            PenManager.Instance.Connected -= PenManagerInstance_Connected;
            PenManager.Instance.Disconnected -= PenManagerInstance_Disconnected;
            PenManager.Instance.PowerChanged -= PenManagerInstance_PowerChanged;

        }

        //隐藏开窗按钮，其他直接隐藏
        public ICommand OpenToolCommand { get; private set; }
        /// <summary>
        /// OpenToolCommand and HideCommand only flip Model.IsHide; the XAML decides from it which
        /// of the full toolbar or the minimized button is visible.
        /// </summary>
        private void OnOpenTool()
        {
            Model.IsHide = false;
        }
        public ICommand HideCommand { get; private set; }
        private void OnHide()
        {
            Model.IsHide = true;
        }
        public ICommand RecordCommand { get; private set; }
        /// <summary>
        /// Three-state toggle on the recorder: Stopped opens ConfigWindow instead of starting
        /// directly, Recording pauses, Paused continues; any other state does nothing.
        /// </summary>
        private void OnRecord()
        {
            if (RecorderService.Instance.RecordState == RecordState.Stopped)
            {//开始录制
                Singleton<ConfigWindow>.Show();
            }
            else if (RecorderService.Instance.RecordState == RecordState.Recording)
            {//暂停录制
                RecorderService.Pause();
            }
            else if (RecorderService.Instance.RecordState == RecordState.Paused)
            {
                //继续录制
                RecorderService.Continue();
            }
        }
        public ICommand StopRecordCommand { get; private set; }
        /// <summary>
        /// Ends the whole session, and is also reached through the "停止录制" GlobalEvent. It hides the
        /// toolbar, cancels pending resource downloads, then either stops an active recording and
        /// opens EditorWindow, or, with nothing recording, closes ConfigWindow and returns to
        /// EditorWindow or the main window. Afterwards it closes the camera, this window, the
        /// whiteboard, the PPT slideshow and the PDF window, and restores the system cursor.
        /// </summary>
        private void OnStopRecord()
        {
            Hide();

            // 取消下载中的资源
            if (Singleton<ToolWindow>.Instance.MyContainerPanel.myResource != null)
                (Singleton<ToolWindow>.Instance.MyContainerPanel.myResource.DataContext as MyResourceVM).CancelAllDownload();
            // Each resource panel is created only once it is first shown, so each is checked for
            // null and its view model cast to the concrete type before cancelling.
            if (Singleton<ToolWindow>.Instance.MyContainerPanel.boutiqueResource != null)
                (Singleton<ToolWindow>.Instance.MyContainerPanel.boutiqueResource.DataContext as BoutiqueResourceVM).CancelAllDownload();
            if (Singleton<ToolWindow>.Instance.MyContainerPanel.eduCloudResource != null)
                (Singleton<ToolWindow>.Instance.MyContainerPanel.eduCloudResource.DataContext as EduCloudResourceVM).CancelAllDownload();

            if (RecorderService.Instance.IsRecording)
            {
                RecorderService.Stop();  //结束当前录制
                GlobalEvent.FireEvent("结束录制");

                // The editor is opened only when a recording was actually stopped, so it has the
                // finished recording to work on.
                Singleton<EditorWindow>.Show(); //打开剪辑窗口
                Singleton<EditorWindow>.Instance.Activate();

            }
            else
            {
                if (Singleton<ConfigWindow>.HasInstance)
                {
                    Singleton<ConfigWindow>.Instance.Close();
                }
                if (Singleton<EditorWindow>.HasInstance)
                {
                    Singleton<EditorWindow>.Instance.WindowState = WindowState.Normal;
                    Singleton<EditorWindow>.Instance.Activate();
                }
                else if (Singleton<MainWindow>.HasInstance)
                {
                    GlobalEvent.FireEvent("打开主窗口");
                }
            }

            if (Singleton<CameraWindow>.HasInstance)
            {
                Singleton<CameraWindow>.Instance.Close();
            }

            // Close runs ToolWindow_Closing first, which unregisters all events before the
            // whiteboard and the PPT and PDF services are shut down.
            Close();//关闭工具条窗口
            whiteboard.Close();

            PPTMonitor.Exit();
            PDFService.Default.ClosePDFWindow();

            SystemUtils.ResetSystemMouseStyle();
            // Resetting the flag makes the next OnResource choose the default tab again.
            App.IsFirstTimeOpenResource = true;
        }
        public ICommand PagePreCommand { get; private set; }
        /// <summary>
        /// In desk mode pages are entries of Model.StrokeList addressed by the 1-based
        /// Model.BoardIndex, and paging works only while annotating, not in mouse mode. Outside
        /// desk mode the whiteboard window does its own paging.
        /// </summary>
        private void OnPagePre()
        {
            if (Model.IsDesk)
            {
                if (PageManager.Course.Instance.EditingModeType != EditingModeType.MouseEditing)
                {
                    if (Model.BoardIndex > 1)
                        Model.BoardIndex--;
                }
            }
            else
            {
                if (whiteboard != null)
                {
                    whiteboard.PagePre();
                }
            }
        }
        public ICommand PageNextCommand { get; private set; }
        private void OnPageNext()
        {
            if (Model.IsDesk)
            {
                if (PageManager.Course.Instance.EditingModeType != EditingModeType.MouseEditing)
                {
                    // At the last page, for example BoardIndex 3 with three entries in StrokeList,
                    // a fourth empty page is appended only if the current canvas has strokes, so
                    // pressing next on a blank last page does nothing.
                    if (Model.BoardIndex == Model.StrokeList.Count)
                    {
                        if (mc.inkcanvas.Strokes.Count > 0)
                        {
                            Model.StrokeList.Add(new StrokeCollection());
                            Model.BoardIndex++;
                        }
                    }
                    else
                    {
                        Model.BoardIndex++;
                    }
                }
            }
            else
            {
                if (whiteboard != null)
                {
                    whiteboard.PageNext();
                }
            }
        }
        public ICommand PenCommand { get; private set; }
        /// <summary>
        /// Selects pen editing in both desk and whiteboard modes; a second press while the pen is
        /// already active opens the pen settings popup instead. When desk mode leaves mouse mode
        /// and the canvas already has strokes, an empty StrokeCollection is inserted at BoardIndex,
        /// just after the current 1-based page, and the index moves onto it, so the new annotation
        /// starts on a blank page.
        /// </summary>
        private void OnPen()
        {
            if (Model.IsDesk)
            {
                if (PageManager.Course.Instance.EditingModeType == EditingModeType.MouseEditing)
                {
                    layoutGrid.Opacity = 0;
                    if (mc.inkcanvas.Strokes.Count > 0)
                    {
                        Model.StrokeList.Insert(Model.BoardIndex, new StrokeCollection());
                        Model.BoardIndex++;
                    }
                    layoutGrid.Opacity = 1;
                }
                // Desk mode tracks drawing on Model.IsDrawing; the whiteboard path uses
                // Course.IsDrawing and IsHitTest instead.
                Model.IsDrawing = true;
            }
            else
            {
                PageManager.Course.Instance.IsDrawing = true;
                PageManager.Course.Instance.IsHitTest = true;
            }
            if (PageManager.Course.Instance.EditingModeType != EditingModeType.PenEditing)
            {
                PageManager.Course.Instance.EditingModeType = EditingModeType.PenEditing;
            }
            else
            {
                if (!PenPanel.IsOpen)
                {
                    PenPanel.IsOpen = true;
                }
            }
        }
        public ICommand ArrowCommand { get; private set; }
        /// <summary>
        /// Switches to mouse mode, turning drawing and hit testing off; a second press while
        /// already in mouse mode opens the arrow popup.
        /// </summary>
        private void OnArrow()
        {
            if (Model.IsDesk)
            {
                Model.IsDrawing = false;
            }
            else
            {
                PageManager.Course.Instance.IsDrawing = false;
                PageManager.Course.Instance.IsHitTest = false;
            }
            if (PageManager.Course.Instance.EditingModeType != EditingModeType.MouseEditing)
            {
                PageManager.Course.Instance.EditingModeType = EditingModeType.MouseEditing;
            }
            else
            {
                if (!ArrowPanel.IsOpen)
                {
                    ArrowPanel.IsOpen = true;
                }
            }
        }
        public ICommand EraserCommand { get; private set; }
        /// <summary>
        /// Same pattern as OnPen for the eraser: the first press selects eraser editing, a repeated
        /// press opens the eraser popup, and no page is inserted.
        /// </summary>
        private void OnEraser()
        {
            if (Model.IsDesk)
            {
                Model.IsDrawing = true;
            }
            else
            {
                PageManager.Course.Instance.IsDrawing = true;
                PageManager.Course.Instance.IsHitTest = true;
            }
            if (PageManager.Course.Instance.EditingModeType != EditingModeType.EraserEditing)
            {
                PageManager.Course.Instance.EditingModeType = EditingModeType.EraserEditing;
            }
            else
            {
                if (!EraserPanel.IsOpen)
                {
                    EraserPanel.IsOpen = true;
                }
            }
        }
        public ICommand ShapeCommand { get; private set; }
        /// <summary>
        /// ShowWhiteBoard brings up the board in mouse mode before the popup opens, so the shape
        /// panel always acts on the whiteboard, even when invoked from desk mode.
        /// </summary>
        private void OnShape()
        {
            ShowWhiteBoard();
            if (!ShapePanel.IsOpen)
            {
                ShapePanel.IsOpen = true;
            }
        }
        public ICommand ResourceCommand { get; private set; }
        /// <summary>
        /// When logged out the cloud tab is forced on every opening; when logged in, only the first
        /// opening after startup or after OnStopRecord selects MyResource, and later openings keep
        /// whatever tab was last used. Exceptions are logged and tracked but not rethrown, so a
        /// failure only leaves the panel closed.
        /// </summary>
        private void OnResource()
        {
            try
            {
                ShowWhiteBoard();
                MyContainerPanel.IsLogin = WelneVel.App.Modules.User.UserService.Instance.IsLogin;
                if (!UserService.Instance.IsLogin)
                {
                    MyContainerPanel.TabType = ResourceTabType.CloudResource;
                }
                else if (App.IsFirstTimeOpenResource)
                {
                    MyContainerPanel.TabType = UserService.Instance.IsLogin ? ResourceTabType.MyResource : ResourceTabType.CloudResource;
                    App.IsFirstTimeOpenResource = false;
                }
                if (!ResourcePanel.IsOpen)
                {
                    ResourcePanel.IsOpen = true;
                }
            }
            catch (Exception e)
            {
                Log.Error(e.ToString());
                AppCenter.TrackException(e, "已捕获的异常");
            }
        }
        public ICommand TextCommand { get; private set; }
        /// <summary>
        /// Fires "添加文本框到白板" with an empty string, and the whiteboard adds an empty text box.
        /// </summary>
        private void OnText()
        {
            ShowWhiteBoard();
            AddResourceText();
        }
        public ICommand ShotCommand { get; private set; }
        /// <summary>
        /// Both windows are hidden and the 100 ms delay gives them time to leave the screen before
        /// ScreenShotWindow captures it. ShowDialog blocks until the selection ends, and
        /// OnShotedPicture saves the picked area. Afterwards ShowWhiteBoard always reopens the
        /// board in mouse mode, even if the shot started from desk mode.
        /// </summary>
        private async void OnShot()
        {
            Hide();
            if (whiteboard != null)
                whiteboard.Hide();

            await Task.Delay(100);     

            ScreenShotWindow win = new ScreenShotWindow();
            win.Shoted += OnShotedPicture;
            win.ShowDialog();
            win.Shoted -= OnShotedPicture;
            Show();
            ShowWhiteBoard();
        }

        public ICommand BackgroundCommand { get; private set; }
        private void OnBackground()
        {
            ShowWhiteBoard();
            if (!BackgroundPanel.IsOpen)
            {
                BackgroundPanel.IsOpen = true;
            }
        }

        public ICommand MaterialCommand { get; private set; }
        private void OnMaterial()
        {
            ShowWhiteBoard();
            if (!MaterialPanel.IsOpen)
            {
                MaterialPanel.IsOpen = true;
            }
        }

        public ICommand PhoneCommand { get; private set; }
        private void OnPhone()
        {
            // The phone connection window is modal, so the toolbar is blocked until it is closed.
            App.MobileTerminalManager.GetConnectWindow().ShowDialog();
        }

        public ICommand CaptureCommand { get; private set; }
        private void OnCapture()
        {
            Singleton<CameraWindow>.Show();
        }

        public ICommand WhiteBoardCommand { get; private set; }
        /// <summary>
        /// Unlike ShowWhiteBoard, this entry point leaves the board ready to draw: pen mode with
        /// drawing and hit testing on. After a short delay the board handle is passed to
        /// App.SetHwnd; OnDesk and OnExam pass 0 instead.
        /// </summary>
        private async void OnWhiteBoard()
        {
            if (whiteboard == null)
                whiteboard = new BoardWindow(this);
            whiteboard.Show();
            Model.Type = GlobalConstantCU.ToolType.PaintBoard;
            Model.IsDesk = false;
            Model.IsDrawing = false;
            PageManager.Course.Instance.IsDrawing = true;
            PageManager.Course.Instance.IsHitTest = true;
            PageManager.Course.Instance.EditingModeType = EditingModeType.PenEditing;
            await Task.Delay(100);
            App.SetHwnd(BoardHwnd);
        }
        public ICommand PPTCommand { get; private set; }
        /// <summary>
        /// When a slideshow is already running this only switches to it in desk mouse mode without
        /// asking for a file. Otherwise it picks one .ppt or .pptx file; cancelling the dialog
        /// changes nothing, and desk annotation is left through OnArrow before the slideshow
        /// starts. This path does not set Model.Type; OnPPTFullScreen sets it when the "PPT开始放映"
        /// event arrives, and failures to open are only logged as warnings.
        /// </summary>
        private async void OnPPT()
        {
            if (PPTMonitor.Instance.HasFullScreen)
            {
                // 已有PPT在放映，直接切换到PPT窗口
                if (whiteboard != null)
                    whiteboard.Hide();
                Model.IsDesk = true;
                Model.IsDrawing = false;
                PageManager.Course.Instance.EditingModeType = EditingModeType.MouseEditing;
                PPTMonitor.Maximize();
                Model.Type = GlobalConstantCU.ToolType.PPT;
                return;
            }
            // 显示选择文件对话框
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.Multiselect = false;
            dlg.FileName = "";
            dlg.DefaultExt = ".*";
            dlg.Filter = "PowerPoint文件|*.ppt;*.pptx";
            if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                return;
            // 如果当前是批注模式，而且还在运行中，直接退出批注模式
            if (Model.IsDesk && Model.IsDrawing)
                this.OnArrow();

            try
            {
                await PPTMonitor.OpenPPTAndPlayAsync(dlg.FileName);

            }
            catch (Exception ex)
            {
                Log.Warning("打开PPT文件 " + dlg.FileName + " 失败：" + ex.Message);
            }
        }
        public ICommand ExamCommand { get; private set; }
        /// <summary>
        /// A file dialog is shown only when no PDF window exists; otherwise filePath stays null and
        /// ImportAsync is called with null. The finally block clears the mask on every exit,
        /// including the early return when the dialog is cancelled, and both a false result and an
        /// exception report "导入失败".
        /// </summary>
        private async void OnExam()
        {
            try
            {
                string filePath = null;
                if (PDFService.Default.PDFWindow == null)
                {
                    App.SetHwnd(0);
                    var dlg = new System.Windows.Forms.OpenFileDialog { Title = "导入试卷 - 微课通", Filter = "试卷文件(*.pdf)|*.pdf" };
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                        return;
                    Model.MaskText = "正在导入试卷，请稍候…";
                    filePath = dlg.FileName;
                }
                // 如果当前是批注模式，而且还在运行中，直接退出批注模式
                if (Model.IsDesk && Model.IsDrawing)
                    this.OnArrow();
                if (!await PDFService.Default.ImportAsync(filePath))
                    MessageNotifier.Error("导入失败");
            }
            catch (Exception ex)
            {
                Log.Error("PDF导入失败：" + ex.ToString());
                MessageNotifier.Error("导入失败");
            }
            finally
            {
                Model.MaskText = null;
            }
        }
        public ICommand DeskCommand { get; private set; }
        /// <summary>
        /// Shows the bare desktop: the foreground handle is cleared, the PPT slideshow is
        /// minimized, the PDF window is hidden, and HideWhiteBoard switches the model to desk mode.
        /// It is also the handler for the "WinD切换桌面" GlobalEvent.
        /// </summary>
        private void OnDesk()
        {
            App.SetHwnd(0);
            PPTMonitor.Minimize();
            PDFService.Default.HidePDFWindow();
            HideWhiteBoard();
            Model.Type = GlobalConstantCU.ToolType.Desk;
        }

        public ICommand PPTHideCommand { get; private set; }
        private void OnPPTHide()
        {
            Model.IsHide = true;
        }
        public ICommand PPTRecordCommand { get; private set; }
        public ICommand PPTStopRecordCommand { get; private set; }
        public ICommand PPTPagePreCommand { get; private set; }
        private void OnPPTPagePre()
        {
            PPTMonitor.TurnPrevious();
        }
        public ICommand PPTPageNextCommand { get; private set; }
        private void OnPPTPageNext()
        {
            PPTMonitor.TurnNext();
        }
        public ICommand PPTPenCommand { get; private set; }
        private async void OnPPTPen()
        {
            PPTMonitor.TurnPen();
            await Task.Delay(100);
        }
        public ICommand PPTArrowCommand { get; private set; }
        private void OnPPTArrow()
        {
            PPTMonitor.TurnMouse();
        }
        public ICommand PPTEraserCommand { get; private set; }
        private void OnPPTEraser()
        {
            PPTMonitor.TurnEraser();
        }
        public ICommand PPTCaptureCommand { get; private set; }
        public ICommand PPTWhiteBoardCommand { get; private set; }
        private void OnPPTWhiteBoard()
        {
            // OnWhiteBoard leaves Type PPT for PaintBoard, so the side toolbar returns; the bottom
            // PPT bar is only visible while Type is PPT.
            OnWhiteBoard();
        }
        public ICommand PPTDeskCommand { get; private set; }
        /// <summary>
        /// OnDesk also minimizes the slideshow and sets Type to Desk, so this bar's desk button
        /// ends in the same state as the main toolbar's.
        /// </summary>
        private void OnPPTDesk()
        {
            PPTMonitor.Minimize();
            OnDesk();
            Model.Type = GlobalConstantCU.ToolType.Desk;
        }

        public ICommand PDFHideCommand { get; private set; }
        private void OnPDFHide()
        {
            Model.IsHide = true;
        }

        public ICommand PDFRecordCommand { get; private set; }
        public ICommand PDFStopRecordCommand { get; private set; }

        public ICommand PDFPrintCommand { get; private set; }
        /// <summary>
        /// Printing needs a PDF reader path from PDFService; without one it shows a notice and
        /// stops. The dialog's bool result selects the print option passed to PrintPDFAsync, and
        /// IsCancel is checked first, so b.Value is read only after a confirmed choice.
        /// </summary>
        private async void OnPDFPrint()
        {
            if (string.IsNullOrEmpty(PDFService.GetAdobeReaderPath()))
            {
                MessageNotifier.Info("未安装Adobe Reader，请安装后重试");
                return;
            }
            var dlg = new PrintSelectWindow();
            var b = dlg.ShowDialog();
            if (dlg.IsCancel) return;
            Model.MaskText = "正在转换PDF，请稍候...";
            await PDFService.Default.PrintPDFAsync(b.Value);
            Model.MaskText = null;
        }

        public ICommand PDFExportCommand { get; private set; }
        /// <summary>
        /// The suggested file name is built from the open PDF plus a precision tag: for
        /// "lesson.pdf" with the high option (b.Value true) it is "lesson_带点阵(高精度)", and with false
        /// it is "lesson_带点阵(低精度)". Cancelling either dialog returns before the mask is shown.
        /// </summary>
        private async void OnPDFExport()
        {
            var dlg = new ExportSelectWindow();
            var b = dlg.ShowDialog();
            if (dlg.IsCancel) return;

            var dlg2 = new System.Windows.Forms.SaveFileDialog();
            dlg2.FileName = Path.GetFileNameWithoutExtension(PDFService.Default.PDFPath)
                + "_带点阵(" + (b.Value ? "高" : "低") + "精度)";
            dlg2.DefaultExt = ".pdf";
            dlg2.Filter = "PDF文件|*.pdf";
            if (dlg2.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
            Model.MaskText = "正在导出，请稍候...";
            await PDFService.Default.ExportPDFAsync(dlg2.FileName, b.Value);
            Model.MaskText = null;
        }

        public ICommand PDFPenCommand { get; private set; }
        /// <summary>
        /// The PDF pen and eraser buttons only fire GlobalEvent messages and change no state in
        /// this window.
        /// </summary>
        private void OnPDFPen()
        {
            GlobalEvent.FireEvent("PDF切换鼠标");
        }

        public ICommand PDFEraserCommand { get; private set; }
        private void OnPDFEraser()
        {
            GlobalEvent.FireEvent("PDF切换橡皮擦");
        }

        public ICommand PDFCaptureCommand { get; private set; }

        public ICommand PDFWhiteBoardCommand { get; private set; }
        /// <summary>
        /// The PDF window is hidden before OnWhiteBoard, so the board is not layered with the PDF
        /// view.
        /// </summary>
        private void OnPDFWhiteBoard()
        {
            PDFService.Default.HidePDFWindow();
            OnWhiteBoard();
        }

        public ICommand PDFDeskCommand { get; private set; }
        private void OnPDFDesk()
        {
            PDFService.Default.HidePDFWindow();
            OnDesk();
            Model.Type = GlobalConstantCU.ToolType.Desk;
        }

        /// <summary>
        /// Every name registered here must be removed in ToolWindow_Closing under the same name;
        /// the typed overloads deliver the event argument (bool, Bitmap) to the handler.
        /// </summary>
        private void InitTool()
        {
            //进入摄像头的全屏模式
            GlobalEvent.On("摄像头全屏", OnCameraFullScreen);
            //退出摄像头的全屏模式
            GlobalEvent.On("摄像头退出全屏", OnCameraExitFullScreen);
            //停止录制
            GlobalEvent.On("停止录制", OnStopRecord);

            GlobalEvent.On("PPT开始放映", OnPPTFullScreen);
            GlobalEvent.On<bool>("PPT退出放映", OnPPTExitFullScreen);
            //摄像头成功生成图片
            GlobalEvent.On<System.Drawing.Bitmap>("导入摄像头图片", OnCameraImportImage);

            GlobalEvent.On("PDF全屏", OnPDFFullScreen);

            //虚拟倒计时,使工具栏隐藏
            GlobalEvent.On<bool>("倒计时隐藏工具栏", OnSetHide);

            // 在开启WinD的时候，点击桌面隐藏点阵工具条
            GlobalEvent.On("WinD切换桌面", OnDesk);

            GlobalEvent.On("关闭资源窗口", OnCloseResource);
        }

        /// <summary>
        /// Handler for "关闭资源窗口": closes the resource popup from outside the toolbar.
        /// </summary>
        private void OnCloseResource()
        {
            ResourcePanel.IsOpen = false;
        }

        /// <summary>
        /// Driven by the "倒计时隐藏工具栏" event: true hides this window, false shows it again.
        /// </summary>
        private void OnSetHide(bool hide)
        {
            if (hide)
            {
                Hide();
            }
            else
            {
                Show();
            }
        }

        //白板显示
        private void ShowWhiteBoard()
        {
            if (whiteboard == null)
                whiteboard = new BoardWindow(this);
            whiteboard.Show();
            Model.Type = GlobalConstantCU.ToolType.PaintBoard;
            Model.IsDesk = false;
            Model.IsDrawing = false;
            PageManager.Course.Instance.EditingModeType = EditingModeType.MouseEditing;
            PageManager.Course.Instance.IsDrawing = false;
            PageManager.Course.Instance.IsHitTest = false;
        }
        //白板隐藏
        private void HideWhiteBoard()
        {
            if (whiteboard != null)
                whiteboard.Hide();
            Model.IsDesk = true;
            Model.IsDrawing = false;
        }

        /// <summary>
        /// Handler for "PDF全屏": hides the board and shows the PDF toolbar in mouse mode.
        /// </summary>
        private void OnPDFFullScreen()
        {
            HideWhiteBoard();
            Model.Type = GlobalConstantCU.ToolType.PDF;
            Model.IsDrawing = false;
            PageManager.Course.Instance.EditingModeType = EditingModeType.MouseEditing;
        }

        /// <summary>
        /// Camera images go to RootPath\WorkingPath\Resources, a different folder from the
        /// screenshots, which use RootPath\Resources. The name carries a
        /// month-day-hour-minute-second stamp, so an image taken on 3 July at 14:05:09 becomes
        /// ScreenShot_0703140509.jpg. The using block disposes the sender's bitmap after saving, so
        /// the handler takes ownership of it.
        /// </summary>
        private void OnCameraImportImage(Bitmap bmp)
        {
            var path = PageManager.Course.Instance.RootPath
                  + "\\" + PageManager.Course.Instance.WorkingPath + "\\Resources";

            if (Directory.Exists(path) == false) Directory.CreateDirectory(path);

            string imagePath = path + "\\ScreenShot_" + DateTime.Now.ToString("MMddHHmmss") + ".jpg";

            using (bmp)
            {
                bmp.Save(imagePath);
                //添加素材到工具栏
                AddResource(imagePath);
            }
            GC.Collect();
        }

        /// <summary>
        /// The update is marshalled onto this window's dispatcher, so it works even when the event
        /// is raised on another thread; the needActiveWindow argument is not read.
        /// </summary>
        private void OnPPTExitFullScreen(bool needActiveWindow)
        {
            this.Dispatcher.Invoke(() =>
            {
                //退出PPT后,隐藏工具栏还原到桌面
                Model.Type = GlobalConstantCU.ToolType.Desk;
            });
        }
        /// <summary>
        /// Handler for "PPT开始放映": shows the PPT toolbar and hides the board so it does not cover
        /// the slideshow.
        /// </summary>
        private void OnPPTFullScreen()
        {
            Model.Type = GlobalConstantCU.ToolType.PPT;
            this.Dispatcher.Invoke(() =>
            {
                if (whiteboard != null)
                {
                    whiteboard.Hide();
                }
            });
        }

        /// <summary>
        /// The camera's full-screen events hide the toolbar and show it again so it does not cover
        /// the camera view.
        /// </summary>
        private void OnCameraExitFullScreen()
        {
            this.Show();
        }


        private void OnCameraFullScreen()
        {
            this.Hide();
        }



        /// <summary>
        /// These helpers hand a file path or text to the whiteboard through named GlobalEvent
        /// messages, so this window holds no reference to the board's contents.
        /// </summary>
        private void AddResource(string resPath)
        {
            GlobalEvent.FireEvent("添加资源到白板", resPath);
        }
        private void AddResourceFullScreenImage(string imgPath)
        {
            GlobalEvent.FireEvent("添加全屏图片到白板", imgPath);
        }
        private void AddResourceText(string text = "")
        {
            GlobalEvent.FireEvent("添加文本框到白板", text);
        }

        /// <summary>
        /// Screenshot files go to RootPath\Resources with the same timestamped naming as camera
        /// images; SaveImageByTool both writes the file and adds it to the whiteboard.
        /// </summary>
        private void OnShotedPicture(ScreenShotModel model)
        {
            var path = PageManager.Course.Instance.RootPath
                + "\\Resources";

            if (Directory.Exists(path) == false) Directory.CreateDirectory(path);

            string imagePath = path + "\\ScreenShot_" + DateTime.Now.ToString("MMddHHmmss") + ".jpg";

            SaveImageByTool(model, imagePath);
            GC.Collect();
        }

        /// <summary>
        /// The full-screen variant uses SaveImage, which records the path in Model.DrawImgPath
        /// instead of adding the image as a board resource.
        /// </summary>
        private void OnShotedFullScreenPicture(ScreenShotModel model)
        {
            var path = PageManager.Course.Instance.RootPath
                  + "\\Resources";

            if (Directory.Exists(path) == false) Directory.CreateDirectory(path);

            string imagePath = path + "\\FullScreenShot_" + DateTime.Now.ToString("MMddHHmmss") + ".jpg";

            SaveImage(model, imagePath);
            GC.Collect();
        }

        /// <summary>
        /// Unlike SaveImageByTool this applies no DPI scaling: the WPF coordinates are truncated
        /// straight to pixels and grabbed from the live screen. A null model or a zero or negative
        /// size saves nothing.
        /// </summary>
        private void SaveImage(ScreenShotModel sm, string imagePath)
        {
            if (sm != null && sm.ShotWidth > 0 && sm.ShotHeight > 0)
            {
                int left = (int)sm.ShotLeft;
                int top = (int)sm.ShotTop;
                int width = (int)sm.ShotWidth;
                int height = (int)sm.ShotHeight;
                using (Bitmap bmp = ImgeTool.GetInstanse().ShotScreen(width, height, left, top))
                {
                    bmp.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    Model.DrawImgPath = imagePath;
                }
            }
        }

        /// <summary>
        /// Converts the shot rectangle from WPF units to screen pixels. scale is the primary
        /// screen width in pixels divided by PrimaryScreenWidth in device-independent units.
        /// Example: one 1920-pixel screen at 150% gives 1920 / 1280 = 1.5, so a shot at (100, 50)
        /// sized 200×100 is cut at (150, 75) sized 300×150.
        /// </summary>
        public void SaveImageByTool(ScreenShotModel sm, string imagePath)
        {
            double scale = (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / SystemParameters.PrimaryScreenWidth;//缩放比例

            // A null model or a selection with zero width or height writes no file and adds
            // nothing to the board.
            if (sm != null && sm.ShotWidth > 0 && sm.ShotHeight > 0)
            {
                int left = (int)(sm.ShotLeft * scale);
                int top = (int)(sm.ShotTop * scale);
                int width = (int)(sm.ShotWidth * scale);
                int height = (int)(sm.ShotHeight * scale);

                // When the screenshot window already captured a frame, the scaled rectangle is
                // copied out of that bitmap at the same size, so no resampling happens; the frame
                // is then disposed and set to null, so the model cannot be saved a second time
                // from it.
                if (sm.CurrentBitmap != null)
                {
                    Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                    bmp.SetResolution(sm.CurrentBitmap.HorizontalResolution, sm.CurrentBitmap.VerticalResolution);
                    using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bmp))
                    {
                        g.Clear(System.Drawing.Color.Transparent);
                        g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                        g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                        g.DrawImage(sm.CurrentBitmap, new Rectangle(0, 0, width, height), new Rectangle(left, top, width, height), System.Drawing.GraphicsUnit.Pixel);

                        bmp.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                        bmp.Dispose();
                    }
                    sm.CurrentBitmap.Dispose();
                    sm.CurrentBitmap = null;
                }
                else
                {
                    // Without a captured frame the scaled rectangle is grabbed from the live
                    // screen instead.
                    Bitmap bmp = ImgeTool.GetInstanse().ShotScreen(width, height, left, top);
                    bmp.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    bmp.Dispose();
                }
                // Adds the saved file to the whiteboard through the "添加资源到白板" event.
                AddResource(imagePath);
            }
        }

        public void OpenFile() { }

        /// <summary>
        /// Showing the new board minimized and hiding it at once creates its native window without
        /// it appearing on screen, so BoardHwnd has a real handle; the state is then set to
        /// Maximized so the next Show opens it full-screen.
        /// </summary>
        private void ToolWindow_Loaded(object sender, RoutedEventArgs e)
        {
            if (whiteboard == null)
            {
                whiteboard = new BoardWindow(this);
                whiteboard.WindowState = WindowState.Minimized;
                whiteboard.Show();
                whiteboard.Hide();
                whiteboard.WindowState = WindowState.Maximized;
            }
            KeyboardMonitor.Instance.Register();
        }

        /// <summary>
        /// Dragging the thumb moves the toolbar by adding each delta to its translate transform;
        /// the PPT, PDF and minimize thumbs below do the same with their own transforms.
        /// </summary>
        private void ToolThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            toolTranslate.X += e.HorizontalChange;
            toolTranslate.Y += e.VerticalChange;
        }
        /// <summary>
        /// Docks the toolbar on the side where the drag ends, measured against half of what remains
        /// of the screen width after the 128-unit toolbar. For example, with a width of 1920 and
        /// Scale 1 the split is (1920 - 128) / 2 = 896, so releasing at X 500 sets IsLeft and
        /// releasing at X 1200 clears it.
        /// </summary>
        private void ToolThumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            if (Mouse.GetPosition(layoutGrid).X < ((SystemParameters.PrimaryScreenWidth - 128 * GlobalConstantCU.Scale) / 2))
            {
                Model.IsLeft = true;
            }
            else
            {
                Model.IsLeft = false;
            }
        }
        private void PptThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            pptTranslate.X += e.HorizontalChange;
            pptTranslate.Y += e.VerticalChange;
        }

        private void PdfThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            pdfTranslate.X += e.HorizontalChange;
            pdfTranslate.Y += e.VerticalChange;
        }
        private void MinimizeThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            minimizeTranslate.X += e.HorizontalChange;
            minimizeTranslate.Y += e.VerticalChange;
        }
        /// <summary>
        /// Transform value and time recorded when the minimize button is pressed, compared on
        /// release to tell a click from a drag.
        /// </summary>
        private Matrix hitValue;

        private long _ticks;
        private void MinimizeThumb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            hitValue = minimizeTranslate.Value;
            _ticks = DateTime.Now.Ticks;
        }

        private void MinimizeThumb_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // A tick is 100 ns, so 1,000,000 ticks is 100 ms. The release counts as a click, and
            // reopens the toolbar, when the button has not moved or when it comes within 100 ms,
            // even after a short drag.
            if (minimizeTranslate.Value == hitValue || DateTime.Now.Ticks - _ticks < 1000000)//按下和抬起时的坐标一致，认为操作为单击确认工具条显示操作
            {
                Model.IsHide = false;
            }
        }
        /// <summary>
        /// Applies the same 20-point threshold as the constructor: 20 or more is Working, 19 or
        /// less is Low; the isCharged flag is not used.
        /// </summary>
        private void PenManagerInstance_PowerChanged(bool isCharged,int power)
        {
            if (power >= 20)
            {
                Model.PenStatus = (int)PenStatus.Working;
            }
            else
            {
                Model.PenStatus = (int)PenStatus.Low;
            }
        }

        private void PenManagerInstance_Disconnected()
        {
            Model.PenStatus = (int)PenStatus.NotConnected;
        }

        /// <summary>
        /// A new connection starts as Working; for an N2Impl pen the power reading is checked at
        /// once, so a weak pen shows Low without waiting for a PowerChanged event.
        /// </summary>
        private void PenManagerInstance_Connected()
        {
            Model.PenStatus = (int)PenStatus.Working;
            if (PenManager.Instance.CurrentPen is N2Impl)
            {
                var power = N2Impl.GetPenPower();
                Model.PenStatus = power >= 20 ? (int)PenStatus.Working : (int)PenStatus.Low;
            }
        }
    }
}
