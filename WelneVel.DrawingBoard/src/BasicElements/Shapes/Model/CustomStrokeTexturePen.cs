using System.Windows;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.Model
{
    /// <summary>
    /// Texture-pen ink: the line is StrokeWidth wide and painted with a crossed-stripe pattern
    /// in the ink colour.
    /// </summary>
    public class CustomStrokeTexturePen : Stroke
    {
        public CustomStrokeTexturePen(StylusPointCollection points) : base(points)
        {
        }

        /// <summary>
        /// Width of the line; the stroke's drawing attributes follow it (the line), so its bounds and
        /// hit testing match what is drawn.
        /// </summary>
        public double StrokeWidth
        {
            get { return _strokeWidth; }
            set
            {
                _strokeWidth = value;
                DrawingAttributes.Width = value;
                DrawingAttributes.Height = value;
            }
        }

        private double _strokeWidth = 10;

        protected override void DrawCore(DrawingContext drawingContext, DrawingAttributes drawingAttributes)
        {
            var color = drawingAttributes.Color;
            var stripes = new GeometryGroup();
            stripes.Children.Add(new LineGeometry(new Point(0, 0), new Point(8, 8)));
            stripes.Children.Add(new LineGeometry(new Point(0, 8), new Point(8, 0)));
            var tile = new GeometryDrawing(null, new Pen(new SolidColorBrush(color), 2), stripes);
            var texture = new DrawingBrush(tile)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 8, 8),
                ViewportUnits = BrushMappingMode.Absolute,
            };
            texture.Freeze();
            var pen = new Pen(texture, StrokeWidth) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round };
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure((Point)StylusPoints[0], false, false);
                for (int i = 1; i < StylusPoints.Count; i++)
                {
                    context.LineTo((Point)StylusPoints[i], true, true);
                }
            }
            drawingContext.DrawGeometry(null, pen, geometry);
        }
    }
}
