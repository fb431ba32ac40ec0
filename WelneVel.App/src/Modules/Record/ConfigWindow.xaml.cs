/*
 * Drives the recording setup window. It holds a RecorderModel, runs a three-second countdown, then
 * initializes and starts RecorderService with that model. A custom area is chosen by hiding this
 * window and opening ScreenShotWindow. The selection comes back through GlobalEvent messages
 * subscribed on Loaded; they store the rectangle, draw areaFrame around it and show the window
 * again. CountDown and CurrentState notify through INotifyPropertyChanged so bindings can follow
 * the countdown and recording phases. Closing cancels the shared token, which stops an unfinished
 * countdown, and removes the subscriptions.
 */
using System;
using System.Windows;
using System.Windows.Input;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Record.Model;
using WelneVel.App.Tools;
using WelneVel.CommonUtils;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;

namespace WelneVel.App.Modules.Record
{
    public partial class ConfigWindow : Window, INotifyPropertyChanged
    {
        private RecorderModel recorderModel;
        private int countDown;
        private VisualState currentState;
        private ICommand closeCommand;
        private ICommand startCommand;
        private ICommand customAreaCommand;

        /// <summary>
        /// Each bound property returns early on an equal value, so PropertyChanged fires only on a
        /// real change.
        /// </summary>
        public RecorderModel RecorderModel
        {
            get => this.recorderModel;
            set
            {
                if (Equals(this.recorderModel, value))
                {
                    return;
                }
                this.recorderModel = value;
                this.OnPropertyChanged("RecorderModel");
            }
        }

        public int CountDown
        {
            get => this.countDown;
            set
            {
                if (this.countDown == value)
                {
                    return;
                }
                this.countDown = value;
                this.OnPropertyChanged("CountDown");
            }
        }

        public VisualState CurrentState
        {
            get => this.currentState;
            set
            {
                if (this.currentState == value)
                {
                    return;
                }
                this.currentState = value;
                this.OnPropertyChanged("CurrentState");
            }
        }

        public ICommand CloseCommand
        {
            get => this.closeCommand;
            set
            {
                if (Equals(this.closeCommand, value))
                {
                    return;
                }
                this.closeCommand = value;
                this.OnPropertyChanged("CloseCommand");
            }
        }

        public ICommand StartCommand
        {
            get => this.startCommand;
            set
            {
                if (Equals(this.startCommand, value))
                {
                    return;
                }
                this.startCommand = value;
                this.OnPropertyChanged("StartCommand");
            }
        }

        public ICommand CustomAreaCommand
        {
            get => this.customAreaCommand;
            set
            {
                if (Equals(this.customAreaCommand, value))
                {
                    return;
                }
                this.customAreaCommand = value;
                this.OnPropertyChanged("CustomAreaCommand");
            }
        }

        /// <summary>
        /// Shared between Closing and OnStartCommand. It is cancelled when the window closes and
        /// never replaced, so the async start sequence sees the cancellation at its next check and
        /// abandons the run.
        /// </summary>
        private CancellationTokenSource _token = new CancellationTokenSource();

        public ConfigWindow()
        {
            InitializeComponent();

            // 达到任务栏居中的效果
            gridConfig.Margin = new Thickness(0, 0, 0, SystemParameters.PrimaryScreenHeight - SystemParameters.WorkArea.Height);

            this.RecorderModel = new RecorderModel();
            this.CloseCommand = new DelegateCommand(this.Close);
            this.StartCommand = new DelegateCommand(this.OnStartCommand);
            this.CustomAreaCommand = new DelegateCommand(this.OnCustomAreaCommand);
            // The window is its own DataContext, so XAML bindings read RecorderModel, CountDown,
            // CurrentState and the three commands directly from it.
            this.DataContext = this;
            // Choosing 自定义 in the list opens the area picker; the picker's result sets it while this window is hidden.
            this.RecorderModel.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == nameof(AreaType) && this.RecorderModel.AreaType == AreaType.自定义 && this.IsVisible)
                {
                    this.OnCustomAreaCommand();
                }
            };

            // Subscriptions are added on Loaded and removed on Closing, so the GlobalEvent
            // handlers exist only while the window is open.
            Loaded += ConfigWindow_Loaded;
            Closing += ConfigWindow_Closing;
        }

        private void ConfigWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The completion event carries left, top, width and height of the selected region.
            // Both completion and abandonment end by showing the hidden window again, and 结束录制
            // closes it.
            GlobalEvent.On<double, double, double, double>("屏幕区域选择完成", OnShotFinished);
            GlobalEvent.On("屏幕区域选择放弃", OnShotCancelled);
            GlobalEvent.On("结束录制", OnRecordFinished);
        }

        private void ConfigWindow_Closing(object sender, EventArgs e)
        {
            // Cancelling first lets a countdown that is still awaiting Task.Delay return at its
            // next check, instead of starting a recording after the window has closed. Each Un
            // call passes this as the owner of the handler to remove.
            this._token.Cancel();
            GlobalEvent.Un("屏幕区域选择完成", this);
            GlobalEvent.Un("屏幕区域选择放弃", this);
            GlobalEvent.Un("结束录制", this);
        }

        private void OnRecordFinished()
        {
            this.Close();
        }

        private void OnShotFinished(double left, double top, double width, double height)
        {
            this.RecorderModel.AreaType = AreaType.自定义;
            this.RecorderModel.RecordLeft = left;
            this.RecorderModel.RecordTop = top;
            this.RecorderModel.RecordWidth = width;
            this.RecorderModel.RecordHeight = height;
            // The frame sits 2 pixels outside the selection on every side. A region at left 100,
            // top 50, 640 by 360 gives a margin of 98, 48 and a size of 644 by 364.
            this.areaFrame.Margin = new Thickness(left - 2, top - 2, 0, 0);
            this.areaFrame.Width = width + 4;
            this.areaFrame.Height = height + 4;
            this.Show();
        }

        private void OnShotCancelled()
        {
            this.Show();
        }

        public async void OnStartCommand()
        {
            // Starting at 3 and decrementing after each one-second delay gives three ticks (3, 2,
            // 1) before the loop ends at 0. The true toolbar event fired here is matched by a
            // false one on every exit path below.
            this.CountDown = 3;
            this.CurrentState = VisualState.倒计时;
            GlobalEvent.FireEvent("倒计时隐藏工具栏", true);

            while (this.CountDown > 0)
            {
                await Task.Delay(1000);
                // The token is checked after each delay, so closing the window stops the countdown
                // within about a second, before the recorder is touched.
                if (this._token.IsCancellationRequested)
                {
                    GlobalEvent.FireEvent("倒计时隐藏工具栏", false);
                    return;
                }
                this.CountDown--;
            }

            // Switches to the hidden state, then waits 300 ms with one more cancellation check
            // before the recorder is set up.
            this.CurrentState = VisualState.隐藏;

            await Task.Delay(300);
            if (this._token.IsCancellationRequested)
            {
                GlobalEvent.FireEvent("倒计时隐藏工具栏", false);
                return;
            }

            //设置录制区域
            var ret = RecorderService.Init(this.RecorderModel);
            // Any code other than RESULT_SUCCESS from Init or Start returns the window to the 配置
            // state and shows the code, so settings can be changed and the start tried again.
            if (ret != GlobalConstantCU.RESULT_SUCCESS)
            {
                this.CurrentState = VisualState.配置;
                MessageNotifier.Error($"初始化录制出错，返回码：{ret}");
                GlobalEvent.FireEvent("倒计时隐藏工具栏", false);
                return;
            }
            
            ret = RecorderService.Start();
            if (ret != GlobalConstantCU.RESULT_SUCCESS)
            {
                this.CurrentState = VisualState.配置;
                MessageNotifier.Error($"开始录制出错，返回码：{ret}");
                GlobalEvent.FireEvent("倒计时隐藏工具栏", false);
                return;
            }

            // The toolbar event is released one second after recording has started.
            await Task.Delay(1000);
            GlobalEvent.FireEvent("倒计时隐藏工具栏", false);

            // With a custom area the window stays open in the 录制中 state until 结束录制 closes it. For
            // every other area type it closes at once.
            if (this.RecorderModel.AreaType == AreaType.自定义)
            {
                this.CurrentState = VisualState.录制中;
            }
            else
            {
                this.Close();
            }
        }

        public void OnCustomAreaCommand()
        {
            // The picker is shown before this window hides. The window comes back only through the
            // completion or abandonment handlers.
            new ScreenShotWindow().Show();
            this.Hide();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Nothing is raised when no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
