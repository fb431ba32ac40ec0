using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.Model
{
    /// <summary>
    /// Brush-pen ink: a round dab at every point, as wide as StrokeWidth times the point's
    /// pressure, joined by segments of the same width, so the line swells and thins like a brush.
    /// </summary>
    public class CustomStrokeMaobi : Stroke
    {
        public CustomStrokeMaobi(StylusPointCollection points) : base(points)
        {
        }

        /// <summary>
        /// Width of the line; the stroke's drawing attributes follow it (the widest dab), so its bounds and
        /// hit testing match what is drawn.
        /// </summary>
        public double StrokeWidth
        {
            get { return _strokeWidth; }
            set
            {
                _strokeWidth = value;
                DrawingAttributes.Width = value * 1.5;
                DrawingAttributes.Height = value * 1.5;
            }
        }

        private double _strokeWidth = 10;

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            var brush = new SolidColorBrush(drawingAttributes.Color);
            brush.Freeze();
            StylusPoint? last = null;
            foreach (StylusPoint point in StylusPoints)
            {
                double width = StrokeWidth * (0.5 + point.PressureFactor);
                drawingContext.DrawEllipse(brush, null, (Point)point, width / 2, width / 2);
                if (last.HasValue)
                {
                    var pen = new Pen(brush, width) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
                    drawingContext.DrawLine(pen, (Point)last.Value, (Point)point);
                }
                last = point;
            }
        }
    }
}
