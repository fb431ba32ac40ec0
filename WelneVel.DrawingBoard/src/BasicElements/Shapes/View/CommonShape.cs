/*
 * Builds a shape item's drawing: one Path whose geometry, fill, stroke, thickness and opacity are
 * bound to ShapeModel of the DataContext, so the drawing follows that model.
 */
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelneVel.DrawingBoard.BasicElements.Shapes.View
{
    /// <summary>
    /// A shape item's drawing: the ShapeModel of its CommonShapeViewModel (the DataContext),
    /// stretched over the item.
    /// </summary>
    public class CommonShape : UserControl
    {
        public CommonShape()
        {
            Focusable = true;
            // Stretch.Fill scales the geometry to the control's full size, so resizing the item
            // resizes the shape.
            var path = new Path { Stretch = Stretch.Fill };
            path.SetBinding(Path.DataProperty, new Binding("ShapeModel.ShapeGraph"));
            path.SetBinding(Shape.FillProperty, new Binding("ShapeModel.ShapeFill"));
            path.SetBinding(Shape.StrokeProperty, new Binding("ShapeModel.ShapeStroke"));
            path.SetBinding(Shape.StrokeThicknessProperty, new Binding("ShapeModel.ShapeStrokeThickness"));
            path.SetBinding(OpacityProperty, new Binding("ShapeModel.ShapeOpacity"));
            Content = path;
        }
    }
}
