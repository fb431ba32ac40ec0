/*
 * Lets a broad touch contact, or any touch when IsMultiTouchErase is on, erase ink from an
 * InkCanvas while a floating image follows the finger. Touch-down and touch-up on the event
 * element keep a dictionary of active devices. The first qualifying touch creates an incremental
 * hit tester over the canvas strokes, shows the image adorner and captures the device. Stylus
 * moves of the tracked device feed points to the hit tester, whose StrokeHit replaces each hit
 * stroke with what remains. Erasing ends, and the callback is told, once every touch is lifted.
 */
namespace WelneVel.App.Controls.Drawing
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Ink;
    using System.Windows.Input;

    /// <summary>
    /// 多点擦除笔记
    /// </summary>
    public class MultiInkEraseComponent
    {
        /// <summary>
        /// Receives the new erasing state on each change.
        /// </summary>
        public Action<bool> MultiTouchEraseEvent = null;

        /// <summary>
        /// 当前帧元素
        /// </summary>
        private InkCanvas inkCanvas;

        /// <summary>
        /// 擦除笔画
        /// </summary>
        private IncrementalStrokeHitTester incrementalStrokeHitTester;

        /// <summary>
        /// 派发Touch事件UI元素
        /// </summary>
        private FrameworkElement uiElement;

        /// <summary>
        /// 设备id
        /// </summary>
        private int touchDeviceId;

        /// <summary>
        /// 是否启用多点擦除
        /// </summary>
        public bool IsMultiTouchErase
        {
            get;
            set;
        }

        /// <summary>
        /// 存储触控设备
        /// </summary>
        private Dictionary<int,TouchDevice> TouchDeviceList= new Dictionary<int, TouchDevice>();

        /// <summary>
        /// 是否正在擦除
        /// </summary>
        private bool isErasing = false;

        /// <summary>
        /// 是否正在擦除
        /// </summary>
        private bool IsErasing
        {
            get
            {
                return this.isErasing;
            }

            // Notifies only on a real change, so repeated sets don't repeat the callback.
            set
            {
                if (value != this.isErasing)
                {
                    this.isErasing = value;
                    OnIsMultiTouchEraseChanged();
                }
            }
        }

        /// <summary>
        /// 擦除镜像
        /// </summary>
        private System.Windows.Controls.Image eraseImage;

        /// <summary>
        /// 擦除镜像UI元素
        /// </summary>
        private ElementAdorner eraserAdorner;

        public MultiInkEraseComponent(FrameworkElement eventUIElement, InkCanvas inkCanvas, System.Windows.Controls.Image eraseImage)
        {
            this.inkCanvas = inkCanvas;
            this.uiElement = eventUIElement;
            this.eraseImage = eraseImage;

            this.uiElement.PreviewTouchDown += InkCanvas_PreviewTouchDown;
            this.uiElement.PreviewTouchUp += InkCanvas_PreviewTouchUp;
            this.uiElement.PreviewStylusMove += InkCanvas_PreviewStylusMove;
        }

       /// <summary>
       /// Replaces any earlier callback rather than adding one, and returns this for chaining after
       /// the constructor.
       /// </summary>
       public  MultiInkEraseComponent AddEraseChangedBehavior(Action<bool> act)
        {
            MultiTouchEraseEvent = act;
            return this;
        }

        /// <summary>
        /// 擦除状态处理
        /// </summary>
        private void OnIsMultiTouchEraseChanged()
        {
            if (MultiTouchEraseEvent != null)
            {
                MultiTouchEraseEvent(isErasing);
            }
        }

        private void InkCanvas_PreviewStylusMove(object sender, StylusEventArgs e)
        {
            if (this.IsErasing&& TouchDeviceList.ContainsKey(touchDeviceId))
            {
                var device = TouchDeviceList[touchDeviceId];
                // Points go to the hit tester in canvas coordinates, while the adorner is placed
                // in event-element coordinates.
                Point newLocation = device.GetTouchPoint(this.inkCanvas).Position;
                this.incrementalStrokeHitTester.AddPoints(new[] { newLocation });

                //更新镜像对象位置
                Point p = device.GetTouchPoint(this.uiElement).Position;
                this.UpdateEraserAdornerLocation(p);
            }
        }

        /// <summary>
        /// PreviewTouchUp
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkCanvas_PreviewTouchUp(object sender, TouchEventArgs e)
        {
            // Removed first so the counts below reflect only the touches still down.
            TouchDeviceList.Remove(e.TouchDevice.Id);
            if (IsErasing)
            {
                e.TouchDevice.Capture(null);
                // When the tracked finger lifts while others remain, tracking and capture pass to
                // the first remaining device, so erasing continues.
                if (e.TouchDevice.Id == touchDeviceId && TouchDeviceList.Count()> 0)
                {
                    touchDeviceId = TouchDeviceList.FirstOrDefault().Key;  
                    TouchDeviceList[touchDeviceId].Capture(this.uiElement);
                }
                // With no touches left, erasing ends: the hit tester is unhooked and closed, the
                // adorner removed, and -1 marks no tracked device.
                if (TouchDeviceList.Count == 0)
                {
                    touchDeviceId = -1;
                    this.IsErasing = false;
                    this.incrementalStrokeHitTester.StrokeHit -= IncrementalStrokeHitTester_StrokeHit;
                    this.incrementalStrokeHitTester.EndHitTesting();
                    this.incrementalStrokeHitTester = null;
                    this.DestroyEraserAdorner();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// PreviewTouchDown
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InkCanvas_PreviewTouchDown(object sender, TouchEventArgs e)
        {
            // Every touch is registered, even ones that don't start erasing, so TouchUp's count
            // covers all contacts.
            TouchDeviceList[e.TouchDevice.Id] = e.TouchDevice;

            bool isConditionMatched = false;

            TouchPoint touchPoint = e.GetTouchPoint(inkCanvas);

            if (this.inkCanvas.EditingMode == InkCanvasEditingMode.Ink)
            {
                // Contact area in canvas units: 40x40 = 1600 counts as broad and switches to a
                // 120x180 rectangular eraser, while 30x40 = 1200 does not.
                if (touchPoint.Bounds.Width * touchPoint.Bounds.Height > 1500)
                {
                    isConditionMatched = true;
                    this.inkCanvas.EraserShape = new RectangleStylusShape(120, 180);
                }
            }

            if (IsMultiTouchErase)
            {
                // Any touch qualifies here; the current EraserShape is kept unless the broad-touch
                // branch just replaced it.
                isConditionMatched = true;
            }

            // Only the first qualifying touch starts a session; later touches join the dictionary
            // and are marked handled.
            if (!IsErasing  && isConditionMatched)
            {
                this.incrementalStrokeHitTester = this.inkCanvas.Strokes.GetIncrementalStrokeHitTester(this.inkCanvas.EraserShape);
                this.incrementalStrokeHitTester.StrokeHit += IncrementalStrokeHitTester_StrokeHit;

                CreateEraserAdorner(touchPoint.Position);

                touchDeviceId = e.TouchDevice.Id;
                this.IsErasing = true;

                e.TouchDevice.Capture(this.uiElement);
            }

            if (IsErasing) e.Handled = true;
        }

        /// <summary>
        /// incrementalStrokeHitTester_StrokeHit
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IncrementalStrokeHitTester_StrokeHit(object sender, StrokeHitEventArgs e)
        {
            // GetPointEraseResults gives the pieces of the hit stroke that survive the eraser;
            // when there are any, they replace the stroke.
            StrokeCollection eraseResults = e.GetPointEraseResults();

            StrokeCollection toReplace = new StrokeCollection();
            toReplace.Add(e.HitStroke);
            try
            {
                if (eraseResults.Count > 0)
                {
                    this.inkCanvas.Strokes.Replace(toReplace, eraseResults);
                }
                else if (this.inkCanvas.EraserShape != null)
                {
                    // Otherwise a rectangle the size of EraserShape is centred on the stylus
                    // position, e.g. (200,300) with 120x180 gives X 140, Y 210, and the stroke is
                    // replaced by what lies outside it.
                    Point point = Stylus.CurrentStylusDevice.GetPosition(this.inkCanvas);
                    StrokeCollection sc = e.HitStroke.GetEraseResult(new Rect()
                    {
                        X = point.X - this.inkCanvas.EraserShape.Width / 2,
                        Y = point.Y - this.inkCanvas.EraserShape.Height / 2,
                        Width = this.inkCanvas.EraserShape.Width,
                        Height = this.inkCanvas.EraserShape.Height
                    });
                    this.inkCanvas.Strokes.Replace(toReplace, sc);
                }
            }
            catch (ArgumentException argEx)
            {
                // Only ArgumentExceptions whose Data holds this key are swallowed; every other one
                // is rethrown.
                if(!argEx.Data.Contains("System.Windows.Ink.StrokeCollection"))
                {
                    throw;
                }
            }
        }


        /// <summary>
        /// 创建镜像
        /// </summary>
        /// <param name="point"></param>
        /// <returns></returns>
        private AdornerLayer CreateEraserAdorner(Point point)
        {
            if (this.eraserAdorner != null)
            {
                this.DestroyEraserAdorner();
            }
            //用于跨UI先对示意图标
            Window mainWindow = Window.GetWindow(this.uiElement);
            ((UIElement)mainWindow.Content).PointToScreen(new Point());

            // The adorner sits on the window's root content and shows the supplied erase image.
            ElementAdorner adorner = new ElementAdorner((UIElement)mainWindow.Content, this.eraseImage);
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this.uiElement).Content as System.Windows.Media.Visual);
            layer.Add(adorner);

            adorner.SetMousePosition(point);
            this.eraserAdorner = adorner;
            return layer;
        }

        /// <summary>
        /// 更新镜像位置
        /// </summary>
        /// <param name="point"></param>
        private void UpdateEraserAdornerLocation(Point point)
        {
            if (this.eraserAdorner != null)
            {
                var pointTemp = point;
                // Centres the image on the point: (500,400) with a 60x80 adorner gives (470,360).
                this.eraserAdorner.SetMousePosition(new Point(pointTemp.X - this.eraserAdorner.ActualWidth / 2, pointTemp.Y - this.eraserAdorner.ActualHeight / 2));
            }
        }

        /// <summary>
        /// 销毁镜像对象
        /// </summary>
        private void DestroyEraserAdorner()
        {
            AdornerLayer layer = AdornerLayer.GetAdornerLayer(Window.GetWindow(this.uiElement).Content as System.Windows.Media.Visual);
            layer.Remove(this.eraserAdorner);
        }

    }
}
