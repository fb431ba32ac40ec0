using System;
using System.Windows;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel
{
    public partial class CommonShapeViewModel
    {
        /// <summary>
        /// Ellipse through the hot points left, up, right, down: the radii are half the
        /// left–right and up–down distances, and it is turned to the angle of the left–right axis
        /// (90° when that axis is vertical, 0° when the other one is). Fewer than four points give null.
        /// </summary>
        private Geometry CreateEllipse(PointCollection hotPoints, Point center)
        {
            if (hotPoints.Count < 4)
            {
                return null;
            }
            Point left = hotPoints[0];
            Point up = hotPoints[1];
            Point right = hotPoints[2];
            Point down = hotPoints[3];
            Vector x = left - right;
            Vector y = up - down;
            double angle;
            if (left.X == right.X)
            {
                angle = 90;
            }
            else if (up.X == down.X)
            {
                angle = 0;
            }
            else
            {
                angle = Math.Atan(x.Y / x.X) * 180 / Math.PI;
            }
            return new EllipseGeometry(center, x.Length / 2, y.Length / 2)
            {
                Transform = new RotateTransform(angle, center.X, center.Y)
            };
        }

        /// <summary>
        /// Outlines the shape in color with the given thickness on a clear fill (what the
        /// hot-point form of CreateNormalPath also sets), for shapes made by name.
        /// </summary>
        public void ApplyPen(Color color, double thickness)
        {
            ShapeModel.LineStroke = new SolidColorBrush(color);
            ShapeModel.ShapeFill = Brushes.Transparent;
            ShapeModel.ShapeFont = new WelneVel.DrawingBoard.Model.FontModel();
            ShapeModel.ShapeOpacity = 1.0;
            ShapeModel.ShapeStroke = new SolidColorBrush(color);
            ShapeModel.ShapeStrokeThickness = thickness;
        }
    }
}
