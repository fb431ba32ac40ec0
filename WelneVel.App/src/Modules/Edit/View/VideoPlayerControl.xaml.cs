/*
 * Keeps three FFME media elements (video, voice audio and music) in step with an editor timeline
 * held in EditorModel. Global events subscribed in the constructor ask for seeks, play or pause,
 * speed changes and watermark snapshots. Seeks for each track go into a concurrent queue that a
 * background task drains, applying positions through the dispatcher. A DispatcherTimer advances
 * EditorModel.CurrentAxisTime from the video player's position, or from wall-clock time when no
 * clip plays, and jumps to the next adjoining video clip near a clip's end. EditorModel is
 * assigned only on Loaded; Unloaded unsubscribes, stops the timer and closes and disposes the
 * players.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Unosquare.FFME.Events;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Controls;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// VideoPlayerControl.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPlayerControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing store for WaterMark, registered with no default content and no change callback.
        /// </summary>
        public static readonly DependencyProperty WaterMarkProperty = DependencyProperty.Register("WaterMark", typeof(ContentControl), typeof(VideoPlayerControl), new PropertyMetadata(null, null));

        /// <summary>
        /// Pending video seeks as (clip, position in ms, stop-timer flag); filled by
        /// OnChangePosition and drained by _videoOperateTask.
        /// </summary>
        private ConcurrentQueue<Tuple<CutVideoModel, double, bool>> _videoOperateQueue = new ConcurrentQueue<Tuple<CutVideoModel, double, bool>>();
        /// <summary>
        /// Pending voice-audio seeks as (clip, position in ms), drained by _audioOperateTask.
        /// </summary>
        private ConcurrentQueue<Tuple<CutAudioModel, double>> _audioOperateQueue = new ConcurrentQueue<Tuple<CutAudioModel, double>>();
        /// <summary>
        /// Pending music seeks as (clip, position in ms), drained by _musicOperateTask.
        /// </summary>
        private ConcurrentQueue<Tuple<CutAudioModel, double>> _musicOperateQueue = new ConcurrentQueue<Tuple<CutAudioModel, double>>();
        /// <summary>
        /// Last position a queued seek gave the video player; MediaOpened applies it again once a
        /// new source has loaded.
        /// </summary>
        private TimeSpan _currentVideoPosition;
        private TimeSpan _currentAudioPosition;
        private TimeSpan _currentMusicPosition;

        /// <summary>
        /// Background drain loop for _videoOperateQueue; a new one starts only when none exists or
        /// the previous one has completed.
        /// </summary>
        private Task _videoOperateTask;
        private Task _audioOperateTask;
        private Task _musicOperateTask;
        /// <summary>
        /// Playback clock that runs only while playing and updates the timeline position on each
        /// tick.
        /// </summary>
        private DispatcherTimer _videoTimer;
        /// <summary>
        /// Milliseconds used both as the timer period and as the step of OnBackward and OnForward.
        /// </summary>
        private int _interval = 40;
        /// <summary>
        /// DateTime ticks at the previous timer tick or start; the wall-clock advance in
        /// _videoTimer_Tick is measured from it.
        /// </summary>
        private long _timerTicks;
        /// <summary>
        /// Set by the first DragDelta of a slider drag and cleared on mouse up, so the mouse-up
        /// handler does not seek again after a drag.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Makes sure a drag pauses the player and tracks the behavior event only once per drag.
        /// </summary>
        private bool _hasTrackEvent;
        /// <summary>
        /// Time of the last seek during a drag, used to limit seeks while dragging.
        /// </summary>
        private long _dragTicks = DateTime.Now.Ticks;
        /// <summary>
        /// Window state saved before going fullscreen and restored when leaving it.
        /// </summary>
        private WindowState _previouseWindowState = default(WindowState);
        private EditorModel _editorModel;
        private bool _isPlay;
        private bool _isFullscreen;
        private ICommand _backwardCommand;
        private ICommand _forwardCommand;

        public VideoPlayerControl()
        {
            InitializeComponent();

            // Timeline jumps from anywhere in the editor come in here and are queued per track by
            // OnChangePosition.
            GlobalEvent.On<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), OnChangePosition);
            GlobalEvent.On<int>(nameof(GlobalEvent.生成水印图片), (height) =>
            {
                // Renders markGrid, the watermark overlay, to the editor's watermark image path at
                // the requested height.
                markGrid.SaveFrameworkElementToImage(EditorModel.WatermarkImageGenFullPath, height);
            });
            GlobalEvent.On<bool>(nameof(GlobalEvent.设置播放器状态), (isPlay) =>
            {
                // Play starts all three players through the IsPlay setter, resets the tick
                // baseline so the first tick does not add stale time, and starts the clock.
                if (isPlay)
                {
                    IsPlay = true;
                    _timerTicks = DateTime.Now.Ticks;
                    _videoTimer.Start();
                }
                else
                {
                    if (!isPlay)
                    {
                        IsPlay = false;
                        _videoTimer.Stop();
                    }
                }
            });
            // Applies a speed change only if the selected clip is the one its track is playing
            // now; other clips pick up their speed when they start playing or open.
            GlobalEvent.On(nameof(GlobalEvent.调速), () =>
            {
                var timeModel = EditorModel.SelectedTimeModel;
                if (timeModel is CutVideoModel model)
                {
                    if (ReferenceEquals(EditorModel.CurrentPlayVideo, model))
                    {
                        var speedRatio = EditorModel.CurrentPlayVideo == null ? 1 : EditorModel.CurrentPlayVideo.SpeedRatio;
                        // The player's rate is the inverse of the clip's ratio: a clip SpeedRatio
                        // of 2 gives Player.SpeedRatio 0.5, and a ratio of zero or less is treated
                        // as 1.
                        Player.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
                    }
                }
                else if (EditorModel.CutAudioList.IndexOf(timeModel as CutAudioModel) >= 0)
                {
                    if (ReferenceEquals(EditorModel.CurrentPlayAudio, timeModel))
                    {
                        var speedRatio = EditorModel.CurrentPlayAudio == null ? 1 : EditorModel.CurrentPlayAudio.SpeedRatio;
                        AudioPlayer.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
                    }
                }
                else if (EditorModel.CutMusicList.IndexOf(timeModel as CutAudioModel) >= 0)
                {
                    if (ReferenceEquals(EditorModel.CurrentPlayMusic, timeModel))
                    {
                        var speedRatio = EditorModel.CurrentPlayMusic == null ? 1 : EditorModel.CurrentPlayMusic.SpeedRatio;
                        MusicPlayer.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
                    }
                }
            });
            BackwardCommand = new DelegateCommand(OnBackward);
            ForwardCommand = new DelegateCommand(OnForward);
            // XAML bindings resolve against this control's own properties such as PlayCommand and
            // IsPlay.
            DataContext = this;
            _videoTimer = new DispatcherTimer();
            _videoTimer.Interval = TimeSpan.FromMilliseconds(_interval);
            _videoTimer.Tick += _videoTimer_Tick;
            // EditorModel exists only from this point, so handlers that dereference it depend on
            // the control having loaded.
            this.Loaded += (o, ev) =>
            {
                EditorModel = Singleton<EditorWindow>.Instance.EditorModel;
                // Starts on the video clip placed at timeline position 0 (null when there is none)
                // and selects it.
                EditorModel.CurrentPlayVideo = EditorModel.CutVideoList.FirstOrDefault(c => c.StartPosition == 0);
                EditorModel.SelectedTimeModel = EditorModel.CurrentPlayVideo;
                // Moves all three players to the current timeline position.
                EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                Player.MediaEnded += Player_MediaEnded;
                AudioPlayer.MediaEnded += AudioPlayer_MediaEnded;
                MusicPlayer.MediaEnded += MusicPlayer_MediaEnded;
                // Records the starting window state so leaving fullscreen has a state to return
                // to.
                _previouseWindowState = Window.GetWindow(this).WindowState;
            };
            this.Unloaded += VideoPlayerControl_Unloaded;
            this.SizeChanged += VideoPlayer_SizeChanged;

            // Passing true makes this handler run even when the slider has already marked the
            // mouse-down handled.
            Slider.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(Slider_PreviewMouseLeftButtonDown), true);
        }

        /// <summary>
        /// Setting a different model raises change notifications for the seek flags and PlayCommand
        /// that depend on it.
        /// </summary>
        public EditorModel EditorModel
        {
            get { return _editorModel; }
            set
            {
                if (Equals(_editorModel, value))
                {
                    return;
                }
                _editorModel = value;
                OnPropertyChanged(nameof(CanVideoSeek));
                OnPropertyChanged(nameof(CanAudioSeek));
                OnPropertyChanged(nameof(CanMusicSeek));
                OnPropertyChanged(nameof(PlayCommand));
                OnPropertyChanged(nameof(EditorModel));
            }
        }

        /// <summary>
        /// True when no video clip is current or the player is paused or playing; the seek loops
        /// wait on this before setting Position.
        /// </summary>
        public bool CanVideoSeek => EditorModel.CurrentPlayVideo == null || Player.MediaState == MediaState.Pause || Player.MediaState == MediaState.Play;

        public bool CanAudioSeek => EditorModel.CurrentPlayAudio == null || AudioPlayer.MediaState == MediaState.Pause || AudioPlayer.MediaState == MediaState.Play;

        public bool CanMusicSeek => EditorModel.CurrentPlayMusic == null || MusicPlayer.MediaState == MediaState.Pause || MusicPlayer.MediaState == MediaState.Play;

        /// <summary>
        /// Has no equality check, so setting the same value again re-issues play or pause to all
        /// players.
        /// </summary>
        public bool IsPlay
        {
            get { return _isPlay; }
            set
            {
                _isPlay = value;
                OnPropertyChanged(nameof(PlayCommand));
                OnIsPlayChanged();
                OnPropertyChanged(nameof(IsPlay));
            }
        }

        /// <summary>
        /// Runs fire-and-forget from the IsPlay setter; speed ratios are applied again after Play
        /// completes, using the same inverse mapping as the 调速 handler.
        /// </summary>
        private async void OnIsPlayChanged()
        {
            if (EditorModel == null)
            {
                return;
            }
            if (IsPlay)
            {
                await _Play();
                var videoSpeedRatio = EditorModel.CurrentPlayVideo == null ? 1 : EditorModel.CurrentPlayVideo.SpeedRatio;
                Player.SpeedRatio = videoSpeedRatio <= 0 ? 1 : 1.0 / videoSpeedRatio;
                var audioSpeedRatio = EditorModel.CurrentPlayAudio == null ? 1 : EditorModel.CurrentPlayAudio.SpeedRatio;
                AudioPlayer.SpeedRatio = audioSpeedRatio <= 0 ? 1 : 1.0 / audioSpeedRatio;
                var musicSpeedRatio = EditorModel.CurrentPlayMusic == null ? 1 : EditorModel.CurrentPlayMusic.SpeedRatio;
                MusicPlayer.SpeedRatio = musicSpeedRatio <= 0 ? 1 : 1.0 / musicSpeedRatio;
            }
            else
            {
                await _Pause();
            }
        }

        /// <summary>
        /// Starts the three players together and finishes when all have started.
        /// </summary>
        private async Task _Play()
        {
            await Task.WhenAll(Player.Play(), AudioPlayer.Play(), MusicPlayer.Play());
        }

        /// <summary>
        /// Pauses the three players together and finishes when all have paused.
        /// </summary>
        private async Task _Pause()
        {
            await Task.WhenAll(Player.Pause(), AudioPlayer.Pause(), MusicPlayer.Pause());
        }

        public ContentControl WaterMark
        {
            get { return GetValue(WaterMarkProperty) as ContentControl; }
            set
            {
                // Skips the set and the notification when the same content is assigned again.
                if (Equals(WaterMark, value))
                {
                    return;
                }
                SetValue(WaterMarkProperty, value);
                OnPropertyChanged(nameof(WaterMark));
            }
        }

        public bool IsFullscreen
        {
            get { return _isFullscreen; }
            set
            {
                if (_isFullscreen == value)
                {
                    return;
                }
                // Values are boxed before and after the change and passed to
                // OnIsFullscreenChanged.
                object oldValue = IsFullscreen;
                _isFullscreen = value;
                object newValue = IsFullscreen;
                OnIsFullscreenChanged(oldValue, newValue);
                OnPropertyChanged(nameof(IsFullscreen));
            }
        }

        /// <summary>
        /// Changes the host window's state; each step waits 50 ms before running, and the window is
        /// activated 50 ms after the change.
        /// </summary>
        private async void OnIsFullscreenChanged(object oldValue, object newValue)
        {
            var window = Window.GetWindow(this);
            if (window == null)
            {
                return;
            }
            await Task.Delay(50);
            if (IsFullscreen)
            {
                _previouseWindowState = window.WindowState;
                // A window that is already maximized is set to Normal first so that setting
                // Maximized again takes effect.
                if (window.WindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.WindowState = WindowState.Maximized;
                window.Topmost = true;
            }
            else
            {
                // Restoring a window that was maximized before fullscreen also goes through Normal
                // before the saved state is set.
                if (_previouseWindowState == WindowState.Maximized)
                {
                    window.WindowState = WindowState.Normal;
                }
                window.WindowState = _previouseWindowState;
                window.Topmost = false;
            }
            await Task.Delay(50);
            window.Activate();
        }

        public ICommand BackwardCommand
        {
            get { return _backwardCommand; }
            private set
            {
                if (Equals(_backwardCommand, value))
                {
                    return;
                }
                _backwardCommand = value;
                OnPropertyChanged(nameof(BackwardCommand));
            }
        }

        public ICommand ForwardCommand
        {
            get { return _forwardCommand; }
            private set
            {
                if (Equals(_forwardCommand, value))
                {
                    return;
                }
                _forwardCommand = value;
                OnPropertyChanged(nameof(ForwardCommand));
            }
        }

        /// <summary>
        /// Returns a new command on each read; it maximizes or restores the EditorWindow singleton
        /// directly and does not change IsFullscreen.
        /// </summary>
        public ICommand FullScreenCommand
        {
            get
            {
                return new DelegateCommand<bool>(isFullscreen =>
                {
                    Singleton<EditorWindow>.Instance.WindowState = isFullscreen ? WindowState.Maximized : WindowState.Normal;
                });
            }
        }

        /// <summary>
        /// A new command is created on each read, and PropertyChanged for PlayCommand is raised
        /// whenever IsPlay or EditorModel changes.
        /// </summary>
        public ICommand PlayCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    // Does not toggle IsPlay; it acts on the value IsPlay already holds,
                    // re-syncing all players to the timeline and starting the clock when playing,
                    // stopping it otherwise.
                    if (IsPlay)
                    {
                        EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
                        _timerTicks = DateTime.Now.Ticks;
                        _videoTimer.Start();
                    }
                    else
                    {
                        _videoTimer.Stop();
                    }
                });
            }
        }

        /// <summary>
        /// Queues a seek for one track and starts that track's drain task if none is running; a
        /// type other than the three handled tracks is ignored.
        /// </summary>
        public void OnChangePosition(TrackType trackType, BaseTimeModel baseTimeModel, double position, bool isStopTimer)
        {
            switch (trackType)
            {
                case TrackType.视频:
                    _videoOperateQueue.Enqueue(new Tuple<CutVideoModel, double, bool>(baseTimeModel as CutVideoModel, position, isStopTimer));
                    if (_videoOperateTask == null || _videoOperateTask.IsCompleted)
                    {
                        // Runs on the thread pool; player positions and EditorModel are changed
                        // only inside Dispatcher.InvokeAsync.
                        _videoOperateTask = Task.Run(async () =>
                        {
                            while (_videoOperateQueue.Count > 0)
                            {
                                Tuple<CutVideoModel, double, bool> item = new Tuple<CutVideoModel, double, bool>(null, 0, false);
                                _videoOperateQueue.TryDequeue(out item);
                                // A request with the flag set stops the playback clock before
                                // seeking, so the timeline is not advanced from a stale position;
                                // Player_MediaOpened starts it again when playing.
                                if (item.Item3)
                                {
                                    _videoTimer.Stop();
                                }
                                // A request is skipped when more than one other request is still
                                // queued and the player cannot seek, so during a burst only the
                                // latest requests reach the player. Example: with five queued and
                                // the player not ready, the first three are dropped and the last
                                // two are applied.
                                if (_videoOperateQueue.Count <= 1 || CanVideoSeek)
                                {
                                    if (!CanVideoSeek)
                                    {
                                        // Blocks this pool thread up to 1000 ms for the player to
                                        // become seekable, then seeks anyway.
                                        SpinWait.SpinUntil(() => CanVideoSeek, 1000);
                                    }
                                    await this.Dispatcher.InvokeAsync(() =>
                                    {
                                        _currentVideoPosition = TimeSpan.FromMilliseconds(item.Item2);
                                        Player.Position = _currentVideoPosition;
                                        // Switching the current clip happens only when the request
                                        // names a different clip than the one playing.
                                        if (!ReferenceEquals(EditorModel.CurrentPlayVideo, item.Item1))
                                        {
                                            EditorModel.CurrentPlayVideo = item.Item1;
                                        }
                                    });
                                    // Short gap between consecutive seeks on the same player.
                                    await Task.Delay(10);
                                }
                            }
                        });
                    }
                    break;
                case TrackType.音频:
                    // Voice-audio seeks follow the same queue, skip and wait rules as video,
                    // without a flag that stops the clock.
                    _audioOperateQueue.Enqueue(new Tuple<CutAudioModel, double>(baseTimeModel as CutAudioModel, position));
                    if (_audioOperateTask == null || _audioOperateTask.IsCompleted)
                    {
                        _audioOperateTask = Task.Run(async () =>
                        {
                            while (_audioOperateQueue.Count > 0)
                            {
                                Tuple<CutAudioModel, double> item = new Tuple<CutAudioModel, double>(null, 0);
                                _audioOperateQueue.TryDequeue(out item);
                                if (_audioOperateQueue.Count <= 1 || CanAudioSeek)
                                {
                                    if (!CanAudioSeek)
                                    {
                                        SpinWait.SpinUntil(() => CanAudioSeek, 1000);
                                    }
                                    await this.Dispatcher.InvokeAsync(() =>
                                    {
                                        _currentAudioPosition = TimeSpan.FromMilliseconds(item.Item2);
                                        AudioPlayer.Position = _currentAudioPosition;
                                        if (!ReferenceEquals(EditorModel.CurrentPlayAudio, item.Item1))
                                        {
                                            EditorModel.CurrentPlayAudio = item.Item1;
                                        }
                                    });
                                    await Task.Delay(10);
                                }
                            }
                        });
                    }
                    break;
                case TrackType.音乐:
                    // Music seeks follow the same rules as voice audio, using the music player and
                    // position.
                    _musicOperateQueue.Enqueue(new Tuple<CutAudioModel, double>(baseTimeModel as CutAudioModel, position));
                    if (_musicOperateTask == null || _musicOperateTask.IsCompleted)
                    {
                        _musicOperateTask = Task.Run(async () =>
                        {
                            while (_musicOperateQueue.Count > 0)
                            {
                                Tuple<CutAudioModel, double> item = new Tuple<CutAudioModel, double>(null, 0);
                                _musicOperateQueue.TryDequeue(out item);
                                if (_musicOperateQueue.Count <= 1 || CanMusicSeek)
                                {
                                    if (!CanMusicSeek)
                                    {
                                        SpinWait.SpinUntil(() => CanMusicSeek, 1000);
                                    }
                                    await this.Dispatcher.InvokeAsync(() =>
                                    {
                                        _currentMusicPosition = TimeSpan.FromMilliseconds(item.Item2);
                                        MusicPlayer.Position = _currentMusicPosition;
                                        if (!ReferenceEquals(EditorModel.CurrentPlayMusic, item.Item1))
                                        {
                                            EditorModel.CurrentPlayMusic = item.Item1;
                                        }
                                    });
                                    await Task.Delay(10);
                                }
                            }
                        });
                    }
                    break;
            }
        }

        /// <summary>
        /// Stops the music player when its media ends and records the event; the timeline keeps
        /// going on the clock.
        /// </summary>
        private async void MusicPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            await MusicPlayer.Stop();
            Log.Info("音乐播放Ended");
            BehaviorManager.Track("音乐播放Ended");
        }

        private async void AudioPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            await AudioPlayer.Stop();
            Log.Info("音频播放Ended");
            BehaviorManager.Track("音频播放Ended");
        }

        private async void Player_MediaEnded(object sender, RoutedEventArgs e)
        {
            // Treats the end as belonging to the current clip only if the player's source path
            // contains that clip's file name.
            var currentPlayVideo = EditorModel.CurrentPlayVideo;
            if (Player.Source?.AbsolutePath?.Contains(currentPlayVideo.FileName) == true)
            {
                // The next clip adjoins this one when its start lies within 1 ms of start plus
                // axis duration. Example: start 5000 and AxisDuration 2800 match a clip starting
                // at 7800.
                var model = EditorModel.CutVideoList.FirstOrDefault(c => Math.Abs(c.StartPosition - currentPlayVideo.StartPosition - currentPlayVideo.AxisDuration) < 1);
                if (model != null)
                {
                    // Jumping goes back through the global event into OnChangePosition, seeking to
                    // the next clip's source start with the clock stopped.
                    GlobalEvent.FireEvent<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), TrackType.视频, model, model.OriginStartPosition, true);
                }
                else
                {
                    // Without an adjoining clip the video stops and CurrentPlayVideo is cleared,
                    // so the clock then advances the timeline by wall-clock time.
                    await Player.Stop();
                    EditorModel.CurrentPlayVideo = null;
                }
            }
            Log.Info("视频播放Ended");
            BehaviorManager.Track("视频播放Ended");
        }

        /// <summary>
        /// Unsubscribes the four global events, stops and detaches the clock, then closes all
        /// players before disposing them.
        /// </summary>
        private async void VideoPlayerControl_Unloaded(object sender, RoutedEventArgs e)
        {
            GlobalEvent.Un(nameof(GlobalEvent.编辑窗口跳转时间), this);
            GlobalEvent.Un(nameof(GlobalEvent.生成水印图片), this);
            GlobalEvent.Un(nameof(GlobalEvent.设置播放器状态), this);
            GlobalEvent.Un(nameof(GlobalEvent.调速), this);
            _videoTimer.Stop();
            _videoTimer.Tick -= _videoTimer_Tick;
            await Task.WhenAll(Player.Close(), AudioPlayer.Close(), MusicPlayer.Close());
            Player.Dispose();
            AudioPlayer.Dispose();
            MusicPlayer.Dispose();
        }

        /// <summary>
        /// Sizes markGrid to the primary screen's aspect ratio inside the control. Example: on a
        /// 1920x1080 screen, an 800x600 control gives 800x450; a 1600x600 control gives height 560
        /// (40 subtracted) and width about 995.6.
        /// </summary>
        private void VideoPlayer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight > e.NewSize.Width / e.NewSize.Height)
            {
                markGrid.Width = e.NewSize.Width;
                markGrid.Height = e.NewSize.Width * SystemParameters.PrimaryScreenHeight / SystemParameters.PrimaryScreenWidth;
            }
            else
            {
                markGrid.Height = e.NewSize.Height - 40;
                markGrid.Width = (e.NewSize.Height - 40) * SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;
            }
        }

        /// <summary>
        /// 时钟
        /// </summary>
        private async void _videoTimer_Tick(object sender, EventArgs e)
        {
            // Ticks can still arrive after Stop or before Loaded; both cases are ignored.
            if (!(_videoTimer.IsEnabled && EditorModel != null))
            {
                return;
            }
            var currentPlayVideo = EditorModel.CurrentPlayVideo;
            if (currentPlayVideo == null)
            {
                //没有片段播放，就把进度条往后位移
                var maxTotalDuration = EditorModel.MaxTotalDuration;
                if (EditorModel.CurrentAxisTime < maxTotalDuration - 25)
                {
                    // DateTime ticks are 100 ns units, so dividing by 10000 gives milliseconds;
                    // with the 40 ms interval this adds about 40 per tick.
                    EditorModel.CurrentAxisTime += (DateTime.Now.Ticks - _timerTicks) / 10000;
                }
                else
                {
                    //播放完刷新一次
                    if (EditorModel.CutAudioList.Count == 1)
                    {
                        // A voice-audio or music track with exactly one clip is sent back to its
                        // clip at timeline 0, if that clip starts there.
                        var model = EditorModel.CutAudioList.FirstOrDefault(c => c.StartPosition == 0);
                        if (model != null)
                        {
                            GlobalEvent.FireEvent<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), TrackType.音频, model, model.OriginStartPosition, false);
                        }
                    }
                    if (EditorModel.CutMusicList.Count == 1)
                    {
                        var model = EditorModel.CutMusicList.FirstOrDefault(c => c.StartPosition == 0);
                        if (model != null)
                        {
                            GlobalEvent.FireEvent<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), TrackType.音乐, model, model.OriginStartPosition, false);
                        }
                    }
                    // Video restarts from the clip at timeline 0 when one exists; otherwise the
                    // timeline position itself is reset to 0.
                    var videoModel = EditorModel.CutVideoList.FirstOrDefault(c => c.StartPosition == 0);
                    if (videoModel != null)
                    {
                        GlobalEvent.FireEvent<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), TrackType.视频, videoModel, videoModel.OriginStartPosition, true);
                    }
                    else
                    {
                        EditorModel.CurrentAxisTime = 0;
                    }
                    // When still playing, waits 100 ms after the rewind seeks and starts all
                    // players again.
                    if (IsPlay)
                    {
                        await Task.Delay(100);
                        await _Play();
                    }
                }
            }
            else
            {
                // Maps the player's source position to timeline time. Example: clip start 5000,
                // OriginStartPosition 1000, player at 1500 ms, SpeedRatio 2 gives 5000 + 500 * 2 =
                // 6000.
                EditorModel.CurrentAxisTime = (currentPlayVideo.StartPosition + (Player.Position.TotalMilliseconds - currentPlayVideo.OriginStartPosition) * currentPlayVideo.SpeedRatio);
                // Switches when within 200 ms of source time, scaled by speed, from the clip's
                // end. Example: start 5000, Duration 3000, SpeedRatio 1 switches once the timeline
                // passes 7800.
                if (EditorModel.CurrentAxisTime > currentPlayVideo.StartPosition + (currentPlayVideo.Duration - 200) * currentPlayVideo.SpeedRatio)
                {
                    //这里要获取下一段进度是否和这个片段连续，
                    var model = EditorModel.CutVideoList.FirstOrDefault(c => Math.Abs(c.StartPosition - currentPlayVideo.StartPosition - currentPlayVideo.AxisDuration) < 1);
                    if (model != null)
                    {
                        GlobalEvent.FireEvent<TrackType, BaseTimeModel, double, bool>(nameof(GlobalEvent.编辑窗口跳转时间), TrackType.视频, model, model.OriginStartPosition, true);
                    }
                    else
                    {
                        // This branch runs only when no adjoining clip was found, so model is null
                        // here and the current video is cleared.
                        EditorModel.CurrentPlayVideo = model;
                    }
                }
            }
            // Reset on every tick that passes the first check so the next wall-clock advance
            // covers just one interval.
            _timerTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Steps the timeline back one interval, clamped at 0 (axis 20 becomes 0), re-syncs players
        /// only if video can seek, and leaves playback paused.
        /// </summary>
        public void OnBackward()
        {
            if (EditorModel == null)
            {
                return;
            }
            var currentAxisTime = EditorModel.CurrentAxisTime - _interval;
            if (currentAxisTime < 0)
            {
                currentAxisTime = 0;
            }
            EditorModel.CurrentAxisTime = currentAxisTime;
            if (CanVideoSeek)
            {
                EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
            }
            if (IsPlay)
            {
                IsPlay = false;
                _videoTimer.Stop();
            }
        }

        /// <summary>
        /// Steps the timeline forward one interval, clamped at MaxTotalDuration, with the same
        /// re-sync and pause as OnBackward.
        /// </summary>
        public void OnForward()
        {
            if (EditorModel == null)
            {
                return;
            }
            var currentAxisTime = EditorModel.CurrentAxisTime + _interval;
            var maxTotalDuration = EditorModel.MaxTotalDuration;
            if (currentAxisTime > maxTotalDuration)
            {
                currentAxisTime = maxTotalDuration;
            }
            EditorModel.CurrentAxisTime = currentAxisTime;
            if (CanVideoSeek)
            {
                EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
            }
            if (IsPlay)
            {
                IsPlay = false;
                _videoTimer.Stop();
            }
        }

        /// <summary>
        /// Syncs all players to the timeline position when a press on the slider begins.
        /// </summary>
        private void Slider_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            BehaviorManager.Track("播放器-调整播放位置");
            EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
        }

        /// <summary>
        /// A click without a drag syncs all players again; the drag flags are reset for the next
        /// drag.
        /// </summary>
        private void Slider_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _hasTrackEvent = false;
            if (!_isDragging)
            {
                EditorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
            }
            _isDragging = false;
        }

        private void Slider_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            // The first delta of a drag pauses all players through the global event, once per
            // drag.
            if (!_isDragging)
            {
                _isDragging = true;
            }
            if (!_hasTrackEvent)
            {
                GlobalEvent.FireEvent(nameof(GlobalEvent.设置播放器状态), false);
                _hasTrackEvent = true;
                BehaviorManager.Track("播放器-拖动调整播放位置");
            }
            // 2000000 ticks is 200 ms, so the video player is sought at most about five times a
            // second while dragging; voice audio and music are not sought here.
            if (DateTime.Now.Ticks - _dragTicks > 2000000)
            {
                EditorModel.SetPlayPosition(TrackType.视频);
                _dragTicks = DateTime.Now.Ticks;
            }
        }

        private void Player_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Updates the effect area only when the resized player shows video.
            var mediaElement = sender as Unosquare.FFME.MediaElement;
            if (mediaElement.HasVideo)
            {
                UpdateEffectWorkAreaAspectRatio(mediaElement);
            }
        }

        /// <summary>
        /// Fits the video into the player (letterbox), then sizes EffectGrid to a 16:9 box derived
        /// from that fitted size. Example: 1920x1080 video in an 800x600 player fits to 800x450 and
        /// EffectGrid becomes 800x450.
        /// </summary>
        private void UpdateEffectWorkAreaAspectRatio(Unosquare.FFME.MediaElement mediaElement)
        {
            // Natural size is zero or less until the media reports video dimensions; the method
            // does nothing then.
            if (mediaElement.NaturalVideoHeight <= 0 || mediaElement.NaturalVideoWidth <= 0)
            {
                return;
            }
            double width = 0;
            double height = 0;

            var videoAspectRatio = ((double)mediaElement.NaturalVideoHeight) / ((double)mediaElement.NaturalVideoWidth);
            var mediaElementAspectRatio = mediaElement.ActualHeight / mediaElement.ActualWidth;
            // A video taller than the player's box is fitted by height. Example: 1080x1920 video
            // in 800x600 gives height 600, width 337.5.
            if (videoAspectRatio > mediaElementAspectRatio)
            {
                height = mediaElement.ActualHeight;
                width = height / videoAspectRatio;
            }
            else
            {
                width = mediaElement.ActualWidth;
                height = width * videoAspectRatio;
            }

            double effectEditableWidth = 0;
            double effectEditableHeight = 0;
            // Takes the fitted height and widens it to 16:9; the portrait example becomes about
            // 1066.7x600.
            if (height > effectEditableHeight)
            {
                effectEditableHeight = height;
                effectEditableWidth = effectEditableHeight * 16 / 9;
            }

            // Replaces the box with one based on width only when the fitted width is larger than
            // the 16:9 width found from the height.
            if (width > effectEditableWidth)
            {
                effectEditableWidth = width;
                effectEditableHeight = effectEditableWidth * 9 / 16;
            }

            if (effectEditableWidth > 0)
            {
                EffectGrid.Width = effectEditableWidth;
            }

            if (effectEditableHeight > 0)
            {
                EffectGrid.Height = effectEditableHeight;
            }

            // The effect list is given the fitted video's own width-to-height ratio, not the 16:9
            // box's.
            var effectWorkAreaAspectRatio = width / height;
            EffectListBox.EditableAreaAspectRatio = effectWorkAreaAspectRatio;
        }

        /// <summary>
        /// A newly opened source resumes playing if needed, takes the position saved by the last
        /// queued seek, and receives the current clip's speed.
        /// </summary>
        private async void Player_MediaOpened(object sender, MediaOpenedRoutedEventArgs e)
        {
            if (IsPlay)
            {
                await Player.Play();
            }
            Player.Position = _currentVideoPosition;
            if (EditorModel.CurrentPlayVideo == null)
            {
                return;
            }
            var speedRatio = EditorModel.CurrentPlayVideo.SpeedRatio;
            Player.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
            // The clock is started 100 ms after opening, as queued seeks with the flag set stop
            // it.
            if (IsPlay)
            {
                await Task.Delay(100);
                _videoTimer.Start();
            }
            if (Player.HasVideo)
            {
                UpdateEffectWorkAreaAspectRatio(Player);
            }
        }

        /// <summary>
        /// Music source opening: resumes playing when playing, restores the saved music position,
        /// applies the clip's inverse speed.
        /// </summary>
        private async void MusicPlayer_MediaOpened(object sender, MediaOpenedRoutedEventArgs e)
        {
            if (IsPlay)
            {
                await MusicPlayer.Play();
            }
            MusicPlayer.Position = _currentMusicPosition;
            if (EditorModel.CurrentPlayMusic != null)
            {
                var speedRatio = EditorModel.CurrentPlayMusic.SpeedRatio;
                MusicPlayer.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
            }
        }

        /// <summary>
        /// Voice-audio source opening, handled like music with the voice-audio player and position.
        /// </summary>
        private async void AudioPlayer_MediaOpened(object sender, MediaOpenedRoutedEventArgs e)
        {
            if (IsPlay)
            {
                await AudioPlayer.Play();
            }
            AudioPlayer.Position = _currentAudioPosition;
            if (EditorModel.CurrentPlayAudio != null)
            {
                var speedRatio = EditorModel.CurrentPlayAudio.SpeedRatio;
                AudioPlayer.SpeedRatio = speedRatio <= 0 ? 1 : 1.0 / speedRatio;
            }
        }

        /// <summary>
        /// When the audio device stops, the player that raised the event reloads its current media.
        /// </summary>
        private async void Media_AudioDeviceStopped(object sender, EventArgs e)
        {
            if (sender is Unosquare.FFME.MediaElement mediaElement)
            {
                await mediaElement?.ChangeMedia();
            }
        }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the named property; every property of this control uses it
        /// for binding updates.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
