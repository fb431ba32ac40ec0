namespace WelneVel.App.Controls.Drawing
{
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;

    /// <summary>
    /// Shows one element (the eraser image) above the adorned element, its top-left corner at the
    /// position last given to <see cref="SetMousePosition"/>.
    /// </summary>
    public class ElementAdorner : Adorner
    {
        private readonly UIElement child;
        private Point position;

        public ElementAdorner(UIElement adornedElement, UIElement child) : base(adornedElement)
        {
            this.child = child;
            // Not hit-testable, so the eraser image never takes mouse or touch input from the
            // canvas beneath it.
            this.IsHitTestVisible = false;
            this.AddVisualChild(child);
        }

        public void SetMousePosition(Point point)
        {
            this.position = point;
            // Only the arrange pass is invalidated. The child keeps its last measured size and is
            // moved to the new point.
            this.InvalidateArrange();
        }

        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// There is exactly one child, so the index is not checked.
        /// </summary>
        protected override Visual GetVisualChild(int index) => this.child;

        protected override Size MeasureOverride(Size constraint)
        {
            this.child.Measure(constraint);
            return this.child.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            this.child.Arrange(new Rect(this.position, this.child.DesiredSize));
            // Returns the full size handed in, so the adorner covers the adorned element. The
            // child may reach past its edges.
            return finalSize;
        }
    }
}
