/*
 * Puts editing handles around a FrameworkElement that is positioned by Canvas Left and Top: eight
 * resize handles, eight rotate buttons, and a drag thumb that fills the element. Each of the three
 * groups gets its Visibility from a MultiBinding over the element's IsFocused and that group's
 * enable flag. The constructor builds every part into one VisualCollection, whose add order sets
 * the stacking, and installs a RotateTransform as the element's LayoutTransform. Resize handles
 * change Width, Height and the Canvas position, never below 20, and correct the position at 90,
 * 180 and 270 degrees. Rotate buttons add 90 or 180 to the transform's Angle, and the drag thumb
 * shifts Left and Top. ArrangeOverride places every part around the element's unrotated size and
 * remaps the handle cursors to the current angle.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using TY.WPF.ToolKit.Converters;

namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// Its parts are not placed by any panel. ArrangeOverride gives each one an explicit Rect,
    /// measured from the element's top-left corner.
    /// </summary>
    public class ResizeAndRotateAdorner : Adorner
    {
        /// <summary>
        /// Side of each square resize handle. ArrangeOverride subtracts half of it, 2, from the
        /// anchor point so the handle is centred on its corner or edge midpoint.
        /// </summary>
        private const double RESIZETHUMB_SIZE = 4;

        /// <summary>
        /// Used for two things. The resize handler drops any step that would leave Width or Height
        /// at 20 or below. ArrangeOverride also offsets every rotate button by 20, half of
        /// ROTATEBUTTON_SIZE, to centre it on its anchor point, so changing this value moves the
        /// rotate buttons too.
        /// </summary>
        private const double AdornedElement_MINIMAL_SIZE = 20;

        /// <summary>
        /// Side of each square rotate button. Its half must equal AdornedElement_MINIMAL_SIZE for
        /// the buttons to stay centred on the same points as the resize handles.
        /// </summary>
        private const double ROTATEBUTTON_SIZE = 40;

        /// <summary>
        /// Defaults to false. Its value joins the element's IsFocused in the MultiBinding that sets
        /// the Visibility of the rotate backdrop and all eight rotate buttons.
        /// </summary>
        public static readonly DependencyProperty IsEnableRotateProperty =
            DependencyProperty.Register("IsEnableRotate", typeof(bool), typeof(ResizeAndRotateAdorner),
                new PropertyMetadata(false));

        public bool IsEnableRotate
        {
            get { return (bool)GetValue(IsEnableRotateProperty); }
            set { SetValue(IsEnableRotateProperty, value); }
        }

        /// <summary>
        /// Defaults to false. Its value joins IsFocused in the MultiBinding for the blue resize
        /// outline and the eight resize handles.
        /// </summary>
        public static readonly DependencyProperty IsEnableResizeProperty =
            DependencyProperty.Register("IsEnableResize", typeof(bool), typeof(ResizeAndRotateAdorner),
                new PropertyMetadata(false));

        public bool IsEnableResize
        {
            get { return (bool)GetValue(IsEnableResizeProperty); }
            set { SetValue(IsEnableResizeProperty, value); }
        }

        /// <summary>
        /// Defaults to false. Its value joins IsFocused in the MultiBinding for the drag thumb
        /// alone.
        /// </summary>
        public static readonly DependencyProperty IsEnableDragProperty =
            DependencyProperty.Register("IsEnableDrag", typeof(bool), typeof(ResizeAndRotateAdorner),
                new PropertyMetadata(false));

        public bool IsEnableDrag
        {
            get { return (bool)GetValue(IsEnableDragProperty); }
            set { SetValue(IsEnableDragProperty, value); }
        }

        /// <summary>
        /// Resize handles, one per corner and edge midpoint. Each handle's Tag holds its
        /// ResizeDirectionType, and the DragDelta handler switches on that Tag rather than on which
        /// field the handle is stored in.
        /// </summary>
        private Thumb topLeftResizeThumb;
        private Thumb middleLeftResizeThumb;
        private Thumb bottomLeftResizeThumb;

        private Thumb topMiddleResizeThumb;

        private Thumb topRightResizeThumb;
        private Thumb middleRightResizeThumb;
        private Thumb bottomRightResizeThumb;
        private Thumb bottomMiddleResizeThumb;

        /// <summary>
        /// Rotate buttons sit at the same eight points as the resize handles. The four corner
        /// buttons add 90 degrees per click and the four edge-midpoint buttons add 180.
        /// </summary>
        private Button topLeftRotateButton;
        private Button middleLeftRotateButton;
        private Button bottomLeftRotateButton;

        private Button topMiddleRotateButton;

        private Button topRightRotateButton;
        private Button middleRightRotateButton;

        private Button bottomRightRotateButton;
        private Button bottomMiddleRotateButton;

        /// <summary>
        /// Transparent thumb that covers the element inside a 2-unit inset. Dragging it moves only
        /// the element's Canvas Left and Top.
        /// </summary>
        private Thumb dragThumb;

        /// <summary>
        /// Transparent backdrop for the rotate group, 22 units larger than the element in each
        /// dimension. The resize handler changes its Width, Height and Canvas values by the same
        /// deltas it applies to the element.
        /// </summary>
        private Rectangle containRotateButtonsRectangle;

        /// <summary>
        /// Blue 1-unit outline the size of the element. The resize handler changes its size and
        /// Canvas values together with the element's.
        /// </summary>
        private Rectangle containResizeThumbsRectangle;

        /// <summary>
        /// Holds all 19 parts. The order in which they are added decides both their index in
        /// GetVisualChild and their stacking: a part added later lies above earlier ones where they
        /// overlap and receives the mouse first there.
        /// </summary>
        private VisualCollection visualCollection;

        /// <summary>
        /// Reads the element's Width, Height and Canvas Left/Top before any layout pass has run.
        /// Every handler later depends on the Canvas coordinates and on the RotateTransform
        /// installed at the end of this constructor.
        /// </summary>
        public ResizeAndRotateAdorner(FrameworkElement adornedElement) : base(adornedElement)
        {
            // Seeds RenderSize from Width and Height so that both container rectangles, which are
            // sized from AdornedElement.RenderSize, get a size before the first layout pass. A
            // later layout pass replaces this value with the arranged size.
            adornedElement.RenderSize = new Size(adornedElement.Width, adornedElement.Height);

            // One IsFocused binding is shared by all three MultiBindings, so the same focus change
            // shows or hides every group whose flag allows it.
            Binding isFocusedBinding = new Binding("IsFocused") { Source = adornedElement, Mode = BindingMode.OneWay };
            // An unset Canvas position reads as NaN. It is replaced by 0 and written back because
            // the drag and resize handlers add deltas to Canvas.GetLeft and GetTop, and NaN plus
            // any delta stays NaN, so the element could never move.
            double left = Canvas.GetLeft(adornedElement);
            if (double.IsNaN(left))
            {
                left = 0;
                Canvas.SetLeft(adornedElement, 0);
            }
            // The same NaN rule for Top: the value is written back so later additions start from
            // 0.
            double top = Canvas.GetTop(adornedElement);
            if (double.IsNaN(top))
            {
                top = 0;
                Canvas.SetTop(adornedElement, 0);
            }

            // Passing this as the parent makes every visual added below a visual child of the
            // adorner.
            visualCollection = new VisualCollection(this);
            //这是最外面的框，用来承载
            MultiBinding rotateContainRectVisibilityBinding = new MultiBinding()
            {
                Mode = BindingMode.OneWay,
                Converter = new BoolsAndToVisibilityConverter()
            };
            // The converter receives its values in this order: focus first, then IsEnableRotate.
            // The resize and drag groups below use the same order.
            rotateContainRectVisibilityBinding.Bindings.Add(isFocusedBinding);
            rotateContainRectVisibilityBinding.Bindings.Add(new Binding(nameof(IsEnableRotate))
            { Mode = BindingMode.OneWay, Source = this });
            // The Canvas position is set 22 units up and left of the element, but ArrangeOverride
            // still places the backdrop at the element's own top-left corner and lets it reach 22
            // past the right and bottom.
            containRotateButtonsRectangle = new Rectangle
            {
                Name = "containRotateButtonsRectangle",
                Width = AdornedElement.RenderSize.Width + 22,
                Height = AdornedElement.RenderSize.Height + 22,
                Fill = Brushes.Transparent,
                Stroke = Brushes.Transparent,
                StrokeThickness = 0,
            };
            Canvas.SetLeft(containRotateButtonsRectangle, left - 22);
            Canvas.SetTop(containRotateButtonsRectangle, top - 22);
            containRotateButtonsRectangle.SetBinding(VisibilityProperty, rotateContainRectVisibilityBinding);
            // Added first, so it lies beneath every other part.
            visualCollection.Add(containRotateButtonsRectangle);

            ///数据顺序 zIndex 递增 后面添加的上去 
            visualCollection.Add(topLeftRotateButton = CreateRotateButton(
                    VerticalAlignment.Top,
                    HorizontalAlignment.Left,
                    RotateType.ClockwiseSpin90Degree,
                    CustomCursors.RotateTopLeftCursor,
                    rotateContainRectVisibilityBinding));
            // Each cursor passed here is the one for 0 degrees. ArrangeOverride overwrites the
            // cursors whenever the angle is 0, 90, 180 or 270, so these only matter before its
            // first run.
            visualCollection.Add(topMiddleRotateButton = CreateRotateButton(
                VerticalAlignment.Top,
                HorizontalAlignment.Center,
                RotateType.ClockwiseSpin180Degree,
                CustomCursors.RotateTopCursor,
                rotateContainRectVisibilityBinding));
            visualCollection.Add(topRightRotateButton = CreateRotateButton(
                VerticalAlignment.Top,
                HorizontalAlignment.Right,
                RotateType.ClockwiseSpin90Degree,
                 CustomCursors.RotateTopRightCursor,
                rotateContainRectVisibilityBinding));
            // Left and right edge buttons turn by 180 degrees, the same as the top and bottom
            // middle buttons.
            visualCollection.Add(middleLeftRotateButton = CreateRotateButton(
                VerticalAlignment.Center,
                HorizontalAlignment.Left,
                RotateType.ClockwiseSpin180Degree,
                CustomCursors.RotateLeftCursor,
                rotateContainRectVisibilityBinding));

            visualCollection.Add(middleRightRotateButton = CreateRotateButton(
                VerticalAlignment.Center,
                HorizontalAlignment.Right,
                RotateType.ClockwiseSpin180Degree,

               CustomCursors.RotateRightCursor,
                rotateContainRectVisibilityBinding));
            // Bottom corners, like the top corners, turn by 90 degrees.
            visualCollection.Add(bottomLeftRotateButton = CreateRotateButton(
                VerticalAlignment.Bottom,
                HorizontalAlignment.Left,
                RotateType.ClockwiseSpin90Degree,

               CustomCursors.RotateBottomLeftCursor,
                rotateContainRectVisibilityBinding));
            visualCollection.Add(bottomMiddleRotateButton = CreateRotateButton(
                VerticalAlignment.Bottom,
                HorizontalAlignment.Center,
                RotateType.ClockwiseSpin180Degree,

               CustomCursors.RotateBottomCursor,
                rotateContainRectVisibilityBinding));
            visualCollection.Add(bottomRightRotateButton = CreateRotateButton(
                VerticalAlignment.Bottom,
                HorizontalAlignment.Right,
                RotateType.ClockwiseSpin90Degree,

               CustomCursors.RotateBottomRightCursor,
                rotateContainRectVisibilityBinding));

            // Second group: the resize outline and its eight handles, shown from the shared focus
            // binding and IsEnableResize.
            MultiBinding resizeContainRectVisibilityBinding = new MultiBinding()
            {
                Mode = BindingMode.OneWay,
                Converter = new BoolsAndToVisibilityConverter()
            };
            resizeContainRectVisibilityBinding.Bindings.Add(isFocusedBinding);
            resizeContainRectVisibilityBinding.Bindings.Add(new Binding(nameof(IsEnableResize))
            { Mode = BindingMode.OneWay, Source = this });

            //这是用来绑定拖动缩小或者扩大的框
            containResizeThumbsRectangle = new Rectangle
            {
                Name = "containResizeThumbsRectangle",
                Width = AdornedElement.RenderSize.Width,
                Height = AdornedElement.RenderSize.Height,
                Fill = Brushes.Transparent,
                Stroke = Brushes.Blue,
                StrokeThickness = 1
            };
            // These Canvas values start equal to the element's. The resize handler then shifts
            // them by the same amounts as the element's own.
            Canvas.SetLeft(containResizeThumbsRectangle, left);
            Canvas.SetTop(containResizeThumbsRectangle, top);
            containResizeThumbsRectangle.SetBinding(VisibilityProperty, resizeContainRectVisibilityBinding);
            // Added after the rotate buttons. Where its transparent but hit-testable fill overlaps
            // a button, which is inside the element, it takes the mouse first while visible, so
            // the buttons are mainly clickable in the part of each square that lies outside the
            // element.
            visualCollection.Add(containResizeThumbsRectangle);
            //数据顺序 zIndex 递增 后面添加的上去 

            visualCollection.Add(topLeftResizeThumb = CreateResizeThumb(ResizeDirectionType.TopLeft,
                CustomCursors.ResizeTopLeftCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(topMiddleResizeThumb = CreateResizeThumb(ResizeDirectionType.TopMiddle,
                CustomCursors.ResizeTopCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(topRightResizeThumb = CreateResizeThumb(ResizeDirectionType.TopRight,
                CustomCursors.ResizeTopRightCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(middleLeftResizeThumb = CreateResizeThumb(ResizeDirectionType.LeftMiddle,
                CustomCursors.ResizeLeftCursor, resizeContainRectVisibilityBinding));
            // The right-middle handle reuses the left cursor, and the bottom handles reuse the
            // cursor of the handle opposite them. These pairs match the 0-degree branch of
            // ArrangeOverride.
            visualCollection.Add(middleRightResizeThumb = CreateResizeThumb(ResizeDirectionType.RightMiddle,
                CustomCursors.ResizeLeftCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(bottomLeftResizeThumb = CreateResizeThumb(ResizeDirectionType.BottomLeft,
                CustomCursors.ResizeTopRightCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(bottomMiddleResizeThumb = CreateResizeThumb(ResizeDirectionType.BottomMiddle,
                CustomCursors.ResizeTopCursor, resizeContainRectVisibilityBinding));
            visualCollection.Add(bottomRightResizeThumb = CreateResizeThumb(ResizeDirectionType.BottomRight,
                CustomCursors.ResizeTopLeftCursor, resizeContainRectVisibilityBinding));


            // Third group: the drag thumb alone, shown from focus and IsEnableDrag.
            MultiBinding dragRectVisibilityBinding = new MultiBinding()
            {
                Mode = BindingMode.OneWay,
                Converter = new BoolsAndToVisibilityConverter()
            };
            dragRectVisibilityBinding.Bindings.Add(isFocusedBinding);
            dragRectVisibilityBinding.Bindings.Add(new Binding(nameof(IsEnableDrag))
            { Mode = BindingMode.OneWay, Source = this });

            // Added last, so it lies on top inside the element's 2-unit inset. After this, the
            // element's LayoutTransform becomes a RotateTransform at 0 degrees. The rotate
            // buttons, the resize handler and ArrangeOverride all cast LayoutTransform to
            // RotateTransform, so a different transform type set elsewhere would make those casts
            // null.
            visualCollection.Add(dragThumb = CreateDragThumb(CustomCursors.DragCursor, dragRectVisibilityBinding));

            (AdornedElement as FrameworkElement).LayoutTransform = new RotateTransform() { Angle = 0 };
            ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).CenterX =
                (AdornedElement as FrameworkElement).Width / 2;
            ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).CenterY =
                (AdornedElement as FrameworkElement).Height / 2;
        }

        /// <summary>
        /// Builds one blue 4-unit handle. The direction sets its alignment and its Tag, which
        /// keeps that direction through rotation; ArrangeOverride only remaps the cursor.
        /// </summary>
        private Thumb CreateResizeThumb(ResizeDirectionType initResizeDirectionType, Cursor cursor,
            BindingBase toVisibilityBinding)
        {
            // A template holding only a Rectangle draws the handle as a solid blue 4-unit square
            // with none of the default Thumb look.
            ControlTemplate controlTemplate = new ControlTemplate(typeof(Thumb));
            controlTemplate.VisualTree = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            controlTemplate.VisualTree.SetValue(Shape.FillProperty,
                new SolidColorBrush(Colors.Blue) { Opacity = 1.0 });
            controlTemplate.VisualTree.SetValue(Shape.StrokeProperty, Brushes.Blue);
            controlTemplate.VisualTree.SetValue(Shape.StrokeThicknessProperty, 1.0);

            // The alignment follows the direction. A value that is not listed keeps Center on both
            // axes.
            HorizontalAlignment horizontal = HorizontalAlignment.Center;
            VerticalAlignment vertical = VerticalAlignment.Center;
            switch (initResizeDirectionType)
            {
                case ResizeDirectionType.TopLeft:
                    horizontal = HorizontalAlignment.Left;
                    vertical = VerticalAlignment.Top;
                    break;
                case ResizeDirectionType.TopMiddle:
                    horizontal = HorizontalAlignment.Center;
                    vertical = VerticalAlignment.Top;
                    break;
                case ResizeDirectionType.TopRight:
                    horizontal = HorizontalAlignment.Right;
                    vertical = VerticalAlignment.Top;
                    break;
                case ResizeDirectionType.LeftMiddle:
                    horizontal = HorizontalAlignment.Left;
                    vertical = VerticalAlignment.Center;
                    break;
                case ResizeDirectionType.RightMiddle:
                    horizontal = HorizontalAlignment.Right;
                    vertical = VerticalAlignment.Center;
                    break;
                case ResizeDirectionType.BottomLeft:
                    horizontal = HorizontalAlignment.Left;
                    vertical = VerticalAlignment.Bottom;
                    break;
                case ResizeDirectionType.BottomMiddle:
                    horizontal = HorizontalAlignment.Center;
                    vertical = VerticalAlignment.Bottom;
                    break;
                case ResizeDirectionType.BottomRight:
                    horizontal = HorizontalAlignment.Right;
                    vertical = VerticalAlignment.Bottom;
                    break;
            }
            // Focusable is false, so pressing a handle does not take keyboard focus from the
            // element, whose IsFocused drives this handle's visibility.
            var resizeThumb = new Thumb
            {
                Width = RESIZETHUMB_SIZE,
                Height = RESIZETHUMB_SIZE,
                HorizontalAlignment = horizontal,
                VerticalAlignment = vertical,
                Cursor = cursor,
                Template = controlTemplate,
                Focusable = false,
                Tag = initResizeDirectionType
            };
            resizeThumb.SetBinding(VisibilityProperty, toVisibilityBinding);
            // Each event resizes the element and both container rectangles by the same deltas,
            // then corrects the element's Canvas position for the current angle and marks the
            // event handled.
            resizeThumb.DragDelta += (s, e) =>
            {
                FrameworkElement adornedElement = AdornedElement as FrameworkElement;
                if (adornedElement == null)
                    return;

                // Width and Height are NaN when the element sizes itself. They are filled from the
                // rendered size so that the += and -= below start from a number rather than NaN.
                // The same applies to both container rectangles.
                if (double.IsNaN(adornedElement.Width))
                    adornedElement.Width = adornedElement.RenderSize.Width;
                if (double.IsNaN(adornedElement.Height))
                    adornedElement.Height = adornedElement.RenderSize.Height;
                if (double.IsNaN(containResizeThumbsRectangle.Width))
                    containResizeThumbsRectangle.Width = containResizeThumbsRectangle.RenderSize.Width;
                if (double.IsNaN(containResizeThumbsRectangle.Height))
                    containResizeThumbsRectangle.Height = containResizeThumbsRectangle.RenderSize.Height;
                if (double.IsNaN(containRotateButtonsRectangle.Width))
                    containRotateButtonsRectangle.Width = containRotateButtonsRectangle.RenderSize.Width;
                if (double.IsNaN(containRotateButtonsRectangle.Height))
                    containRotateButtonsRectangle.Height = containRotateButtonsRectangle.RenderSize.Height;

                // Snapshot taken before the switch, used after it to measure how far the switch
                // moved and resized the element.
                double oldWidth = adornedElement.Width;
                double oldHeight = adornedElement.Height;
                double oldLeft = Canvas.GetLeft(adornedElement);
                double oldTop = Canvas.GetTop(adornedElement);

                // The Tag holds the handle's own direction in the element's unrotated frame, the
                // same frame the deltas arrive in, since the adorner turns with the element.
                switch ((ResizeDirectionType)(s as Thumb).Tag)
                {
                    case ResizeDirectionType.TopLeft:
                        {
                            // Top and left edges shrink the size and move the position by the same
                            // delta, so the bottom and right edges stay where they were in the
                            // element's frame. Each axis is checked on its own: with Height 100, a
                            // VerticalChange of 85 would leave 15, which is not above 20, so that
                            // vertical step is dropped whole rather than clamped while the
                            // horizontal step may still apply.
                            if (adornedElement.Height - e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height -= e.VerticalChange;
                                containResizeThumbsRectangle.Height -= e.VerticalChange;
                                containRotateButtonsRectangle.Height -= e.VerticalChange;

                                Canvas.SetTop(adornedElement, Canvas.GetTop(adornedElement) + e.VerticalChange);
                                Canvas.SetTop(containResizeThumbsRectangle, Canvas.GetTop(containResizeThumbsRectangle) + e.VerticalChange);
                                Canvas.SetTop(containRotateButtonsRectangle, Canvas.GetTop(containRotateButtonsRectangle) + e.VerticalChange);
                            }
                            // Example: Width 80 with HorizontalChange -10 gives Width 90 and Left
                            // 10 lower, so the right edge stays fixed.
                            if (adornedElement.Width - e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width -= e.HorizontalChange;
                                containResizeThumbsRectangle.Width -= e.HorizontalChange;
                                containRotateButtonsRectangle.Width -= e.HorizontalChange;

                                Canvas.SetLeft(adornedElement, Canvas.GetLeft(adornedElement) + e.HorizontalChange);
                                Canvas.SetLeft(containResizeThumbsRectangle, Canvas.GetLeft(containResizeThumbsRectangle) + e.HorizontalChange);
                                Canvas.SetLeft(containRotateButtonsRectangle, Canvas.GetLeft(containRotateButtonsRectangle) + e.HorizontalChange);
                            }
                        }
                        break;
                    case ResizeDirectionType.TopMiddle:
                        {
                            // Top edge only: the horizontal part of the drag is ignored.
                            if (adornedElement.Height - e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height -= e.VerticalChange;
                                containResizeThumbsRectangle.Height -= e.VerticalChange;
                                containRotateButtonsRectangle.Height -= e.VerticalChange;

                                Canvas.SetTop(adornedElement, Canvas.GetTop(adornedElement) + e.VerticalChange);
                                Canvas.SetTop(containResizeThumbsRectangle, Canvas.GetTop(containResizeThumbsRectangle) + e.VerticalChange);
                                Canvas.SetTop(containRotateButtonsRectangle, Canvas.GetTop(containRotateButtonsRectangle) + e.VerticalChange);
                            }
                        }
                        break;
                    case ResizeDirectionType.TopRight:
                        {
                            // The top edge moves as in TopLeft, while the right side below changes
                            // only Width.
                            if (adornedElement.Height - e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height -= e.VerticalChange;
                                containResizeThumbsRectangle.Height -= e.VerticalChange;
                                containRotateButtonsRectangle.Height -= e.VerticalChange;

                                Canvas.SetTop(adornedElement, Canvas.GetTop(adornedElement) + e.VerticalChange);
                                Canvas.SetTop(containResizeThumbsRectangle, Canvas.GetTop(containResizeThumbsRectangle) + e.VerticalChange);
                                Canvas.SetTop(containRotateButtonsRectangle, Canvas.GetTop(containRotateButtonsRectangle) + e.VerticalChange);
                            }
                            // Right and bottom edges change only the size. Left and Top are
                            // untouched because the growth goes toward the right or bottom in the
                            // element's frame. Example: Width 100 with HorizontalChange 12 gives
                            // 112.
                            if (adornedElement.Width + e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width += e.HorizontalChange;
                                containResizeThumbsRectangle.Width += e.HorizontalChange;
                                containRotateButtonsRectangle.Width += e.HorizontalChange;
                            }
                        }
                        break;
                    // Left edge only: Width shrinks and Left moves by the same amount, and the
                    // vertical part of the drag is ignored.
                    case ResizeDirectionType.LeftMiddle:
                        {
                            if (adornedElement.Width - e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width -= e.HorizontalChange;
                                containResizeThumbsRectangle.Width -= e.HorizontalChange;
                                containRotateButtonsRectangle.Width -= e.HorizontalChange;

                                Canvas.SetLeft(adornedElement, Canvas.GetLeft(adornedElement) + e.HorizontalChange);
                                Canvas.SetLeft(containResizeThumbsRectangle, Canvas.GetLeft(containResizeThumbsRectangle) + e.HorizontalChange);
                                Canvas.SetLeft(containRotateButtonsRectangle, Canvas.GetLeft(containRotateButtonsRectangle) + e.HorizontalChange);
                            }
                        }
                        break;
                    case ResizeDirectionType.RightMiddle:
                        {
                            // The same floor applies: a step that would leave Width at 20 or below
                            // is ignored.
                            if (adornedElement.Width + e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width += e.HorizontalChange;
                                containResizeThumbsRectangle.Width += e.HorizontalChange;
                                containRotateButtonsRectangle.Width += e.HorizontalChange;
                            }
                        }
                        break;
                    case ResizeDirectionType.BottomLeft:
                        {
                            // Combines both rules: the bottom edge changes only Height, while the
                            // left edge changes Width and moves Left.
                            if (adornedElement.Height + e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height += e.VerticalChange;
                                containResizeThumbsRectangle.Height += e.VerticalChange;
                                containRotateButtonsRectangle.Height += e.VerticalChange;
                            }
                            if (adornedElement.Width - e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width -= e.HorizontalChange;
                                containResizeThumbsRectangle.Width -= e.HorizontalChange;
                                containRotateButtonsRectangle.Width -= e.HorizontalChange;

                                Canvas.SetLeft(adornedElement, Canvas.GetLeft(adornedElement) + e.HorizontalChange);
                                Canvas.SetLeft(containResizeThumbsRectangle, Canvas.GetLeft(containResizeThumbsRectangle) + e.HorizontalChange);
                                Canvas.SetLeft(containRotateButtonsRectangle, Canvas.GetLeft(containRotateButtonsRectangle) + e.HorizontalChange);
                            }
                        }
                        break;
                    case ResizeDirectionType.BottomMiddle:
                        {
                            // Bottom edge only: Height grows or shrinks with VerticalChange, and
                            // Top stays.
                            if (adornedElement.Height + e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height += e.VerticalChange;
                                containResizeThumbsRectangle.Height += e.VerticalChange;
                                containRotateButtonsRectangle.Height += e.VerticalChange;
                            }
                        }
                        break;
                    // Both far edges: only Width and Height change, each axis checked against the
                    // floor on its own.
                    case ResizeDirectionType.BottomRight:
                        {
                            if (adornedElement.Height + e.VerticalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Height += e.VerticalChange;
                                containResizeThumbsRectangle.Height += e.VerticalChange;
                                containRotateButtonsRectangle.Height += e.VerticalChange;
                            }
                            if (adornedElement.Width + e.HorizontalChange > AdornedElement_MINIMAL_SIZE)
                            {
                                adornedElement.Width += e.HorizontalChange;
                                containResizeThumbsRectangle.Width += e.HorizontalChange;
                                containRotateButtonsRectangle.Width += e.HorizontalChange;
                            }
                        }
                        break;
                    default:
                        break;
                }
                // The switch moved Left and Top in the unrotated frame. When rotated, the canvas
                // position is recomputed so the opposite side stays fixed on screen.
                double shiftX = Canvas.GetLeft(adornedElement) - oldLeft;
                double shiftY = Canvas.GetTop(adornedElement) - oldTop;
                double changeW = adornedElement.Width - oldWidth;
                double changeH = adornedElement.Height - oldHeight;
                // Within this class the Angle is only ever a sum of 90s and 180s reduced mod 360,
                // so the exact comparisons below can match. At 0 degrees no branch runs, and the
                // switch's own changes to Left and Top stand as they are.
                double rotation = (adornedElement.LayoutTransform as RotateTransform).Angle % 360;
                // Example at 90 degrees: the bottom-middle handle with VerticalChange 10 gives
                // changeH 10 and shiftY 0, so Left becomes oldLeft minus 10. The rotated box grows
                // toward the left while its right side, where the unrotated top edge lies, stays
                // put. The top-middle handle with the same delta gives changeH -10 and shiftY 10,
                // which leaves Left unchanged.
                if (rotation == 90)
                {
                    Canvas.SetLeft(adornedElement, oldLeft - changeH - shiftY);
                    Canvas.SetTop(adornedElement, oldTop + shiftX);
                }
                else if (rotation == 180)
                {
                    // At 180 degrees the unrotated right and bottom edges lie on the screen's left
                    // and top. Example: the right-middle handle with HorizontalChange 10 gives
                    // changeW 10 and shiftX 0, so Left drops by 10 and the on-screen right edge
                    // keeps its place.
                    Canvas.SetLeft(adornedElement, oldLeft - changeW - shiftX);
                    Canvas.SetTop(adornedElement, oldTop - changeH - shiftY);
                }
                else if (rotation == 270)
                {
                    // At 270 degrees the unrotated top edge lies on screen left and the unrotated
                    // right edge on screen top. Example: the right-middle handle with
                    // HorizontalChange 10 makes Top equal oldTop minus 10, so the box grows upward
                    // and its bottom stays fixed.
                    Canvas.SetLeft(adornedElement, oldLeft + shiftY);
                    Canvas.SetTop(adornedElement, oldTop - changeW - shiftX);
                }
                // Marks the drag as consumed so handlers further along the route that only see
                // unhandled events do not react to it.
                e.Handled = true;
            };


            return resizeThumb;
        }

        /// <summary>
        /// Builds the move handle. Its Rectangle template has a transparent fill, which still takes
        /// mouse hits over its whole area.
        /// </summary>
        private Thumb CreateDragThumb(Cursor cursor, BindingBase toVisibilityBinding)
        {
            ControlTemplate controlTemplate = new ControlTemplate(typeof(Thumb));
            controlTemplate.VisualTree = new FrameworkElementFactory(typeof(System.Windows.Shapes.Rectangle));
            controlTemplate.VisualTree.SetValue(System.Windows.Shapes.Shape.FillProperty,
                new SolidColorBrush(Colors.Transparent) { Opacity = 1.0 });
            controlTemplate.VisualTree.SetValue(System.Windows.Shapes.Shape.StrokeProperty,
                Brushes.Transparent);
            controlTemplate.VisualTree.SetValue(System.Windows.Shapes.Shape.StrokeThicknessProperty, 1.0);

            // Margin 2 with Stretch matches the 2-unit inset that ArrangeOverride passes
            // explicitly. Focusable is false for the same focus reason as the resize handles.
            var dragThumb = new Thumb
            {
                Margin = new Thickness(2),
                HorizontalAlignment = HorizontalAlignment.Stretch,
                VerticalAlignment = VerticalAlignment.Stretch,
                Cursor = cursor,
                Template = controlTemplate,
                Focusable = false
            };
            dragThumb.SetBinding(VisibilityProperty, toVisibilityBinding);
            //拖拽调整位置
            dragThumb.DragDelta += (s, e) =>
            {
                // Adds the deltas to the Canvas coordinates that the constructor made non-NaN.
                // Example: Left 50 with HorizontalChange 5 becomes 55.
                Canvas.SetLeft(AdornedElement, Canvas.GetLeft(AdornedElement) + e.HorizontalChange);
                Canvas.SetTop(AdornedElement, Canvas.GetTop(AdornedElement) + e.VerticalChange);
                e.Handled = true;
            };

            return dragThumb;
        }

        /// <summary>
        /// The rotateType is fixed when the button is built, so a button keeps adding 90 or 180
        /// degrees whichever side of the screen it sits on after later turns.
        /// </summary>
        private Button CreateRotateButton(VerticalAlignment vertical, HorizontalAlignment horizontal,
            RotateType rotateType, Cursor cursor, BindingBase toVisibilityBinding)
        {
            ControlTemplate controlTemplate = new ControlTemplate(typeof(Button));
            controlTemplate.VisualTree = new FrameworkElementFactory(typeof(Border));
            controlTemplate.VisualTree.SetValue(Border.BackgroundProperty, new SolidColorBrush(Colors.Transparent));
            controlTemplate.VisualTree.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            controlTemplate.VisualTree.SetValue(Border.BorderBrushProperty, new SolidColorBrush(Colors.Transparent));
            // The Border template has a transparent background, so the whole 40-unit square is
            // clickable although nothing is drawn. Focusable is false so a click leaves focus on
            // the element.
            var rotateLeftButton = new Button
            {
                Width = ROTATEBUTTON_SIZE,
                Height = ROTATEBUTTON_SIZE,
                HorizontalAlignment = horizontal,
                VerticalAlignment = vertical,
                Cursor = cursor,
                Template = controlTemplate,
                Focusable = false
            };
            rotateLeftButton.SetBinding(VisibilityProperty, toVisibilityBinding);
            //按钮点击旋转
            rotateLeftButton.Click += (s, e) =>
            {
                switch (rotateType)
                {
                    case RotateType.ClockwiseSpin90Degree:
                        {
                            var angle = ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).Angle;
                            // Keeps the angle between 0 and 359: 270 plus 90 gives 0.
                            // ArrangeOverride reads the new Angle the next time it runs and remaps
                            // the cursors from it.
                            angle = (angle + 90) % 360;
                            ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).Angle = angle;
                        }
                        break;
                    case RotateType.ClockwiseSpin180Degree:
                        {
                            var angle = ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).Angle;
                            // Two clicks return to the start angle: 90 plus 180 gives 270, then
                            // 270 plus 180 gives 90.
                            angle = (angle + 180) % 360;
                            ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).Angle = angle;
                        }
                        break;
                    default:
                        break;
                }

                // Stops the Click from travelling further up the tree.
                e.Handled = true;
            };

            return rotateLeftButton;
        }

        /// <summary>
        /// Lays out every part relative to the element's top-left corner using its unrotated
        /// RenderSize. It then refreshes handle cursors for the current angle, and returns
        /// finalSize unchanged.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            // Coordinates start at the element's top-left corner. RenderSize is the element's own
            // size before the LayoutTransform, which is why every part can be placed as though the
            // element were unrotated.
            containResizeThumbsRectangle.Arrange(new Rect(new Point(0, 0),
                new Size(AdornedElement.RenderSize.Width, AdornedElement.RenderSize.Height)));

            // Each handle is offset by half its size, 2, so its centre lies on the corner or edge
            // midpoint. Example: with Width 100 the top-middle handle spans x from 48 to 52.
            topLeftResizeThumb.Arrange(new Rect(
                new Point(0 - RESIZETHUMB_SIZE / 2, 0 - RESIZETHUMB_SIZE / 2),
                    new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));
            topMiddleResizeThumb.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width / 2 - RESIZETHUMB_SIZE / 2, 0 - RESIZETHUMB_SIZE / 2),
                    new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));
            topRightResizeThumb.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width - RESIZETHUMB_SIZE / 2, 0 - RESIZETHUMB_SIZE / 2),
                    new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));

            middleLeftResizeThumb.Arrange(new Rect(new Point(0 - RESIZETHUMB_SIZE / 2,
                AdornedElement.RenderSize.Height / 2 - RESIZETHUMB_SIZE / 2), new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));
            middleRightResizeThumb.Arrange(new Rect(new Point(AdornedElement.RenderSize.Width - RESIZETHUMB_SIZE / 2,
                AdornedElement.RenderSize.Height / 2 - RESIZETHUMB_SIZE / 2), new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));

            bottomLeftResizeThumb.Arrange(new Rect(
                new Point(0 - RESIZETHUMB_SIZE / 2, AdornedElement.RenderSize.Height - RESIZETHUMB_SIZE / 2),
                    new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));

            bottomMiddleResizeThumb.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width / 2 - RESIZETHUMB_SIZE / 2,
                    AdornedElement.RenderSize.Height - RESIZETHUMB_SIZE / 2), new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));
            bottomRightResizeThumb.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width - RESIZETHUMB_SIZE / 2,
                    AdornedElement.RenderSize.Height - RESIZETHUMB_SIZE / 2), new Size(RESIZETHUMB_SIZE, RESIZETHUMB_SIZE)));

            // The backdrop starts at the element's corner, not 22 units out, and extends 22 units
            // past the right and bottom edges.
            containRotateButtonsRectangle.Arrange(new Rect(new Point(0, 0),
            new Size(AdornedElement.RenderSize.Width + 22, AdornedElement.RenderSize.Height + 22)));

            // Each button is offset by 20, half its 40-unit side, so it is centred on the same
            // point as the matching resize handle. Example: for a 100 by 60 element the
            // bottom-right button spans x from 80 to 120 and y from 40 to 80, around the corner at
            // (100, 60).
            topLeftRotateButton.Arrange(new Rect(
                new Point(-AdornedElement_MINIMAL_SIZE, -AdornedElement_MINIMAL_SIZE),
                    new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));
            topMiddleRotateButton.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width / 2 - AdornedElement_MINIMAL_SIZE,
                    -AdornedElement_MINIMAL_SIZE), new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));
            topRightRotateButton.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width - AdornedElement_MINIMAL_SIZE, -AdornedElement_MINIMAL_SIZE),
                    new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));

            // Edge buttons use the same offset and centre on the edge midpoints, which places them
            // under the matching resize handles.
            middleLeftRotateButton.Arrange(new Rect(new Point(-AdornedElement_MINIMAL_SIZE,
                AdornedElement.RenderSize.Height / 2 - AdornedElement_MINIMAL_SIZE), new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));
            middleRightRotateButton.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width - AdornedElement_MINIMAL_SIZE,
                    AdornedElement.RenderSize.Height / 2 - AdornedElement_MINIMAL_SIZE), new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));

            bottomLeftRotateButton.Arrange(new Rect(
                new Point(-AdornedElement_MINIMAL_SIZE, AdornedElement.RenderSize.Height - AdornedElement_MINIMAL_SIZE),
                    new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));

            bottomMiddleRotateButton.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width / 2 - AdornedElement_MINIMAL_SIZE,
                    AdornedElement.RenderSize.Height - AdornedElement_MINIMAL_SIZE), new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));
            bottomRightRotateButton.Arrange(new Rect(
                new Point(AdornedElement.RenderSize.Width - AdornedElement_MINIMAL_SIZE,
                    AdornedElement.RenderSize.Height - AdornedElement_MINIMAL_SIZE), new Size(ROTATEBUTTON_SIZE, ROTATEBUTTON_SIZE)));


            // The drag thumb covers the element minus a 2-unit border, leaving the edges to the
            // resize handles. Width 100 gives x from 2 to 98. An element under 4 units in either
            // dimension would give a negative size, which Rect does not accept.
            double thumbSizeMargin = 2;
            dragThumb.Arrange(new Rect(thumbSizeMargin, thumbSizeMargin, AdornedElement.RenderSize.Width - 2 * thumbSizeMargin,
                AdornedElement.RenderSize.Height - 2 * thumbSizeMargin));

            // Handle positions are fixed in the element's unrotated space and turn with it, so each
            // Tag keeps the handle's own direction while the cursor is remapped to the side the
            // handle now sits on. For example, after one 90-degree click the handle built as
            // top-left sits at top right and shows the top-right cursor. The click handlers only produce 0, 90,
            // 180 or 270. Any other angle matches no branch and keeps the previous mapping.
            double angle = ((AdornedElement as FrameworkElement).LayoutTransform as RotateTransform).Angle;
            // The raw angle is reduced with % 360 in each test. The rotate buttons only leave 0,
            // 90, 180 or 270 here, and any other value skips every branch.
            if (angle % 360 == 0)
            {
                topLeftResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                // Every matched branch writes each Tag back to the direction its handle was built
                // with, so the DragDelta switch always sees a handle's own direction.
                topLeftResizeThumb.Tag = ResizeDirectionType.TopLeft;

                topMiddleResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                topMiddleResizeThumb.Tag = ResizeDirectionType.TopMiddle;

                topRightResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                topRightResizeThumb.Tag = ResizeDirectionType.TopRight;

                middleRightResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                middleRightResizeThumb.Tag = ResizeDirectionType.RightMiddle;

                bottomRightResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                bottomRightResizeThumb.Tag = ResizeDirectionType.BottomRight;

                bottomMiddleResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                bottomMiddleResizeThumb.Tag = ResizeDirectionType.BottomMiddle;

                bottomLeftResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                bottomLeftResizeThumb.Tag = ResizeDirectionType.BottomLeft;

                middleLeftResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                middleLeftResizeThumb.Tag = ResizeDirectionType.LeftMiddle;

                // Rotate cursors follow the same rule as the resize cursors: each one names the
                // side of the screen where its button currently sits.
                topLeftRotateButton.Cursor = CustomCursors.RotateTopLeftCursor;
                topMiddleRotateButton.Cursor = CustomCursors.RotateTopCursor;
                topRightRotateButton.Cursor = CustomCursors.RotateTopRightCursor;
                middleRightRotateButton.Cursor = CustomCursors.RotateRightCursor;
                bottomRightRotateButton.Cursor = CustomCursors.RotateBottomRightCursor;
                bottomMiddleRotateButton.Cursor = CustomCursors.RotateBottomCursor;
                bottomLeftRotateButton.Cursor = CustomCursors.RotateBottomLeftCursor;
                middleLeftRotateButton.Cursor = CustomCursors.RotateLeftCursor;
            }
            else if (angle % 360 == 90)
            {
                // One step clockwise moves the top edge to the right and the right edge to the
                // bottom. So the top-middle handle shows the left cursor, which also serves the
                // right side, and the middle-right handle shows the top cursor.
                topLeftResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                topLeftResizeThumb.Tag = ResizeDirectionType.TopLeft;

                topMiddleResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                topMiddleResizeThumb.Tag = ResizeDirectionType.TopMiddle;

                topRightResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                topRightResizeThumb.Tag = ResizeDirectionType.TopRight;

                middleRightResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                middleRightResizeThumb.Tag = ResizeDirectionType.RightMiddle;

                bottomRightResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                bottomRightResizeThumb.Tag = ResizeDirectionType.BottomRight;

                bottomMiddleResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                bottomMiddleResizeThumb.Tag = ResizeDirectionType.BottomMiddle;

                bottomLeftResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                bottomLeftResizeThumb.Tag = ResizeDirectionType.BottomLeft;

                middleLeftResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                middleLeftResizeThumb.Tag = ResizeDirectionType.LeftMiddle;

                // Each rotate cursor moves one step clockwise: the top-left button now sits at top
                // right, and the bottom-middle button at the left.
                topLeftRotateButton.Cursor = CustomCursors.RotateTopRightCursor;
                topMiddleRotateButton.Cursor = CustomCursors.RotateRightCursor;
                topRightRotateButton.Cursor = CustomCursors.RotateBottomRightCursor;
                middleRightRotateButton.Cursor = CustomCursors.RotateBottomCursor;
                bottomRightRotateButton.Cursor = CustomCursors.RotateBottomLeftCursor;
                bottomMiddleRotateButton.Cursor = CustomCursors.RotateLeftCursor;
                bottomLeftRotateButton.Cursor = CustomCursors.RotateTopLeftCursor;
                middleLeftRotateButton.Cursor = CustomCursors.RotateTopCursor;
            }
            else if (angle % 360 == 180)
            {
                // Opposite handles share a cursor, so at 180 degrees every cursor equals its
                // 0-degree one. The Tags keep their own directions.
                topLeftResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                topLeftResizeThumb.Tag = ResizeDirectionType.TopLeft;

                topMiddleResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                topMiddleResizeThumb.Tag = ResizeDirectionType.TopMiddle;

                topRightResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                topRightResizeThumb.Tag = ResizeDirectionType.TopRight;

                middleRightResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                middleRightResizeThumb.Tag = ResizeDirectionType.RightMiddle;

                bottomRightResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                bottomRightResizeThumb.Tag = ResizeDirectionType.BottomRight;

                bottomMiddleResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                bottomMiddleResizeThumb.Tag = ResizeDirectionType.BottomMiddle;

                bottomLeftResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                bottomLeftResizeThumb.Tag = ResizeDirectionType.BottomLeft;

                middleLeftResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                middleLeftResizeThumb.Tag = ResizeDirectionType.LeftMiddle;

                // Unlike the resize cursors, each rotate cursor names a single side, so at 180
                // degrees they all swap to the opposite side: the top-left button shows the
                // bottom-right cursor.
                topLeftRotateButton.Cursor = CustomCursors.RotateBottomRightCursor;
                topMiddleRotateButton.Cursor = CustomCursors.RotateBottomCursor;
                topRightRotateButton.Cursor = CustomCursors.RotateBottomLeftCursor;
                middleRightRotateButton.Cursor = CustomCursors.RotateLeftCursor;
                bottomRightRotateButton.Cursor = CustomCursors.RotateTopLeftCursor;
                bottomMiddleRotateButton.Cursor = CustomCursors.RotateTopCursor;
                bottomLeftRotateButton.Cursor = CustomCursors.RotateTopRightCursor;
                middleLeftRotateButton.Cursor = CustomCursors.RotateRightCursor;
            }
            else if (angle % 360 == 270)
            {
                // The resize cursors here match the 90-degree branch, because opposite handles
                // share a cursor. The rotate cursors instead move three steps clockwise, so the
                // top-left button shows the bottom-left cursor.
                topLeftResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                topLeftResizeThumb.Tag = ResizeDirectionType.TopLeft;

                topMiddleResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                topMiddleResizeThumb.Tag = ResizeDirectionType.TopMiddle;

                topRightResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                topRightResizeThumb.Tag = ResizeDirectionType.TopRight;

                middleRightResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                middleRightResizeThumb.Tag = ResizeDirectionType.RightMiddle;

                bottomRightResizeThumb.Cursor = CustomCursors.ResizeTopRightCursor;
                bottomRightResizeThumb.Tag = ResizeDirectionType.BottomRight;

                bottomMiddleResizeThumb.Cursor = CustomCursors.ResizeLeftCursor;
                bottomMiddleResizeThumb.Tag = ResizeDirectionType.BottomMiddle;

                bottomLeftResizeThumb.Cursor = CustomCursors.ResizeTopLeftCursor;
                bottomLeftResizeThumb.Tag = ResizeDirectionType.BottomLeft;

                middleLeftResizeThumb.Cursor = CustomCursors.ResizeTopCursor;
                middleLeftResizeThumb.Tag = ResizeDirectionType.LeftMiddle;

                topLeftRotateButton.Cursor = CustomCursors.RotateBottomLeftCursor;
                topMiddleRotateButton.Cursor = CustomCursors.RotateLeftCursor;
                topRightRotateButton.Cursor = CustomCursors.RotateTopLeftCursor;
                middleRightRotateButton.Cursor = CustomCursors.RotateTopCursor;
                bottomRightRotateButton.Cursor = CustomCursors.RotateTopRightCursor;
                bottomMiddleRotateButton.Cursor = CustomCursors.RotateRightCursor;
                bottomLeftRotateButton.Cursor = CustomCursors.RotateBottomRightCursor;
                middleLeftRotateButton.Cursor = CustomCursors.RotateBottomCursor;
            }

            // Returns the size it was given, although parts were arranged outside it: the rotate
            // buttons start 20 units above and to the left of the element.
            return finalSize;
        }

        /// <summary>
        /// The index follows the constructor's add order: 0 is the rotate backdrop, 1 to 8 the
        /// rotate buttons, 9 the resize outline, 10 to 17 the resize handles and 18 the drag thumb.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visualCollection[index];
        }

        /// <summary>
        /// Returns 19 once the constructor has run. Together with GetVisualChild, this is how WPF
        /// finds the adorner's children to render them and hit-test them.
        /// </summary>
        protected override int VisualChildrenCount
        {
            get
            {
                return visualCollection.Count;
            }
        }
    }
}
