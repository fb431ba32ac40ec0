/*
 * Turns a timeline track's ListBox into an editing surface where each clip can be moved along the
 * track or resized by dragging an edge thumb. Mouse and stylus input both go through the same
 * press, move and release logic. A press records the grabbed element and the start point and
 * captures input. Once the pointer passes the system drag threshold, the clip's model is
 * snapshotted and two snap guide lines are created; each later move recomputes position or
 * duration from that snapshot and snaps to nearby clip edges on all four editor lists. Final
 * placement, overlap repair, moves between the two audio tracks and undo entries are committed
 * when mouse capture is lost, which also resets the drag state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// ListBox whose items panel is expected to be a Canvas; the value of TrackType decides which
    /// move and commit rules apply.
    /// </summary>
    public class DraggableListBox : ListBox
    {
        /// <summary>
        /// Track kind of this list, defaulting to TrackType.无. It is compared against 视频, 音频, 音乐
        /// and 特效 to choose between video reordering, the vertical hop between the two audio tracks
        /// and the effect clamp.
        /// </summary>
        public static readonly DependencyProperty TrackTypeProperty = DependencyProperty.Register(
            "TrackType", typeof(TrackType), typeof(DraggableListBox), new PropertyMetadata(TrackType.无));

        static DraggableListBox()
        {
            // Makes WPF look up the default style keyed by this type rather than the plain ListBox
            // style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DraggableListBox), new FrameworkPropertyMetadata(typeof(DraggableListBox)));
        }

        public TrackType TrackType
        {
            get => (TrackType)GetValue(TrackTypeProperty);
            set => SetValue(TrackTypeProperty, value);
        }

        /// <summary>
        /// Each read builds a new command whose action calls the BringToFront extension on the
        /// given ListBoxItem.
        /// </summary>
        public ICommand BringToFrontCommand
        {
            get => new DelegateCommand<ListBoxItem>(li =>
                {
                    li.BringToFront();
                });
        }

        /// <summary>
        /// Set on the first resize move of a video clip, so the thumbnail fetch runs once during
        /// the drag; it is fetched again and cleared at commit.
        /// </summary>
        private bool _hasFetchImage;
        /// <summary>
        /// True from a press that grabbed something until capture is lost; while false, moves and
        /// releases are ignored.
        /// </summary>
        private bool _isDown;
        /// <summary>
        /// True once the pointer has passed the drag threshold. Only then do moves change models
        /// and does the capture-loss handler commit anything.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Items panel in which item positions live. Pointer positions are read relative to it, and
        /// it takes the mouse capture for whole-item moves.
        /// </summary>
        private Canvas _canvas;
        /// <summary>
        /// Either the resize Thumb, whose HorizontalAlignment tells which edge is dragged, or the
        /// whole ListBoxItem being moved. In both cases the model is reached through its
        /// ListBoxItem ancestor.
        /// </summary>
        private FrameworkElement _originalElement;
        /// <summary>
        /// Snap guide lines on the ScrollViewer's adorner layer. They are shown at a snapped edge
        /// and otherwise hidden or collapsed, and are removed and nulled at commit.
        /// </summary>
        private LineAdorner _leftLineElement;
        private LineAdorner _rightLineElement;
        private AdornerLayer _scrollviewerLayer;
        /// <summary>
        /// Pointer position at the press. Every offset during the drag is measured from this point,
        /// not from the previous move.
        /// </summary>
        private Point _startPoint;
        private Point _previewPoint;
        /// <summary>
        /// Sum of the widths of neighbouring video clips already swapped past during this move. It
        /// is subtracted from the offset so that the next swap needs another half width of travel,
        /// and it is reset to 0 when capture is lost.
        /// </summary>
        private double _hasDragOffset;

        public bool IsDragging => _isDragging;

        /// <summary>
        /// Taken lazily from ItemsSource; it stays null if ItemsSource is not an
        /// IEnumerable&lt;BaseTimeModel&gt;.
        /// </summary>
        private IEnumerable<BaseTimeModel> _baseTimeModelList;

        /// <summary>
        /// 拖动目标轨道
        /// </summary>
        private TrackType _targetTrackType;

        /// <summary>
        /// 视频原始索引
        /// </summary>
        private int _videoOriginalIndex;

        /// <summary>
        /// 原始模型 用于计算元素偏移量 防止累加误差
        /// </summary>
        private BaseTimeModel _originalModel;

        /// <summary>
        /// 编辑主模型
        /// </summary>
        private EditorModel _editorModel;

        /// <summary>
        /// Turns on snapping to nearby clip edges during resizes and moves.
        /// </summary>
        private bool _isAutoPark = true;

        /// <summary>
        /// 上一轨道偏移量
        /// </summary>
        private double _preLeftOffset;

        /// <summary>
        /// 当前交换位置
        /// </summary>
        private double _currentExchangePosition;

        /// <summary>
        /// Mouse and stylus events both feed _Down, _Move and _Up, while the result of a drag is
        /// committed only in the LostMouseCapture handler.
        /// </summary>
        public DraggableListBox()
        {
            Loaded += DraggableListBox_Loaded;
            PreviewMouseLeftButtonDown += DraggableListBox_PreviewMouseLeftButtonDown;
            PreviewMouseMove += DraggableListBox_PreviewMouseMove;
            PreviewMouseLeftButtonUp += DraggableListBox_PreviewMouseLeftButtonUp;

            PreviewMouseRightButtonDown += DraggableListBox_PreviewMouseRightButtonDown;

            PreviewStylusDown += DraggableListBox_PreviewStylusDown;
            PreviewStylusMove += DraggableListBox_PreviewStylusMove;
            PreviewStylusUp += DraggableListBox_PreviewStylusUp;

            LostMouseCapture += DraggableListBox_LostMouseCapture;
        }

        /// <summary>
        /// Selects the item under the pointer on a right press without starting any drag.
        /// </summary>
        private void DraggableListBox_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            var item = ((DependencyObject)e.OriginalSource).FindAnchestor<ListBoxItem>();
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        private void DraggableListBox_PreviewStylusDown(object sender, StylusDownEventArgs e)
        {
            _Down(sender, e);
        }

        private void DraggableListBox_PreviewStylusUp(object sender, StylusEventArgs e)
        {
            _Up(sender, e);
        }

        private void DraggableListBox_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            _Move(sender, e);
        }

        private void DraggableListBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // WPF promotes stylus input to mouse events that carry a StylusDevice. Returning here,
            // and in the two mouse handlers below, keeps a touch from being handled twice, since
            // the stylus handlers already call the shared logic.
            if (e.StylusDevice != null)
            {
                return;
            }
            _Down(sender, e);
        }

        private void DraggableListBox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            _Move(sender, e);
        }

        private void DraggableListBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (e.StylusDevice != null)
            {
                return;
            }
            _Up(sender, e);

        }

        /// <summary>
        /// Decides what a press grabs. If the hit element's parent (or, when that is not a Thumb,
        /// its grandparent) is a Thumb tagged "Common", a resize starts and that Thumb captures the
        /// mouse. Otherwise, a press inside a ListBoxItem starts a whole-item move, with the canvas
        /// taking the capture. A Thumb with any other Tag starts nothing. Exceptions are logged and
        /// reported instead of being thrown.
        /// </summary>
        private void _Down(object sender, InputEventArgs e)
        {
            if (_canvas == null)
            {
                // Fallback for a press that arrives before Loaded has cached the panel; move and
                // release make the same check.
                _canvas = this.FindItemsPanel() as Canvas;
            }
            Point point = Mouse.GetPosition(_canvas);
            try
            {
                // Looking two levels up covers a Thumb that sits one or two levels above the
                // element that was actually hit.
                DependencyObject originalSource = VisualTreeHelper.GetParent((DependencyObject)e.OriginalSource);
                if (!(originalSource is Thumb))
                {
                    originalSource = VisualTreeHelper.GetParent(originalSource);
                }

                // The item is selected before the code checks what was hit, so even a press that
                // starts no drag selects it.
                var listBoxItem = ((DependencyObject)e.OriginalSource).FindAnchestor<ListBoxItem>();
                if (listBoxItem != null)
                {
                    listBoxItem.IsSelected = true;
                }

                if (originalSource is Thumb)
                {
                    Thumb thumb = originalSource as Thumb;
                    if (string.Equals("Common", thumb.Tag?.ToString()))
                    {
                        _isDown = true;

                        _previewPoint = _startPoint = point;

                        _originalElement = originalSource as Thumb;

                        _originalElement.CaptureMouse();

                        // Marks the press as handled for later handlers on the event route.
                        e.Handled = true;
                    }
                }
                else if (listBoxItem != null)
                {
                    _isDown = true;

                    _startPoint = point;

                    _originalElement = listBoxItem;

                    _canvas.CaptureMouse();

                    e.Handled = true;
                }

                //bring to front
                if (listBoxItem != null)
                {
                    listBoxItem.BringToFront();
                }

                // On the two audio tracks the whole list box is raised as well, because their
                // items can be drawn at a Canvas.Top of 40 or -40, over the neighbouring track,
                // during a move.
                if (TrackType == TrackType.音频 || TrackType == TrackType.音乐)
                {
                    this.BringToFront();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.ToString());
                AppCenter.TrackException(ex, "已捕获的异常");
            }
        }

        /// <summary>
        /// Runs on every pointer move while pressed. The first move beyond the system minimum drag
        /// distance sets the drag up. Every later move recomputes the clip from the press point and
        /// the snapshot: it either resizes from one edge, or shifts the whole item with snapping,
        /// video swapping or audio track switching.
        /// </summary>
        private void _Move(object sender, InputEventArgs e)
        {
            if (!_isDown)
            {
                return;
            }

            if (_canvas == null)
            {
                _canvas = this.FindItemsPanel() as Canvas;
            }

            Point point = Mouse.GetPosition(_canvas);

            if (!_isDragging)
            {
                // Travel on either axis counts. For example, with a minimum of 4, a move from
                // (100,20) to (105,20) starts the drag.
                if (Math.Abs(point.X - _startPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(point.Y - _startPoint.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    // Whether a Thumb or a ListBoxItem was pressed, the model is found through the
                    // nearest ListBoxItem ancestor.
                    BaseTimeModel baseTimeModel = (_originalElement.FindAnchestor<ListBoxItem>() as ListBoxItem).DataContext as BaseTimeModel;

                    EditorModel editorModel = this.FindAnchestor<EditorCutPage>().EditorModel;

                    // 拖动方式
                    string btnStr = (e is StylusEventArgs ? "（触摸）" : "");

                    // An item whose DataContext is not a BaseTimeModel cancels the press, so later
                    // moves do nothing.
                    if (baseTimeModel == null)
                    {
                        _isDown = false;
                        return;
                    }

                    _isDragging = true;

                    // Starts as this list's own track; only the 音频 and 音乐 move branches change it.
                    _targetTrackType = TrackType;

                    var scrollviewer = this.FindAnchestor<ScrollViewer>();
                    // The guides start hidden at the clip's current left and right edges and
                    // appear only when a snap is found.
                    _leftLineElement = new LineAdorner(scrollviewer, -1.0);
                    _rightLineElement = new LineAdorner(scrollviewer, -1.0);

                    _leftLineElement.LeftOffset = baseTimeModel.ElementStartPosition;
                    _rightLineElement.LeftOffset = baseTimeModel.ElementStartPosition + baseTimeModel.ElementWidth;
                    _leftLineElement.Visibility = Visibility.Hidden;
                    _rightLineElement.Visibility = Visibility.Hidden;
                    _scrollviewerLayer = AdornerLayer.GetAdornerLayer(scrollviewer);
                    _scrollviewerLayer.Add(_leftLineElement);
                    _scrollviewerLayer.Add(_rightLineElement);

                    if (_originalElement is Thumb)
                    {
                        //记录操作
                        BehaviorManager.Track($"时间轴-{btnStr}改变（{TrackType}）时长");
                        _previewPoint = Mouse.GetPosition(_canvas);
                    }
                    else
                    {
                        BehaviorManager.Track($"时间轴-{btnStr}拖动{TrackType}");
                        if (TrackType == TrackType.视频)
                        {
                            // Saved so the video reorder undo entry can record the list position
                            // the clip started from.
                            _videoOriginalIndex = editorModel.CutVideoList.ViewIndexOf(baseTimeModel as CutVideoModel);
                        }
                    }

                    // Deep copy taken before any change. All later geometry is computed from this
                    // copy plus the total pointer offset, and it becomes the "before" half of each
                    // undo entry.
                    _originalModel = baseTimeModel.BsonDeepClone();

                    // Timeline slot the dragged video clip occupies for swapping. It starts at the
                    // original StartPosition and moves each time a neighbour is swapped past.
                    _currentExchangePosition = _originalModel.StartPosition;
                }
            }

            if (_isDragging)
            {
                // The live model is read from the owning ListBoxItem on every move; this is the
                // one that gets changed, while _originalModel stays as the reference.
                point = Mouse.GetPosition(_canvas);

                var listBoxItem = _originalElement.FindAnchestor<ListBoxItem>();

                BaseTimeModel baseTimeModel = listBoxItem.DataContext as BaseTimeModel;

                // The editor model is looked up on the first dragging move and reused afterwards.
                if (_editorModel == null)
                {
                    _editorModel = this.FindAnchestor<EditorCutPage>().EditorModel;
                }

                if (_originalElement is Thumb)
                {
                    // Total horizontal pointer travel since the press, so repeated moves never
                    // accumulate.
                    double mouseOffset = point.X - _startPoint.X;

                    //dragging left
                    if (_originalElement.HorizontalAlignment == HorizontalAlignment.Left)
                    {
                        // For the left edge, moving right shrinks the width by the same amount,
                        // and the width never drops below 15. Example: left 100, width 80 and
                        // offset +70 give a left of 170, which is past maxLeft 165, so left
                        // becomes 165 and width 15.
                        double originalLeft = _originalModel.ElementStartPosition;
                        double originalWidth = _originalModel.ElementWidth;

                        double tempLeft = originalLeft + mouseOffset;
                        double tempWidth = originalWidth - mouseOffset;

                        double maxLeft = originalLeft + originalWidth - 15;

                        if (tempLeft > maxLeft)
                        {
                            tempLeft = maxLeft;
                            tempWidth = 15;
                        }

                        // 自动对齐
                        if (_isAutoPark)
                        {
                            // Returns the pixel position of another clip's edge within snap reach
                            // of the moved left edge, or -1 if there is none. A hit replaces the
                            // left edge while the right edge stays put.
                            double left = _GetLatestPosition(_editorModel, _originalModel, mouseOffset, baseTimeModel, true);

                            _leftLineElement.LeftOffset = left < 0 ? 0 : left;
                            _leftLineElement.Visibility = left < 0 ? Visibility.Collapsed : Visibility.Visible;

                            if (left >= 0)
                            {
                                // With a snapped left edge, the width is recomputed so the right
                                // edge stays at originalLeft + originalWidth; the 15 minimum is
                                // then applied again.
                                tempWidth = originalLeft + originalWidth - left;
                                tempLeft = left;
                            }

                            if (tempLeft > maxLeft)
                            {
                                tempLeft = maxLeft;
                                tempWidth = 15;
                            }

                        }

                        // Effect models skip the source-trim bookkeeping. The left edge stops at 0
                        // and the duration follows from the width alone; for example, width 80
                        // with TimeUnit 1 and SpeedRatio 1 gives 80*1000/160 = 500.
                        if (baseTimeModel is CutEffectModel)
                        {
                            if (tempLeft < 0)
                            {
                                tempLeft = 0;
                                tempWidth = originalLeft + originalWidth;
                            }

                            baseTimeModel.ElementStartPosition = tempLeft;

                            double duration = tempWidth * (1000.0 * baseTimeModel.TimeUnit) / 160 / baseTimeModel.SpeedRatio;
                            baseTimeModel.Duration = duration;
                        }
                        else
                        {
                            // Shrinking from the left trims the source. OriginStartPosition moves
                            // forward and Duration drops by the same time amount, both computed
                            // from the snapshot.
                            if (tempWidth <= originalWidth)
                            {
                                //减少宽度
                                double durationOffset = (originalWidth - tempWidth) * (1000.0 * baseTimeModel.TimeUnit) / 160 / baseTimeModel.SpeedRatio;
                                baseTimeModel.OriginStartPosition = _originalModel.OriginStartPosition + durationOffset;
                                baseTimeModel.Duration = _originalModel.Duration - durationOffset;
                                baseTimeModel.ElementStartPosition = tempLeft;
                            }
                            else
                            {
                                //增加宽度

                                double tempDurationOffset = tempWidth - originalWidth;
                                // Growth of the left edge, in pixels, is limited by the source
                                // time available before OriginStartPosition. For example, TimeUnit
                                // 1, SpeedRatio 1 and OriginStartPosition 200 give 160/1000*200 =
                                // 32 pixels.
                                double maxDurationOffset = 160 / (1000.0 * _originalModel.TimeUnit) * _originalModel.OriginStartPosition * _originalModel.SpeedRatio;

                                if (tempDurationOffset > maxDurationOffset)
                                {
                                    // Growth beyond the limit is handed back to the left position.
                                    // Asking for 50 with a limit of 32 moves tempLeft 18 to the
                                    // right and keeps a growth of 32.
                                    tempLeft -= maxDurationOffset - tempDurationOffset;
                                    tempDurationOffset = maxDurationOffset;
                                }

                                // Audio clips stop at the start of the track by taking the
                                // negative left out of the growth. For example, a left of -10 with
                                // a growth of 30 gives a left of 0 and a growth of 20.
                                if (tempLeft < 0 && baseTimeModel is CutAudioModel)
                                {
                                    tempDurationOffset += tempLeft;
                                    tempLeft = 0;
                                }

                                // The growth in pixels is converted to time; OriginStartPosition
                                // then moves back and Duration grows by that amount.
                                double offSetLeft = tempDurationOffset * (1000.0 * baseTimeModel.TimeUnit) / 160 / baseTimeModel.SpeedRatio;
                                baseTimeModel.OriginStartPosition = _originalModel.OriginStartPosition - offSetLeft;
                                baseTimeModel.Duration = _originalModel.Duration + offSetLeft;

                                baseTimeModel.ElementStartPosition = tempLeft;
                            }
                        }
                    }
                    else
                    {
                        //dragging right 

                        double tempWidth = _originalModel.ElementWidth + mouseOffset;

                        // For the right edge, the width is the snapshot width plus the pointer
                        // travel, with a minimum of 15.
                        if (tempWidth < 15)
                        {
                            tempWidth = 15;
                        }

                        // 自动对齐
                        if (_isAutoPark)
                        {
                            // Same snap search for the right edge, measured from the snapshot's
                            // end. A hit sets the width so the clip reaches that edge.
                            double right = _GetLatestPosition(_editorModel, _originalModel, mouseOffset, baseTimeModel, false);

                            _rightLineElement.LeftOffset = right < 0 ? 0 : right;
                            _rightLineElement.Visibility = right < 0 ? Visibility.Collapsed : Visibility.Visible;

                            if (right >= 0)
                            {
                                tempWidth = right - _originalModel.ElementStartPosition;
                            }

                            if (tempWidth < 15)
                            {
                                tempWidth = 15;
                            }
                          
                        }

                        // Width is converted to duration as on the left edge. For example, width
                        // 160 with TimeUnit 1 and SpeedRatio 2 gives 160*1000/160/2 = 500.
                        double tempDuration = tempWidth * (1000.0 * baseTimeModel.TimeUnit) / 160 / baseTimeModel.SpeedRatio;

                        if (baseTimeModel is CutEffectModel)
                        {
                            baseTimeModel.Duration = tempDuration;
                        }
                        else
                        {
                            // Non-effect clips cannot run past the end of their source, so the
                            // duration is capped at OriginDuration minus OriginStartPosition.
                            if (tempDuration + _originalModel.OriginStartPosition > _originalModel.OriginDuration)
                            {
                                tempDuration = _originalModel.OriginDuration - _originalModel.OriginStartPosition;
                            }

                            baseTimeModel.Duration = tempDuration;
                        }
                    }

                    //修改宽度后触发音频重绘
                    baseTimeModel.RaisePropertyChanged(r => r.RaiseAudioPicProp);

                    if (!_hasFetchImage && TrackType == TrackType.视频)
                    {
                        _hasFetchImage = true;

                        //重绘视频截图
                        ImageCacheManager.Instance.FetchImageAsync(
                            this.FindAnchestor<EditorCutPage>().EditorModel, 
                            ((int) baseTimeModel.StartPosition).GetDivisibleInt(),
                           (int)(6.25 * baseTimeModel.TimeUnit * 1000));
                    }
                }
                else
                {
                    #region  平移（目标轨道检测）

                    //整体平移
                    double offSetX = point.X - _startPoint.X;
                    //记录上一次的偏移量（用于鼠标抬起时计算实际偏移量）
                    _preLeftOffset = offSetX;
                    // 自动对齐
                    if (_isAutoPark)
                    {
                        // Item1 and Item2 are the pixel positions of snap edges for the moved left
                        // and right edges, or -1 when none is in reach; the guides follow them.
                        var tuple = _GetLatestPosition(_editorModel, _originalModel, offSetX, baseTimeModel);

                        _leftLineElement.LeftOffset = tuple.Item1 < 0 ? 0 : tuple.Item1;
                        _rightLineElement.LeftOffset = tuple.Item2 < 0 ? 0 : tuple.Item2;

                        _leftLineElement.Visibility = tuple.Item1 < 0 ? Visibility.Collapsed : Visibility.Visible;
                        _rightLineElement.Visibility = tuple.Item2 < 0 ? Visibility.Collapsed : Visibility.Visible;

                        // A left-edge hit wins over a right-edge hit. A right-only hit shifts the
                        // clip so its end meets that edge; for example, start 100, width 80 and a
                        // right snap at 200 give an offset of 200 - 100 - 80 = 20.
                        if (tuple.Item1 >= 0 && tuple.Item2 >= 0)
                        {
                            _preLeftOffset = tuple.Item1 - _originalModel.ElementStartPosition;
                        }
                        else if (tuple.Item1 >= 0)
                        {
                            _preLeftOffset = tuple.Item1 - _originalModel.ElementStartPosition;
                        }
                        else if (tuple.Item2 >= 0)
                        {
                            _preLeftOffset = tuple.Item2 - _originalModel.ElementStartPosition - _originalModel.ElementWidth;
                        }
                    }

                    //偏移后的实际位置
                    baseTimeModel.ElementStartPosition = _originalModel.ElementStartPosition + _preLeftOffset;

                    // Video clips reorder instead of overlapping. When the part of the offset not
                    // yet used by swaps (_preLeftOffset minus _hasDragOffset) reaches half a
                    // neighbour's width, that neighbour jumps to the other side of the dragged
                    // clip.
                    if (TrackType == TrackType.视频)
                    {
                        if (_baseTimeModelList == null)
                        {
                            _baseTimeModelList = ItemsSource as IEnumerable<BaseTimeModel>;
                        }

                        //向右拖动时
                        if (_preLeftOffset - _hasDragOffset > 0)
                        {
                            // The right neighbour is the clip that starts, within 1, at the slot
                            // plus the dragged clip's AxisDuration. Example: A at 0 with
                            // AxisDuration 1000, and B at 1000 with width 160. Dragging A 80
                            // pixels right moves B to 0, moves the slot to B's end, and sets
                            // _hasDragOffset to 160.
                            BaseTimeModel other =
                                _baseTimeModelList.FirstOrDefault(
                                    b =>
                                        Math.Abs(b.StartPosition - _currentExchangePosition - _originalModel.AxisDuration) < 1
                                        && b != baseTimeModel);

                            if (other != null && _preLeftOffset - _hasDragOffset >= (other.ElementWidth / 2))
                            {
                                other.StartPosition = _currentExchangePosition;
                                _currentExchangePosition = other.StartPosition + other.AxisDuration;

                                _hasDragOffset += other.ElementWidth;
                            }
                        }
                        //向左拖动时
                        else if (_preLeftOffset - _hasDragOffset < 0)
                        {
                            // The left neighbour is the clip that ends, within 1, at the slot.
                            // Once the drag passes half its width, it shifts right by the dragged
                            // clip's AxisDuration and the slot takes its old start.
                            BaseTimeModel other =
                                _baseTimeModelList.FirstOrDefault(
                                    b =>
                                        Math.Abs(b.StartPosition + b.AxisDuration - _currentExchangePosition) < 1
                                        && b != baseTimeModel);

                            if (other != null && _preLeftOffset - _hasDragOffset <= -other.ElementWidth / 2)
                            {
                                double originStartPositonTemp = other.StartPosition;
                                other.StartPosition += _originalModel.AxisDuration;

                                _currentExchangePosition = originStartPositonTemp;

                                _hasDragOffset -= other.ElementWidth;
                            }
                        }
                    }
                    else if (TrackType == TrackType.音频)
                    {
                        // If the pointer is more than 40 below the top of this canvas, the item is
                        // drawn 40 lower and the 音乐 track becomes the target; otherwise the item
                        // stays on its own track.
                        double topValue = point.Y > 40 ? 40 : 0;
                        //记录当前顶部位置
                        Canvas.SetTop(listBoxItem, topValue);
                        _targetTrackType = point.Y > 40 ? TrackType.音乐 : TrackType;
                    }
                    else if (TrackType == TrackType.音乐)
                    {
                        // If the pointer is above this canvas, the item is drawn 40 higher and the
                        // 音频 track becomes the target.
                        double topValue = point.Y < 0 ? -40 : 0;
                        Canvas.SetTop(listBoxItem, topValue);
                        _targetTrackType = point.Y < 0 ? TrackType.音频 : TrackType;
                    }
                    #endregion
                }
            }
        }

        /// <summary>
        /// Release changes no model. It only logs the end of a drag and marks the event handled;
        /// the commit itself runs in the LostMouseCapture handler.
        /// </summary>
        private void _Up(object sender, InputEventArgs e)
        {
            if (!_isDown)
            {
                return;
            }
            if (_canvas == null)
            {
                _canvas = this.FindItemsPanel() as Canvas;
            }
            if (_isDragging)
            {
                string str = e is StylusEventArgs ? "（触摸）" : "";
                BehaviorManager.Track($"时间轴-{str}结束拖动{TrackType}");
            }
            e.Handled = true;
        }

        /// <summary>
        /// Commits the drag when capture ends. Resizes are restored or repaired for overlap and get
        /// an undo entry; moves settle their final position according to the track type. Afterwards
        /// the guides are removed, the editor totals are refreshed, and the play position is moved
        /// to the clip. The press and drag flags are cleared in every case, even when no drag
        /// happened.
        /// </summary>
        private void DraggableListBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            _hasDragOffset = 0;
            if (_isDragging)
            {
                EditorModel editorModel = this.FindAnchestor<EditorCutPage>().EditorModel;

                var listBoxItem = _originalElement.FindAnchestor<ListBoxItem>();

                BaseTimeModel baseTimeModel = listBoxItem.DataContext as BaseTimeModel;

                if (_originalElement is Thumb)
                {
                    // A resized video clip keeps its original start, and its SpeedRatio is raised
                    // to at least 0.125; ResetVideoPosition then lays the video list out again.
                    if (TrackType == TrackType.视频)
                    {
                        //重置视频素材时间还原（固定位置，无变化）
                        baseTimeModel.ElementStartPosition = _originalModel.ElementStartPosition;
                        //避免模型变形
                        if (baseTimeModel.SpeedRatio < 0.125)
                        {
                            baseTimeModel.SpeedRatio = 0.125;
                        }

                        editorModel.ResetVideoPosition();
                    }

                    if (_hasFetchImage)
                    {
                        _hasFetchImage = false;

                        //重绘视频截图
                        ImageCacheManager.Instance.FetchImageAsync(
                            this.FindAnchestor<EditorCutPage>().EditorModel,
                            ((int) baseTimeModel.StartPosition).GetDivisibleInt(),
                            (int) (6.25*baseTimeModel.TimeUnit*1000));
                    }

                    #region 限制音视频总时长

                    // After a resize, a clip on either audio track is trimmed so it does not
                    // overlap its neighbours on the same list.
                    if (TrackType == TrackType.音频 || TrackType == TrackType.音乐)
                    {
                        if (_baseTimeModelList == null)
                        {
                            _baseTimeModelList = ItemsSource as IEnumerable<BaseTimeModel>;
                        }

                        //检查右边元素
                        var baseTimeModelListOrdered = _baseTimeModelList.OrderBy(c => c.StartPosition);

                        // The right neighbour is the first clip that starts after this one. If
                        // this clip runs into it, Duration is cut so the clip ends there; for
                        // example, start 0, a neighbour at 1000 and SpeedRatio 2 give a Duration
                        // of 500.
                        var rightAudioElement =
                            baseTimeModelListOrdered?.FirstOrDefault(c => c.StartPosition > baseTimeModel.StartPosition);

                        if (rightAudioElement != null)
                        {
                            //还原（多出的部分）
                            if (baseTimeModel.StartPosition + baseTimeModel.AxisDuration > rightAudioElement.StartPosition)
                            {
                                baseTimeModel.Duration = (rightAudioElement.StartPosition - baseTimeModel.StartPosition) /
                                                         baseTimeModel.SpeedRatio;
                            }
                        }

                        //检查左边元素
                        var leftAudioElement =
                            baseTimeModelListOrdered?.LastOrDefault(c => c.StartPosition < baseTimeModel.StartPosition);

                        // The left neighbour is the last clip that starts before this one. If it
                        // ends past this clip's start, the start moves right by the overlap and
                        // Duration shrinks by overlap / SpeedRatio. For example, a neighbour
                        // ending at 1200 and a start of 1000 with SpeedRatio 1 give a start of
                        // 1200 and 200 less Duration.
                        if (leftAudioElement != null)
                        {
                            if (leftAudioElement.StartPosition + leftAudioElement.AxisDuration >
                                baseTimeModel.StartPosition)
                            {
                                double offsetPosition = leftAudioElement.StartPosition + leftAudioElement.AxisDuration -
                                                        baseTimeModel.StartPosition;
                                baseTimeModel.StartPosition += offsetPosition;

                                baseTimeModel.Duration = baseTimeModel.Duration - offsetPosition /
                                                         baseTimeModel.SpeedRatio;
                            }
                        }
                    }

                    #endregion

                    // The undo entry pairs the pre-drag snapshot with the live, modified model.
                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                    {
                        OperateType = OperateType.修改,
                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                    });
                }
                else if (TrackType == TrackType.特效)
                {
                    // For an effect move, the final left is the snapshot left plus the last
                    // offset. Past MaxElementWidth it is pulled back to the maximum minus the clip
                    // width, and below 0 it becomes 0. For example, a maximum of 1000, width 80
                    // and a computed left of 1050 give 920.
                    double maxElementWidth = editorModel.MaxElementWidth;

                    double left = _originalModel.ElementStartPosition + _preLeftOffset;

                    if (left > maxElementWidth)
                    {
                        left = maxElementWidth - _originalModel.ElementWidth;
                    }

                    if (left < 0)
                    {
                        left = 0;
                    }

                    baseTimeModel.ElementStartPosition = left;

                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                    {
                        OperateType = OperateType.修改,
                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                    });
                }
                else if (TrackType == TrackType.音频 || TrackType == TrackType.音乐)
                {
                    //交换位置
                    if (_baseTimeModelList == null)
                    {
                        _baseTimeModelList = ItemsSource as IEnumerable<BaseTimeModel>;
                    }

                    // Same-track audio move. A free spot takes the new left, which is at least 0.
                    // On overlap, the clip is butted against a neighbour in the drag direction:
                    // when moving left, against the nearest clip ending at or before its original
                    // start; when moving right, against the nearest clip starting at or after its
                    // original end. With no such neighbour, it goes to 0 only if the new left was
                    // clamped to 0; otherwise no position is set here and no undo entry is pushed.
                    if (_targetTrackType == TrackType)
                    {
                        bool isOverlap = _IsOverlap(_baseTimeModelList, baseTimeModel, _preLeftOffset);

                        double left1 = _originalModel.ElementStartPosition + _preLeftOffset;

                        if (left1 < 0)
                        {
                            left1 = 0;
                        }

                        if (!isOverlap)
                        {
                            baseTimeModel.ElementStartPosition = left1;

                            editorModel.UndoStack.Push(new OperateHistory(TrackType)
                            {
                                OperateType = OperateType.修改,
                                Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                            });
                        }
                        else
                        {
                            // The other clips on this track, sorted by start, with the dragged
                            // clip left out.
                            List<BaseTimeModel> tempList = new List<BaseTimeModel>();

                            foreach (var timeModel in _baseTimeModelList)
                            {
                                if (timeModel != baseTimeModel)
                                {
                                    tempList.Add(timeModel);
                                }
                            }

                            var list = tempList.OrderBy(b => b.StartPosition);

                            // 由右往左
                            if (_preLeftOffset < 0)
                            {
                                var leftElement =
                                    list.LastOrDefault(
                                        b => b.StartPosition + b.AxisDuration <= _originalModel.StartPosition);
                                if (leftElement != null)
                                {
                                    //修改起始位置
                                    baseTimeModel.StartPosition = leftElement.StartPosition + leftElement.AxisDuration;

                                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                                    {
                                        OperateType = OperateType.修改,
                                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                                    });
                                } //重置起始位置
                                else if (left1 == 0)
                                {
                                    baseTimeModel.StartPosition = 0;

                                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                                    {
                                        OperateType = OperateType.修改,
                                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                                    });
                                }
                            }
                            // 由左往右
                            else
                            {
                                var rightElement = list.FirstOrDefault(
                                    b => _originalModel.StartPosition + _originalModel.AxisDuration <= b.StartPosition);
                                if (rightElement != null)
                                {
                                    // 修改起始位置
                                    baseTimeModel.StartPosition = rightElement.StartPosition - baseTimeModel.AxisDuration;

                                    //目标轨道
                                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                                    {
                                        OperateType = OperateType.修改,
                                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                                    });
                                } //重置到起点
                                else if (left1 == 0)
                                {
                                    baseTimeModel.StartPosition = 0;

                                    editorModel.UndoStack.Push(new OperateHistory(TrackType)
                                    {
                                        OperateType = OperateType.修改,
                                        Modified = new Tuple<BaseTimeModel, BaseTimeModel>(_originalModel, baseTimeModel)
                                    });
                                }
                            }
                        }
                    }
                    else
                    {
                        //初始位置计算
                        double originalPosition = _originalModel.ElementStartPosition + _preLeftOffset;

                        if (originalPosition < 0)
                        {
                            originalPosition = 0;
                        }

                        // Cross-track move. The clip moves from CutAudioList to CutMusicList, or
                        // back, only if it would not overlap any clip on the target list; the undo
                        // entry stores a deep copy taken before the move. On overlap,
                        // StartPosition is restored from the snapshot. Either way, the vertical
                        // offset shown during the drag is reset to 0 afterwards.
                        if (TrackType == TrackType.音频)
                        {
                            if (!_IsOverlap(editorModel.CutMusicList, baseTimeModel, _preLeftOffset))
                            {
                                CutAudioModel sourceModel = listBoxItem.DataContext as CutAudioModel;
                                var sourceClone = sourceModel.BsonDeepClone();

                                editorModel.CutAudioList.Remove(sourceModel);
                                baseTimeModel.ElementStartPosition = originalPosition;
                                editorModel.CutMusicList.Add(sourceModel);
                                editorModel.RaisePropertyChanged(r => r.MaxElementWidth);
                                editorModel.RaisePropertyChanged(r => r.TimeUnitList);

                                //设置selected
                                editorModel.SelectedTimeModel = sourceModel;

                                editorModel.UndoStack.Push(new OperateHistory(TrackType.音乐 | TrackType.音频)
                                {
                                    OperateType = OperateType.音频上下拖动,
                                    Modified = new Tuple<BaseTimeModel, BaseTimeModel>(sourceClone, sourceModel)
                                });
                            }
                            else
                            {
                                //还原
                                baseTimeModel.StartPosition = _originalModel.StartPosition;
                            }
                        }
                        else if (TrackType == TrackType.音乐)
                        {
                            if (!_IsOverlap(editorModel.CutAudioList, baseTimeModel, _preLeftOffset))
                            {
                                CutAudioModel sourceModel = listBoxItem.DataContext as CutAudioModel;
                                var sourceClone = sourceModel.BsonDeepClone();

                                editorModel.CutMusicList.Remove(sourceModel);
                                baseTimeModel.ElementStartPosition = originalPosition;
                                editorModel.CutAudioList.Add(sourceModel);
                                editorModel.RaisePropertyChanged(r => r.MaxElementWidth);
                                editorModel.RaisePropertyChanged(r => r.TimeUnitList);
                                //设置selected
                                editorModel.SelectedTimeModel = sourceModel;

                                editorModel.UndoStack.Push(new OperateHistory(TrackType.音频 | TrackType.音乐)
                                {
                                    OperateType = OperateType.音频上下拖动,
                                    Modified = new Tuple<BaseTimeModel, BaseTimeModel>(sourceClone, sourceModel)
                                });
                            }
                            else
                            {
                                //还原
                                baseTimeModel.StartPosition = _originalModel.StartPosition;
                            }
                        }

                        //改变顶部位置
                        Canvas.SetTop(listBoxItem, 0);
                    }
                }
                else if (TrackType == TrackType.视频)
                {
                    editorModel.CutVideoList.ViewIndexOf(baseTimeModel as CutVideoModel);

                    // Stores the list position saved when the drag started together with the moved
                    // clip; ResetVideoPosition then lays the video list out again.
                    editorModel.UndoStack.Push(new OperateHistory(TrackType.视频)
                    {

                        OperateType = OperateType.视频交换位置,
                        VideoMoved = new Tuple<int, BaseTimeModel>(_videoOriginalIndex, baseTimeModel)
                    });

                    _editorModel.ResetVideoPosition();
                }


                // The guides are taken off the adorner layer and dropped; the next drag creates
                // new ones.
                _scrollviewerLayer.Remove(_leftLineElement);
                _scrollviewerLayer.Remove(_rightLineElement);
                _leftLineElement = null;
                _rightLineElement = null;
                // Total width, total duration and the time scale list may have changed, so change
                // notifications are raised for each of them.
                editorModel.RaisePropertyChanged(r => r.MaxElementWidth);
                editorModel.RaisePropertyChanged(r => r.MaxTotalDuration);
                editorModel.RaisePropertyChanged(r => r.TimeUnitList);

                GlobalEvent.FireEvent("设置播放器状态", false);
                // Puts the play position at StartPosition + 1 of the clip and applies it to the
                // video track and both audio tracks.
                editorModel.CurrentAxisTime = baseTimeModel.StartPosition + 1;
                editorModel.SetPlayPosition(TrackType.视频 | TrackType.音频 | TrackType.音乐);
            }
            // Runs after every capture loss, whether or not a drag happened, so the next press
            // starts from a clean state.
            _isDragging = false;
            _isDown = false;
        }

        /// <summary>
        /// 是否重叠
        /// </summary>
        /// <param name="baseTimeModelList"></param>
        /// <param name="baseTimeModel"></param>
        /// <param name="offsetX">偏移量</param>
        /// <returns></returns>
        private bool _IsOverlap(IEnumerable<BaseTimeModel> baseTimeModelList, BaseTimeModel baseTimeModel, double offsetX)
        {
            bool isOverlap = false;

            // Converts the pixel offset to time; for example, offsetX -80 with TimeUnit 1 gives
            // -500. Positions are tested from the snapshot, not from the live model.
            double originalStartPosition = offsetX / 160 * _originalModel.TimeUnit * 1000;

            // A clip whose moved end lies before 0 counts as overlapping.
            if (_originalModel.StartPosition + _originalModel.AxisDuration + originalStartPosition < 0)
            {
                return true;
            }

            foreach (BaseTimeModel c in baseTimeModelList)
            {
                if (baseTimeModel != c)
                {
                    // Ranges that only touch at an edge do not overlap. A moved clip starting
                    // before c overlaps only if its end passes c's start; otherwise it overlaps
                    // only if its start is before c's end. The first overlap found ends the loop.
                    if (_originalModel.StartPosition + originalStartPosition < c.StartPosition)
                    {
                        isOverlap = _originalModel.StartPosition + originalStartPosition + _originalModel.AxisDuration >
                                    c.StartPosition;
                    }
                    else
                    {
                        isOverlap = _originalModel.StartPosition + originalStartPosition < c.StartPosition + c.AxisDuration;
                    }

                    if (isOverlap)
                    {
                        break;
                    }
                }
            }

            return isOverlap;
        }

        /// <summary>
        /// Snap search for a whole-clip move. The clip is shifted by elementLeftOffset pixels, and
        /// its start and end are compared with the start and end of every other clip on the four
        /// editor lists; distances under minOffset count as hits. For each edge, the first hit in
        /// list order (video, audio, music, effect) is kept.
        /// </summary>
        private Tuple<double, double> _GetLatestPosition(EditorModel editorModel, BaseTimeModel baseTimeModel, double elementLeftOffset, BaseTimeModel currentBaseTimeModel)
        {
            double leftElementOffset = -1, rightElementOffset = -1;

            // Snap reach in time. TimeUnit 1 gives 31.25, which converts to 31.25/1000*160 = 5
            // pixels.
            double minOffset = 0.03125 * baseTimeModel.TimeUnit * 1000;

            double offsetStartPosition = (elementLeftOffset / 160) * baseTimeModel.TimeUnit * 1000;

            double left = baseTimeModel.StartPosition + offsetStartPosition;
            double right = left + baseTimeModel.AxisDuration;

            var models = new IEnumerable<BaseTimeModel>[]
            {
                editorModel.CutVideoList,
                editorModel.CutAudioList,
                editorModel.CutMusicList,
                editorModel.CutEffectList
            };

            foreach (var model in models)
            {
                // A null list is treated as empty.
                foreach (var item in model ?? Enumerable.Empty<BaseTimeModel>())
                {
                    if (item != currentBaseTimeModel)
                    {
                        if (leftElementOffset == -1)
                        {
                            //向左右对其
                            if (Math.Abs(left - item.StartPosition) < minOffset)
                            {
                                leftElementOffset = item.StartPosition;
                            }
                            else if (Math.Abs(left - item.StartPosition - item.AxisDuration) < minOffset)
                            {
                                //向右对齐
                                leftElementOffset = item.StartPosition + item.AxisDuration;
                            }
                        }

                        if (rightElementOffset == -1)
                        {
                            if (Math.Abs(right - item.StartPosition) < minOffset)
                            {
                                rightElementOffset = item.StartPosition;
                            }
                            else if (Math.Abs(right - item.StartPosition - item.AxisDuration) < minOffset)
                            {
                                rightElementOffset = item.StartPosition + item.AxisDuration;
                            }
                        }

                        // The break only leaves the current list; the -1 checks stop later lists
                        // from replacing hits already found.
                        if (leftElementOffset >= 0 && rightElementOffset >= 0)
                        {
                            break;
                        }
                    }
                }
            }

            // Converts time back to pixels, with -1 meaning no hit. For example, 1000 with
            // TimeUnit 1 gives 1000/1000*160 = 160.
            leftElementOffset = leftElementOffset < 0 ? -1 : leftElementOffset / 1000 / editorModel.TimeUnit * 160;

            rightElementOffset = rightElementOffset < 0 ? -1 : rightElementOffset / 1000 / editorModel.TimeUnit * 160;

            return new Tuple<double, double>(leftElementOffset, rightElementOffset);
        }

        /// <summary>
        /// Single-edge snap search for resizing. isLeft picks either the moved start or the end,
        /// where the end is taken as Duration * SpeedRatio after StartPosition. The first hit in a
        /// list ends the scan of that list, but a hit in a later list replaces an earlier one,
        /// since no -1 check guards the assignment.
        /// </summary>
        private double _GetLatestPosition(EditorModel editorModel, BaseTimeModel baseTimeModel, double elementLeftOffset, BaseTimeModel currentBaseTimeModel, bool isLeft)
        {
            double elementOffset = -1;

            // Same snap reach as the move search: 5 pixels' worth of time.
            double minOffset = 0.03125 * baseTimeModel.TimeUnit * 1000;

            double offsetStartPosition = (elementLeftOffset / 160) * baseTimeModel.TimeUnit * 1000;

            double left = baseTimeModel.StartPosition + offsetStartPosition;
            double right = left + (baseTimeModel.Duration * baseTimeModel.SpeedRatio);

            var models = new IEnumerable<BaseTimeModel>[]
            {
                editorModel.CutVideoList,
                editorModel.CutAudioList,
                editorModel.CutMusicList,
                editorModel.CutEffectList
            };

            foreach (var model in models)
            {
                foreach (var item in model ?? Enumerable.Empty<BaseTimeModel>())
                {
                    if (item != currentBaseTimeModel)
                    {
                        if (isLeft)
                        {
                            if (Math.Abs(left - item.StartPosition) < minOffset)
                            {
                                elementOffset = item.StartPosition;
                            }
                            else if (Math.Abs(left - item.StartPosition - item.Duration * item.SpeedRatio) < minOffset)
                            {
                                //向右对齐
                                elementOffset = item.StartPosition + item.Duration * item.SpeedRatio;
                            }
                        }
                        else
                        {
                            if (Math.Abs(right - item.StartPosition) < minOffset)
                            {
                                elementOffset = item.StartPosition;
                            }
                            else if (Math.Abs(right - item.StartPosition - item.Duration * item.SpeedRatio) < minOffset)
                            {
                                elementOffset = item.StartPosition + item.Duration * item.SpeedRatio;
                            }
                        }

                        if (elementOffset >= 0)
                        {
                            break;
                        }
                    }
                }
            }

            elementOffset = elementOffset < 0 ? -1 : elementOffset / 1000 / editorModel.TimeUnit * 160;

            return elementOffset;
        }

        private void DraggableListBox_Loaded(object sender, RoutedEventArgs e)
        {
            // Caches the items panel on Loaded; the handlers look it up again whenever it is still
            // null.
            _canvas = this.FindItemsPanel() as Canvas;
        }
    }
}
