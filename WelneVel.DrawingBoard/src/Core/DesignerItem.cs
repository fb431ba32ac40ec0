using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Model.Insert;

namespace WelneVel.DrawingBoard.Core
{
    /// <summary>
    /// One item on a board page: the content (a file viewer, text box, shape or line), its title and
    /// file, its placement (ItemArrangementModel, bound two ways to Canvas.Left/Top and the
    /// rotation), the function menu shown while it is selected, and its scale rules. A press selects
    /// it, a drag moves it (leaving a copy behind while CanCopy is on), the corner handle resizes it.
    /// </summary>
    public class DesignerItem : ContentControl
    {
        private const string TemplateXaml =
            "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml' TargetType='ContentControl'>" +
            "<ControlTemplate.Resources><BooleanToVisibilityConverter x:Key='bv' /></ControlTemplate.Resources>" +
            "<Grid>" +
            "<ContentPresenter />" +
            "<ProgressBar IsIndeterminate='True' Height='6' VerticalAlignment='Bottom' Visibility='{Binding IsLoading, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource bv}}' />" +
            "<Border BorderBrush='#FF3D9BFF' BorderThickness='2' IsHitTestVisible='False' Visibility='{Binding IsSelected, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource bv}}' />" +
            "<ItemsControl ItemsSource='{Binding ItemFuncModel, RelativeSource={RelativeSource TemplatedParent}}' VerticalAlignment='Top' HorizontalAlignment='Right' Margin='0,-40,0,0' Visibility='{Binding IsSelected, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource bv}}'>" +
            "<ItemsControl.ItemsPanel><ItemsPanelTemplate><StackPanel Orientation='Horizontal' /></ItemsPanelTemplate></ItemsControl.ItemsPanel>" +
            "<ItemsControl.ItemTemplate><DataTemplate><Button Command='{Binding FuncCommand}' ToolTip='{Binding Title}' Width='36' Height='36' Margin='2,0'><Image Source='{Binding ImagePath}' /></Button></DataTemplate></ItemsControl.ItemTemplate>" +
            "</ItemsControl>" +
            "<Thumb Name='PART_Resize' Width='14' Height='14' Margin='0,0,-7,-7' HorizontalAlignment='Right' VerticalAlignment='Bottom' Cursor='SizeNWSE' Visibility='{Binding IsSelected, RelativeSource={RelativeSource TemplatedParent}, Converter={StaticResource bv}}' />" +
            "</Grid>" +
            "</ControlTemplate>";

        private static ControlTemplate _template;

        private Point? _dragStart;

        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(DesignerItem), new PropertyMetadata(false));

        public static readonly DependencyProperty IsLoadingProperty =
            DependencyProperty.Register("IsLoading", typeof(bool), typeof(DesignerItem), new PropertyMetadata(false));

        public DesignerItem()
        {
            Template = ItemTemplate;
            Focusable = true;
            RenderTransformOrigin = new Point(0.5, 0.5);
            var rotate = new RotateTransform();
            BindingOperations.SetBinding(rotate, RotateTransform.AngleProperty, new Binding("RotateAngle") { Source = ItemArrangementModel });
            RenderTransform = rotate;
            SetBinding(Canvas.LeftProperty, new Binding("LocationX") { Source = ItemArrangementModel, Mode = BindingMode.TwoWay });
            SetBinding(Canvas.TopProperty, new Binding("LocationY") { Source = ItemArrangementModel, Mode = BindingMode.TwoWay });
        }

        private static ControlTemplate ItemTemplate
        {
            get
            {
                if (_template == null)
                {
                    _template = (ControlTemplate)XamlReader.Parse(TemplateXaml);
                }
                return _template;
            }
        }

        #region 属性

        public DesignerItemType ChildTypeExtend { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// File the item shows (for pictures the path the copy and the rotate menu read).
        /// </summary>
        public string ImagePath { get; set; }

        public SourceCategory SourceCategory { get; set; }

        public ArrangementModel ItemArrangementModel { get; } = new ArrangementModel();

        public ObservableCollection<FuncModel> ItemFuncModel { get; } = new ObservableCollection<FuncModel>();

        /// <summary>
        /// Height over width a regular shape keeps (0: none).
        /// </summary>
        public double ItemSacle { get; set; }

        /// <summary>
        /// Height over width of the item's media, set for videos.
        /// </summary>
        public double OriginalProportion { get; set; }

        /// <summary>
        /// When true, the corner handle keeps the item's height-to-width ratio.
        /// </summary>
        public bool IsFixScale { get; set; } = true;

        /// <summary>
        /// When true, moving the item leaves a copy at its old place.
        /// </summary>
        public bool CanCopy { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public bool IsLoading
        {
            get { return (bool)GetValue(IsLoadingProperty); }
            set { SetValue(IsLoadingProperty, value); }
        }

        /// <summary>
        /// The panel the item is placed on; its own Canvas offset adds to the item's.
        /// </summary>
        public FrameworkElement PartnerPanel { get; internal set; }

        public double ViewWidth
        {
            get { return ActualWidth; }
        }

        public double ViewHeight
        {
            get { return ActualHeight; }
        }

        #endregion

        #region 事件

        /// <summary>
        /// Raised when the item is deleted from its canvas.
        /// </summary>
        public event EventHandler Deleted;

        /// <summary>
        /// Raised with the new copy and this item when a copy is made, so the copy gets its menu.
        /// </summary>
        public event Action<DesignerItem, object> AddFunc;

        internal void OnDeleted()
        {
            Deleted?.Invoke(this, EventArgs.Empty);
        }

        internal void OnAddFunc(DesignerItem copy)
        {
            AddFunc?.Invoke(copy, this);
        }

        #endregion

        private DesignerCanvas ParentCanvas
        {
            get { return PartnerPanel as DesignerCanvas; }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            var thumb = GetTemplateChild("PART_Resize") as Thumb;
            if (thumb != null)
            {
                thumb.DragDelta += Resize_DragDelta;
            }
        }

        private void Resize_DragDelta(object sender, DragDeltaEventArgs e)
        {
            double width = ActualWidth + e.HorizontalChange;
            double height = IsFixScale && ActualWidth > 0 ? width * ActualHeight / ActualWidth : ActualHeight + e.VerticalChange;
            if (width < MinWidth || height < MinHeight || width < 10 || height < 10) return;
            Width = Math.Min(width, MaxWidth);
            Height = Math.Min(height, MaxHeight);
            if (ParentCanvas != null) ParentCanvas.IsChanged = true;
            e.Handled = true;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            if (ParentCanvas != null && !IsSelected)
            {
                ParentCanvas.SelectionService.SelectItem(this);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.ClickCount > 1 || ParentCanvas == null) return;
            _dragStart = e.GetPosition(ParentCanvas);
            if (CanCopy)
            {
                ParentCanvas.CopyItem(this);
            }
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (_dragStart == null || e.LeftButton != MouseButtonState.Pressed) return;
            Point now = e.GetPosition(ParentCanvas);
            ItemArrangementModel.LocationX += now.X - _dragStart.Value.X;
            ItemArrangementModel.LocationY += now.Y - _dragStart.Value.Y;
            _dragStart = now;
            ParentCanvas.IsChanged = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            _dragStart = null;
            ReleaseMouseCapture();
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            ParentCanvas?.OnItemDoubleClick();
        }
    }
}
