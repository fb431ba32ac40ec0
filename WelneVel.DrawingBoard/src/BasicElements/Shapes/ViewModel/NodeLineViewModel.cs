/*
 * Builds a connector's geometry from the two endpoints in LineModel. The stroke goes to
 * LineModel.LineGraph, and for arrow styles the arrowheads go to LineGraph_Arrow_1 and
 * LineGraph_Arrow_2. GetShapeType maps a style label to a private draw method, keeps it in the
 * DrawLineType delegate and runs it once. Each draw method except DoNothing offsets both endpoints
 * by ThumbWidth/2. Arrow styles shorten the stroke by 20 units at each arrowed end through
 * GetDeletedArrowPoint, while InternalDrawArrowGeometry receives the untrimmed direction.
 * SetPosition separately places a DesignerItem on its Canvas.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Model.Line;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel
{
    public partial class NodeLineViewModel
    {
        #region 委托

        public delegate void DrawShape();

        #endregion

        #region 字段

        public string LineName;

        public double Left;
        /// <summary>
        /// Stays null after the parameterless constructor until GetShapeType runs, so invoking it
        /// earlier throws. Because it is public, callers can invoke it again after moving the
        /// endpoints to redraw with the same style.
        /// </summary>
        public DrawShape DrawLineType;

        private LineDataModel lineModel = new LineDataModel();
        /// <summary>
        /// Half of this, 5 by default, is added to both coordinates of each endpoint before
        /// drawing; the Bezier control points do not get that offset.
        /// </summary>
        public double ThumbWidth = 10;
        public double Top;

        #endregion

        #region 构造方法

        public NodeLineViewModel()
        {
        }

        /// <summary>
        /// Draws immediately, using the LineModel created by the field initializer, before any
        /// caller has had a chance to set endpoints.
        /// </summary>
        public NodeLineViewModel(string shapeName)
        {
            LineName = shapeName;
            GetShapeType(shapeName);
        }

        #endregion

        #region 工程属性

        public DesignerItem Item { get; set; }
        public LineDataModel LineModel
        {
            get { return lineModel; }
            set { lineModel = value; }
        }

        #endregion

        /// <summary>
        /// Each call both replaces DrawLineType and runs it once, so geometry for the new style is
        /// built right away from the current LineModel.
        /// </summary>
        public void GetShapeType(string shapeName)
        {
            switch (shapeName)
            {
                // This label and the next both map to DrawLine, so they produce identical
                // geometry.
                case "虚线":
                    DrawLineType = DrawLine;
                    break;
                case "直线":
                    DrawLineType = DrawLine;
                    break;
                case "单箭头":
                    DrawLineType = DrawArrowLine;
                    break;
                case "双箭头":
                    DrawLineType = DrawDoubleArrowLine;
                    break;
                case "贝塞尔单箭头":
                    DrawLineType = DrawArrowbezier;
                    break;
                case "贝塞尔双箭头":
                    DrawLineType = DrawDoubleArrowbezier;
                    break;
                case "弧线":
                    DrawLineType = DrawArc;
                    break;
                // Unknown labels get DoNothing, which leaves LineGraph and both arrow geometries
                // as they were.
                default:
                    DrawLineType = DoNothing;
                    break;
            }
            DrawLineType();
        }

        private void DoNothing()
        {
        }

        /// <summary>
        /// Draws a cubic Bezier from the shifted first endpoint to near the shifted second one. The
        /// control points sit at the unshifted corners (Point2_X, Point1_Y) and (Point1_X,
        /// Point2_Y). Example: endpoints (0,0) and (100,100) give start (5,5), controls (100,0) and
        /// (0,100), and tip (105,105).
        /// </summary>
        private void DrawArrowbezier()
        {
            Point point1 = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2);
            Point point2 = new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2);
            Point arrowPoint = new Point(LineModel.Point2_X, LineModel.Point1_Y);
            Point arrowPoint2 = new Point(LineModel.Point1_X, LineModel.Point2_Y);
            // A cubic Bezier's end tangent runs from its second control point to its end, so the
            // end is pulled back 20 units along arrowPoint2→point2. In the example above that
            // lands at about (85.02, 104.05), and the head below uses the same direction.
            Point bp = GetDeletedArrowPoint(arrowPoint2, point2);
            PathFigure myPathFigure = new PathFigure { StartPoint = point1 };
            myPathFigure.Segments.Add(new BezierSegment(arrowPoint, arrowPoint2, bp, true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
            StreamGeometry streamGeometry_Arrow_1 = new StreamGeometry();
            streamGeometry_Arrow_1.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_1.Open())
            {
                InternalDrawArrowGeometry(t, arrowPoint2, point2);
            }
            // Freeze comes after the using block has closed the context, which is when the drawn
            // figure is committed. A frozen geometry can't be modified, so each redraw builds a
            // fresh StreamGeometry.
            streamGeometry_Arrow_1.Freeze();
            LineModel.LineGraph_Arrow_1 = streamGeometry_Arrow_1;
        }

        private void DrawDoubleArrowbezier()
        {
            Point point1 = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2);
            Point point2 = new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2);
            Point arrowPoint = new Point(LineModel.Point2_X, LineModel.Point1_Y);
            Point arrowPoint2 = new Point(LineModel.Point1_X, LineModel.Point2_Y);
            // A Bezier's start tangent points toward its first control point. So the start is
            // trimmed 20 units back from point1 along arrowPoint→point1, and the second head below
            // uses that same pair.
            Point bp = GetDeletedArrowPoint(arrowPoint, point1);
            Point bp2 = GetDeletedArrowPoint(arrowPoint2, point2);
            PathFigure myPathFigure = new PathFigure { StartPoint = bp };
            myPathFigure.Segments.Add(new BezierSegment(arrowPoint, arrowPoint2, bp2, true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
            StreamGeometry streamGeometry_Arrow_1 = new StreamGeometry();
            streamGeometry_Arrow_1.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_1.Open())
            {
                InternalDrawArrowGeometry(t, arrowPoint2, point2);
            }
            streamGeometry_Arrow_1.Freeze();
            LineModel.LineGraph_Arrow_1 = streamGeometry_Arrow_1;
            StreamGeometry streamGeometry_Arrow_2 = new StreamGeometry();
            streamGeometry_Arrow_2.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_2.Open())
            {
                InternalDrawArrowGeometry(t, arrowPoint, point1);
            }
            streamGeometry_Arrow_2.Freeze();
            LineModel.LineGraph_Arrow_2 = streamGeometry_Arrow_2;
        }

        /// <summary>
        /// Draws a circular arc, with equal width and height, from the shifted first endpoint to
        /// the shifted second one, taking the smaller arc in the clockwise direction.
        /// </summary>
        private void DrawArc()
        {
            Point controlPoint1 = new Point((LineModel.Point1_X + LineModel.Point2_X) / 2 + ThumbWidth / 2,
                (LineModel.Point1_Y + LineModel.Point2_Y) / 2 + ThumbWidth / 2);
            Point point1 = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2);
            Point point2 = new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2);
            // Starts as 0 by 0 and keeps that size when both X values match.
            Size size_ellout;
            size_ellout = new Size();

            PathFigure myPathFigure = new PathFigure
            {
                StartPoint = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2)
            };
            // The radius is d²/(2|dx|) between the shifted ends. For (0,0) and (10,0) it is
            // 100/10/2 = 5, a half circle. For (0,0) and (10,10) it is 200/10/2 = 10.
            // With equal X the radius is unbounded, so the size stays 0 and a straight line is drawn.
            if (point1.X != point2.X)
                size_ellout.Height = ((point1.Y - point2.Y) * (point1.Y - point2.Y) + (point1.X - point2.X) * (point1.X - point2.X)) / System.Math.Abs(point1.X - point2.X) / 2;
            size_ellout.Width = size_ellout.Height;
            myPathFigure.Segments.Add(new ArcSegment(point2, size_ellout,
                0, false, SweepDirection.Clockwise, true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
        }

        /// <summary>
        /// Replaces only LineGraph, as DrawArc does; arrow geometries left by an earlier arrow
        /// style remain on LineModel.
        /// </summary>
        private void DrawLine()
        {
            PathFigure myPathFigure = new PathFigure
            {
                StartPoint = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2)
            };
            myPathFigure.Segments.Add(new LineSegment(
                new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2), true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
        }

        /// <summary>
        /// Draws a straight stroke from the shifted first endpoint to a point 20 units short of the
        /// shifted second one, plus one head built from the full point1→point2 direction.
        /// </summary>
        private void DrawArrowLine()
        {
            Point point1 = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2);
            Point point2 = new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2);
            Point bp = GetDeletedArrowPoint(point1, point2);
            PathFigure myPathFigure = new PathFigure { StartPoint = point1 };
            myPathFigure.Segments.Add(new LineSegment(bp, true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
            StreamGeometry streamGeometry_Arrow_1 = new StreamGeometry();
            myPathGeometry.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_1.Open())
            {
                InternalDrawArrowGeometry(t, point1, point2);
            }
            streamGeometry_Arrow_1.Freeze();
            LineModel.LineGraph_Arrow_1 = streamGeometry_Arrow_1;
        }

        /// <summary>
        /// Trims both ends by 20 units. Example: endpoints (0,0) and (100,0) shift to (5,5) and
        /// (105,5), so the stroke runs from (25,5) to (85,5), while each head uses the untrimmed
        /// ends in its own direction.
        /// </summary>
        private void DrawDoubleArrowLine()
        {
            Point point1 = new Point(LineModel.Point1_X + ThumbWidth / 2, LineModel.Point1_Y + ThumbWidth / 2);
            Point point2 = new Point(LineModel.Point2_X + ThumbWidth / 2, LineModel.Point2_Y + ThumbWidth / 2);
            Point bp = GetDeletedArrowPoint(point1, point2);
            Point bp2 = GetDeletedArrowPoint(point2, point1);
            PathFigure myPathFigure = new PathFigure { StartPoint = bp2 };
            myPathFigure.Segments.Add(new LineSegment(bp, true));
            PathGeometry myPathGeometry = new PathGeometry { Figures = { myPathFigure } };
            LineModel.LineGraph = myPathGeometry;
            StreamGeometry streamGeometry_Arrow_1 = new StreamGeometry();
            streamGeometry_Arrow_1.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_1.Open())
            {
                InternalDrawArrowGeometry(t, point1, point2);
            }
            streamGeometry_Arrow_1.Freeze();
            LineModel.LineGraph_Arrow_1 = streamGeometry_Arrow_1;
            StreamGeometry streamGeometry_Arrow_2 = new StreamGeometry();
            streamGeometry_Arrow_2.FillRule = FillRule.EvenOdd;
            using (StreamGeometryContext t = streamGeometry_Arrow_2.Open())
            {
                InternalDrawArrowGeometry(t, point2, point1);
            }
            streamGeometry_Arrow_2.Freeze();
            LineModel.LineGraph_Arrow_2 = streamGeometry_Arrow_2;
        }

        /// <summary>
        /// Moves point2 20 units toward point1 along the line joining them; for example, (0,0) and
        /// (100,0) give (80,0). Point is a struct, so the caller's value is not changed.
        /// </summary>
        private Point GetDeletedArrowPoint(Point point1, Point point2)
        {
            double j = System.Math.Sqrt((point1.X - point2.X) * (point1.X - point2.X) +
                                 (point1.Y - point2.Y) * (point1.Y - point2.Y));
            // Coincident points give a distance of 0, and skipping the move avoids dividing by
            // zero and returns point2 unchanged. When the points are less than 20 apart, the
            // result lands beyond point1.
            if (j != 0)
            {
                point2.X -= (point2.X - point1.X) / j * 20;
                point2.Y -= (point2.Y - point1.Y) / j * 20;
            }
            return point2;
        }

        /// <summary>
        /// Writes Canvas.Left and Canvas.Top on the item argument, not on the Item property. The
        /// parameters Left and Top shadow the fields of the same name, which stay unchanged.
        /// </summary>
        public void SetPosition(double Left, double Top, DesignerItem item)
        {
            Canvas.SetLeft(item, Left);
            Canvas.SetTop(item, Top);
        }
    }
}
