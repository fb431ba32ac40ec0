/*
 * A WPF user control that draws ink on its inner `inkcanvas` from its own touch and mouse
 * handlers. A press goes to StartStroke, each move to AddPointStroke, and a release to AdaptStroke
 * or AmendStroke, depending on PenType. Per-pointer state lives in `dic`, `forwardPointDic` and
 * `forwardCentPointDic`, keyed by touch id, with -1 for the mouse. Erasing creates an
 * IncrementalStrokeHitTester on press, feeds it on move and ends it on release or leave, while its
 * StrokeHit handler cuts or removes strokes. Dependency-property callbacks keep the InkCanvas
 * default attributes, editing mode, eraser shape and cursor in step, and ToBoardIndex swaps
 * strokes with the pages in `Course.Instance.BoardList`.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using WelneVel.App.Common;
using WelneVel.App.Tools;
using WelneVel.DrawingBoard.BasicElements.Shapes.Model;
using WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Controls.Drawing
{
    /// <summary>
    /// MultiInkCanvas.xaml 的交互逻辑
    /// </summary>
    public partial class MultiInkCanvas : UserControl
    {
        /// <summary>
        /// 记录之前的笔画
        /// </summary>
        private Dictionary<int, Stroke> dic = new Dictionary<int, Stroke>();

        /// <summary> 橡皮的宽度 </summary>
        public int EraserWidth = 58;
        /// <summary> 橡皮的高度 </summary>
        public int EraserHeight = 78;
        /// <summary>
        /// 笔迹过渡
        /// </summary>
        private IncrementalStrokeHitTester incrementalStrokeHitTester;
        /// <summary>多指书写</summary>
        private bool istouchDown = false;
        /// <summary>
        /// Time, in ticks, when the colored pen cursor was last set. MouseMove compares it with the
        /// current time to decide when to fall back to the hand cursor.
        /// </summary>
        private long _lastWriteTicks = DateTime.Now.Ticks;
        /// <summary>
        /// Id of the first touch still down, or -1 when none is down. For PenType 3, 4 and 5 only
        /// this touch may draw or erase; for the other types it only chooses which touch drives
        /// erasing.
        /// </summary>
        private int deviceid = -1;
        /// <summary>
        /// Touches currently pressed on the control, keyed by TouchDevice.Id. When it becomes
        /// empty, `deviceid` and `istouchDown` are reset.
        /// </summary>
        private Dictionary<int, TouchDevice> TouchPoints = new Dictionary<int, TouchDevice>();
        /// <summary>
        /// Last raw input point of each pointer, keyed like `dic`. AddPointStroke uses it as the
        /// Bezier control point for the next segment.
        /// </summary>
        private Dictionary<int, Point> forwardPointDic = new Dictionary<int, Point>();
        /// <summary>
        /// Last midpoint emitted for each pointer. StartStroke stores (0,0) here, and
        /// AddPointStroke reads an X of 0 as "no midpoint yet".
        /// </summary>
        private Dictionary<int, Point> forwardCentPointDic = new Dictionary<int, Point>();
        /// <summary>
        /// Most recent stroke created for PenType 3. StartStroke also stores it in `dic` so that
        /// moves extend it.
        /// </summary>
        private CustomStrokeMaobi customStroke;
        /// <summary>
        /// Current laser stroke (PenType 4). Each new laser stroke disposes the previous one and
        /// removes it from the canvas before replacing it.
        /// </summary>
        private CustomStrokeLaserPen pd;
        /// <summary>
        /// Most recent stroke created for PenType 5, built from a cloned point collection like the
        /// PenType 3 stroke.
        /// </summary>
        private CustomStrokeTexturePen customStroke_TexturePen;
        /// <summary>
        /// Sets up the InkCanvas, the eraser shape, the starting pen attributes and the cursor,
        /// then subscribes to the pointer events that drive drawing.
        /// </summary>
        public MultiInkCanvas()
        {
            InitializeComponent();
            inkcanvas.EditingMode = InkCanvasEditingMode.Ink;
            // The eraser shape starts at the large-tier size of 58 by 78. The erase-mode callbacks
            // rebuild it after SetEraserImageByScreenWidth changes the size.
            inkcanvas.EraserShape = new RectangleStylusShape(EraserWidth, EraserHeight);
            inkcanvas.DefaultDrawingAttributes.Width = 2;
            inkcanvas.DefaultDrawingAttributes.Height = 2;
            // The registered default is 4.0, so setting 2 fires
            // DrawingThicknessPropertyChangedCallback, which also writes the default width and
            // height.
            DrawingThickness = 2;
            // The registered default is Black, so setting White fires
            // FillColorPropertyChangedCallback. That callback updates the default ink color and
            // rebuilds the colored cursor.
            this.FillColor = Colors.White;
            this.IsHighLight = false;
            this.ForceCursor = true;
            // Builds a cursor tinted with FillColor and stamps `_lastWriteTicks`, so the
            // one-second idle check in MouseMove starts from construction.
            this._SetPenColorCursor();
            //注册事件
            this.PreviewTouchDown += MultiInkCanvas_PreviewTouchDown;
            this.PreviewTouchMove += MultiInkCanvas_PreviewTouchMove;
            this.PreviewTouchUp += MultiInkCanvas_PreviewTouchUp;
            this.TouchLeave += MultiInkCanvas_TouchLeave;
            // Mouse input uses the bubbling events. Each mouse handler checks `istouchDown` so it
            // does nothing while a touch gesture is active.
            this.MouseDown += MultiInkCanvas_MouseDown;
            this.MouseMove += MultiInkCanvas_MouseMove;
            this.MouseUp += MultiInkCanvas_MouseUp;
            this.MouseLeave += MultiInkCanvas_MouseLeave;
            // IsMultiTouch is registered with a default of true, and every touch handler returns
            // early while it is true. Setting false here enables touch drawing and fires the
            // callback that restores a visible cursor.
            this.IsMultiTouch = false;
        }

        /// <summary>
        /// Picks the eraser cursor resource for the given primary screen width and, as a side
        /// effect, resizes EraserWidth and EraserHeight. Callers must rebuild
        /// `inkcanvas.EraserShape` afterwards for the new size to take effect. For example, 1600
        /// falls in the middle tier and gives 44 by 62, 1920 or more gives 58 by 78, and anything
        /// under 1400 gives 38 by 54.
        /// </summary>
        public string SetEraserImageByScreenWidth(double primaryScreenWidth)
        {
            string eraserCurPath = "";
            if (primaryScreenWidth >= 1920)
            {
                eraserCurPath = "pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象 大.cur";
                EraserWidth = 58;
                EraserHeight = 78;
            }
            else if (primaryScreenWidth >= 1400 && primaryScreenWidth < 1920)
            {
                eraserCurPath = "pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象 中.cur";
                EraserWidth = 44;
                EraserHeight = 62;
            }
            else
            {
                eraserCurPath = "pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象 小.cur";
                EraserWidth = 38;
                EraserHeight = 54;
            }
            return eraserCurPath;
        }

        /// <summary>
        /// Starts a stroke or an erase pass for a new touch. Nothing happens while IsMultiTouch is
        /// true, and for PenType 3, 4 and 5 any touch after the first is ignored until `deviceid`
        /// returns to -1.
        /// </summary>
        private void MultiInkCanvas_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            if (IsMultiTouch)
            {
                return;
            }
            if (this.PenType == 4 || this.PenType == 3 || this.PenType == 5)
            {
                if (deviceid != -1)
                {
                    return;
                }
            }
            // Capturing the touch keeps its move and up events coming to this control even when
            // the finger slides outside it.
            this.CaptureTouch(e.TouchDevice);
            TouchPoint currentPoint = e.GetTouchPoint(this);
            if (EditingModeType == EditingModeType.Ink)
            {
                //==记录第一个指头的位置
                StartStroke(currentPoint.Position, e.TouchDevice.Id);
            }
            else if (EditingModeType == EditingModeType.Erase)
            {
                // Only the first touch creates a hit tester. A later touch in erase mode neither
                // replaces it nor feeds it.
                if (this.deviceid == -1)
                {
                    incrementalStrokeHitTester = inkcanvas.Strokes.GetIncrementalStrokeHitTester(inkcanvas.EraserShape);
                    incrementalStrokeHitTester.StrokeHit += IncrementalStrokeHitTester_StrokeHit;
                    incrementalStrokeHitTester.AddPoints(new List<Point>() { currentPoint.Position });
                }
            }
            // The first touch registered while none is tracked becomes `deviceid`. Later touches
            // are only counted so that release can tell when the last one has lifted.
            if (!TouchPoints.ContainsKey(e.TouchDevice.Id))
            {
                TouchPoints.Add(e.TouchDevice.Id, e.TouchDevice);
                if (this.deviceid == -1)
                {
                    deviceid = e.TouchDevice.Id;
                }
            }
            // While this flag is set, the mouse handlers ignore input, so mouse events raised
            // during a touch gesture do not start a second stroke.
            this.istouchDown = true;
        }

        /// <summary>
        /// Extends the touch's stroke or erase path. For PenType 3, 4 and 5 only the first touch is
        /// followed.
        /// </summary>
        private void MultiInkCanvas_PreviewTouchMove(object sender, TouchEventArgs e)
        {
            if (IsMultiTouch)
            {
                return;
            }
            if (this.PenType == 4 || this.PenType == 3 || this.PenType == 5)
            {
                if (deviceid != e.TouchDevice.Id)
                {
                    return;
                }
            }
            TouchPoint currentPoint = e.GetTouchPoint(this);
            if (EditingModeType == EditingModeType.Ink)
            {
                // AddPointStroke does nothing for an id that StartStroke never registered.
                AddPointStroke(currentPoint.Position, e.TouchDevice.Id);
            }
            else if (EditingModeType == EditingModeType.Erase)
            {
                // Erasing follows only the first touch, and only while its hit tester exists.
                if (deviceid == e.TouchDevice.Id && this.incrementalStrokeHitTester != null)
                {
                    incrementalStrokeHitTester.AddPoints(new List<Point>() { currentPoint.Position });
                }
            }
        }

        /// <summary>
        /// Finishes the touch's stroke. `deviceid` and `istouchDown` clear only once no tracked
        /// touch remains. This handler does not end an erase hit tester; MultiInkCanvas_TouchLeave
        /// does that.
        /// </summary>
        private void MultiInkCanvas_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            if (IsMultiTouch)
            {
                return;
            }
            if (this.PenType == 4 || this.PenType == 3 || this.PenType == 5)
            {
                if (deviceid != e.TouchDevice.Id)
                {
                    return;
                }
            }
            this.ReleaseTouchCapture(e.TouchDevice);
            if (TouchPoints.ContainsKey(e.TouchDevice.Id))
            {
                TouchPoints.Remove(e.TouchDevice.Id);
            }
            if (TouchPoints.Count == 0)
            {
                this.deviceid = -1;
                this.istouchDown = false;
            }
            if (EditingModeType == EditingModeType.Ink)
            {
                // The release point is added before any post-processing, so the tapering and shape
                // recognition see the finished stroke.
                var currentPoint = e.GetTouchPoint(this);
                //##添加最终数据
                AddPointStroke(currentPoint.Position, e.TouchDevice.Id);
                //##圆滑笔画速度变化
                if (PenType == 0 || PenType == 1 || PenType == 2 || PenType == 4)
                {
                    AdaptStroke(e.TouchDevice.Id);
                }
                //##自动修复
                if (PenType == 6)
                {
                    AmendStroke(e.TouchDevice.Id);
                }
            }
        }

        /// <summary>
        /// Runs without the IsMultiTouch check. Once the last tracked touch is gone, it ends and
        /// drops any erase hit tester and resets the touch state.
        /// </summary>
        private void MultiInkCanvas_TouchLeave(object sender, TouchEventArgs e)
        {
            if (TouchPoints.ContainsKey(e.TouchDevice.Id))
            {
                TouchPoints.Remove(e.TouchDevice.Id);
            }
            if (TouchPoints.Count == 0)
            {
                if (EditingModeType == EditingModeType.Erase && this.incrementalStrokeHitTester != null)
                {
                    incrementalStrokeHitTester.StrokeHit -= IncrementalStrokeHitTester_StrokeHit;
                    incrementalStrokeHitTester.EndHitTesting();
                    incrementalStrokeHitTester = null;
                }
                this.deviceid = -1;
                this.istouchDown = false;
            }
        }

        /// <summary>
        /// True from a left-button press accepted by MouseDown until MouseUp or MouseLeave.
        /// MouseMove and MouseUp act only while it is set.
        /// </summary>
        private bool isDown;
        private void MultiInkCanvas_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // A press is ignored while a mouse gesture is already running or a touch is down.
            if (e.LeftButton == MouseButtonState.Pressed && !isDown && !istouchDown)
            {
                CaptureMouse();
                //##画
                if (EditingModeType == EditingModeType.Ink)
                {
                    // Refreshing the colored cursor also stamps `_lastWriteTicks`, which restarts
                    // the idle timer used in MouseMove.
                    this._SetPenColorCursor();
                    Point currentPoint = e.GetPosition(this);
                    StartStroke(currentPoint, -1);
                }
                //##擦
                else if (EditingModeType == EditingModeType.Erase)
                {
                    // Each mouse erase gesture gets a fresh hit tester over the current strokes,
                    // using the current eraser shape. MouseUp unsubscribes it and ends it.
                    incrementalStrokeHitTester = inkcanvas.Strokes.GetIncrementalStrokeHitTester(inkcanvas.EraserShape);
                    incrementalStrokeHitTester.StrokeHit += IncrementalStrokeHitTester_StrokeHit;
                    Point currentPoint = e.GetPosition(this);
                    incrementalStrokeHitTester.AddPoints(new List<Point>() { currentPoint });
                }
                isDown = true;
            }
        }
        /// <summary>
        /// Background task that hides the cursor after the mouse stops moving in ink mode. Only one
        /// runs at a time.
        /// </summary>
        private Task _setCursorTask;
        /// <summary>
        /// Countdown in milliseconds for `_setCursorTask`. Every ink-mode MouseMove pushes it back
        /// to 300.
        /// </summary>
        private int _resetMS = 0;

        /// <summary>
        /// Sets a cursor tinted with the current FillColor and records the time, so MouseMove can
        /// switch to the hand cursor after a second without drawing.
        /// </summary>
        private void _SetPenColorCursor()
        {
            this.Cursor = ColorCursorsHelper.CreateCursor(new SolidColorBrush(this.FillColor));
            _lastWriteTicks = DateTime.Now.Ticks;
        }

        /// <summary>
        /// Hand cursor shown in ink mode after more than a second without a colored-cursor refresh.
        /// </summary>
        private void _SetPenNormalCursor()
        {
            this.Cursor = Cursors.Hand;
        }
        /// <summary>
        /// In ink mode this first manages the cursor, then extends the current mouse stroke or
        /// erase path when a gesture started by MouseDown is under way.
        /// </summary>
        private void MultiInkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (EditingModeType == EditingModeType.Ink)
            {
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _SetPenColorCursor();
                }
                // Ticks are 100 ns, so 100000 * 100 = 10,000,000 ticks is one second. Hovering for
                // over a second without the button held therefore shows the hand cursor.
                if (DateTime.Now.Ticks - _lastWriteTicks > 100000 * 100)
                {
                    _SetPenNormalCursor();
                }
                // Trace with no further moves: 300 drops to 200 and waits 100 ms, then drops to
                // 100 and waits 100 ms, then drops to 0 and the wait returns at once. The cursor
                // is hidden about 200 ms after the last move. Each new move resets the count to
                // 300 for the running task.
                _resetMS = 300;
                if (_setCursorTask == null || _setCursorTask.IsCompleted)
                {
                    _setCursorTask = System.Threading.Tasks.Task.Run(() =>
                    {
                        while (_resetMS > 0)
                        {
                            _resetMS -= 100;
                            System.Threading.SpinWait.SpinUntil(() => { return _resetMS <= 0; }, 100);
                        }
                        // The task runs on a pool thread, so the cursor change is marshalled back
                        // to the UI thread through the Dispatcher.
                        this.Dispatcher.Invoke(() =>
                        {
                            this.Cursor = System.Windows.Input.Cursors.None;
                        });
                    });
                }
            }
            // Points are added only for a left-button drag that this control's MouseDown accepted.
            if (e.LeftButton == MouseButtonState.Pressed && isDown && !istouchDown)
            {
                //##画
                if (EditingModeType == EditingModeType.Ink)
                {
                    Point currentPoint = e.GetPosition(this);
                    AddPointStroke(currentPoint, -1);
                }
                //##擦
                else if (EditingModeType == EditingModeType.Erase && incrementalStrokeHitTester != null)
                {
                    Point currentPoint = e.GetPosition(this);
                    incrementalStrokeHitTester.AddPoints(new List<Point>() { currentPoint });
                }
            }
        }
        /// <summary>
        /// Ends a mouse gesture: adds the final point and post-processes the stroke by PenType, or
        /// unsubscribes and ends the erase hit tester. It then clears `isDown` and releases
        /// capture.
        /// </summary>
        private void MultiInkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (isDown && !istouchDown)
            {
                //##画
                if (EditingModeType == EditingModeType.Ink)
                {
                    Point currentPoint = e.GetPosition(this);
                    //##添加最终数据
                    AddPointStroke(currentPoint, -1);
                    //##圆滑笔画速度变化
                    if (this.PenType == 0 || this.PenType == 1 || this.PenType == 2 || this.PenType == 4)
                    {
                        AdaptStroke(-1);
                    }
                    //##自动修复
                    if (PenType == 6)
                    {
                        AmendStroke(-1);
                    }
                }
                //##擦
                else if (EditingModeType == EditingModeType.Erase && incrementalStrokeHitTester != null)
                {
                    incrementalStrokeHitTester.StrokeHit -= IncrementalStrokeHitTester_StrokeHit;
                    incrementalStrokeHitTester.EndHitTesting();
                    incrementalStrokeHitTester = null;
                }
                isDown = false;
                this.ReleaseMouseCapture();
            }
        }
        /// <summary>
        /// Clears `isDown` only, so later moves and the button release no longer act on the
        /// gesture. Capture and any erase hit tester are left as they are.
        /// </summary>
        private void MultiInkCanvas_MouseLeave(object sender, MouseEventArgs e)
        {
            isDown = false;
        }
        #region 橡皮擦
        /// <summary>
        /// Handles each stroke the eraser path touches. In EraseByPoint mode the stroke is replaced
        /// by its uncut pieces. In EraseByStroke mode it is removed only if a rectangle of
        /// EraserWidth by EraserHeight at the mouse position also hits it. Both modes read
        /// Mouse.GetPosition, not the hit tester's points.
        /// </summary>
        private void IncrementalStrokeHitTester_StrokeHit(object sender, StrokeHitEventArgs e)
        {
            try
            {
                #region 区域
                if (inkcanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    StrokeCollection eraseResult = e.GetPointEraseResults();
                    StrokeCollection hitStrokes = new StrokeCollection();
                    hitStrokes.Add(e.HitStroke);
                    // If the hit tester reports no surviving pieces, the stroke is instead cut by
                    // an eraser-sized rectangle centered on the mouse. For example, with the mouse
                    // at (100,100) and a 58 by 78 shape, the rectangle is (71, 61, 58, 78).
                    if (eraseResult.Count > 0)
                    {
                        inkcanvas.Strokes.Replace(hitStrokes, eraseResult);
                    }
                    else if (inkcanvas.EraserShape != null)
                    {
                        Point mousePoint = Mouse.GetPosition(this);
                        StrokeCollection eraser;
                        eraser = e.HitStroke.GetEraseResult(new Rect(mousePoint.X - inkcanvas.EraserShape.Width / 2, mousePoint.Y - inkcanvas.EraserShape.Height / 2, inkcanvas.EraserShape.Width, inkcanvas.EraserShape.Height));
                        inkcanvas.Strokes.Replace(hitStrokes, eraser);
                    }
                }
                #endregion
                #region 笔画
                else if (inkcanvas.EditingMode == InkCanvasEditingMode.EraseByStroke)
                {
                    Point pt = Mouse.GetPosition(this);
                    Point[] point = new Point[] { pt };
                    if (e.HitStroke.HitTest(point, new RectangleStylusShape(EraserWidth, EraserHeight)))
                    {
                        inkcanvas.Strokes.Remove(e.HitStroke);
                    }
                }
                #endregion
            }
            catch (ArgumentException ex)
            {
                if (!ex.Data.Contains("System.Windows.Ink.StrokeCollection"))
                    throw;
            }
        }
        #endregion
        #region 矫正
        /// <summary>
        /// Samples a Bezier curve at outputSegmentCount + 1 evenly spaced t values from 0 to 1,
        /// both ends included. With 3, t is 0, 1/3, 2/3 and 1, giving four points.
        /// </summary>
        private PolyLineSegment GetBezierApproximation(Point[] controlPoints, int outputSegmentCount)
        {
            Point[] points = new Point[outputSegmentCount + 1];
            for (int i = 0; i <= outputSegmentCount; i++)
            {
                double t = (double)i / outputSegmentCount;
                points[i] = GetBezierPoint(t, controlPoints, 0, controlPoints.Length);
            }
            return new PolyLineSegment(points, true);
        }
        /// <summary>
        /// De Casteljau evaluation: it recursively blends the curves over the first and last count
        /// - 1 points with weights 1 - t and t. For example, (0,0), (10,0), (10,10) at t = 0.5
        /// blends (5,0) and (10,5) into (7.5,2.5). The work doubles with each extra point, and
        /// AddPointStroke passes at most three.
        /// </summary>
        private Point GetBezierPoint(double t, Point[] controlPoints, int index, int count)
        {
            if (count == 1)
            {
                return controlPoints[index];
            }
            var P0 = GetBezierPoint(t, controlPoints, index, count - 1);
            var P1 = GetBezierPoint(t, controlPoints, index + 1, count - 1);
            return new Point((1 - t) * P0.X + t * P1.X, (1 - t) * P0.Y + t * P1.Y);
        }
        /// <summary>
        /// Turns a recognized shape into a single closed stroke with the source stroke's width,
        /// height and color. It returns null when there are no hot points or the widened ellipse
        /// has no figures.
        /// </summary>
        private StrokeCollection CreateStroke(ShapeAtom sa, Stroke stroke)
        {
            if (sa.HotPoints.Count > 0)
            {
                if (sa.ShapeName == "Circle" || sa.ShapeName == "Ellipse")
                {
                    //##圆形
                    double a = 0d, b = 0d, c = 0d;
                    Point p1 = sa.HotPoints[0];
                    Point p2 = sa.HotPoints[1];
                    Point p3 = sa.HotPoints[2];
                    Point p4 = sa.HotPoints[3];
                    Vector vec1 = new Vector(p1.X, p1.Y) - new Vector(p3.X, p3.Y);
                    Vector vec2 = new Vector(p2.X, p2.Y) - new Vector(p4.X, p4.Y);
                    // Rotation angle in degrees. A vertical 1–3 diameter gives 90, a vertical 2–4
                    // diameter gives 0, otherwise the slope of 1–3 is used; for example p1 (0,0)
                    // and p3 (10,10) give atan(1) = 45. Circles keep 0.
                    if (sa.ShapeName == "Ellipse")
                    {
                        if (p1.X == p3.X)
                        {
                            c = 90d;
                        }
                        else if (p2.X == p4.X)
                        {
                            c = 0d;
                        }
                        else
                        {
                            c = Math.Atan(vec1.Y / vec1.X) * 180d / Math.PI;
                        }
                    }
                    a = vec1.Length / 2d;
                    b = vec2.Length / 2d;
                    EllipseGeometry eg = new EllipseGeometry(sa.CenterPoint, a, b);
                    RotateTransform rt = new RotateTransform(c);
                    rt.CenterX = sa.CenterPoint.X;
                    rt.CenterY = sa.CenterPoint.Y;
                    eg.Transform = rt;
                    // Widening with a 0.01-thick pen yields a flattened outline. Only the first
                    // figure's start point and its line and polyline segments are collected; other
                    // segment kinds are skipped.
                    PathGeometry pg = eg.GetWidenedPathGeometry(new Pen(Brushes.Red, 0.01d));
                    if (pg.Figures.Count > 0)
                    {
                        List<Point> points = new List<Point>();
                        points.Add(pg.Figures[0].StartPoint);
                        foreach (var item in pg.Figures[0].Segments)
                        {
                            if (item is LineSegment)
                            {
                                LineSegment line = item as LineSegment;
                                points.Add(line.Point);
                            }
                            else if (item is PolyLineSegment)
                            {
                                PolyLineSegment poly = item as PolyLineSegment;
                                points.AddRange(poly.Points);
                            }
                        }
                        StylusPointCollection pc = new StylusPointCollection();
                        foreach (Point item in points)
                        {
                            pc.Add(new StylusPoint(item.X, item.Y, 0.5f));
                        }
                        Stroke newStroke = new Stroke(pc);
                        newStroke.DrawingAttributes.Width = stroke.DrawingAttributes.Width;
                        newStroke.DrawingAttributes.Height = stroke.DrawingAttributes.Height;
                        newStroke.DrawingAttributes.Color = stroke.DrawingAttributes.Color;
                        return new StrokeCollection { newStroke };
                    }
                }
                else
                {
                    //##其余规则图形
                    StylusPointCollection pc = new StylusPointCollection();
                    // Other shapes become a polygon through the hot points. The first point is
                    // appended again to close it.
                    foreach (Point item in sa.HotPoints)
                    {
                        pc.Add(new StylusPoint(item.X, item.Y, 0.5f));
                    }
                    pc.Add(new StylusPoint(sa.HotPoints[0].X, sa.HotPoints[0].Y, 0.5f));
                    Stroke newStroke = new Stroke(pc);
                    newStroke.DrawingAttributes.Width = stroke.DrawingAttributes.Width;
                    newStroke.DrawingAttributes.Height = stroke.DrawingAttributes.Height;
                    newStroke.DrawingAttributes.Color = stroke.DrawingAttributes.Color;
                    return new StrokeCollection { newStroke };
                }
            }
            return null;
        }
        /// <summary>
        /// Runs shape recognition on the stroke that pointer `id` last started, if any.
        /// </summary>
        private void AmendStroke(int id = -1)
        {
            Stroke str = dic.ContainsKey(id) ? dic[id] : null;
            this.AmendStroke(str);
        }
        /// <summary>
        /// A recognized shape, other than "Other" or "Straight" and having hot points, is handed to
        /// ShapeManager with the current color and thickness. The ink stroke is removed only when
        /// that creation reports success; otherwise it stays as drawn.
        /// </summary>
        private void AmendStroke(Stroke stroke)
        {
            if (stroke == null) return;
            ShapeAtom sa = ShapeRecognizer.Instance.Recognition(new StrokeCollection { stroke });
            if (sa != null && sa.ShapeName != "Other" && sa.ShapeName != "Straight" && sa.HotPoints != null && sa.HotPoints.Count > 0)
            {
                bool bol = ShapeManager.Instance.CreateShape(sa.ShapeName, sa.HotPoints, sa.CenterPoint, this.FillColor, this.DrawingThickness);
                //##是否创建成功
                if (bol)
                {
                    inkcanvas.Strokes.Remove(stroke);
                }
            }
        }
        #endregion
        #region 以下为画笔的实现方法
        /// <summary>
        /// Begins a stroke for pointer `id` at `pt` with one point of pressure 0.5, styled by
        /// PenType. It stores the stroke in `dic`, replacing that id's previous entry while the
        /// earlier stroke stays on the canvas. It then resets the smoothing state for the id.
        /// </summary>
        private void StartStroke(Point pt, int id = -1)
        {
            StylusPointCollection points = new StylusPointCollection();
            points.Add(new StylusPoint(pt.X, pt.Y, 0.5f));
            switch (this.PenType)
            {
                case 0:
                case 6:
                    Stroke newStroke = new Stroke(points);
                    newStroke.DrawingAttributes.Width = this.DrawingThickness;
                    newStroke.DrawingAttributes.Height = this.DrawingThickness;
                    newStroke.DrawingAttributes.Color = FillColor;
                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, newStroke);
                    }
                    else
                    {
                        dic[id] = newStroke;
                    }
                    inkcanvas.Strokes.Add(newStroke);
                    break;
                case 3:
                    //##毛笔
                    //这里需要克隆CustomStroke,不然底层的 CustomStroke.ResetCachedPath方法会影响GetCustomBezierSourcePoints方法（具体是影响PolyBezierPathSegment_01.UpdatePoints(pathSource);EllipseGeometry_01.Transform=EightPointEllipseTransform_01;微妙）
                    customStroke = new CustomStrokeMaobi(points.Clone());
                    // Thickness is scaled by 10/6; for example 3 gives 5. The same formula is used
                    // for the texture pen.
                    customStroke.StrokeWidth = this.DrawingThickness / 6 * 10;
                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, customStroke);
                    }
                    else
                    {
                        dic[id] = customStroke;
                    }
                    inkcanvas.Strokes.Add(customStroke);
                    break;
                case 1:
                    //##荧光笔
                    Stroke pd1 = new Stroke(points);
                    pd1.DrawingAttributes.Width = this.DrawingThickness;
                    pd1.DrawingAttributes.Height = this.DrawingThickness;
                    var colorHL = FillColor;
                    // Highlighter ink keeps the fill color at half opacity through the scRGB alpha
                    // channel.
                    colorHL.ScA = Convert.ToSingle(0.5);
                    pd1.DrawingAttributes.Color = colorHL;
                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, pd1);
                    }
                    else
                    {
                        dic[id] = pd1;
                    }
                    inkcanvas.Strokes.Add(pd1);
                    break;
                case 2:
                    //##签字笔
                    Stroke pd2 = new Stroke(points);
                    // The nib is a third as wide as it is tall; thickness 6 gives 2 by 6.
                    pd2.DrawingAttributes.Width = this.DrawingThickness / 3;
                    pd2.DrawingAttributes.Height = this.DrawingThickness;
                    pd2.DrawingAttributes.Color = FillColor;
                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, pd2);
                    }
                    else
                    {
                        dic[id] = pd2;
                    }
                    inkcanvas.Strokes.Add(pd2);
                    break;
                case 4:
                    //##激光笔
                    //##自定义笔画
                    if (pd != null)
                    {
                        pd.Dispose();
                        inkcanvas.Strokes.Remove(pd);
                    }
                    pd = new CustomStrokeLaserPen(points);
                    pd.DrawingAttributes.Width = this.DrawingThickness;
                    pd.DrawingAttributes.Height = this.DrawingThickness;
                    pd.DrawingAttributes.Color = FillColor;
                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, pd);
                    }
                    else
                    {
                        dic[id] = pd;
                    }
                    inkcanvas.Strokes.Add(pd);
                    break;
                case 5:
                    //##特殊-纹理笔
                    //##自定义笔画
                    //这里需要克隆TextureStroke,不然底层的 CustomStroke.ResetCachedPath方法会影响GetCustomBezierSourcePoints方法（具体是影响PolyBezierPathSegment_01.UpdatePoints(pathSource);EllipseGeometry_01.Transform=EightPointEllipseTransform_01;微妙）
                    customStroke_TexturePen = new CustomStrokeTexturePen(points.Clone());
                    customStroke_TexturePen.StrokeWidth = this.DrawingThickness / 6 * 10;

                    if (!dic.ContainsKey(id))
                    {
                        dic.Add(id, customStroke_TexturePen);
                    }
                    else
                    {
                        dic[id] = customStroke_TexturePen;
                    }
                    inkcanvas.Strokes.Add(customStroke_TexturePen);
                    break;
            }
            // The pen-down point becomes the first control point, and the midpoint is reset to
            // (0,0), meaning none yet.
            if (forwardPointDic.ContainsKey(id))
            {
                forwardPointDic[id] = pt;
            }
            else
            {
                forwardPointDic.Add(id, pt);
            }
            if (forwardCentPointDic.ContainsKey(id))
            {
                forwardCentPointDic[id] = new Point(0, 0);
            }
            else
            {
                forwardCentPointDic.Add(id, new Point(0, 0));
            }
        }
        /// <summary>
        /// Smooths input by drawing a Bezier from the last midpoint, through the previous raw
        /// point, to the midpoint of the previous and current points. Three samples after the start
        /// are appended with pressure 0.5. For example, from (0,0) a move to (10,0) has no midpoint
        /// yet, so the curve is the line (0,0) to (5,0), adding (1.67,0), (3.33,0) and (5,0). The
        /// stroke therefore trails the pointer by half a step.
        /// </summary>
        private void AddPointStroke(Point pt, int id = -1)
        {
            if (forwardPointDic.ContainsKey(id) && forwardCentPointDic.ContainsKey(id))
            {
                Point forwardPoint = forwardPointDic[id];
                Point forwaudCentPoint = forwardCentPointDic[id];

                Point currentPoint = pt;
                double x = (currentPoint.X + forwardPoint.X) / 2.0;
                double y = (currentPoint.Y + forwardPoint.Y) / 2.0;
                List<Point> pointList = new List<Point>();
                // A stored midpoint whose X is exactly 0 is treated as absent, and the curve then
                // starts at the previous raw point.
                if (forwaudCentPoint.X != 0)
                {
                    pointList.Add(forwaudCentPoint);
                }
                pointList.Add(forwardPoint);
                pointList.Add(new Point(x, y));  // 中心点
                Point[] points = pointList.ToArray();
                var lineSegment = GetBezierApproximation(points, 3);
                if (dic.ContainsKey(id) && dic[id] != null)
                {
                    // Sample 0 is skipped because it equals the end of the previous segment, which
                    // is already on the stroke.
                    for (int i = 1; i < lineSegment.Points.Count; i++)
                    {
                        if (dic.ContainsKey(id))
                        {
                            dic[id].StylusPoints.Add(new StylusPoint(lineSegment.Points[i].X, lineSegment.Points[i].Y, 0.5f));
                        }
                    }
                }
                // The new midpoint and raw point become the starting state for the next call.
                forwardCentPointDic[id] = new Point(x, y);
                forwardPointDic[id] = currentPoint;
            }
        }
        /// <summary>
        /// Tapers the stroke that pointer `id` last started, if `dic` holds one.
        /// </summary>
        private void AdaptStroke(int id = -1)
        {
            Stroke str = dic.ContainsKey(id) ? dic[id] : null;
            this.AdaptStroke(str);
        }
        /// <summary>
        /// If the straight distance from first to last point exceeds DrawingThickness, the pressure
        /// of the last up to six points is lowered, most at the tip. With six points, dec is 0.075:
        /// the last point loses 0.45 (0.5 becomes 0.05) and the sixth from the end loses 0.075. A
        /// point whose pressure is not above its cut drops to 0.01. Shorter strokes are left
        /// unchanged.
        /// </summary>
        private void AdaptStroke(Stroke stroke)
        {
            if (stroke != null)
            {
                var pc = stroke.StylusPoints;
                if (pc != null)
                {
                    Point p1 = pc.First().ToPoint();
                    Vector vec = pc.Last().ToPoint() - p1;
                    if (vec.Length > this.DrawingThickness)
                    {
                        int count = pc.Count > 6 ? 6 : pc.Count;
                        float dec = 0.45f / count;
                        for (int i = 1; i <= count; i++)
                        {
                            int index = pc.Count;
                            var tmp = pc[index - i];
                            // A new StylusPoint is built and written back because the point is a
                            // value taken from the collection. Only position and pressure carry
                            // over.
                            StylusPoint sp = new StylusPoint(tmp.X, tmp.Y);
                            var pre = dec * (count - i + 1);
                            sp.PressureFactor = tmp.PressureFactor > pre ? tmp.PressureFactor - pre : 0.01f;
                            pc[index - i] = sp;
                        }
                    }
                }
            }
        }
        #endregion

        #region 以下是橡皮的实现方法
        /// <summary>
        /// Replaces each stroke with the parts of it outside an EraserWidth by EraserHeight
        /// rectangle centered on `position`.
        /// </summary>
        private void RemoveStrokeByPoint(Point position)
        {
            for (int i = 0; i < inkcanvas.Strokes.Count; i++)                          //foreach优化为for,释放内存.  
            {
                Stroke str = inkcanvas.Strokes[i];
                StrokeCollection strokes = str.GetEraseResult(new Rect(position.X - EraserWidth / 2, position.Y - EraserHeight / 2, EraserWidth, EraserHeight));
                inkcanvas.Strokes.Replace(str, strokes);
            }
        }
        /// <summary>
        /// Removes each stroke hit by an EraserWidth by EraserHeight stylus shape at `position`.
        /// </summary>
        private void RemoveStrokeByStroke(Point position)
        {
            for (int i = 0; i < inkcanvas.Strokes.Count; i++)
            {
                //记录每一笔线条（浏览器中由鼠标划过而图成的曲线）
                Stroke str = inkcanvas.Strokes[i];
                Point[] point = new Point[] { position };
                if (str.HitTest(point, new RectangleStylusShape(EraserWidth, EraserHeight)))
                {
                    inkcanvas.Strokes.Remove(str);
                }
            }
        }
        /// <summary>
        /// Dispatches to point or stroke erasing by mode. Any other mode does nothing.
        /// </summary>
        private void RemoveStroke(Point pt, InkCanvasEditingMode mode)
        {
            if (mode == InkCanvasEditingMode.EraseByPoint)
            {
                RemoveStrokeByPoint(pt);
            }
            else if (mode == InkCanvasEditingMode.EraseByStroke)
            {
                RemoveStrokeByStroke(pt);
            }
        }
        #endregion
        /// <summary>
        /// Pen color. The highlight alpha and the tinted cursor follow it through
        /// FillColorPropertyChangedCallback.
        /// </summary>
        public Color FillColor
        {
            get { return (Color)GetValue(FillColorProperty); }
            set { SetValue(FillColorProperty, value); }
        }
        public double DrawingThickness
        {
            get { return (double)GetValue(DrawingThicknessProperty); }
            set { SetValue(DrawingThicknessProperty, value); }
        }
        public bool IsHighLight
        {
            get { return (bool)GetValue(IsHighLightProperty); }
            set { SetValue(IsHighLightProperty, value); }
        }
        public double Scale
        {
            get { return (double)GetValue(ScaleProperty); }
            set { SetValue(ScaleProperty, value); }
        }
        /// <summary>
        /// Selects the stroke style in StartStroke: 0 plain, 1 half-opacity, 2 narrow nib, 3
        /// CustomStrokeMaobi, 4 laser, 5 texture, and 6 plain but passed to shape recognition on
        /// release.
        /// </summary>
        public int PenType
        {
            get { return (int)GetValue(PenTypeProperty); }
            set { SetValue(PenTypeProperty, value); }
        }
        public EraseType EraserType
        {
            get { return (EraseType)GetValue(EraserTypeProperty); }
            set { SetValue(EraserTypeProperty, value); }
        }
        public EditingModeType EditingModeType
        {
            get { return (EditingModeType)GetValue(EditingModeTypeProperty); }
            set { SetValue(EditingModeTypeProperty, value); }
        }
        public bool IsMultiTouch
        {
            get { return (bool)GetValue(IsMultiTouchProperty); }
            set { SetValue(IsMultiTouchProperty, value); }
        }
        /// <summary>
        /// One-based page number into `Course.Instance.BoardList`. Zero or a number past the list's
        /// end names no page.
        /// </summary>
        public int ToBoardIndex
        {
            get { return (int)GetValue(ToBoardIndexProperty); }
            set { SetValue(ToBoardIndexProperty, value); }
        }
        public bool IsBrush
        {
            get { return (bool)GetValue(IsBrushProperty); }
            set { SetValue(IsBrushProperty, value); }
        }

        public bool IsClear
        {
            get { return (bool)GetValue(IsClearProperty); }
            set { SetValue(IsClearProperty, value); }
        }
        #region 属性依赖
        /// <summary>
        /// Registered defaults: Black, 4.0, false, 1.0, pen type 0, Eraser, Ink, multi-touch on,
        /// page 0. The constructor overrides several of them.
        /// </summary>
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(Color), typeof(MultiInkCanvas), new PropertyMetadata(Colors.Black, new PropertyChangedCallback(FillColorPropertyChangedCallback)));
        public static readonly DependencyProperty DrawingThicknessProperty = DependencyProperty.Register("DrawingThickness", typeof(double), typeof(MultiInkCanvas), new PropertyMetadata(4.0, new PropertyChangedCallback(DrawingThicknessPropertyChangedCallback)));
        public static readonly DependencyProperty IsHighLightProperty = DependencyProperty.Register("IsHighLight", typeof(bool), typeof(MultiInkCanvas), new PropertyMetadata(false, new PropertyChangedCallback(IsHighLightPropertyChangedCallback)));
        public static readonly DependencyProperty ScaleProperty = DependencyProperty.Register("Scale", typeof(double), typeof(MultiInkCanvas), new PropertyMetadata(1.0, new PropertyChangedCallback(ScalePropertyChangedCallback)));
        public static readonly DependencyProperty PenTypeProperty = DependencyProperty.Register("PenType", typeof(int), typeof(MultiInkCanvas), new PropertyMetadata(0, new PropertyChangedCallback(PenTypePropertyChangedCallback)));
        public static readonly DependencyProperty EraserTypeProperty = DependencyProperty.Register("EraserType", typeof(EraseType), typeof(MultiInkCanvas), new PropertyMetadata(EraseType.Eraser, new PropertyChangedCallback(EraserTypePropertyChangedCallback)));
        public static readonly DependencyProperty EditingModeTypeProperty = DependencyProperty.Register("EditingModeType", typeof(EditingModeType), typeof(MultiInkCanvas), new PropertyMetadata(EditingModeType.Ink, new PropertyChangedCallback(EditingModeTypePropertyChangedCallback)));
        public static readonly DependencyProperty IsMultiTouchProperty = DependencyProperty.Register("IsMultiTouch", typeof(bool), typeof(MultiInkCanvas), new PropertyMetadata(true, new PropertyChangedCallback(IsMultiTouchPropertyPropertyChangedCallback)));
        public static readonly DependencyProperty ToBoardIndexProperty = DependencyProperty.Register("ToBoardIndex", typeof(int), typeof(MultiInkCanvas), new PropertyMetadata(0, new PropertyChangedCallback(ToBoardIndexPropertyChangedCallback)));
        /// <summary> 是否启用画笔 </summary>
        public static readonly DependencyProperty IsBrushProperty = DependencyProperty.Register("IsBrush", typeof(bool), typeof(MultiInkCanvas), new PropertyMetadata(false, new PropertyChangedCallback(IsBrushPropertyChangedCallback)));
        /// <summary> 是否当前页面已经清空 </summary>
        public static readonly DependencyProperty IsClearProperty = DependencyProperty.Register("IsClear", typeof(bool), typeof(MultiInkCanvas), new PropertyMetadata(false, new PropertyChangedCallback(IsClearPropertyChangedCallback)));
        #endregion
        /// <summary>笔法改变</summary>
        private static void IsBrushPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // These adjust only the InkCanvas default attributes; strokes built in StartStroke
            // carry their own sizes. With the brush on, the width is a quarter of the thickness,
            // so 8 gives 2.
            MultiInkCanvas obj = d as MultiInkCanvas;
            if ((bool)e.NewValue)
            {
                obj.inkcanvas.DefaultDrawingAttributes.Width = obj.DrawingThickness / 4;
            }
            else
            {
                obj.inkcanvas.DefaultDrawingAttributes.Width = obj.DrawingThickness;
            }
        }
        /// <summary>是否启用荧光笔</summary>
        private static void IsHighLightPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MultiInkCanvas obj = d as MultiInkCanvas;
            // Only the alpha of the default ink color changes, to 0.5 or 1. FillColor itself is
            // untouched.
            var color = obj.FillColor;
            if ((bool)e.NewValue)
            {
                color.ScA = Convert.ToSingle(0.5);
            }
            else
            {
                color.ScA = Convert.ToSingle(1);
            }
            obj.inkcanvas.DefaultDrawingAttributes.Color = color;
        }
        /// <summary>
        /// 清空
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private static void IsClearPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to true acts. It clears every stroke and child element, then resets
            // the IsClear flags on the Course and ToolViewModel singletons.
            MultiInkCanvas obj = d as MultiInkCanvas;
            if ((bool)e.NewValue)
            {
                obj.inkcanvas.Strokes.Clear();
                obj.inkcanvas.Children.Clear();
                Course.Instance.IsClear = false;
                ToolViewModel.Instance.IsClear = false;
            }
        }
        /// <summary>颜色改变</summary>
        private static void FillColorPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // A new color keeps half opacity while highlighting is on. It then rebuilds the tinted
            // cursor, which also stamps `_lastWriteTicks`.
            MultiInkCanvas obj = d as MultiInkCanvas;
            var color = (Color)e.NewValue;
            if (obj.IsHighLight)
            {
                color.ScA = Convert.ToSingle(0.5);
            }
            obj.inkcanvas.DefaultDrawingAttributes.Color = color;
            obj._SetPenColorCursor();
        }
        /// <summary>笔改变</summary>
        private static void DrawingThicknessPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Sets both default width and height to the new thickness, which overrides any quarter
            // width applied by IsBrushPropertyChangedCallback.
            MultiInkCanvas obj = d as MultiInkCanvas;
            obj.inkcanvas.DefaultDrawingAttributes.Width = (double)e.NewValue;
            obj.inkcanvas.DefaultDrawingAttributes.Height = (double)e.NewValue;
        }
        /// <summary>编辑类型改变，写或者擦</summary>
        private static void EditingModeTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Switches the InkCanvas mode and cursor. In Erase mode the point or stroke variant is
            // chosen by the current EraserType, and Sys turns InkCanvas editing off with an arrow
            // cursor.
            MultiInkCanvas obj = d as MultiInkCanvas;
            switch ((EditingModeType)e.NewValue)
            {
                case EditingModeType.Ink:
                    obj._SetPenColorCursor();
                    obj.inkcanvas.EditingMode = InkCanvasEditingMode.Ink;
                    break;
                case EditingModeType.Erase:
                    // Smear, the course's start value, rubs out like the eraser.
                    if (obj.EraserType == EraseType.Eraser || obj.EraserType == EraseType.Smear)
                    {
                        // Refreshing the cursor also updates EraserWidth and EraserHeight, and
                        // EraserShape is rebuilt to match.
                        Uri resourceUri = new Uri(obj.SetEraserImageByScreenWidth(SystemParameters.PrimaryScreenWidth), UriKind.RelativeOrAbsolute);
                        obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri).Stream);
                        obj.inkcanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                        obj.inkcanvas.EraserShape = new RectangleStylusShape(obj.EraserWidth, obj.EraserHeight);
                    }
                    else if (obj.EraserType == EraseType.Stroke)
                    {
                        // The stroke eraser uses one cursor for every screen size and leaves
                        // EraserShape as it is.
                        Uri resourceUri = new Uri("pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象.cur", UriKind.RelativeOrAbsolute);
                        obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri).Stream);
                        obj.inkcanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                    }
                    break;
                case EditingModeType.Sys:
                    obj.inkcanvas.EditingMode = InkCanvasEditingMode.None;
                    obj.Cursor = Cursors.Arrow;
                    break;
            }
        }
        /// <summary>是否启用多指触控</summary>
        private static void IsMultiTouchPropertyPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // True hides the cursor. False restores a cursor for the current InkCanvas mode; in
            // ink mode the tinted cursor is set, which stamps `_lastWriteTicks`, then immediately
            // replaced by an arrow.
            MultiInkCanvas obj = d as MultiInkCanvas;
            if ((bool)e.NewValue)
            {
                obj.Cursor = Cursors.None;
            }
            else
            {
                if (obj.inkcanvas.EditingMode == InkCanvasEditingMode.Ink)
                {
                    obj._SetPenColorCursor();
                    obj.Cursor = Cursors.Arrow;
                }
                else if (obj.inkcanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    Uri resourceUri = new Uri(obj.SetEraserImageByScreenWidth(SystemParameters.PrimaryScreenWidth), UriKind.RelativeOrAbsolute);
                    obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri).Stream);
                    obj.inkcanvas.EraserShape = new RectangleStylusShape(obj.EraserWidth, obj.EraserHeight);
                }
                else if (obj.inkcanvas.EditingMode == InkCanvasEditingMode.EraseByStroke)
                {
                    Uri resourceUri = new Uri("pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象.cur", UriKind.RelativeOrAbsolute);
                    obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri).Stream);
                }
            }
        }
        /// <summary>当前板书缩放比</summary>
        private static void ScalePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {

        }
        /// <summary>笔状态改变</summary>
        private static void PenTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Maps pen type to the IsBrush and IsHighLight flags, whose callbacks adjust the
            // default width and alpha. Only 2 sets the brush flag and only 1 sets highlighting;
            // values outside 0 to 6 leave both as they are.
            MultiInkCanvas obj = d as MultiInkCanvas;
            switch ((int)e.NewValue)
            {
                case 0:
                    //##常规
                    obj.IsBrush = false;
                    obj.IsHighLight = false;
                    break;
                case 1:
                    //##荧光
                    obj.IsBrush = false;
                    obj.IsHighLight = true;
                    break;
                case 2:
                    //##粗笔
                    obj.IsBrush = true;
                    obj.IsHighLight = false;
                    break;
                //##特殊的笔类型
                case 3:
                case 4:
                case 5:
                case 6:
                    obj.IsBrush = false;
                    obj.IsHighLight = false;
                    break;
            }
        }
        /// <summary>橡皮擦状态改变</summary>
        private static void EraserTypePropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Puts the InkCanvas straight into the matching erase mode and cursor, whatever
            // EditingModeType currently is. Other EraseType values change nothing here.
            MultiInkCanvas obj = d as MultiInkCanvas;
            EraseType tmpType = (EraseType)e.NewValue;
            switch (tmpType)
            {
                case EraseType.Eraser:
                    Uri resourceUri = new Uri(obj.SetEraserImageByScreenWidth(SystemParameters.PrimaryScreenWidth), UriKind.RelativeOrAbsolute);
                    obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri).Stream);
                    obj.inkcanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                    // Applies the resized eraser shape.
                    obj.inkcanvas.EraserShape = new RectangleStylusShape(obj.EraserWidth, obj.EraserHeight);
                    break;
                case EraseType.Stroke:
                    Uri resourceUri2 = new Uri("pack://application:,,,/WelneVel.App;component/Images/Eraser/擦对象.cur", UriKind.RelativeOrAbsolute);
                    obj.Cursor = new Cursor(Application.GetResourceStream(resourceUri2).Stream);
                    obj.inkcanvas.EditingMode = InkCanvasEditingMode.EraseByStroke;
                    break;
            }
        }
        /// <summary>黑板页切换改变</summary>
        private static void ToBoardIndexPropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Saves the canvas strokes into the old page, then loads the new page's strokes. For
            // example, a change from 2 to 3 fills BoardList[1] with the current strokes and shows
            // BoardList[2]. StrokeCollection.Add copies references, so each page and the canvas
            // share the same Stroke objects.
            MultiInkCanvas obj = d as MultiInkCanvas;

            #region 同步修改笔迹
            //##保存跳转之前的笔迹
            var oldValue = (int)e.OldValue;
            // An old value of 0 or past the list's end saves nothing, and the canvas is cleared
            // only when a valid new page is then loaded.
            if (oldValue > 0 && oldValue <= Course.Instance.BoardList.Count)
            {
                Course.Instance.BoardList[oldValue - 1].Strokes.Clear();
                Course.Instance.BoardList[oldValue - 1].Strokes.Add(obj.inkcanvas.Strokes);
                //##将之前的笔迹清空一下
                obj.inkcanvas.Strokes.Clear();
            }
            //##将跳转之后的笔迹转入当前页
            var newValue = (int)e.NewValue;
            if (newValue > 0 && newValue <= Course.Instance.BoardList.Count)
            {
                obj.inkcanvas.Strokes.Clear();
                obj.inkcanvas.Strokes.Add(Course.Instance.BoardList[newValue - 1].Strokes);
            }
            #endregion
        }
    }
}
