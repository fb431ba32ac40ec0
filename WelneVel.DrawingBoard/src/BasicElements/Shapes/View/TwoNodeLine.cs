/*
 * Builds a line item's drawing: a Grid that stacks the line Path and two arrow-head Paths, each
 * bound to LineModel of the DataContext.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.View
{
    /// <summary>
    /// A line item's drawing: the line and its arrow heads from the LineModel of its
    /// NodeLineViewModel (the DataContext), in item coordinates.
    /// </summary>
    public class TwoNodeLine : UserControl
    {
        public TwoNodeLine()
        {
            var grid = new Grid();
            // Without a Stretch, the geometry is drawn at its own item coordinates rather than
            // scaled to the control.
            var line = new Path();
            line.SetBinding(Path.DataProperty, new Binding("LineModel.LineGraph"));
            line.SetBinding(Shape.StrokeProperty, new Binding("LineModel.LineStroke"));
            line.SetBinding(Shape.StrokeThicknessProperty, new Binding("LineModel.LineStrokeThickness"));
            line.SetBinding(Shape.StrokeDashArrayProperty, new Binding("LineModel.LineStrokeDashArray"));
            line.SetBinding(Shape.StrokeDashCapProperty, new Binding("LineModel.LineStrokeDashCap"));
            grid.Children.Add(line);
            // Both heads are built the same way; only the bound geometry property differs.
            foreach (var arrow in new[] { "LineModel.LineGraph_Arrow_1", "LineModel.LineGraph_Arrow_2" })
            {
                var head = new Path();
                head.SetBinding(Path.DataProperty, new Binding(arrow));
                // Heads take the line's stroke brush as their fill and set no stroke, so they
                // match the line's colour and stay solid when it is dashed.
                head.SetBinding(Shape.FillProperty, new Binding("LineModel.LineStroke"));
                grid.Children.Add(head);
            }
            Content = grid;
        }
    }
}
