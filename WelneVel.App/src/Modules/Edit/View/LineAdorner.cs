/*
 * Draws a thin dashed vertical line as an adorner over a UI element. The line's height is fixed
 * when the adorner is built, and it is moved only by changing LeftOffset and TopOffset, which are
 * added to the transform the AdornerLayer asks for. Each offset change asks the parent layer to
 * update, so the layer reads the transform again and the line moves.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace WelneVel.App.Modules.Edit.View
{
    /// <summary>
    /// 时间线的Adorner
    /// </summary>
    public class LineAdorner : Adorner, INotifyPropertyChanged
    {
        /// <summary>
        /// The single visual child; this adorner has no other content.
        /// </summary>
        private readonly Line _child;
        private double _leftOffset;
        private double _topOffset;

        public event PropertyChangedEventHandler PropertyChanged;

        public double LeftOffset
        {
            get { return _leftOffset; }
            set
            {
                // Exact comparison: only a different value triggers the layer update and the
                // notification.
                if (_leftOffset == value)
                {
                    return;
                }

                _leftOffset = value;
                OnLeftOffsetChanged();
                OnPropertyChanged();
            }
        }

        public double TopOffset
        {
            get { return _topOffset; }
            set
            {
                if (_topOffset == value)
                {
                    return;
                }

                _topOffset = value;
                OnTopOffsetChanged();
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Render和Dmeasure时检查的可见子项数量，非0继续检查
        /// </summary>
        protected override int VisualChildrenCount => 1;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="adornedElement"></param>
        /// <param name="height"></param>
        public LineAdorner(UIElement adornedElement, double height = -1) : base(adornedElement)
        {
            IsHitTestVisible = false;//点击穿透
            
            // -1 means use the adorned element's current rendered height. It is read once, so
            // later resizes of the element do not stretch the line, and an element not yet laid
            // out gives a zero-length line.
            if (height == -1)
            {
                height = adornedElement.RenderSize.Height;
            }

            // X1 and X2 are both 0, so the line runs vertically at the adorner's left edge from 0
            // to height, and its horizontal place comes only from LeftOffset. Dash values scale
            // with StrokeThickness, so {2,4} gives 3-unit dashes and 6-unit gaps.
            this._child = new Line()
            {
                X1 = 0,
                Y1 = 0,
                X2 = 0,
                Y2 = height,
                Stroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#cc2155")),
                StrokeDashArray = new DoubleCollection(){2,4},
                StrokeThickness = 1.5,
            };
            // Registering the line as a visual child lets it render as part of this adorner. It
            // works together with VisualChildrenCount and GetVisualChild.
            AddVisualChild(this._child);
        }

        //属性修改
        private void OnLeftOffsetChanged()
        {
            UpdatePosition();
        }

        private void OnTopOffsetChanged()
        {
            UpdatePosition();
        }

        //重设Adorner内的子可视化元素，即this._child
        protected override Visual GetVisualChild(int index)
        {
            // Returns the line for any index; with VisualChildrenCount fixed at 1, WPF asks only
            // for index 0.
            return this._child;
        }

        /// <summary>
        /// Adorner中用于记录附属元素的View
        /// 开启测量，确定子项所需的尺寸。并在此期间为子项提供可用目标大小的指导。
        /// 在子类中重写测量，以确定适合于子类的大小。
        /// </summary>
        /// <param name="constraint"></param>
        /// <returns></returns>
        protected override Size MeasureOverride(Size constraint)
        {
            //通知this._child将值存储到DesiredSize中
            this._child.Measure(constraint);
            //返回指定子项的尺寸
            return this._child.DesiredSize;
        }

        /// <summary>
        /// 部署测量
        /// </summary>
        /// <param name="finalSize"></param>
        /// <returns></returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            this._child.Arrange(new Rect(finalSize));

            return finalSize;
        }

        /// <summary>
        /// 更新关联的元素位置，在X,Y属性发生变化时强制更新
        /// </summary>
        private void UpdatePosition()
        {
            // Parent is null until the adorner is added to a layer. In that case nothing is
            // updated, but the stored offsets still apply once the layer asks for the transform.
            var adore = this.Parent as AdornerLayer;
            adore?.Update(this.AdornedElement);
        }

        /// <summary>
        /// 在Adorner转化为父类AdornerLayer时调用
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public override GeneralTransform GetDesiredTransform(GeneralTransform transform)
        {
            GeneralTransformGroup result = new GeneralTransformGroup();
            result.Children.Add(base.GetDesiredTransform(transform));
            result.Children.Add(new TranslateTransform(LeftOffset, TopOffset));

            return result;
        }

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
