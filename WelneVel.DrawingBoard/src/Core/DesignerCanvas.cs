using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelneVel.DrawingBoard.BasicElements.FileControls;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Model.FileControls;

namespace WelneVel.DrawingBoard.Core
{
    /// <summary>
    /// Draws a shape from its name and hot points; ShapeManager.CreateShape is the one in use.
    /// </summary>
    public delegate bool DrawShapeHandler(string shapeName, PointCollection hotPoints, Point center, Color color, double thickness);

    /// <summary>
    /// The item layer of a board page: it creates and holds the page's DesignerItems, keeps their
    /// selection, deletes the selection (FuncDel, Delete_Executed), copies items whose CanCopy is on,
    /// and, while a shape is picked on the toolbar, turns a drag on the page into that shape.
    /// </summary>
    public class DesignerCanvas : Canvas
    {
        /// <summary>
        /// Deletes the selected items of the canvas the command is raised in.
        /// </summary>
        public static readonly RoutedCommand FuncDel = new RoutedCommand("FuncDel", typeof(DesignerCanvas));

        /// <summary>
        /// Kind given to items created by the overloads that take none.
        /// </summary>
        public DesignerItemType designerItemType;

        private Point? _shapeStart;

        public DesignerCanvas()
        {
            // A background makes the empty page take presses (shape drags, deselecting); the zero
            // offset is what an item's PartnerPanel adds to its own position.
            Background = Brushes.Transparent;
            SetLeft(this, 0);
            SetTop(this, 0);
            CommandBindings.Add(new CommandBinding(FuncDel, Delete_Executed));
        }

        public SelectionService SelectionService { get; } = new SelectionService();

        public List<DesignerItem> CurrentItemList
        {
            get { return SelectionService.CurrentSelection; }
        }

        /// <summary>
        /// Set whenever an item is added, moved, resized or deleted.
        /// </summary>
        public bool IsChanged { get; set; }

        public int LastRecordIndex { get; set; }

        public DrawShapeHandler DrawShapeMethod { get; set; }

        /// <summary>
        /// Shape picked on the toolbar; the next drag on the page draws it.
        /// </summary>
        internal string DrawShapeName { get; set; }

        /// <summary>
        /// Raised when a shape drag ends, so the toolbar leaves shape mode.
        /// </summary>
        public event Action OnClosePropertyGrid;

        /// <summary>
        /// Raised when an item is double-clicked (the selection is that item).
        /// </summary>
        public event Action OnImageDouleClick;

        #region 创建

        /// <summary>
        /// Adds content of kind designerItemType, centred on the view, sized like the content.
        /// </summary>
        public DesignerItem CreateDesignerItem(UIElement content, string source, SourceCategory category)
        {
            Size size = ContentSize(content);
            var p = new Point((CommonUtils.GlobalConstantCU.ViewboxWidth - size.Width) / 2, (CommonUtils.GlobalConstantCU.ViewboxHeight - size.Height) / 2);
            var item = AddItem(content, designerItemType, p, size, source);
            item.SourceCategory = category;
            return item;
        }

        /// <summary>
        /// Adds content of kind designerItemType at p, in a width x height cell.
        /// </summary>
        public DesignerItem CreateDesignerItem(UIElement content, Point p, uint width, uint height, string source)
        {
            return AddItem(content, designerItemType, p, new Size(width, height), source);
        }

        /// <summary>
        /// Adds content of the given kind at p, sized like the content.
        /// </summary>
        public DesignerItem CreateDesignerItem(UIElement content, DesignerItemType type, Point p, string source)
        {
            return AddItem(content, type, p, ContentSize(content), source);
        }

        private static Size ContentSize(UIElement content)
        {
            var fe = content as FrameworkElement;
            if (fe == null) return new Size(0, 0);
            return new Size(double.IsNaN(fe.Width) ? 0 : fe.Width, double.IsNaN(fe.Height) ? 0 : fe.Height);
        }

        private DesignerItem AddItem(UIElement content, DesignerItemType type, Point p, Size size, string source)
        {
            var item = new DesignerItem
            {
                ChildTypeExtend = type,
                ImagePath = source,
                Title = source,
                PartnerPanel = this,
            };
            if (size.Width > 0) item.Width = size.Width;
            if (size.Height > 0) item.Height = size.Height;
            // The content fills its item, so resizing the item resizes what it shows.
            var fe = content as FrameworkElement;
            if (fe != null)
            {
                fe.Width = double.NaN;
                fe.Height = double.NaN;
            }
            item.Content = content;
            item.ItemArrangementModel.LocationX = p.X;
            item.ItemArrangementModel.LocationY = p.Y;
            Children.Add(item);
            SelectionService.SelectItem(item);
            IsChanged = true;
            return item;
        }

        /// <summary>
        /// Leaves a copy of a file item at its current place (the item itself is then dragged on);
        /// the item's AddFunc gives the copy its menu.
        /// </summary>
        internal void CopyItem(DesignerItem item)
        {
            DesignerItemType type = item.ChildTypeExtend;
            var content = FileControlFactory.SelectDisplayer(item.ImagePath, ref type);
            var copy = new DesignerItem
            {
                ChildTypeExtend = type,
                ImagePath = item.ImagePath,
                Title = item.Title,
                SourceCategory = item.SourceCategory,
                PartnerPanel = this,
                Width = item.Width,
                Height = item.Height,
                Content = content,
            };
            copy.ItemArrangementModel.LocationX = item.ItemArrangementModel.LocationX;
            copy.ItemArrangementModel.LocationY = item.ItemArrangementModel.LocationY;
            copy.ItemArrangementModel.RotateAngle = item.ItemArrangementModel.RotateAngle;
            var model = (item.Content as FrameworkElement)?.DataContext as FileModel;
            if (model != null)
            {
                content.DataContext = new FileModel
                {
                    ArrangeVM = copy.ItemArrangementModel,
                    SourcePath = model.SourcePath,
                    SourceName = model.SourceName,
                    ProductName = model.ProductName,
                    IntelliScale = model.IntelliScale,
                };
            }
            Children.Insert(Children.IndexOf(item), copy);
            FileControlFactory.SetFileParent(content, copy, type);
            item.OnAddFunc(copy);
            IsChanged = true;
        }

        #endregion

        #region 选择与删除

        public void SetNoneSelect()
        {
            SelectionService.ClearSelection();
        }

        /// <summary>
        /// Removes the selected items; each raises Deleted so its content is released.
        /// </summary>
        public void Delete_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            foreach (var item in SelectionService.CurrentSelection.ToList())
            {
                Children.Remove(item);
                item.OnDeleted();
            }
            SelectionService.ClearSelection();
            IsChanged = true;
        }

        /// <summary>
        /// Lets the items take presses again (after shape drawing).
        /// </summary>
        public void ActiveHitTestVisible()
        {
            foreach (var item in Children.OfType<DesignerItem>())
            {
                item.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// Lets presses pass through the items to the page (while a shape is drawn).
        /// </summary>
        public void UnActiveHitTestVisible()
        {
            foreach (var item in Children.OfType<DesignerItem>())
            {
                item.IsHitTestVisible = false;
            }
        }

        internal void OnItemDoubleClick()
        {
            OnImageDouleClick?.Invoke();
        }

        #endregion

        #region 鼠标画图形

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.Source != this) return;
            if (DrawShapeName != null && DrawShapeMethod != null)
            {
                _shapeStart = e.GetPosition(this);
                CaptureMouse();
                e.Handled = true;
                return;
            }
            SelectionService.ClearSelection();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (_shapeStart == null) return;
            Point start = _shapeStart.Value;
            Point end = e.GetPosition(this);
            _shapeStart = null;
            ReleaseMouseCapture();
            string name = DrawShapeName;
            DrawShapeName = null;
            var center = new Point((start.X + end.X) / 2, (start.Y + end.Y) / 2);
            DrawShapeMethod(name, new PointCollection { start, end }, center, Colors.Black, 2);
            OnClosePropertyGrid?.Invoke();
        }

        #endregion
    }
}
