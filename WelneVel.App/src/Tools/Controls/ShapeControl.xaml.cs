/*
 * The shape palette hooks every radio button in the panel to one click handler and uses a
 * ShapeViewModel as its data context. On load, if exactly one item is selected on the current
 * board, that item's stroke, fill and thickness are copied into the view model so the palette
 * shows them. Clicking a shape reads its tag as the shape name and sorts it into the line or
 * normal-shape kind. It then starts drawing through ShapeSelect and resets the palette to default
 * colors and thickness. Clicking the vertical slider sets its value from where it was clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WelneVel.DrawingBoard.BasicElements.Shapes.View;
using WelneVel.DrawingBoard.BasicElements.Shapes.ViewModel;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;

namespace WelneVel.App.Tools.Controls
{
    /// <summary>
    /// Interaction logic for ShapeControl.xaml
    /// </summary>
    public partial class ShapeControl : UserControl
    {
        private ShapeViewModel _viewModel;
        public ShapeControl()
        {
            InitializeComponent();
            InitEvent();
            _viewModel = new ShapeViewModel();
            this.DataContext = _viewModel;
        }

        private void InitEvent()
        {
            // Every child of wPanel must be a RadioButton, because the cast throws otherwise.
            foreach(var item in wPanel.Children)
            {
                // Click, not Checked: a shape still checked from the last draw is picked again.
                ((RadioButton)item).Click += Item_ShapeChecked;
            }
            // The palette is refreshed from the current selection each time the control is loaded.
            this.Loaded += ShapeControl_Loaded;
        }

        private void ShapeControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a single selection is mirrored; with none or several, the view model keeps its
            // current values.
            if (Course.Instance.CurrentBoard != null && Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList != null&& Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList.Count==1)
            {
                DesignerItem item = Course.Instance.CurrentBoard.DesingerCanvas.CurrentItemList[0];
                if (item.ChildTypeExtend == DesignerItemType.twoNodesLine)
                {
                    NodeLineViewModel vm = ((item.Content as TwoNodeLine).DataContext as NodeLineViewModel);
                    // The as cast yields null when the item's brush is not a SolidColorBrush.
                    this._viewModel.CurrentStrokeColor = vm.LineModel.LineStroke as SolidColorBrush;
                    // Outside drawing, the thickness setter writes this value back to the same
                    // item, which is the value the item already has.
                    this._viewModel.CurrentThickness = vm.LineModel.LineStrokeThickness;
                }
                else if(item.ChildTypeExtend == DesignerItemType.normalShape)
                {
                    CommonShapeViewModel vm = ((item.Content as CommonShape).DataContext as CommonShapeViewModel);
                    this._viewModel.CurrentFillColor = vm.ShapeModel.ShapeFill as SolidColorBrush;
                    this._viewModel.CurrentStrokeColor = vm.ShapeModel.ShapeStroke as SolidColorBrush;
                    this._viewModel.CurrentThickness = vm.ShapeModel.ShapeStrokeThickness;
                }
                // Setting CurrentType also updates IsShape.
                _viewModel.CurrentType = item.ChildTypeExtend;
            }
        }

        void Item_ShapeChecked(object sender, RoutedEventArgs e)
        {
            // The tag must be non-null, and it is also the name that ShapeManager uses to create
            // the shape.
            _viewModel.ShapeName = (sender as RadioButton).Tag.ToString();
            // These four names are matched literally; any other tag counts as a normal shape.
            _viewModel.CurrentType = _viewModel.ShapeName.Equals("虚线") || _viewModel.ShapeName.Equals("直线") || _viewModel.ShapeName.Equals("单箭头") || _viewModel.ShapeName.Equals("弧线") ? DesignerItemType.twoNodesLine : DesignerItemType.normalShape;
            // ShapeSelect runs before SetDefaultValue, so _isDraw is already true when the
            // defaults are set and the selected item is left unchanged.
            _viewModel.ShapeSelect(_viewModel.ShapeName);
            SetDefaultValue();
        }

        void SetDefaultValue()
        {
            this.btnStroke.IsChecked = true;
            this.btnFill.IsChecked = false;
            // The toggle states set above are reset along with the view model's defaults.
            _viewModel.SetDefaultValue();
        }

        private void Slider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            double position = e.GetPosition(this.slider).Y;
            // The top of the slider maps to Maximum and the bottom to 0; for example, with
            // ActualHeight 200, a click at Y 50 and Maximum 20, the value is (200-50)/200*20 = 15.
            slider.Value = (this.slider.ActualHeight - position) / this.slider.ActualHeight * slider.Maximum;
        }
    }
}
