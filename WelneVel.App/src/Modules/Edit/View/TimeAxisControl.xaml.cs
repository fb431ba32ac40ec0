/*
 * Code-behind for a timeline editor view. It turns mouse, stylus and wheel input into horizontal
 * scrolling, play-head moves and clip-volume changes on the EditorModel taken from the
 * DataContext's EditorCutPage, and it drives a right-click menu whose entries run EditorModel
 * commands. _editorModel is fetched lazily by ScrollViewer_ScrollChanged or _ScrollView_Up, and
 * handlers that read it need one of those to have run first. Press, move and release share
 * _isDown, _isDragging and _startPoint, so a press must reach _ScrollView_Down before move and
 * release act as a drag. Scrolling also asks ImageCacheManager for images of the visible time
 * range, and it defers that request while a fetch is under way.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// TimeAxisControl.xaml 的交互逻辑
    /// </summary>
    public partial class TimeAxisControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// 音频轴标尺边距。
        /// </summary>
        private Thickness btm;

        /// <summary> 音频轴标尺边距。 </summary>
        public Thickness AudioMargin
        {
            get => btm;
            set
            {
                // The notification is raised only when the margin actually changes.
                if (EqualityComparer<Thickness>.Default.Equals(btm, value))
                {
                    return;
                }

                btm = value;
                OnPropertyChanged(nameof(AudioMargin));
            }
        }

        private EditorModel _editorModel;
        /// <summary>
        /// _scrollChangedTicks holds the time of the latest scroll seen during a fetch,
        /// _delayFetchImageTask is the wait for that fetch to settle, and _preVolume is the clip
        /// volume captured on hover for the undo entry.
        /// </summary>
        private long _scrollChangedTicks;
        private Task _delayFetchImageTask;
        private double _preVolume;

        /// <summary>
        /// 右键菜单列表。
        /// </summary>
        private ObservableCollection<MenuType> bto = new ObservableCollection<MenuType>
        {
            new MenuType {Name = "删除", HotKey = "     Delete"},
            new MenuType {Name = "拷贝", HotKey = "     Ctrl+V"},
            new MenuType {Name = "分割", HotKey = "     Ctrl+B"},
            new MenuType {Name = "分离音频"},
            new MenuType {Name = "自动填充"},
            new MenuType {Name = "调速"},
        };

        /// <summary> 右键菜单列表。 </summary>
        public ObservableCollection<MenuType> MenuList
        {
            get => bto;
            set
            {
                // This is reference equality on the collection, so assigning the same instance
                // raises nothing.
                if (Equals(bto, value))
                {
                    return;
                }

                bto = value;
                OnPropertyChanged(nameof(MenuList));
            }
        }

        public ICommand MenuCommand
        {
            get
            {
                // Each read builds a new command. The handler closes the menu and releases mouse
                // capture before it dispatches on the entry's Name, so names must match the case
                // labels exactly; an unmatched name does nothing.
                return new DelegateCommand<MenuType>(m =>
                {
                    menuPop.IsOpen = false;
                    Mouse.Capture(null);
                    switch (m.Name)
                    {
                        case "删除":
                            BehaviorManager.Track("时间轴-删除(菜单)");
                            _editorModel.AxisDeleteCommand.Execute(null);
                            break;
                        case "拷贝":
                            BehaviorManager.Track("时间轴-复制(菜单)");
                            _editorModel.AxisCopyCommand.Execute(null);
                            break;
                        case "分割":
                            BehaviorManager.Track("时间轴-分割(菜单)");
                            _editorModel.AxisCutCommand.Execute(null);
                            break;
                        case "自动填充":
                            BehaviorManager.Track("时间轴-自动填充(菜单)");
                            _editorModel.AxisAutoFillCommand.Execute(null);
                            break;
                        case "分离音频":
                            BehaviorManager.Track("时间轴-分离音频(菜单)");
                            _editorModel.AxisDetachCommand.Execute(null);
                            break;
                        case "调速":
                            BehaviorManager.Track("时间轴-弹出调速框(菜单)");
                            // Places the speed popup relative to _menuMousePoint, which is
                            // measured against btn_speed: a right-click at (200, 50) gives offsets
                            // (115, 30).
                            speedPop.HorizontalOffset = -85 + _menuMousePoint.X;
                            speedPop.VerticalOffset = -20 + _menuMousePoint.Y;
                            speedPop.IsOpen = true;
                            break;
                        default:
                            break;
                    }
                });
            }
        }

        public TimeAxisControl()
        {
            InitializeComponent();
            this.Loaded += (s, e) =>
            {
                var win = Window.GetWindow(this);
                // Loaded can fire more than once, so the handler is removed before it is added,
                // which keeps a single subscription on the window.
                win.PreviewMouseDown -= Win_PreviewMouseDown;
                win.PreviewMouseDown += Win_PreviewMouseDown;
            };
        }

        private void Win_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press on a ListBoxItem whose DataContext is a MenuType is a menu click, so the
            // popup stays open for MenuCommand; any other press in the window closes it.
            var listBoxElement = (e.OriginalSource as DependencyObject).FindAnchestor<ListBoxItem>();
            if (listBoxElement != null && listBoxElement.DataContext is MenuType)
            {
                return;
            }
            if (this.menuPop.IsOpen)
            {
                this.menuPop.IsOpen = false;
            }
        }

        /// <summary>
        /// 音频轴-上下拉动Thumb。
        /// </summary>
        private void Audio_DragDelta(object sender, DragDeltaEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb.DataContext is CutAudioModel)
            {
                var selectedAudio = thumb.DataContext as CutAudioModel;
                // Dragging up gives a negative VerticalChange and raises the volume by one full
                // unit per 40 pixels. From 0.8, a 20-pixel drag up gives 0.8 + 0.5 = 1.3, which is
                // clamped to 1; video clips use the same scale and range.
                var newVolume = selectedAudio.Volume - e.VerticalChange / 40;
                if (newVolume > 1)
                {
                    selectedAudio.Volume = 1;
                }
                else if (newVolume < 0)
                {
                    selectedAudio.Volume = 0;
                }
                else
                {
                    selectedAudio.Volume = newVolume;
                }
            }
            else if (thumb.DataContext is CutVideoModel)
            {
                var selectedVideo = thumb.DataContext as CutVideoModel;
                var newVolume = selectedVideo.Volume - e.VerticalChange / 40;
                if (newVolume > 1)
                {
                    selectedVideo.Volume = 1;
                }
                else if (newVolume < 0)
                {
                    selectedVideo.Volume = 0;
                }
                else
                {
                    selectedVideo.Volume = newVolume;
                }
            }
        }

        /// <summary>
        /// 音频轴-鼠标悬停。
        /// </summary>
        private void Thumb_MouseEnter(object sender, MouseEventArgs e)
        {
            var thumb = sender as Thumb;
            var pVisual = thumb.FindAnchestor<Grid>();
            double x;
            // Positions the audio ruler 40 pixels left of the pointer inside the enclosing Grid,
            // kept between 0 and ActualWidth - 40; with the pointer at 30 the margin is 0.
            x = e.GetPosition(pVisual).X - 40;
            if (x < 0)
                x = 0;
            else if (x > pVisual.ActualWidth - 40)
                x = pVisual.ActualWidth - 40;
            AudioMargin = new Thickness { Left = x };

            // The volume at hover time is the baseline that Thumb_DragCompleted compares against,
            // so a drag must begin with this hover for its undo entry to hold the right old value.
            if (thumb.DataContext is CutAudioModel)
            {
                var selectedAudio = thumb.DataContext as CutAudioModel;
                _preVolume = selectedAudio.Volume;
            }
            else if (thumb.DataContext is CutVideoModel)
            {
                var selectedVideo = thumb.DataContext as CutVideoModel;
                _preVolume = selectedVideo.Volume;
            }
        }

        /// <summary>
        /// 音频轴-拖拽完成事件。
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var thumb = sender as Thumb;
            if (thumb.DataContext is CutAudioModel)
            {
                var selectedAudio = thumb.DataContext as CutAudioModel;
                // An undo entry is pushed only when the volume changed. Its pair holds a
                // BsonDeepClone copy reset to the old volume and the live clip carrying the new
                // one.
                if (_preVolume != selectedAudio.Volume)
                {
                    var cloneAudio = selectedAudio.BsonDeepClone();
                    cloneAudio.Volume = _preVolume;
                    _editorModel.UndoStack.Push(new OperateHistory(TrackType.音频)
                    {
                        OperateType = OperateType.修改,
                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneAudio, selectedAudio)
                    });
                }
                BehaviorManager.Track("时间轴-调整音频音量");
            }
            else if (thumb.DataContext is CutVideoModel)
            {
                var selectedVideo = thumb.DataContext as CutVideoModel;
                if (_preVolume != selectedVideo.Volume)
                {
                    var cloneVideo = selectedVideo.BsonDeepClone();
                    cloneVideo.Volume = _preVolume;
                    _editorModel.UndoStack.Push(new OperateHistory(TrackType.视频)
                    {
                        OperateType = OperateType.修改,
                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(cloneVideo, selectedVideo)
                    });
                }
                BehaviorManager.Track("时间轴-调整视频音量");
            }
        }

        /// <summary>
        /// Scoller 滚动事件。
        /// </summary>
        private async void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Takes the editor model from the EditorCutPage in DataContext the first time it is
            // available.
            if (_editorModel == null)
            {
                _editorModel = (this.DataContext as EditorCutPage)?.EditorModel;
            }

            if (_editorModel == null)
            {
                return;
            }

            // While ImageCacheManager is fetching, each scroll only refreshes _scrollChangedTicks.
            // The first such scroll starts a background wait, and later ones extend that wait
            // instead of starting more fetches.
            if (ImageCacheManager.Instance.IsFetching)
            {
                _scrollChangedTicks = DateTime.Now.Ticks;
                if (_delayFetchImageTask == null || _delayFetchImageTask.IsCompleted)
                {
                    _delayFetchImageTask = Task.Run(() =>
                    {
                        var ticks = DateTime.Now.Ticks - _scrollChangedTicks;
                        // Polls every 100 ms until 3,000,000 ticks (0.3 s) pass with no new scroll
                        // and no fetch running.
                        while (ticks < 3000000 || ImageCacheManager.Instance.IsFetching)
                        {
                            ticks = DateTime.Now.Ticks - _scrollChangedTicks;
                            SpinWait.SpinUntil(() => false, 100);
                        }
                    });
                    await _delayFetchImageTask;
                    // Reads the ScrollViewer's current offset rather than this event's, because
                    // more scrolling may have happened during the wait.
                    var sv = sender as ScrollViewer;
                    var width = sv.ActualWidth;
                    // 160 pixels equal one TimeUnit. At offset 320 with TimeUnit 2 the start is
                    // 320 / 160 * 2 * 1000 = 4000, and the span covers the visible width on the
                    // same scale.
                    var startDuration = (int)((sv.HorizontalOffset / 160) * _editorModel.TimeUnit * 1000);
                    var durationInt = (int)(width / 160 * _editorModel.TimeUnit * 1000);
                    await ImageCacheManager.Instance.FetchImageAsync(_editorModel, startDuration.GetDivisibleInt(100), durationInt);
                }
            }
            else
            {
                var width = (sender as ScrollViewer).ActualWidth;
                var startDuration = (int)((e.HorizontalOffset / 160) * _editorModel.TimeUnit * 1000);
                var durationInt = (int)(width / 160 * _editorModel.TimeUnit * 1000);
                await ImageCacheManager.Instance.FetchImageAsync(_editorModel, startDuration.GetDivisibleInt(100), durationInt);
            }
        }

        /// <summary>
        /// 时间轴-拖拽。
        /// </summary>
        private void AxisThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            if (_editorModel == null)
            {
                return;
            }

            // The player is paused once per press; _ScrollView_Up clears _hasPausedPlay so the
            // next drag pauses it again.
            if (!_hasPausedPlay)
            {
                GlobalEvent.FireEvent("设置播放器状态", false);
                _hasPausedPlay = true;
            }

            var width = _editorModel.MaxElementWidth;
            // Keeps the play-head offset within 0 and MaxElementWidth.
            var latestOffsetX = _editorModel.CurrentAxisOffsetX + e.HorizontalChange;
            if (latestOffsetX < 0)
            {
                _editorModel.CurrentAxisOffsetX = 0;
            }
            else if (latestOffsetX > width)
            {
                _editorModel.CurrentAxisOffsetX = width;
            }
            else
            {
                _editorModel.CurrentAxisOffsetX = latestOffsetX;
            }

            // Seeks the video at most once per 2,000,000 ticks (0.2 s) of dragging, and
            // Thumb_DragCompleted_1 applies the final position.
            if (DateTime.Now.Ticks - _dragTicks > 2000000)
            {
                _editorModel.SetPlayPosition(TrackType.视频);
                _dragTicks = DateTime.Now.Ticks;
            }
        }

        /// <summary>
        /// 标记是否走XXX_MouseMove流程。
        /// </summary>
        private bool _isDown = false;

        /// <summary>
        /// 标记是否在拖拽。
        /// </summary>
        private bool _isDragging = false;

        /// <summary>
        /// 标记点击开始点。
        /// </summary>
        private Point _startPoint;

        private bool _hasPausedPlay = false;
        private long _dragTicks = DateTime.Now.Ticks;

        private void ScrollViewer_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Mouse events promoted from a stylus carry a StylusDevice and are skipped because the
            // stylus handlers already route the same press to the shared _ScrollView_* methods, so
            // each press is handled once.
            if (e.StylusDevice != null)
            {
                return;
            }
            _ScrollView_Down(sender, e);
        }

        private void ScrollViewer_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            _ScrollView_Move(sender, e);
        }

        private void ScrollViewer_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            _ScrollView_Up(sender, e);
        }

        private void ScrollViewer_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            _ScrollView_Down(sender, e);
        }

        private void ScrollViewer_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            _ScrollView_Move(sender, e);
        }

        private void ScrollViewer_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            _ScrollView_Up(sender, e);
        }

        /// <summary>
        /// 点下滚动条
        /// </summary>
        private void _ScrollView_Down(object sender, InputEventArgs e)
        {
            // Only presses on a Border tagged "Axis" or on a Grid can start a drag, and only when
            // the hit element's visual parent is the ScrollContentPresenter.
            if (!"Axis".Equals((e.Source as Border)?.Tag)
                && !(e.Source is Grid))
            {
                return;
            }

            if (VisualTreeHelper.GetParent(e.OriginalSource as DependencyObject) is ScrollContentPresenter)
            {
                var scroll = sender as ScrollViewer;
                var dot = Mouse.GetPosition(scroll);
                // Capturing the mouse keeps move and release events coming to the ScrollViewer
                // after the pointer leaves it.
                scroll.CaptureMouse();
                _startPoint = dot;
                _isDown = true;
            }
        }

        /// <summary>
        /// 移动滚动条。
        /// </summary>
        private void _ScrollView_Move(object sender, InputEventArgs e)
        {
            if (!_isDown)
                return;
            var scroll = sender as ScrollViewer;
            var curPoint = Mouse.GetPosition(scroll);
            if (scroll == null)
            {
                return;
            }
            //判定是否在拖拽
            if (!_isDragging)
            {
                // A drag begins only once the pointer moves past the system drag distance on
                // either axis, so a small wobble still counts as a click in _ScrollView_Up.
                if (Math.Abs(curPoint.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(curPoint.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    BehaviorManager.Track("时间轴-滚动");
                    _isDragging = true;
                }
            }

            //执行拖拽
            if (_isDragging)
            {
                var temp = curPoint;
                // Scrolls by the movement since the previous move and then resets _startPoint, so
                // the content follows the pointer: moving 30 pixels right lowers the offset by 30.
                scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset + (_startPoint.X - temp.X));
                _startPoint = temp;
            }
        }

        /// <summary>
        /// 松手
        /// </summary>
        private void _ScrollView_Up(object sender, InputEventArgs e)
        {
            // Every release clears the press state and the capture. A release that ended a drag
            // stops here, so it does not also move the play head.
            _hasPausedPlay = false;
            _isDown = false;
            Mouse.Capture(null);
            if (_isDragging)
            {
                _isDragging = false;
                return;
            }

            if (!"Axis".Equals((e.Source as Border)?.Tag))
            {
                return;
            }
            // A Thumb counts as a timeline click only when it is tagged "Common".
            if (e.OriginalSource is Thumb)
            {
                var thumb = e.OriginalSource as Thumb;
                if (!"Common".Equals(thumb.Tag))
                {
                    return;
                }
            }
            var touchText = (e is StylusEventArgs) ? "（触摸）" : "";
            BehaviorManager.Track("时间轴-" + touchText + "改变播放位置");
            // A release that ends a clip drag in a DraggableListBox does not move the play head.
            var dragBox = (e.OriginalSource as FrameworkElement).FindAnchestor<DraggableListBox>();
            if (dragBox != null && dragBox.IsDragging)
            {
                return;
            }
            if (_editorModel == null)
            {
                _editorModel = (this.DataContext as EditorCutPage).EditorModel;
            }

            if (_editorModel == null)
            {
                return;
            }
            var scroll = sender as ScrollViewer;
            var dot = Mouse.GetPosition(scroll);
            var timeUnit = _editorModel.TimeUnit;
            var maxWidth = _editorModel.MaxElementWidth;
            // Converts the click to a content position. Past MaxElementWidth it snaps to 10 pixels
            // before the end, so with offset 500, pointer 120 and width 600 the play head goes to
            // 590.
            var offsetX = scroll.HorizontalOffset + dot.X;
            if (offsetX > maxWidth)
            {
                offsetX = maxWidth - 10;
            }
            //避免轴<0
            if (offsetX < 0)
            {
                offsetX = 0;
            }
            _editorModel.CurrentAxisOffsetX = offsetX;
            _editorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
        }

        private void ScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scroll = sender as ScrollViewer;
            if (scroll == null)
            {
                return;
            }
            // Wheel input scrolls sideways: a positive Delta, such as 120 for one notch up, moves
            // the view 120 pixels left.
            scroll.ScrollToHorizontalOffset(scroll.HorizontalOffset - e.Delta);
        }

        private void DraggableListBox_PreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The point, measured against btn_speed, is kept for placing the speed popup when "调速"
            // is chosen.
            _menuMousePoint = e.GetPosition(this.btn_speed);
            // First throws if an entry is missing, so MenuList must keep each of the six names
            // looked up here.
            var splitItem = MenuList.First(m => string.Equals("分割", m.Name));
            splitItem.IsEnabled = _editorModel.CanCut;
            var deleteItem = MenuList.First(m => string.Equals("删除", m.Name));
            deleteItem.IsEnabled = _editorModel.SelectedTimeModel != null;
            var copyItem = MenuList.First(m => string.Equals("拷贝", m.Name));
            copyItem.IsEnabled = _editorModel.SelectedTimeModel != null;
            var fillItem = MenuList.First(m => string.Equals("自动填充", m.Name));
            var detachItem = MenuList.First(m => string.Equals("分离音频", m.Name));
            var adjustSpeedItem = MenuList.First(m => string.Equals("调速", m.Name));
            // Effect clips hide every entry except delete and copy. Video clips hide auto-fill and
            // enable detach per CanDetach. For all other clips detach is hidden, and auto-fill
            // shows only for clips in CutMusicList, enabled while the music is shorter than the
            // video.
            if (_editorModel.SelectedTimeModel is CutEffectModel)
            {
                splitItem.IsVisible = false;
                fillItem.IsVisible = false;
                detachItem.IsVisible = false;
                adjustSpeedItem.IsVisible = false;
            }
            else
            {
                splitItem.IsVisible = true;
                fillItem.IsVisible = true;
                detachItem.IsVisible = true;
                adjustSpeedItem.IsVisible = true;
                if (_editorModel.SelectedTimeModel is CutVideoModel)
                {
                    fillItem.IsVisible = false;
                    detachItem.IsVisible = true;
                    detachItem.IsEnabled = _editorModel.CanDetach;
                }
                else
                {
                    detachItem.IsVisible = false;
                    var audio = _editorModel.SelectedTimeModel as CutAudioModel;
                    if (_editorModel.CutAudioList.IndexOf(audio) >= 0)
                    {
                        //原音频不能填充
                        fillItem.IsVisible = false;
                    }
                    else if (_editorModel.CutMusicList.IndexOf(audio) >= 0)
                    {
                        fillItem.IsVisible = true;
                        //音乐填满时间轴不能进行填充
                        fillItem.IsEnabled = _editorModel.MaxMusicDuration < _editorModel.MaxVideoDuration;
                    }
                    else
                    {
                        fillItem.IsVisible = false;
                    }
                }
            }
            menuPop.IsOpen = true;
        }

        /// <summary>
        /// A pick in one track becomes the editor's selected clip, which the timeline commands and
        /// the right-click menu act on, and clears the picks in the other tracks.
        /// </summary>
        private void Track_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var track = sender as DraggableListBox;
            if (track.SelectedItem == null)
            {
                return;
            }
            // Setting another track's selection to null raises that track's own SelectionChanged,
            // which returns at the null check above, so clearing does not recurse.
            foreach (var other in new[] { videoListBox, effectListBox, audioListBox, musicListBox })
            {
                if (other != track)
                {
                    other.SelectedItem = null;
                }
            }
            (this.DataContext as EditorCutPage).EditorModel.SelectedTimeModel = track.SelectedItem as BaseTimeModel;
        }

        /// <summary>
        /// 标记菜单点击点。
        /// </summary>
        private Point _menuMousePoint;

        /// <summary>
        /// Applies the final play position after an axis drag, because AxisThumb_DragDelta seeks
        /// only every 0.2 s and may have skipped the last move.
        /// </summary>
        private void Thumb_DragCompleted_1(object sender, DragCompletedEventArgs e)
        {
            _editorModel?.SetPlayPosition(TrackType.视频);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName) => this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
