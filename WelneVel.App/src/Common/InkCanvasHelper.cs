/*
 * Attached MouseDragErase property that lets a left-button drag on an InkCanvas erase all ink
 * inside a rectangle. Setting it true hooks the canvas's MouseMove and MouseUp. Moves in Ink mode
 * draw and resize a gray rectangle child, and release erases the strokes within it and removes the
 * rectangle. The rectangle and its start point are static, so all canvases share one drag at a
 * time.
 */
namespace WelneVel.App.Common
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;

    /// <summary>
    /// 拖拽清空画布
    /// </summary>
    public static class InkCanvasHelper
    {
        /// <summary>
        /// 鼠标拖拽清空画布
        /// </summary>
        public static readonly DependencyProperty MouseDragEraseProperty = DependencyProperty.RegisterAttached("MouseDragErase", typeof(bool), typeof(InkCanvasHelper), new PropertyMetadata(false, OnMouseDragEraseChanged));

        /// <summary>
        /// Non-null only during a drag; it tells MouseMove whether to start or resize, and tells
        /// MouseUp whether to erase.
        /// </summary>
        private static Rectangle eraseRect = null;
        private static Point eraseStart = new Point();

        public static bool GetMouseDragErase(DependencyObject obj)
        {
            return (bool)obj.GetValue(MouseDragEraseProperty);
        }

        public static void SetMouseDragErase(DependencyObject obj, bool value)
        {
            obj.SetValue(MouseDragEraseProperty, value);
        }

        /// <summary>
        /// Adds or removes the same static handlers, so the feature can be switched off per canvas;
        /// the target is expected to be an InkCanvas.
        /// </summary>
        private static void OnMouseDragEraseChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var inkCanvas = d as InkCanvas;
            bool isDragErase = (bool)e.NewValue;
            if (isDragErase)
            {
                inkCanvas.MouseMove += InkCanvas_MouseMove;
                inkCanvas.MouseUp += InkCanvas_MouseUp;
            }
            else
            {
                inkCanvas.MouseMove -= InkCanvas_MouseMove;
                inkCanvas.MouseUp -= InkCanvas_MouseUp;
            }
        }

        private static void InkCanvas_MouseMove(object sender, MouseEventArgs e)
        {
            var inkCanvas = sender as InkCanvas;
            if (e.LeftButton == MouseButtonState.Pressed && inkCanvas.EditingMode == InkCanvasEditingMode.Ink)
            {
                // Capture keeps moves and the release coming to the canvas when the pointer leaves
                // it.
                Mouse.Capture(inkCanvas);
                if (eraseRect == null)
                {
                    // The first move only places a zero-size rectangle at the start point; later
                    // moves size it.
                    eraseStart = e.GetPosition(inkCanvas);
                    eraseRect = new Rectangle();
                    eraseRect.SetValue(InkCanvas.LeftProperty, eraseStart.X);
                    eraseRect.SetValue(InkCanvas.TopProperty, eraseStart.Y);
                    eraseRect.Stroke = new SolidColorBrush(Colors.Gray);
                    inkCanvas.Children.Add(eraseRect);
                }
                else
                {
                    Point current = e.GetPosition(inkCanvas);
                    // Min and Abs let the drag go any direction: start (100,50) and current
                    // (40,80) give Left 40, Top 50, Width 60, Height 30.
                    eraseRect.SetValue(InkCanvas.LeftProperty, Math.Min(current.X, eraseStart.X));
                    eraseRect.SetValue(InkCanvas.TopProperty, Math.Min(current.Y, eraseStart.Y));
                    eraseRect.Width = Math.Abs(current.X - eraseStart.X);
                    eraseRect.Height = Math.Abs(current.Y - eraseStart.Y);
                }
            }
        }

        private static void InkCanvas_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var inkCanvas = sender as InkCanvas;

            if (eraseRect != null)
            {
                double left = double.Parse(eraseRect.GetValue(InkCanvas.LeftProperty).ToString());
                double top = double.Parse(eraseRect.GetValue(InkCanvas.TopProperty).ToString());
                // Erase removes the parts of strokes inside the rectangle, splitting any stroke
                // that crosses its edge.
                inkCanvas.Strokes.Erase(new Rect(new Point(left, top), new Point(left + eraseRect.Width, top + eraseRect.Height)));
                inkCanvas.Children.Remove(eraseRect);
                eraseRect = null;
                eraseStart = new Point();
            }
            // Released on every mouse-up, whether or not a drag happened.
            Mouse.Capture(null);
        }
    }
}
