/*
 * Shows a translucent ghost of an element in its adorner layer. The constructor snapshots the
 * element's size and builds a VisualBrush, and OnRender paints it. Each offset change asks the
 * layer to call GetDesiredTransform again, which adds the offsets as a translation.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace TY.WPF.ToolKit
{
    /// <summary>
    /// A translucent copy of an element drawn over it, moved by LeftOffset and TopOffset (drag
    /// ghost).
    /// </summary>
    public class VisualCopyAdorner : Adorner
    {
        private readonly Rect _bounds;
        private readonly Brush _brush;
        private double _leftOffset;
        private double _topOffset;

        public VisualCopyAdorner(UIElement adornedElement, double opacity) : base(adornedElement)
        {
            // The size is taken once, so later resizing of the element doesn't change the ghost.
            _bounds = new Rect(adornedElement.RenderSize);
            _brush = new VisualBrush(adornedElement) { Opacity = opacity };
            // Lets mouse input pass through the ghost to the elements below during a drag.
            IsHitTestVisible = false;
        }

        public double LeftOffset
        {
            get => _leftOffset;
            set { _leftOffset = value; UpdatePosition(); }
        }

        public double TopOffset
        {
            get => _topOffset;
            set { _topOffset = value; UpdatePosition(); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(_brush, null, _bounds);
        }

        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            var result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            // Added after the layer's own transform, so the offsets are in adorner-layer units.
            result.Children.Add(new TranslateTransform(_leftOffset, _topOffset));
            return result;
        }

        private void UpdatePosition()
        {
            (Parent as AdornerLayer)?.Update(AdornedElement);
        }
    }
}
