/*
 * Holds the palette's stroke color, fill color, thickness and shape kind, and applies them either
 * to a newly drawn shape or to one selected item. The _isDraw flag chooses between the two.
 * ShapeSelect sets the flag, puts the course into draw mode, disables hit testing on the canvas,
 * and registers GetShapeItem as the callback that styles each created item. When the canvas raises
 * OnClosePropertyGrid, the handler clears the name, deselects, restores hit testing and clears the
 * flag. While not drawing, changing thickness or running a color command edits the single selected
 * item directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WelneVel.CommonUtils;
using WelneVel.DrawingBoard.BasicElements.Shapes.View;
using WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    public class ShapeViewModel : ObservableObject
    {
        /// <summary>
        /// This field is public, so writing it directly skips the Notify that the ShapeName setter
        /// raises.
        /// </summary>
        public string _shapeName = string.Empty;
        /// <summary>
        /// The default stroke is opaque black; SetDefaultValue repeats these values and must stay
        /// in step with them.
        /// </summary>
        private SolidColorBrush _currentStrokeColor = new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x00, 0x00));
        /// <summary>
        /// The fill has alpha 0, so shapes start transparent inside.
        /// </summary>
        private SolidColorBrush _currentFillColor = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
        private double _currentThickness = 6;
        /// <summary>
        /// True from ShapeSelect until the property grid closes; while true, palette changes do not
        /// touch the selected item.
        /// </summary>
        private bool _isDraw;
        private bool _isShape;
        /// <summary>
        /// Starts as a line kind, which matches IsShape starting false.
        /// </summary>
        private DesignerItemType _currentType = DesignerItemType.twoNodesLine;

        public string ShapeName
        {
            get { return _shapeName; }
            set
            {
                if (_shapeName != value)
                {
                    _shapeName = value;
                    Notify("ShapeName");
                    
                }
            }
        }
        public SolidColorBrush CurrentStrokeColor {
            get { return _currentStrokeColor; }
            set
            {
                // SolidColorBrush is compared by reference, so a new brush with the same color
                // still counts as a change and notifies.
                if (_currentStrokeColor != value)
                {
                    _currentStrokeColor = value;
                    Notify("CurrentStrokeColor");
                }
            }
        }
        public SolidColorBrush CurrentFillColor{
            get { return _currentFillColor; }
            set
            {
                if (_currentFillColor != value)
                {
                    _currentFillColor = value;
                    Notify("CurrentFillColor");
                }
            }
        }
        public double CurrentThickness {
            get { return _currentThickness; }
            set
            {
                if (_currentThickness != value)
                {
                    _currentThickness = value;
                    Notify("CurrentThickness");

                    // The value is written back only outside drawing mode, and only when exactly
                    // one item is selected.
                    if (!_isDraw)
                    {
                        if (Course.Instance.CurrentBoard != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList.Count == 1)
                        {
                            DesignerItem item = Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList[0];
                            // Items of any other kind are left untouched.
                            if (item.ChildTypeExtend == DesignerItemType.twoNodesLine)
                            {
                                ((item.Content as TwoNodeLine).DataContext as NodeLineViewModel).LineModel.LineStrokeThickness = _currentThickness;
                            }
                            else if (item.ChildTypeExtend == DesignerItemType.normalShape)
                            {
                                ((item.Content as CommonShape).DataContext as CommonShapeViewModel).ShapeModel.ShapeStrokeThickness = _currentThickness;
                            }
                        }
                    }
                }
            }
        }
        public DesignerItemType CurrentType {
            get { return _currentType; }
            set
            {
                // There is no change check and no notification for CurrentType itself; each
                // assignment recomputes IsShape.
                _currentType = value;
                IsShape = _currentType == DesignerItemType.normalShape;
            }
        }

        public bool IsShape
        {
            get
            {
                return _isShape;
            }
            set
            {
                if (_isShape != value)
                {
                    _isShape = value;
                    Notify("IsShape");
                }
            }
        }

        public DelegateCommand<SolidColorBrush> StrokeColorCommand { get; private set; }
        public DelegateCommand<SolidColorBrush> FillColorCommand { get; private set; }

        public ShapeViewModel()
        {
            // Both commands are assigned once here, since their setters are private.
            StrokeColorCommand = new DelegateCommand<SolidColorBrush>(StrokeColorExecuted);
            FillColorCommand = new DelegateCommand<SolidColorBrush>(FillColorExecuted);
        }

        private void StrokeColorExecuted(SolidColorBrush obj)
        {
            // The property is set first, so the write-back below uses the new brush.
            CurrentStrokeColor = obj;

            if (!_isDraw)
            {
                if (Course.Instance.CurrentBoard != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList.Count == 1)
                {
                    DesignerItem item = Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList[0];
                    if (item.ChildTypeExtend == DesignerItemType.twoNodesLine)
                    {
                        ((item.Content as TwoNodeLine).DataContext as NodeLineViewModel).LineModel.LineStroke = CurrentStrokeColor;
                    }
                    else if (item.ChildTypeExtend == DesignerItemType.normalShape)
                    {
                        ((item.Content as CommonShape).DataContext as CommonShapeViewModel).ShapeModel.ShapeStroke = CurrentStrokeColor;
                    }
                }
            }
        }

        private void FillColorExecuted(SolidColorBrush obj)
        {
            CurrentFillColor = obj;

            if (!_isDraw)
            {
                if (Course.Instance.CurrentBoard != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList.Count == 1)
                {
                    DesignerItem item = Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList[0];
                    // Fill applies only to normal shapes; a selected line is left unchanged.
                    if (item.ChildTypeExtend == DesignerItemType.normalShape)
                    {
                        ((item.Content as CommonShape).DataContext as CommonShapeViewModel).ShapeModel.ShapeFill = CurrentFillColor;
                    }
                }
            }
        }

        public void SetDefaultValue()
        {
            // New brushes are built on every call, so these assignments always notify.
            CurrentStrokeColor = new SolidColorBrush(Color.FromArgb(0xff, 0x00, 0x00, 0x00));
            CurrentFillColor = new SolidColorBrush(Color.FromArgb(0x00, 0xff, 0xff, 0xff));
            // If _isDraw were false here, this write would also reset the selected item's
            // thickness to 6.
            CurrentThickness = 6;
        }

        public void ShapeSelect(string para)
        {
            // Set first, so that later property writes style new shapes instead of the selected
            // item.
            _isDraw = true;
            Course.Instance.EditingModeType = EditingModeType.Draw;
            // CurrentBoard is used without a null check, so a board must exist when this runs.
            Course.Instance.CurrentBoard.DesingerCanvas.DrawShapeMethod = ShapeManager.Instance.CreateShape;
            Course.Instance.CurrentBoard.DesingerCanvas.UnActiveHitTestVisible();
            // Removing the handler before adding it keeps exactly one subscription when shapes are
            // picked repeatedly.
            Course.Instance.CurrentBoard.DesingerCanvas.OnClosePropertyGrid -= DesingerCanvas_OnClosePropertyGrid;
            Course.Instance.CurrentBoard.DesingerCanvas.OnClosePropertyGrid += DesingerCanvas_OnClosePropertyGrid;
            ShapeManager.Instance.CreateShapeByMouseMove(para, Course.Instance.CurrentBoard.DesingerCanvas);
            // Assignment replaces any earlier callback instead of adding another one.
            ShapeManager.Instance.PostShapeItem = GetShapeItem;
        }

        private void GetShapeItem(DesignerItem item)
        {
            // The branch follows the CurrentType that ShapeControl set from the tag, not the
            // created item's own type.
            if (this.CurrentType == DesignerItemType.twoNodesLine)
            {
                NodeLineViewModel vm = ((item.Content as TwoNodeLine).DataContext as NodeLineViewModel);
                vm.LineModel.LineStroke = CurrentStrokeColor;
                vm.LineModel.LineStrokeThickness = CurrentThickness;

                if (vm.LineName == "虚线")
                {
                    // WPF dash lengths are multiples of the stroke thickness, so 2,2 gives dashes
                    // and gaps each twice as long as the line is thick.
                    DoubleCollection collection = new DoubleCollection();
                    collection.Add(2);
                    collection.Add(2);
                    // A flat cap keeps the dash ends from extending into the gaps.
                    vm.LineModel.LineStrokeDashCap = PenLineCap.Flat;
                    vm.LineModel.LineStrokeDashArray = collection;
                }
            }
            else if (this.CurrentType == DesignerItemType.normalShape)
            {
                CommonShapeViewModel vm = ((item.Content as CommonShape).DataContext as CommonShapeViewModel);
                CommonShape shape = (item.Content as CommonShape);
                // Both casts are checked here, so an item whose content is not a CommonShape is
                // skipped.
                if (vm != null && shape != null)
                {
                    shape.Focus();
                    vm.ShapeModel.ShapeFill = CurrentFillColor;
                    vm.ShapeModel.ShapeStroke = CurrentStrokeColor;
                    vm.ShapeModel.ShapeStrokeThickness = CurrentThickness;
                }
            }
        }

        void DesingerCanvas_OnClosePropertyGrid()
        {
            // Goes through the setter so that bound views see the name cleared.
            ShapeName = string.Empty;
            Course.Instance.CurrentBoard.DesingerCanvas.SetNoneSelect();
            Course.Instance.CurrentBoard.DesingerCanvas.ActiveHitTestVisible();
            // Cleared last, so edits made after this point go to the selected item again.
            _isDraw = false;
        }
    }
}
