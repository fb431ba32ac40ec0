/*
 * Runs the main window of the recording app. It lists saved lessons and opens, renames, deletes or
 * creates them, and it turns events from a connected smart pen into actions on the tool window,
 * the recorder or presentation playback. On load it fetches the history into a sorted view and
 * subscribes to the global events that reopen, refresh or rebuild the window. When a pen connects,
 * a licence check runs off the UI thread, and only an authorised pen is marked active. Usage time
 * is measured from `_currentTime` and posted when the pen disconnects or the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using TELNERIO.Device.Pen;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Edit.View;
using WelneVel.App.Modules.Main;
using WelneVel.App.Modules.PPT;
using WelneVel.App.Modules.Record;
using WelneVel.App.Tools;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.DrawingBoard.Core.PageManager;
using static WelneVel.CommonUtils.GlobalConstantCU;

namespace WelneVel.App
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing view for the history list, built in MainWindow_Loaded; until then it is null, so
        /// the "刷新历史" handler is only registered after it is assigned.
        /// </summary>
        private ICollectionView _historyListView;
        /// <summary>
        /// Each setter below returns early on an equal value, so bindings get PropertyChanged only
        /// on a real change.
        /// </summary>
        public ICollectionView HistoryListView
        {
            get => _historyListView;
            set
            {
                if (Equals(_historyListView, value))
                {
                    return;
                }
                _historyListView = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// True when the service's editor list holds no lessons; the placeholder entry at the head
        /// of the view is not counted.
        /// </summary>
        private bool _isListEmpty;
        public bool IsListEmpty
        {
            get => _isListEmpty;
            set
            {
                if (_isListEmpty == value)
                {
                    return;
                }
                _isListEmpty = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Text for the loading overlay; it is set while history loads and reset to null
        /// afterwards.
        /// </summary>
        private string _maskText;
        public string MaskText
        {
            get { return _maskText; }
            set
            {
                if (string.Equals(_maskText, value))
                {
                    return;
                }
                _maskText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Type name of the authorised pen's object, or null while no authorised pen is connected.
        /// </summary>
        private string _currentPenType;
        public string CurrentPenType
        {
            get { return _currentPenType; }
            set
            {
                if (string.Equals(_currentPenType, value))
                {
                    return;
                }
                _currentPenType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Tick count at which the current usage period began; it is set on load and on each
        /// successful pen authorisation.
        /// </summary>
        private long _currentTime;

        /// <summary>
        /// Each read of these command properties builds a new DelegateCommand. New lessons start
        /// from the tool window, which has no owner so it stays visible when this window hides.
        /// </summary>
        public ICommand AddNewCommand => new DelegateCommand(() =>
            {
                Singleton<ToolWindow>.Instance.Owner = null;
                Singleton<ToolWindow>.Instance.Show();
                Hide();
            }
        );

        /// <summary>
        /// A lesson open in the editor cannot be deleted. The HasInstance checks return early so a
        /// second info or confirm dialog never stacks over one already open.
        /// </summary>
        public ICommand DeleteCommand =>
            new DelegateCommand<EditorModel>(editorModel =>
                {
                    if (Singleton<EditorWindow>.HasInstance && editorModel == Singleton<EditorWindow>.Instance.EditorModel)
                    {
                        if (Singleton<InfoWindow>.HasInstance)
                        {
                            return;
                        }
                        var window = Singleton<InfoWindow>.Instance;
                        window.InfoText = "此微课正在编辑中，无法删除。";
                        window.Owner = this;
                        Singleton<InfoWindow>.ShowDialog();
                        return;
                    }

                    if (Singleton<ConfirmWindow>.HasInstance)
                    {
                        return;
                    }
                    var confirmWindow = Singleton<ConfirmWindow>.Instance;
                    confirmWindow.ConfirmText = "文件删除将无法恢复，确认删除吗？";
                    confirmWindow.Owner = this;

                    // The history entry is removed only if the user confirms.
                    if (Singleton<ConfirmWindow>.ShowDialog())
                    {
                        MainService.Instance.DeleteHistory(editorModel);
                    }
                }
            );

        /// <summary>
        /// The dialog edits the model it is given; the history is saved only when the dialog
        /// returns true.
        /// </summary>
        public ICommand EditNameCommand =>
            new DelegateCommand<EditorModel>(editorModel =>
                {
                    if (Singleton<EditNameWindow>.HasInstance)
                    {
                        return;
                    }

                    var window = Singleton<EditNameWindow>.Instance;
                    window.SetEditorModel(editorModel);
                    window.Owner = this;

                    var result = Singleton<EditNameWindow>.ShowDialog();
                    if (result)
                    {
                        MainService.Instance.UpdateHistory(editorModel);
                    }
                }
            );

        /// <summary>
        /// Images are loaded lazily on first open. An editor that already exists is restored and
        /// shown with whatever model it holds, and the passed model is not assigned to it. The main
        /// window is minimised either way.
        /// </summary>
        public ICommand OpenHistoryCommand => new DelegateCommand<EditorModel>(editorModel =>
            {
                BehaviorManager.Track("主界面-打开历史");
                if (editorModel.CustomImages.Count == 0)
                {
                    editorModel.InitImages();
                }

                if (Singleton<EditorWindow>.HasInstance)
                {
                    Singleton<EditorWindow>.Instance.WindowState = WindowState.Normal;
                    Singleton<EditorWindow>.Show();
                }
                else
                {
                    Singleton<EditorWindow>.Instance.Owner = null;
                    Singleton<EditorWindow>.Instance.EditorModel = editorModel;
                    Singleton<EditorWindow>.Show();
                }

                WindowState = WindowState.Minimized;
            }
        );

        /// <summary>
        /// Time of the last stylus button press, used to detect a quick second press; it starts at
        /// construction time.
        /// </summary>
        private long _ticks = DateTime.Now.Ticks;

        /// <summary>
        /// DataContext is the window itself, so the XAML binds straight to the properties above.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            DataContext = this;
            // Subscribed before App.OnStartup runs PenManager.Init, which raises Connected at once
            // for a pen attached at start: that pen gets the licence check like a later one.
            PenManager.Instance.Connected += Instance_Connected;
            PenManager.Instance.Disconnected += Instance_Disconnected;
            PenManager.Instance.NewCommand += Instance_NewCommand;
            PenManager.Instance.MouseDoubleClick += Instance_MouseDoubleClick;

            Loaded += MainWindow_Loaded;
            this.Closing += MainWindow_Closing;
            this.Closed += MainWindow_Closed;
        }

        /// <summary>
        /// Standard INotifyPropertyChanged plumbing; CallerMemberName supplies the calling
        /// property's name.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Removes every global and pen subscription taken by this window, so a rebuilt window does
        /// not leave a second set of handlers behind.
        /// </summary>
        private void MainWindow_Closed(object sender, EventArgs e)
        {
            Logger.Log.Info("主窗口关闭");
            GlobalEvent.Un("打开主窗口", this);
            GlobalEvent.Un("刷新历史", this);
            GlobalEvent.Un("PPT退出放映", this);
            
            PenManager.Instance.Connected -= Instance_Connected;
            PenManager.Instance.Disconnected -= Instance_Disconnected;
            PenManager.Instance.NewCommand -= Instance_NewCommand;
            PenManager.Instance.MouseDoubleClick -= Instance_MouseDoubleClick;

            // Ticks divided by 10000 gives milliseconds: 3 seconds is 30,000,000 ticks, which
            // posts 3000.
            if (Authority.IsActived && !string.IsNullOrEmpty(PenManager.Instance.CurrentPenId))
            {
                var currentTime = (DateTime.Now.Ticks - _currentTime) / 10000;
                Authority.Instance.PostUseTime(PenManager.Instance.CurrentPenId, currentTime);
            }
            
            // The null-conditional call skips this when the mobile terminal manager was never
            // created.
            App.MobileTerminalManager?.CloseWindow();
        }

        /// <summary>
        /// Closing only hides the window, unless the application is exiting or recreating it. A
        /// missing property value reads as "false".
        /// </summary>
        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            if (bool.Parse(System.Windows.Application.Current?.Properties["exiting"]?.ToString() ?? "false"))
            {
                return;
            }
            else if (bool.Parse(System.Windows.Application.Current?.Properties["ReCreateMainWindow"]?.ToString() ?? "false"))
            {
                return;
            }

            // Cancelling the close keeps this instance alive so later events can show it again.
            e.Cancel = true;
            Hide();
        }

        /// <summary>
        /// async void because this is an event handler; an exception in the load is caught here
        /// instead of reaching the dispatcher.
        /// </summary>
        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            MaskText = "加载中，请稍候…";

            try
            {
                var historyList = await MainService.Instance.LoadHistoryAsync();
                // Drops entries whose edit folder under BaseEditFolder no longer exists on disk.
                historyList.RemoveAll(editorModel => !Directory.Exists(App.BaseEditFolder.PathCombine(editorModel.Id)));
                // A placeholder item with IsFirst set and a ModifyTime 100 years ahead. Under the
                // descending sort below it always stays at the top of the list.
                var firstList = new List<EditorModel>() { new EditorModel() { IsFirst = true, ModifyTime = DateTime.Now.AddYears(100) } };
                var viewCollectionSource = new CollectionViewSource() { Source = firstList.Concat(historyList) };
                HistoryListView = viewCollectionSource.View;
                HistoryListView.SortDescriptions.Add(new SortDescription("ModifyTime", ListSortDirection.Descending));

                // Emptiness comes from the service's EditorList and not from the filtered local
                // list.
                IsListEmpty = MainService.Instance.EditorList.Count == 0;
            }
            catch (Exception ex)
            {
                // A failed load shows a modal message, logs the error and ends the process, so the
                // handlers below are only registered after a successful load.
                var window = Singleton<InfoWindow>.Instance;
                window.InfoText = "程序启动失败，请重试";
                window.OKText = "确定";
                window.ShowDialog();
                Logger.Log.Error(ex);
                Environment.Exit(0);
            }

            MaskText = null;
            // Starts the usage clock at load time; a later successful pen authorisation restarts
            // it.
            _currentTime = DateTime.Now.Ticks;

            // Restores and activates the window, unless the application is exiting.
            GlobalEvent.On("打开主窗口", () =>
                {
                    if (bool.Parse(System.Windows.Application.Current.Properties["exiting"]?.ToString() ?? "false"))
                    {
                        return;
                    }
                    Show();
                    if (WindowState != WindowState.Normal)
                    {
                        WindowState = WindowState.Normal;
                    }
                    if (!this.IsActive)
                    {
                        this.Activate();
                    }
                }
            );

            GlobalEvent.On("刷新历史", () =>
                {
                    HistoryListView.Refresh();
                    IsListEmpty = MainService.Instance.EditorList.Count == 0;
                }
            );

            // Raised by presentation playback, possibly off the UI thread, so the work is
            // marshalled through the dispatcher. The editor is preferred; otherwise the main
            // window is reopened.
            GlobalEvent.On<bool>("PPT退出放映", needActiveWindow => 
                Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (needActiveWindow)
                        {
                            if (Singleton<EditorWindow>.HasInstance)
                            {
                                Singleton<EditorWindow>.Instance.WindowState = WindowState.Normal;
                                Singleton<EditorWindow>.Show();
                            }
                            else if (Singleton<MainWindow>.HasInstance)
                            {
                                GlobalEvent.FireEvent("打开主窗口");
                            }
                        }
                    }
                )
            );

            // Waits 100 ms and pumps pending messages before reopening the main window, then
            // forces a garbage collection.
            GlobalEvent.On("重建主窗口", async () =>
                {
                    await Task.Delay(100);
                    WpfApplication.DoEvents();
                    await Dispatcher.InvokeAsync(() => GlobalEvent.FireEvent("打开主窗口"));
                    GC.Collect();
                }
            );

            Logger.Log.Info("主窗口加载");
        }

        /// <summary>
        /// Pen double click: in presentation mode it switches to the mouse pointer, and on the
        /// paint board it selects the arrow tool. With no tool window it does nothing.
        /// </summary>
        private void Instance_MouseDoubleClick()
        {
            Dispatcher.Invoke(() =>
                {
                    if (Singleton<ToolWindow>.HasInstance)
                    {
                        var toolWindow = Singleton<ToolWindow>.Instance;
                        if (toolWindow.Model.Type == ToolType.PPT)
                        {
                            PPTMonitor.TurnMouse();
                        }
                        else if (toolWindow.Model.Type == ToolType.PaintBoard)
                        {
                            toolWindow.ArrowCommand.Execute(null);
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Pen commands are ignored unless the tool window exists. Generic commands are handled
        /// first, then paint board ones, and both switches run on the UI thread.
        /// </summary>
        private void Instance_NewCommand(ECommandType command)
        {
            Dispatcher.Invoke(() =>
                {
                    if (!Singleton<ToolWindow>.HasInstance)
                    {
                        return;
                    }

                    var toolWindow = Singleton<ToolWindow>.Instance;
                    // 通用命令
                    switch (command)
                    {
                        // Start opens the config window when recording is stopped, or starts it if
                        // the window is in its config state, and resumes when recording is paused.
                        // While recording it does nothing.
                        case ECommandType.Start:
                            if (RecorderService.Instance.RecordState == RecordState.Stopped)
                            {
                                if (Singleton<ConfigWindow>.HasInstance)
                                {
                                    var config = Singleton<ConfigWindow>.Instance;
                                    if (config.CurrentState == Modules.Record.VisualState.配置)
                                    {
                                        config.StartCommand.Execute(null);
                                    }
                                }
                                else
                                {
                                    Singleton<ConfigWindow>.Show();
                                }
                            }
                            else if (RecorderService.Instance.RecordState == RecordState.Paused)
                            {
                                RecorderService.Continue();
                            }
                            break;
                        case ECommandType.Pause:
                            // Pause only acts while recording.
                            if (RecorderService.Instance.RecordState == RecordState.Recording)
                            {
                                RecorderService.Pause();
                            }
                            break;
                        case ECommandType.FinishRecord:
                            toolWindow.StopRecordCommand.Execute(null);
                            break;
                        // In presentation mode, erase, previous and next go to the slide show;
                        // otherwise they drive the tool window's eraser and paging.
                        case ECommandType.Erase:
                            if (toolWindow.Model.Type == ToolType.PPT)
                            {
                                PPTMonitor.TurnEraser();
                            }
                            else
                            {
                                toolWindow.EraserCommand.Execute(null);
                            }
                            break;
                        case ECommandType.PPTPrevious:
                            if (toolWindow.Model.Type == ToolType.PPT)
                            {
                                PPTMonitor.TurnPrevious();
                            }
                            else
                            {
                                toolWindow.PagePreCommand.Execute(null);
                            }
                            break;
                        case ECommandType.PPTNext:
                            if (toolWindow.Model.Type == ToolType.PPT)
                            {
                                PPTMonitor.TurnNext();
                            }
                            else
                            {
                                toolWindow.PageNextCommand.Execute(null);
                            }
                            break;
                    }

                    // 画板互动
                    if (toolWindow.Model.Type == ToolType.PaintBoard)
                    {
                        switch (command)
                        {
                            case ECommandType.Blue:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#007aff");
                                break;
                            case ECommandType.Red:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#ff1100");
                                break;
                            case ECommandType.Black:
                            case ECommandType.Color_000000:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = Colors.Black;
                                break;
                            // Thin, middle and thick map to pen thicknesses 2, 4 and 8.
                            case ECommandType.Thin:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenThickness = 2;
                                break;
                            case ECommandType.Middle:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenThickness = 4;
                                break;
                            case ECommandType.Thick:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenThickness = 8;
                                break;
                            // Background commands change only the course background image and
                            // leave the current tool as it is.
                            case ECommandType.Bg_FFFFFF:
                                Course.Instance.BackgroundImagePath = "pack://application:,,,/WelneVel.App;Component/Images/Background/缩略图/纯色3.png";
                                break;
                            case ECommandType.grid:
                                Course.Instance.BackgroundImagePath = "pack://application:,,,/WelneVel.App;Component/Images/Background/大图/16.png";
                                break;
                            case ECommandType.Bg_000000:
                                Course.Instance.BackgroundImagePath = "pack://application:,,,/WelneVel.App;Component/Images/Background/缩略图/纯色1.png";
                                break;
                            case ECommandType.Write_Yellow:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = Colors.Black;
                                break;
                            case ECommandType.Write_Green:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#4fc25d");
                                break;
                            case ECommandType.Write_Blue:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#007aff");
                                break;
                            case ECommandType.Write_Pink:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#8659f7");
                                break;
                            case ECommandType.Write_Red:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#ff1100");
                                break;
                            case ECommandType.Write_Orange:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#ffcb06");
                                break;
                            case ECommandType.Write_Purple:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#f5699a");
                                break;
                            case ECommandType.Color_FFFFFF:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = Colors.White;
                                break;
                            case ECommandType.Write_Grey:
                                toolWindow.PenCommand.Execute(null);
                                Course.Instance.PModel.PenColor = (Color)ColorConverter.ConvertFromString("#ff8200");
                                break;
                        }
                    }

                }
            );
        }

        /// <summary>
        /// Clears the pen type on the UI thread. If a licence is active and a pen id is still
        /// known, it posts the elapsed milliseconds since `_currentTime`; `_currentTime` is not
        /// reset here.
        /// </summary>
        private void Instance_Disconnected()
        {
            BehaviorManager.Track("智能笔断开");
            Dispatcher.Invoke(() =>
                {
                    CurrentPenType = null;
                }
            );

            if (Authority.IsActived && !string.IsNullOrEmpty(PenManager.Instance.CurrentPenId))
            {
                var currentTime = (DateTime.Now.Ticks - _currentTime) / 10000;
                Authority.Instance.PostUseTime(PenManager.Instance.CurrentPenId, currentTime);
            }
        }

        /// <summary>
        /// The pen is marked inactive first, so it cannot be used until authorisation succeeds. A
        /// missing pen id shows an error and stops there.
        /// </summary>
        private void Instance_Connected()
        {
            PenManager.IsActived = false;
            BehaviorManager.Track("智能笔连接");
            if (string.IsNullOrEmpty(PenManager.Instance.CurrentPenId))
            {
                Dispatcher.Invoke(() =>
                    {
                        Logger.Log.Info("未获取到智能笔地址");
                        MessageNotifier.Error("未获取到智能笔地址\r\n请开关智能笔重新连接");
                    }
                );
                return;
            }

            // The licence check runs on a worker thread, and its result is applied through the
            // dispatcher so UI state and dialogs stay on the UI thread.
            Task.Run(() =>
                {
                    var isAuth = false;
                    var penId = PenManager.Instance.CurrentPenId;

                    isAuth = Authority.Instance.IsAuthority(penId);

                    this.Dispatcher.Invoke(() =>
                        {
                            if (isAuth)
                            {
                                // An authorised pen restarts the usage clock, exposes its type
                                // name and becomes active.
                                _currentTime = DateTime.Now.Ticks;
                                CurrentPenType = PenManager.Instance.CurrentPen.GetType().Name;
                                PenManager.IsActived = true;
                            }
                            else
                            {
                                // If the licence dialog is already open, it returns here and the
                                // multi-connection check below is skipped.
                                if (Singleton<AuthWindow>.HasInstance)
                                {
                                    return;
                                }
                                Singleton<AuthWindow>.Instance.Owner = this;
                                Singleton<AuthWindow>.ShowDialog();
                                // After the dialog closes, the pen's active flag follows the
                                // licence state the dialog left behind.
                                PenManager.IsActived = Authority.IsActived;

                                if (Authority.IsActived)
                                {
                                    CurrentPenType = PenManager.Instance.CurrentPen.GetType().Name;
                                }
                            }
                            // In both branches that reach here, a multi-connection shows its
                            // window once authorisation is handled.
                            if (PenManager.Instance.IsMultiConnected)
                            {
                                Singleton<MultiConnectWindow>.Show();
                            }
                        }
                    );
                }
            );
        }

        /// <summary>
        /// The message hook needs the native handle, which exists only from OnSourceInitialized on.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            if (source != null)
            {
                var handle = source.Handle;
                source.AddHook(HwndHandler);
            }
        }

        /// <summary>
        /// Message 2048 shows and activates this window, and 2049 opens the multi-connection
        /// window. handled stays false so every message still goes on to default processing.
        /// </summary>
        private IntPtr HwndHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 2048)
            {
                OnShow();
            }
            else if (msg == 2049)
            {
                Singleton<MultiConnectWindow>.Show();
            }
            handled = false;
            return IntPtr.Zero;
        }

        /// <summary>
        /// Same restore and activate steps as the "打开主窗口" handler, but it checks for a missing
        /// "exiting" value explicitly before parsing it.
        /// </summary>
        private void OnShow()
        {
            if (System.Windows.Application.Current.Properties["exiting"] != null &&
                bool.Parse(System.Windows.Application.Current.Properties["exiting"].ToString()))
            {
                return;
            }
            Show();
            if (WindowState != WindowState.Normal)
            {
                WindowState = WindowState.Normal;
            }
            this.Activate();
        }

        /// <summary>
        /// Picks one of two fixed sizes from the primary screen: 1280×720 gives 935 wide (below
        /// 1300) and 690 high (720 is not below 700).
        /// </summary>
        private void SetAdaptSize()
        {
            int screenWidth = (int)SystemParameters.PrimaryScreenWidth;
            int screenHeight = (int)SystemParameters.PrimaryScreenHeight;

            this.Width = screenWidth < 1300 ? 935 : 1238;
            this.Height = screenHeight < 700 ? 540 : 690;
        }

        /// <summary>
        /// Two stylus button presses less than 200 ms apart open the pressed button's lesson. For
        /// presses 150 ms apart, 1,500,000 ticks / 10000 = 150, which is below 200.
        /// </summary>
        private void normal_PreviewStylusButtonDown(object sender, StylusButtonEventArgs e)
        {
            if ((DateTime.Now.Ticks - _ticks) / 10000 < 200)
            {
                var editorModel = (sender as Button)?.DataContext as EditorModel;
                OpenHistoryCommand.Execute(editorModel);
            }

            // The timestamp updates on every press, so each further quick press opens the lesson
            // again.
            _ticks = DateTime.Now.Ticks;
        }
    }
}
