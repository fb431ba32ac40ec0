using System.Windows;
using System.Windows.Media;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel
{
    public partial class NodeLineViewModel
    {
        /// <summary>
        /// Length of an arrow head; the shaft is cut short by the same 20 (GetDeletedArrowPoint).
        /// </summary>
        private const double ArrowLength = 20;

        /// <summary>
        /// Draws a filled arrow head with its tip at point2, pointing the way from point1 to
        /// point2, 20 long and 20 wide. Coinciding points draw nothing.
        /// </summary>
        private void InternalDrawArrowGeometry(StreamGeometryContext context, Point point1, Point point2)
        {
            Vector direction = point2 - point1;
            if (direction.Length == 0)
            {
                return;
            }
            direction.Normalize();
            Vector normal = new Vector(-direction.Y, direction.X) * (ArrowLength / 2);
            Point back = point2 - direction * ArrowLength;
            context.BeginFigure(point2, true, true);
            context.LineTo(back + normal, true, false);
            context.LineTo(back - normal, true, false);
        }

        /// <summary>
        /// Puts the line's ends at start and end (item coordinates; the drawing adds half a
        /// ThumbWidth) and draws it again.
        /// </summary>
        public void SetEnds(Point start, Point end)
        {
            LineModel.Point1_X = start.X;
            LineModel.Point1_Y = start.Y;
            LineModel.Point2_X = end.X;
            LineModel.Point2_Y = end.Y;
            GetShapeType(LineName);
        }
    }
}
