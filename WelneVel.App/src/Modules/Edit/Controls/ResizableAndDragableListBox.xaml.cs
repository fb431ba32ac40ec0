/*
 * Hosts the editor's effect items over a preview area and lets the user move, resize and draw them
 * with the mouse. Each item's thumbs feed DragStarted, DragDelta and DragCompleted: DragStarted
 * deep-clones the model, DragDelta sends the offset through UpdateModel, which clamps it to
 * EditableAreaRect, keeps uniform models proportional and enforces minimum sizes, and
 * DragCompleted passes the clone and the live model to EditorModel.UpdateCutEffectModel when
 * position or size changed. The canvas mouse handlers create a markup model on press, stretch it
 * on move and commit it on release. The text handlers switch text models between read-only and
 * editing and compare against a pre-edit clone. Handle and border sizes are scaled by the ratio
 * between this control and its Viewbox ancestor, computed on Loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using WelneVel.App.Common;
using WelneVel.App.Modules.Edit.Model;
using System.Windows.Controls.Primitives;
using WelneVel.App.Modules.Edit.Model.Effect;
using WelneVel.CommonUtils;
using System.ComponentModel;
using WelneVel.App.Modules.Edit.View;

namespace WelneVel.App.Modules.Edit.Controls
{
    /// <summary>
    /// ResizableAndDragableListBox.xaml 的交互逻辑
    /// </summary>
    public partial class ResizableAndDragableListBox : ListBox, INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by OnPropertyChanged for the plain CLR properties below, which keep their values
        /// in private fields rather than dependency properties.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Filled lazily from the EditorWindow singleton; a null result is not cached, so each
        /// later read tries again until a window instance exists.
        /// </summary>
        private EditorModel editorModel;
        public EditorModel EditorModel
        {
            get
            {
                if (editorModel == null)
                {
                    if (Singleton<EditorWindow>.HasInstance)
                    {
                        editorModel = Singleton<EditorWindow>.Instance.EditorModel;
                    }
                }
                return editorModel;
            }
        }
         
        
        /// <summary>
        /// Read as width divided by height: the setter computes width = height * ratio.
        /// </summary>
        private double editableAreaAspectRatio;

        /// <summary>
        /// UpdateModel discards any step that leaves width or height at or below 24 for uniform
        /// models or 8 for the others.
        /// </summary>
        private const double UniformMinimumSize = 24;
        private const double MinimumSize = 8;

        /// <summary>
        /// A new command is built on each read; its parameter must be the ListBoxItem, which is
        /// passed on to BringToFront.
        /// </summary>
        public ICommand BringToFrontCommand => new DelegateCommand<ListBoxItem>((li) => { li.BringToFront(); });

        public ICommand DeleteCommand
        {
            get
            {
                // The command parameter must be the CutEffectModel to remove; removal goes through
                // EditorModel, so EditorModel must be resolvable when the command runs.
                return new DelegateCommand<CutEffectModel>((m) =>
                {
                    EditorModel.RemoveCutEffectModel(m, true);
                });
            }
        }

        /// <summary>
        /// 编辑区高宽比
        /// </summary>
        public double EditableAreaAspectRatio
        {
            get
            {
                return editableAreaAspectRatio;
            }
            set
            {
                // Recomputes EditableAreaRect only when the ratio actually changes and the control
                // already has a height; resizing the control alone does not rerun this code.
                if (value != editableAreaAspectRatio)
                {
                    editableAreaAspectRatio = value;

                    OnPropertyChanged("EditableAreaAspectRatio");

                    if (ActualHeight > 0)
                    {
                        double currentAR = ActualWidth / ActualHeight;

                        // Letterboxes the area, centred. Example: control 800x450 (ratio about
                        // 1.78) with value 4/3 takes the first branch: height 450, width 600, left
                        // (800-600)/2 = 100, giving Rect(100,0,600,450). With value 2 the else
                        // branch gives width 800, height 400, top (450-400)/2 = 25.
                        if (editableAreaAspectRatio <= currentAR)
                        {
                            double height = ActualHeight;
                            double width = height * editableAreaAspectRatio;

                            double m_left = (ActualWidth - width) / 2;
                            double m_top = 0;

                            EditableAreaRect = new Rect(m_left, m_top, width, height);
                        }
                        else
                        {
                            double width = ActualWidth;
                            double height = width / editableAreaAspectRatio;

                            double m_left = 0;
                            double m_top = (ActualHeight - height) / 2;

                            EditableAreaRect = new Rect(m_left, m_top, width, height);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// 编辑区的尺寸
        /// </summary>
        public Rect EditableAreaRect
        {
            get => editableAreaRect;
            // Only the aspect-ratio setter assigns this; equal rectangles raise no notification.
            private set
            {
                if (EqualityComparer<Rect>.Default.Equals(editableAreaRect, value))
                {
                    return;
                }
                editableAreaRect = value;
                OnPropertyChanged(nameof(EditableAreaRect));
            }
        }

        /// <summary>
        /// ContentPresenter 的外边空间
        /// </summary>
        public Thickness ContentPresenterMargin
        {
            get => contentPresenterMargin;
            set
            {
                if (contentPresenterMargin == value)
                {
                    return;
                }
                contentPresenterMargin = value;
                OnPropertyChanged(nameof(ContentPresenterMargin));
            }
        }

        /// <summary>
        /// 控件删除按钮的宽度
        /// </summary>
        public double DeleteButtonWidth
        {
            get
            {
                return deleteButtonWidth;
            }
            set
            {
                if (deleteButtonWidth == value)
                {
                    return;
                }
                deleteButtonWidth = value;
                OnPropertyChanged(nameof(DeleteButtonWidth));
            }
        }

        /// <summary>
        /// 控件删除按钮的高度
        /// </summary>
        public double DeleteButtonHeight
        {
            get
            {
                return deleteButtonHeight;
            }
            set
            {
                if (deleteButtonHeight == value)
                {
                    return;
                }
                deleteButtonHeight = value;
                OnPropertyChanged(nameof(DeleteButtonHeight));
            }
        }

        /// <summary>
        /// ContainThumbsGrid 和通过 preview 计算得到的布局区域在 Top、Bottom 方向上的差距
        /// </summary>
        public Thickness ContainThumbsGridMargin
        {
            get => containThumbsGridMargin;
            set
            {
                if (containThumbsGridMargin == value)
                {
                    return;
                }
                containThumbsGridMargin = value;
                OnPropertyChanged(nameof(ContainThumbsGridMargin));
            }
        }

        /// <summary>
        /// 绘制矩形描边区域线的外边空间
        /// </summary>
        public Thickness LineBorderMargin
        {
            get => lineBorderMargin;
            set
            {
                if (lineBorderMargin == value)
                {
                    return;
                }
                lineBorderMargin = value;
                OnPropertyChanged(nameof(LineBorderMargin));
            }
        }

        /// <summary>
        /// LineBorder 的边框线宽
        /// </summary>
        public Thickness LineBorderThickness
        {
            get => lineBorderThickness;
            set
            {
                if (lineBorderThickness == value)
                {
                    return;
                }
                lineBorderThickness = value;
                OnPropertyChanged(nameof(LineBorderThickness));
            }
        }

        /// <summary>
        /// 拖动 thumb 的外边间距
        /// </summary>
        public Thickness DragThumbMargin
        {
            get => dragThumbMargin;
            set
            {
                if (dragThumbMargin == value)
                {
                    return;
                }
                dragThumbMargin = value;
                OnPropertyChanged(nameof(DragThumbMargin));
            }
        }

        /// <summary>
        /// 缩放 thumb 的宽度
        /// </summary>
        public double ResizeThumbWidth
        {
            get
            {
                return resizeThumbWidth;
            }
            set
            {
                if (resizeThumbWidth == value)
                {
                    return;
                }
                resizeThumbWidth = value;
                OnPropertyChanged(nameof(ResizeThumbWidth));
            }
        }

        /// <summary>
        /// 缩放 thumb 的高度
        /// </summary>
        public double ResizeThumbHeight
        {
            get
            {
                return resizeThumbHeight;
            }
            set
            {
                if (resizeThumbHeight == value)
                {
                    return;
                }
                resizeThumbHeight = value;
                OnPropertyChanged(nameof(ResizeThumbHeight));
            }
        }

        /// <summary>
        /// The setter also raises PropertyChanged, but WPF bindings write the dependency property
        /// directly and skip this wrapper, so only code calls produce that notification; the
        /// registered callback runs either way.
        /// </summary>
        public bool IsNonZoomout
        {
            get
            {
                return (bool)this.GetValue(IsNonZoomoutProperty);
            }
            set
            {
                if (IsNonZoomout == value)
                {
                    return;
                }
                this.SetValue(IsNonZoomoutProperty, value);
                OnPropertyChanged("IsNonZoomout");
            }
        }
        /// <summary>
        /// Defaults to true, so nothing is rescaled until the value changes or Loaded runs; the
        /// callback rebuilds the handle layout with the new value.
        /// </summary>
        public static readonly DependencyProperty IsNonZoomoutProperty =
            DependencyProperty.Register(
                "IsNonZoomout",
                typeof(bool),
                typeof(ResizableAndDragableListBox),
                new PropertyMetadata(true, (d, e) =>
                {
                    var newValue = (bool)e.NewValue;
                    var fa = d as ResizableAndDragableListBox;
                    fa.UpdateFunctionAreaLayout(newValue);
                })
            );


        /// <summary>
        /// Derives every handle and margin size from two base units, 8 for thumbs and 20 for the
        /// top and bottom band, multiplied by the stored scale unless isNonZoomout is true, in
        /// which case the scale is 1. Example: xScale = yScale = 0.5 gives 4x4 resize thumbs, drag
        /// and border margins of 2 and a content margin of (2,12,2,12). The field initializers
        /// apply until this first runs, and they do not all equal the scale-1 results (the resize
        /// thumb starts at 4, not 8).
        /// </summary>
        private void UpdateFunctionAreaLayout(bool isNonZoomout)
        {
            var xscale = 1.0;
            var yscale = 1.0;
            if (!isNonZoomout)
            {
                xscale = this.xScale;
                yscale = this.yScale;
            }

            double BaseW = 8;
            double BaseH = 20;

            ResizeThumbWidth = BaseW * xscale;
            // Uses the thumb unit for the height too, so resize thumbs are square in base units
            // and only the two scales make them differ.
            ResizeThumbHeight = BaseW * yscale;

            DragThumbMargin = new Thickness(BaseW / 2 * xscale, BaseW / 2 * yscale, BaseW / 2 * xscale, BaseW / 2 * yscale);

            LineBorderMargin = new Thickness(BaseW / 2 * xscale, BaseW / 2 * yscale, BaseW / 2 * xscale, BaseW / 2 * yscale);
            LineBorderThickness = new Thickness(1 * xscale, 1 * yscale, 1 * xscale, 1 * yscale);

            // One band unit is reserved above and below, the same unit the delete button size
            // uses.
            ContainThumbsGridMargin = new Thickness(0, BaseH * yscale,0, BaseH*yscale);

            DeleteButtonWidth = BaseH * xscale;
            DeleteButtonHeight = BaseH * yscale;

            // Vertical margin is half a thumb plus one band: at scale 1 this is (4,24,4,24),
            // matching the field's starting value.
            ContentPresenterMargin = new Thickness(BaseW / 2 * xscale, (BaseW / 2 + BaseH) * yscale, BaseW / 2 * xscale, (BaseW / 2 + BaseH) * yscale);
        }

        //编辑范围
        Rect editableAreaRect = Rect.Empty;
        //ContentPresenter 的外边距
        Thickness contentPresenterMargin = new Thickness(4, 24, 4, 24);
        //删除按钮
        double deleteButtonWidth = 20;
        double deleteButtonHeight = 20;
        //ContainThumbsGrid 和通过 preview 计算得到的布局区域在 Top、Bottom 方向上的差距
        Thickness containThumbsGridMargin = new Thickness(0, 20, 0, 20);
        //绘制矩形描边区域线的外边距
        Thickness lineBorderMargin = new Thickness(4);
        //LineBorder 的边框线宽
        Thickness lineBorderThickness = new Thickness(1);
        //拖动外边距
        Thickness dragThumbMargin = new Thickness(8);
        //缩放 thumb 的宽高
        double resizeThumbWidth = 4;
        double resizeThumbHeight = 4;


        /// <summary>
        /// The style comes from this control's own resources, so InitializeComponent must run first
        /// to load them.
        /// </summary>
        public ResizableAndDragableListBox()
        {
            this.InitializeComponent();

            this.Style = this.Resources["listboxStyle"] as Style;

            this.Loaded += (s, e) =>
            {
                // Skips when there is no Viewbox ancestor or it has not been measured, leaving
                // both scales at 1.
                var layoutControl = this.FindAnchestor<Viewbox>();
                if (layoutControl == null
                || layoutControl.ActualWidth <= 0 || layoutControl.ActualHeight <= 0)
                {
                    return;
                }
                // The Viewbox scales its child, so this is the inverse of its zoom. Example: 1920
                // units shown 960 pixels wide gives 2.0, a resize thumb becomes 16 units and still
                // appears as 8 pixels. Two decimals are kept.
                this.xScale = Math.Round(this.ActualWidth / layoutControl.ActualWidth, 2);
                this.yScale = Math.Round(this.ActualHeight / layoutControl.ActualHeight, 2);

                // Called with false directly, so scaled sizes are applied on load whatever
                // IsNonZoomout holds; a later change of that property rebuilds the layout again.
                this.UpdateFunctionAreaLayout(false);
            };
        }

        /// <summary>
        /// Written only in the Loaded handler.
        /// </summary>
        double xScale = 1, yScale = 1;

        /// <summary>
        /// Snapshot taken at drag start and read at drag completion.
        /// </summary>
        CutEffectModel oldCutEffectModel;
        /// <summary>
        /// Each thumb's DataContext is the CutEffectModel and its Tag names the handle, so Tag must
        /// be set on every thumb.
        /// </summary>
        private void Thumb_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            CutEffectModel model = (sender as Thumb).DataContext as CutEffectModel;
            if (model == null)
                return;

            // Cloned before any delta is applied, so it holds the pre-drag position and size for
            // DragCompleted.
            oldCutEffectModel = model.BsonDeepClone();

            if ((sender as Thumb).Tag.ToString() == "Drag")
            {
                // A move turns off shot notifications for its whole length; DragCompleted turns
                // them back on. Resize handles leave them on.
                model.IsEnableShotNotify = false;
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            CutEffectModel model = (sender as Thumb).DataContext as CutEffectModel;

            if (model == null)
                return;

            // Tag is one of the eight edge and corner names or "Drag"; UpdateModel chooses the
            // behaviour from it.
            string resizeDirectionType = (sender as Thumb).Tag.ToString();
            double hOffset = e.HorizontalChange;
            double vOffset = e.VerticalChange;

            UpdateModel(model, resizeDirectionType, hOffset, vOffset);
        }

        /// <summary>
        /// Position and size are compared as rectangles, so a click without movement reports
        /// nothing to EditorModel.
        /// </summary>
        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            var model = (sender as Thumb).DataContext as CutEffectModel;
            if (model == null)
                return;

            if (oldCutEffectModel != null)
            {
                var oldRect = new Rect(oldCutEffectModel.LeftInCanvas, oldCutEffectModel.TopInCanvas, oldCutEffectModel.Width, oldCutEffectModel.Height);
                var currentRect = new Rect(model.LeftInCanvas, model.TopInCanvas, model.Width, model.Height);
                if (oldRect != currentRect)
                {
                    EditorModel.UpdateCutEffectModel(oldCutEffectModel, model);
                }
            }

            // Matches the switch-off in DragStarted for the move handle.
            if ((sender as Thumb).Tag.ToString() == "Drag")
            {
                model.IsEnableShotNotify = true;
            }
        }

        /// <summary>
        /// Works on local copies of the bounds and writes them to the model only at the end, after
        /// the minimum-size check, so a rejected step leaves the model untouched. Also called by
        /// the text box SizeChanged handler with the BottomRight handle.
        /// </summary>
        private void UpdateModel(CutEffectModel model, string resizeDirectionType, double hOffset, double vOffset)
        {
            double modelLeft = model.LeftInCanvas;
            double modelTop = model.TopInCanvas;
            double modelWidth = model.Width;
            double modelHeight = model.Height;

            if (model.IsUniform)
            {
                // A uniform model needs non-zero sides because the corner cases divide by height
                // and by the ratio.
                if (modelWidth <= 0 || modelHeight <= 0)
                    return;
            }

            // An unrecognized tag matches no case; the bounds then stay as read and are written
            // back unchanged.
            switch (resizeDirectionType)
            {
                // Clamps the top and left edges to the editable area first. For uniform models the
                // horizontal change is recomputed from the vertical one, clamped again and turned
                // back into a vertical change so both stay proportional. Example: 200x100 (scale
                // 2), vOffset -10 gives hOffset -20 and a 220x110 result; if only 5 units remain
                // to the left edge, hOffset becomes -5 and vOffset -2.5, giving 205x102.5.
                case "TopLeft":
                    if (modelTop + vOffset < EditableAreaRect.Top)
                    {
                        vOffset = EditableAreaRect.Top - modelTop;
                    }
                    if (modelLeft + hOffset < EditableAreaRect.Left)
                    {
                        hOffset = EditableAreaRect.Left - modelLeft;
                    }

                    if (model.IsUniform)
                    {
                        double scale = modelWidth / modelHeight;
                        hOffset = vOffset * scale;
                        if (modelLeft + hOffset < EditableAreaRect.Left)
                        {
                            hOffset = EditableAreaRect.Left - modelLeft;
                        }
                        vOffset = hOffset / scale;
                    }

                    modelHeight -= vOffset; modelTop += vOffset;
                    modelWidth -= hOffset; modelLeft += hOffset;
                    break;
                // Edge-middle handles move only one side, which would change a uniform model's
                // proportions, so for uniform models they change nothing; the same holds for the
                // other three middle handles.
                case "TopMiddle":
                    if (modelTop + vOffset < EditableAreaRect.Top)
                    {
                        vOffset = EditableAreaRect.Top - modelTop;
                    }
                    if (model.IsUniform)
                    {
                        break;
                    }
                    modelHeight -= vOffset; modelTop += vOffset;
                    break;
                // The right edge is clamped using left + width. In the uniform branch moving the
                // top up (negative vOffset) widens the box, so the signs are flipped: h = -v *
                // scale and back v = -h / scale. The left edge never moves here.
                case "TopRight":
                    if (modelTop + vOffset < EditableAreaRect.Top)
                    {
                        vOffset = EditableAreaRect.Top - modelTop;
                    }
                    if (modelLeft + modelWidth + hOffset > EditableAreaRect.Right)
                    {
                        hOffset = EditableAreaRect.Right - modelLeft - modelWidth;
                    }

                    if (model.IsUniform)
                    {
                        double scale = modelWidth / modelHeight;
                        hOffset = -vOffset * scale;
                        if (modelLeft + modelWidth + hOffset > EditableAreaRect.Right)
                        {
                            hOffset = EditableAreaRect.Right - modelLeft - modelWidth;
                        }
                        vOffset = -hOffset / scale;
                    }

                    modelHeight -= vOffset; modelTop += vOffset;
                    modelWidth += hOffset;
                    break;
                case "LeftMiddle":
                    if (modelLeft + hOffset < EditableAreaRect.Left)
                    {
                        hOffset = EditableAreaRect.Left - modelLeft;
                    }
                    if (model.IsUniform)
                    {
                        break;
                    }
                    modelWidth -= hOffset; modelLeft += hOffset;
                    break;
                case "RightMiddle":
                    if (modelLeft + modelWidth + hOffset > EditableAreaRect.Right)
                    {
                        hOffset = EditableAreaRect.Right - modelLeft - modelWidth;
                    }
                    if (model.IsUniform)
                    {
                        break;
                    }
                    modelWidth += hOffset;
                    break;
                // Mirror of TopRight: bottom moves down while the left edge moves left, again with
                // opposite signs between the two offsets in the uniform branch.
                case "BottomLeft":
                    if (modelLeft + hOffset < EditableAreaRect.Left)
                    {
                        hOffset = EditableAreaRect.Left - modelLeft;
                    }
                    if (modelTop + modelHeight + vOffset > EditableAreaRect.Bottom)
                    {
                        vOffset = EditableAreaRect.Bottom - modelTop - modelHeight;
                    }

                    if (model.IsUniform)
                    {
                        double scale = modelWidth / modelHeight;
                        hOffset = -vOffset * scale;
                        if (modelLeft + hOffset < EditableAreaRect.Left)
                        {
                            hOffset = EditableAreaRect.Left - modelLeft;
                        }
                        vOffset = -hOffset / scale;
                    }

                    modelHeight += vOffset;
                    modelWidth -= hOffset; modelLeft += hOffset;
                    break;
                case "BottomMiddle":
                    if (modelTop + modelHeight + vOffset > EditableAreaRect.Bottom)
                    {
                        vOffset = EditableAreaRect.Bottom - modelTop - modelHeight;
                    }
                    if (model.IsUniform)
                    {
                        break;
                    }
                    modelHeight += vOffset;
                    break;
                // Both edges grow with positive offsets, so the uniform branch uses the same sign
                // for both; the text box resize path relies on this case.
                case "BottomRight":
                    if (modelTop + modelHeight + vOffset > EditableAreaRect.Bottom)
                    {
                        vOffset = EditableAreaRect.Bottom - modelTop - modelHeight;
                    }
                    if (modelLeft + modelWidth + hOffset > EditableAreaRect.Right)
                    {
                        hOffset = EditableAreaRect.Right - modelLeft - modelWidth;
                    }

                    if (model.IsUniform)
                    {
                        double scale = modelWidth / modelHeight;
                        hOffset = vOffset * scale;
                        if (modelLeft + modelWidth + hOffset > EditableAreaRect.Right)
                        {
                            hOffset = EditableAreaRect.Right - modelLeft - modelWidth;
                        }
                        vOffset = hOffset / scale;
                    }

                    modelHeight += vOffset;
                    modelWidth += hOffset;
                    break;
                case "Drag":
                    {
                        // A text model flagged IsIgnoreDrag swallows exactly one drag delta and
                        // then clears the flag; the text handlers set the flag when editing starts
                        // or ends and when selection changes.
                        if (model is EffectTextModel && ((model as EffectTextModel).IsIgnoreDrag))
                        {
                            (model as EffectTextModel).IsIgnoreDrag = false;
                            return;
                        }
                        // Lets the box leave the area only partly: at least a third of its height
                        // and width stays inside. Example: height 90, area top 0, top 10, vOffset
                        // -80: 10-80+60.3 = -9.7 is below 0, so vOffset becomes 0-10-60.3 = -70.3
                        // and the box spans -60.3 to 29.7, keeping 29.7 (0.33 of 90) visible.
                        var r = 0.67;
                        var tempHeight = r * modelHeight;
                        var tempWidth = r * modelWidth;

                        if (modelTop + vOffset + tempHeight < EditableAreaRect.Top)
                        {
                            vOffset = EditableAreaRect.Top - modelTop - tempHeight;
                        }
                        if (modelTop + vOffset + 0.33 * modelHeight > EditableAreaRect.Bottom)
                        {
                            vOffset = EditableAreaRect.Bottom - modelTop - 0.33 * modelHeight;
                        }

                        if (modelLeft + hOffset + tempWidth < EditableAreaRect.Left)
                        {
                            hOffset = EditableAreaRect.Left - modelLeft - tempWidth;
                        }
                        if (modelLeft + hOffset + 0.33 * modelWidth > EditableAreaRect.Right)
                        {
                            hOffset = EditableAreaRect.Right - modelLeft - 0.33 * modelWidth;
                        }

                        modelTop += vOffset; modelLeft += hOffset;
                    }
                    break;
            }

            // The check covers every handle, including Drag, so a model already at or below its
            // minimum cannot be moved either.
            if (model.IsUniform)
            {
                if (modelWidth <= UniformMinimumSize || modelHeight <= UniformMinimumSize)
                    return;
            }
            else
            {
                if (modelWidth <= MinimumSize || modelHeight <= MinimumSize)
                    return;
            }

            model.LeftInCanvas = modelLeft;
            model.TopInCanvas = modelTop;

            model.Width = modelWidth;
            model.Height = modelHeight;

            // The delete button goes to the top-right corner only when the box sits more than 20
            // units down; otherwise it moves to the bottom-right. The 20 is not scaled.
            // Item_Loaded applies the same rule.
            if (model.TopInCanvas > 20)
            {
                model.IsShowTopRightDeleteButton = true;
                model.IsShowBottomRightDeleteButton = false;
            }
            else
            {
                model.IsShowTopRightDeleteButton = false;
                model.IsShowBottomRightDeleteButton = true;
            }
        }


        #region 编辑区-绘制矩形或椭圆
        //正在绘制
        bool isDrawingMarkup;
        //标记的第一个起始点
        Point fromPoint;
        //新标记
        EffectMarkupModel newEffectMarkupModel;

        /// <summary>
        /// Acts only in markup mode with a markup type chosen. It starts a new markup at the press
        /// point and adds it to the editor right away so it shows while being drawn.
        /// </summary>
        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (EditorModel == null || EditorModel.EffectType != EffectType.Markup || EditorModel.EffectMarkupType == EffectMarkupType.None)
                return;

            //若选中的是已经添加的效果，取消选中
            if (EditorModel.SelectedTimeModel is CutEffectModel)
            {
                // Clearing the selection keeps the pressed effect from taking the gesture while a
                // new markup is drawn.
                EditorModel.SelectedTimeModel = null;
            }

            //设为 true ，表示开始绘制
            isDrawingMarkup = true;

            //获取鼠标的位置
            fromPoint.X = e.GetPosition(sender as Canvas).X;
            fromPoint.Y = e.GetPosition(sender as Canvas).Y;

            // Only rectangle, ellipse and line types produce a model here.
            switch (EditorModel.EffectMarkupType)
            {
                case EffectMarkupType.Rectangle:
                    newEffectMarkupModel = new MarkupRectangleEffect
                    {
                        Title = "矩形标记",
                    };
                    break;
                case EffectMarkupType.Ellipse:
                    newEffectMarkupModel = new MarkupEllipseEffect
                    {
                        Title = "椭圆标记",
                    };
                    break;
                case EffectMarkupType.Line:
                    newEffectMarkupModel = new MarkupLineEffect
                    {
                        Title = "箭头标记",
                    };
                    break;
            }

            // The style comes from the editor's current markup selections at press time; later
            // changes to them do not affect this markup.
            newEffectMarkupModel.MarkupColorString = EditorModel.SelectedMarkupColorString;
            newEffectMarkupModel.MarkupOpacity = EditorModel.SelectedMarkupOpacity;
            newEffectMarkupModel.MarkupThickness = EditorModel.SelectedMarkupThickness;
            newEffectMarkupModel.EffectType = EffectType.Markup;

            newEffectMarkupModel.LeftInCanvas = fromPoint.X;
            newEffectMarkupModel.TopInCanvas = fromPoint.Y;

            // Notifications stay off while drawing; Canvas_MouseLeftButtonUp turns them back on
            // and sends one shot.
            newEffectMarkupModel.IsEnableShotNotify = false;

            // Handled is set so the press is not routed on to the list box's own mouse handling.
            EditorModel.AddBaseTimeModel(newEffectMarkupModel, true);

            //处理完毕
            e.Handled = true;
        }

        /// <summary>
        /// Each move recomputes the bounds from the fixed start point and the current pointer, so
        /// the shape follows the pointer rather than accumulating offsets.
        /// </summary>
        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            //左键没有按下则结束
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }
            //没有在绘制则结束
            if (!isDrawingMarkup)
            {
                return;
            }
            if (EditorModel == null || EditorModel.EffectType != EffectType.Markup || EditorModel.EffectMarkupType == EffectMarkupType.None)
                return;

            if (newEffectMarkupModel == null)
                return;
            Point toPoint = new Point(e.GetPosition(sender as Canvas).X, e.GetPosition(sender as Canvas).Y);
            // A zero-length axis is nudged by 0.01 so the rectangle below never has zero width or
            // height.
            if (Math.Abs(toPoint.X - fromPoint.X) <= 0)
            {
                toPoint.X = fromPoint.X + 0.01;
            }
            if (Math.Abs(toPoint.Y - fromPoint.Y) <= 0)
            {
                toPoint.Y = fromPoint.Y + 0.01;
            }

            switch (EditorModel.EffectMarkupType)
            {
                case EffectMarkupType.Rectangle:
                    var tempRectModel = newEffectMarkupModel as MarkupRectangleEffect;
                    if (tempRectModel != null)
                    {
                        // Rect(Point, Point) normalizes the corners, so dragging up or left works.
                        // Example: from (100,100) to (60,130) gives left 60, top 100, width 40,
                        // height 30.
                        Rect drawRectangle = new Rect(fromPoint, toPoint);
                        tempRectModel.LeftInCanvas = drawRectangle.Left;
                        tempRectModel.TopInCanvas = drawRectangle.Top;
                        tempRectModel.Width = drawRectangle.Width;
                        tempRectModel.Height = drawRectangle.Height;
                    }
                    break;

                case EffectMarkupType.Ellipse:
                    var tempEllipseModel = newEffectMarkupModel as MarkupEllipseEffect;
                    if (tempEllipseModel != null)
                    {
                        Rect drawEllipse = new Rect(fromPoint, toPoint);
                        tempEllipseModel.LeftInCanvas = drawEllipse.Left;
                        tempEllipseModel.TopInCanvas = drawEllipse.Top;
                        tempEllipseModel.Width = drawEllipse.Width;
                        tempEllipseModel.Height = drawEllipse.Height;
                    }
                    break;

                case EffectMarkupType.Line:
                    var tempLineModel = newEffectMarkupModel as MarkupLineEffect;
                    if (tempLineModel != null)
                    {
                        Rect drawRectangle = new Rect(fromPoint, toPoint);

                        // The arrow direction is the quadrant of the pointer relative to the start
                        // point. Equal coordinates count as right or bottom, and the 0.01 nudge
                        // always makes them larger, so a flat drag falls into those cases.
                        if (toPoint.X < fromPoint.X && toPoint.Y < fromPoint.Y)
                        {
                            tempLineModel.ArrowDirection = MarkupArrowLineCreateDirection.TopLeft;
                        }
                        else if (toPoint.X >= fromPoint.X && toPoint.Y < fromPoint.Y)
                        {
                            tempLineModel.ArrowDirection = MarkupArrowLineCreateDirection.TopRight;
                        }
                        else if (toPoint.X >= fromPoint.X && toPoint.Y >= fromPoint.Y)
                        {
                            tempLineModel.ArrowDirection = MarkupArrowLineCreateDirection.BottomRight;
                        }
                        else
                        {
                            tempLineModel.ArrowDirection = MarkupArrowLineCreateDirection.BottomLeft;
                        }

                        // Bounds are padded by 20 on every side. Example: from (100,100) to
                        // (160,140), BottomRight, gives left 80, top 80, width 100, height 80.
                        tempLineModel.LeftInCanvas = drawRectangle.Left - 20;
                        tempLineModel.TopInCanvas = drawRectangle.Top - 20;
                        tempLineModel.Width = drawRectangle.Width + 40;
                        tempLineModel.Height = drawRectangle.Height + 40;
                    }
                    break;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Ends drawing on any left-button release over the canvas; the commit runs only when a
        /// press created a model.
        /// </summary>
        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            isDrawingMarkup = false;
            if (newEffectMarkupModel != null)
            {
                newEffectMarkupModel.IsEnableShotNotify = true;
                newEffectMarkupModel.NotifyEffectShot();

                // The model was already added on press; AddEffect here is the separate commit
                // step, after which the field is cleared so the next press starts fresh.
                EditorModel.AddEffect(newEffectMarkupModel);

                newEffectMarkupModel = null;
            }

            e.Handled = true;
        }
        #endregion

        #region 编辑区-文本编辑
        //双击 EffectTextSelectionView 进入编辑状态时的 EffectTextModel
        EffectTextModel preEditEffectTextModel;
        /// <summary>
        /// Clicking the list box deselects the current effect; a selected text model is first set
        /// back to read-only and flagged to ignore its next drag delta.
        /// </summary>
        private void ListBox_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //若选中的是已经添加的效果，取消选中
            if (EditorModel.SelectedTimeModel is CutEffectModel)
            {
                if (EditorModel.SelectedTimeModel is EffectTextModel)
                {
                    (EditorModel.SelectedTimeModel as EffectTextModel).IsContentReadonly = true;
                    (EditorModel.SelectedTimeModel as EffectTextModel).IsSelectAllText = false;
                    (EditorModel.SelectedTimeModel as EffectTextModel).IsIgnoreDrag = true;
                }

                EditorModel.SelectedTimeModel = null;
            }

            e.Handled = true;

        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Reads EditorModel.SelectedTimeModel rather than the event arguments, so that value
            // must already be current when selection changes. It maps the selected model's type to
            // the editor's effect type.
            var selectedTimeModel = EditorModel.SelectedTimeModel;
            if (selectedTimeModel is EffectImageModel)
            {
                EditorModel.EffectType = EffectType.Chartlet;
            }
            else if (selectedTimeModel is EffectMarkupModel)
            {
                EditorModel.EffectType = EffectType.Markup;
            }
            else if (selectedTimeModel is EffectTextModel)
            {
                EditorModel.EffectType = EffectType.Character;
                (selectedTimeModel as EffectTextModel).IsContentReadonly = true;
                (selectedTimeModel as EffectTextModel).IsSelectAllText = false;
                (selectedTimeModel as EffectTextModel).IsIgnoreDrag = true;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Runs as each item container loads. Models other than mosaic images get their control set
        /// and are wired to the editor's shot handler.
        /// </summary>
        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            var model = (sender as FrameworkElement).DataContext as CutEffectModel;
            if (model != null)
            {
                if (!(model is MosaicImageModel))
                {
                    model.Control = sender;
                    // Removing before adding keeps a reloaded container from subscribing the same
                    // handler twice.
                    model.EffectShotNotify -= EditorModel.EffectShotNotify;
                    model.EffectShotNotify += EditorModel.EffectShotNotify;
                    model.NotifyEffectShot();
                }

                if (model.TopInCanvas > 20)
                {
                    model.IsShowTopRightDeleteButton = true;
                    model.IsShowBottomRightDeleteButton = false;
                }
                else
                {
                    model.IsShowTopRightDeleteButton = false;
                    model.IsShowBottomRightDeleteButton = true;
                }
            }
        }

        /// <summary>
        /// Fits the text model to the text box's rendered size by running the difference through
        /// the BottomRight resize path, so the area clamps and minimum sizes apply. Example: box
        /// 150x40, model 120x40 gives hOffset 30 and width 150 if the right edge allows. For a
        /// uniform model the zero vertical change forces the horizontal change to zero.
        /// </summary>
        private void StrokeableTextboxControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var model = (sender as TextBox).DataContext as EffectTextModel;

            if (model != null)
            {
                double hOffset = (sender as TextBox).ActualWidth - model.Width;
                double vOffset = (sender as TextBox).ActualHeight - model.Height;

                UpdateModel(model, "BottomRight", hOffset, vOffset);
            }
        }

        /// <summary>
        /// Double-clicking a text thumb enters editing: the text becomes editable and fully
        /// selected, and the drag delta from the double-click is ignored.
        /// </summary>
        private void Thumb_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var model = (sender as Thumb).DataContext as EffectTextModel;
            if (model != null)
            {
                model.IsContentReadonly = false;
                model.IsSelectAllText = true;
                model.IsIgnoreDrag = true;

                //将编辑前的数据保存起来
                preEditEffectTextModel = model.BsonDeepClone();
            }
        }



        /// <summary>
        /// Leaving the text box ends editing and sends a shot with notifications re-enabled. Only
        /// when width, height or Title differ from the pre-edit clone is EditorModel told about the
        /// change.
        /// </summary>
        private void StrokeableTextboxControl_LostFocus(object sender, RoutedEventArgs e)
        {
            var model = (sender as TextBox).DataContext as EffectTextModel;
            if (model != null)
            {
                model.IsContentReadonly = true;
                model.IsSelectAllText = false;
                model.IsIgnoreDrag = true;
                model.IsEnableShotNotify = true;
                model.NotifyEffectShot();

                //和编辑前的数据进行对比，如果没有变化，则不发通知
                if (preEditEffectTextModel != null)
                {
                    if (preEditEffectTextModel.Width == model.Width
                        && preEditEffectTextModel.Height == model.Height
                        && preEditEffectTextModel.Title == model.Title)
                    {
                        return;
                    }
                    EditorModel.UpdateCutEffectModel(preEditEffectTextModel, model);
                }
            }
        }
        #endregion
    }
}
