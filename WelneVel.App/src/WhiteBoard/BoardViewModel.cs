/*
 * Places files, text and image sets onto the course's whiteboard canvas as designer items. Each
 * add path works the same way. FileControlFactory turns a path into a control and fills in the
 * item type, resolved path and title by ref. The control is sized by type, the board's
 * DesignerCanvas wraps it in a DesignerItem, and AddFuncModel attaches a function menu. A
 * FileModel is then bound as data context and SetFileParent links control and item. All paths
 * share the Course singleton and, after adding, stop drawing and make the current canvas
 * hit-testable. InsertImageList lays out two to six images in a grid by calling AddResourseImgs
 * once per cell.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using WelneVel.App.Controls;
using WelneVel.CommonUtils;
using ManageFileFolder = WelneVel.CommonUtils.ManageFileFolder;
using WelneVel.CommonUtils.Logger;
using WelneVel.DrawingBoard.BasicElements.FileControls;
using WelneVel.DrawingBoard.BasicElements.FileControls.View;
using WelneVel.DrawingBoard.BasicElements.RichEditorBox.View;
using WelneVel.DrawingBoard.Core;
using WelneVel.DrawingBoard.Core.Model;
using WelneVel.DrawingBoard.Core.PageManager;
using WelneVel.DrawingBoard.Model.FileControls;
using WelneVel.Windows.Media.Imaging;

namespace WelneVel.App.WhiteBoard
{
    /// <summary>
    /// View model for the whiteboard that keeps only a Course reference, two grid margins and a
    /// double-click callback, and reaches every board through Course.Instance.
    /// </summary>
    public class BoardViewModel : ObservableObject
    {
        /// <summary>
        /// Backing field for CourseInstance; the constructor fills it with the Course singleton, so
        /// it and Course.Instance are the same object unless the property is reassigned.
        /// </summary>
        private Course _courseInstance;

        /// <summary>
        /// Horizontal gap in canvas units between neighbouring cells in InsertImageList; being an
        /// int, it is divided with integer division there, so a third of 20 is 6, not 6.67.
        /// </summary>
        int widthmargin = 20;

        /// <summary>
        /// Vertical gap between the upper and lower rows of the InsertImageList grid; with 20, each
        /// row gives up 10 so two rows plus the gap fill the viewbox height.
        /// </summary>
        int heightmargin = 20;

        /// <summary>
        /// 构造函数
        /// </summary>
        public BoardViewModel()
        {
            // The singleton is bound first because the following lines configure it through this
            // property.
            this.CourseInstance = Course.Instance;
            // Every add method later joins this root path with WorkingPath and "Resources" to
            // build the folder handed to FileControlFactory.
            this.CourseInstance.RootPath = ManageFileFolder.ConfigAppPath.RootPath;
            // The same pack URI goes to the current board here and to the course on the next line;
            // CurrentBoard must already exist on the singleton when this runs.
            CourseInstance.CurrentBoard.BackgroundImagePath = "pack://application:,,,/WelneVel.App;Component/Images/Background/缩略图/纯色4.png";
            Course.Instance.BackgroundImagePath = "pack://application:,,,/WelneVel.App;Component/Images/Background/缩略图/纯色4.png";
        }

        /// <summary>
        /// Exposes the course the whiteboard edits; the setter stores a new reference only when it
        /// differs from the current one.
        /// </summary>
        public Course CourseInstance
        {
            get { return _courseInstance; }
            set
            {
                if (_courseInstance != value)
                {
                    _courseInstance = value;
                }
            }
        }
        /// <summary>
        /// 添加资源
        /// </summary>
        /// <param name="resPath"></param>
        public void OnAddResource(string resPath)
        {
            // Hands AddResourse the viewbox centre; since that point is not (0,0), AddResourse
            // treats it as the item's centre and subtracts half the control's size. On a 1920 by
            // 1080 viewbox a 420 by 380 song control lands at top-left (750, 350), the same as
            // passing (0,0).
            double x = GlobalConstantCU.ViewboxWidth / 2;
            double y = GlobalConstantCU.ViewboxHeight / 2;
            AddResourse(resPath, new Point(x, y), Course.Instance.CurrentBoard);
        }

        /// <summary>
        /// 添加全屏的资源
        /// </summary>
        /// <param name="imgPath"></param>
        public void OnAddResourceFullScreenImage(string imgPath)
        {
            // Delegates directly and discards the created item; nothing is added when the factory
            // cannot build a control for the path.
            AddResourceFullScreenImage(imgPath);
        }

        /// <summary>
        /// 添加文本
        /// </summary>
        /// <param name="text"></param>
        public void OnAddText(string text)
        {
            // Adds to whichever board is current at call time; AddText itself reports a failure
            // with a warning message.
            AddText(text, Course.Instance.CurrentBoard);
        }

        #region 创建图片资源的command

        /// <summary>
        /// 旋转图片
        /// </summary>
        public void RotateImage(DesignerItem item)
        {
            // Snaps the angle down to a multiple of 90 and adds a quarter turn: 135 truncates to
            // 90 and becomes 180, and 270 becomes 360, since the value is not wrapped back to 0.
            item.ItemArrangementModel.RotateAngle = (int)item.ItemArrangementModel.RotateAngle / 90 * 90 + 90;
            double width = 0;
            double height = 0;
            double x = 0;
            double y = 0;

            // The on-screen position combines the item's own canvas offset with its partner
            // panel's offset; Canvas.GetLeft and GetTop return NaN when no value was set, hence
            // the resets to 0 below.
            x = Canvas.GetLeft(item) + Canvas.GetLeft(item.PartnerPanel);
            y = Canvas.GetTop(item) + Canvas.GetTop(item.PartnerPanel);
            if (double.IsNaN(x))
            {
                x = 0;
            }
            if (double.IsNaN(y))
            {
                y = 0;
            }
            // The size is read after the angle changed, so the bounds checks use the item's
            // current view size.
            width = item.ViewWidth;
            height = item.ViewHeight;

            // Pulls an item back into view. Past the right edge it moves to 250 units before that
            // edge, and wholly left of 0 its right edge ends at 150. Below the viewbox height
            // minus 110 it moves to 250 above the bottom, and wholly above 0 its bottom edge ends
            // at 150. Only the item's own Left and Top change, not the partner panel's.
            if (x > GlobalConstantCU.ViewboxWidth)
            {
                Canvas.SetLeft(item, GlobalConstantCU.ViewboxWidth - 250);
            }
            if (x + width < 0)
            {
                Canvas.SetLeft(item, -width + 150);
            }
            if (y > GlobalConstantCU.ViewboxHeight - 110)
            {
                Canvas.SetTop(item, GlobalConstantCU.ViewboxHeight - 250);
            }
            if (y + height < 0)
            {
                Canvas.SetTop(item, -height + 150);
            }

        }
        /// <summary>
        /// 复制图片
        /// </summary>
        /// <param name="item"></param>
        /// <param name="ob"></param>
        public void AddFunc(DesignerItem item, object ob)
        {
            // A non-empty function list means the menu already exists, so repeated AddFunc events
            // return here instead of appending the entries again.
            if (item.ItemFuncModel.Count > 0)
            {
                return;
            }

            // This is the handler the image copy toggle attaches to item.AddFunc.
            AddFuncModel(item);
        }

        /// <summary>
        /// Gives an image's delete entry its own command object rather than the shared one the
        /// other types use.
        /// </summary>
        public void AddFuncDelCommand(DesignerItem item, FuncModel model)
        {
            // The command looks up the current board when it runs, not when it is built, so it
            // acts on whichever board is current at click time and does nothing if that board or
            // its canvas is null.
            model.FuncCommand = new DelegateCommand(() =>
            {
                if (Course.Instance.CurrentBoard != null && Course.Instance.CurrentBoard.DesingerCanvas != null)
                {
                    // Calls the canvas's Delete_Executed handler directly, passing null for both
                    // the sender and the arguments.
                    Course.Instance.CurrentBoard.DesingerCanvas.Delete_Executed(null, null);
                }
            });
        }

        /// <summary>
        /// Builds the item's function menu from its child type. Each listed non-image type gets a
        /// single delete entry, images get delete, copy and rotate entries, and any other type gets
        /// none. Null items are ignored.
        /// </summary>
        public void AddFuncModel(DesignerItem item)
        {
            if (item == null)
            {
                return;
            }

            // Entries are appended without clearing the list, so a second call on the same item
            // adds a second set; AddFunc's count check is what stops that on the copy path.
            switch (item.ChildTypeExtend)
            {
                case DesignerItemType.Video:
                case DesignerItemType.Flash:
                case DesignerItemType.Songs:
                case DesignerItemType.Text:
                case DesignerItemType.Youtube:
                case DesignerItemType.JXBFile:
                case DesignerItemType.CustomizedShape:
                case DesignerItemType.TextBox:
                    {
                        FuncModel model = new FuncModel();
                        model.Title = "删除";
                        model.ImagePath = "/WelneVel.App;component/Images/FuncMenu/删除圆角.tiff";
                        // Non-image types share the canvas type's static delete command, whereas
                        // images get a per-item command from AddFuncDelCommand below.
                        model.FuncCommand = DesignerCanvas.FuncDel;
                        item.ItemFuncModel.Add(model);
                        break;
                    }
                case DesignerItemType.Image:
                    {
                        FuncModel delModel = new FuncModel();
                        delModel.Title = "删除";
                        delModel.ImagePath = "/WelneVel.App;component/Images/FuncMenu/删除.tiff";
                        AddFuncDelCommand(item, delModel);
                        item.ItemFuncModel.Add(delModel);

                        FuncModel copyModel = new FuncModel();
                        copyModel.Title = "复制";
                        // Kind is 1 only on this copy entry; every other entry here keeps the
                        // default value.
                        copyModel.Kind = 1;
                        copyModel.ImagePath = "/WelneVel.App;component/Images/FuncMenu/复制.tiff";

                        // Each press flips copy mode. The first press sets CanCopy and subscribes
                        // AddFunc to item.AddFunc, and the next clears it and unsubscribes. Paired
                        // presses therefore leave no extra subscriptions behind.
                        copyModel.FuncCommand = new DelegateCommand(() =>
                        {
                            if (!item.CanCopy)
                            {
                                item.CanCopy = true;
                                item.AddFunc += AddFunc;
                            }
                            else
                            {
                                item.CanCopy = false;
                                item.AddFunc -= AddFunc;
                            }
                        });
                        item.ItemFuncModel.Add(copyModel);

                        bool isIfGif = BitmapImageUtilities.IsGifAnimation(new Uri(item.ImagePath, UriKind.RelativeOrAbsolute));
                        FuncModel rotateModel = new FuncModel();
                        rotateModel.Title = "旋转90度";
                        rotateModel.ImagePath = "/WelneVel.App;component/Images/FuncMenu/90旋转-圆角.tiff";

                        // Each press turns the image another 90 degrees and, when needed, pulls it
                        // back into view through RotateImage.
                        rotateModel.FuncCommand = new DelegateCommand(() =>
                        {
                            RotateImage(item);
                        });
                        item.ItemFuncModel.Add(rotateModel);
                        break;
                    }
            }
        }

        #endregion

        #region 向白板中添加资源

        /// <summary>
        /// 添加全屏图片到白板上
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public DesignerItem AddResourceFullScreenImage(string _path)
        {
            // Text is only the starting value; GetFileControl receives the type, rootPath and
            // title by ref and sets them for the path. rootPath and title later become the
            // FileModel's source path and name.
            DesignerItemType designerItemType = DesignerItemType.Text;
            string rootPath = string.Empty;
            string title = string.Empty;
            // Resources resolve under RootPath\WorkingPath\Resources; the result is cast with as,
            // so a non-Control result behaves like no result and the method returns null.
            var _grd = FileControlFactory.GetFileControl(_path, ref designerItemType, ref rootPath, ref title,
                    Course.Instance.RootPath + "\\" + Course.Instance.WorkingPath + "\\" + "Resources") as Control;

            if (_grd != null)
            {
                var desingerCanvas = Course.Instance.CurrentBoard.DesingerCanvas;
                // The incoming type is recorded on the canvas before the item is created.
                desingerCanvas.designerItemType = designerItemType;

                // Full-screen images are sized to the whole viewbox, capped by the item maximums,
                // and their inner border is cleared so the picture reaches the edges.
                if (designerItemType == DesignerItemType.Image)
                {
                    (_grd as UserControl).MaxWidth = GlobalConstantCU.ItemMaxWidth;
                    (_grd as UserControl).MaxHeight = GlobalConstantCU.ItemMaxHeight;
                    (_grd as UserControl).Width = GlobalConstantCU.ViewboxWidth;
                    (_grd as UserControl).Height = GlobalConstantCU.ViewboxHeight;

                    // Only the first Border found in the control's logical tree is cleared.
                    Border border = LogicalTreeHelperEx.FindChild<Border>(_grd);
                    if (border != null)
                    {
                        border.BorderThickness = new Thickness();
                    }
                }
                // Created as an Article item with no explicit position; the outer item then gets
                // the same full-viewbox size and caps as its content.
                DesignerItem designerItem = desingerCanvas.CreateDesignerItem(_grd, rootPath, SourceCategory.Article);
                designerItem.MaxWidth = GlobalConstantCU.ItemMaxWidth;
                designerItem.MaxHeight = GlobalConstantCU.ItemMaxHeight;
                designerItem.Width = GlobalConstantCU.ViewboxWidth;
                designerItem.Height = GlobalConstantCU.ViewboxHeight;

                // Menu entries follow the resolved type, so a full-screen image gets delete, copy
                // and rotate.
                AddFuncModel(designerItem);

                var da = new FileModel();
                da.IntelliScale = false;
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.SourcePath = rootPath;
                da.SourceName = title + Path.GetExtension(rootPath);
                var userControl = designerItem.Content as Control;
                if (userControl != null)
                {
                    userControl.DataContext = da;
                }
                // Links the control to its item and makes the canvas hit-testable. Unlike
                // AddResourse this leaves the drawing mode unchanged, and exceptions are not
                // caught in this method.
                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
                return designerItem;

            }

            return null;
        }

        /// <summary>
        /// 添加图片到白板上
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public DesignerItem AddResourse(string _path, Point p, CourseBoard board)
        {
            // Any exception anywhere in the add path is logged, shown to the user as a warning
            // message and turned into a null return.
            try
            {
                if (Course.Instance == null)
                {
                    return null;
                }

                DesignerItemType designerItemType = DesignerItemType.Text;
                string rootPath = string.Empty;
                string title = string.Empty;
                // A null or non-Control factory result ends the method with null before any board
                // is touched.
                var _grd = FileControlFactory.GetFileControl(_path, ref designerItemType, ref rootPath, ref title,
                    Course.Instance.RootPath + "\\" + Course.Instance.WorkingPath + "\\" + "Resources") as Control;
                if (_grd == null)
                {
                    return null;
                }
                // Video size and limits come from the video file; the other branches leave these
                // at zero.
                int? tt_width = 0, tt_height = 0;
                double maxWidth = 0, maxHeight = 0;
                double minWidth = 0, minHeight = 0;
                // A null board argument means the current board; either way the board and its
                // canvas must exist or nothing is added.
                var board1 = board ?? Course.Instance.CurrentBoard;
                if (board1 == null)
                {
                    return null;
                }
                var desingerCanvas = board1.DesingerCanvas;
                if (desingerCanvas == null)
                {
                    return null;
                }
                desingerCanvas.designerItemType = designerItemType;
                bool isIntelliscale = false;
                // Gives each type a starting size. Video comes from its file, Flash takes three
                // fifths of the viewbox each way, images are fitted as below, and songs are a
                // fixed 420 by 380. Other types are not resized here.
                if (designerItemType == DesignerItemType.Video)
                {

                    try
                    {
                        int rotationAngle = 0;
                        // A failure while reading the video's size is logged and adding continues
                        // with whatever sizes the control already has.
                        VideoDisplayer.GetVideoInfo(rootPath, out tt_width, out tt_height, out rotationAngle, out minWidth, out minHeight, out maxWidth, out maxHeight);
                        _grd.Width = tt_width.Value;
                        _grd.Height = tt_height.Value;
                        _grd.MinWidth = minWidth;
                        _grd.MinHeight = minHeight;

                    }
                    catch (Exception ex)
                    {
                        Log.Error("读取视频大小和旋转角度异常信息：{0}", ex.ToString());
                    }
                }
                else if (designerItemType == DesignerItemType.Flash)
                {
                    // On a 1920 by 1080 viewbox this gives 1152 by 648.
                    _grd.Width = GlobalConstantCU.ViewboxWidth / 5 * 3;
                    _grd.Height = GlobalConstantCU.ViewboxHeight / 5 * 3;
                }
                else if (designerItemType == DesignerItemType.Image)
                {
                    double width = GlobalConstantCU.ViewboxWidth;
                    double height = GlobalConstantCU.ViewboxHeight;

                    // Images smaller than the viewbox in both directions keep their pixel size;
                    // larger ones are fitted with a 150-unit inset on the limiting side and then
                    // multiplied by GlobalConstantCU.Scale.
                    var size = BitmapImageUtilities.GetPixelSize(rootPath, true);
                    if (size.Width < width && size.Height < height)
                    {
                        (_grd as UserControl).Width = size.Width;
                        (_grd as UserControl).Height = size.Height;

                    }
                    else
                    {
                        double proportion = (double)size.Width / (double)size.Height;
                        // Proportions wider than the viewbox are limited by width, others by
                        // height. On 1920 by 1080, a 4000 by 1000 image (proportion 4) becomes
                        // 1770 by 442.5 before scaling, and a 1000 by 2000 image (0.5) becomes 465
                        // by 930.
                        if (proportion > width / height)
                        {
                            (_grd as UserControl).Width = (width - 150) * GlobalConstantCU.Scale;
                            (_grd as UserControl).Height = ((width - 150) / proportion) * GlobalConstantCU.Scale;
                        }
                        else
                        {
                            (_grd as UserControl).Width = (height - 150) * proportion * GlobalConstantCU.Scale;
                            (_grd as UserControl).Height = (height - 150) * GlobalConstantCU.Scale;

                        }
                    }
                }
                else if (designerItemType == DesignerItemType.Songs)
                {
                    _grd.Width = 420;
                    _grd.Height = 380;
                }
                // A point of exactly (0,0) means centre on the viewbox; any other point is taken
                // as the desired centre and turned into a top-left by subtracting half the size. A
                // 1152 by 648 Flash control at (0,0) goes to (384, 216).
                if (p.X == 0 && p.Y == 0)
                {
                    p = new Point((GlobalConstantCU.ViewboxWidth - _grd.Width) / 2, (GlobalConstantCU.ViewboxHeight - _grd.Height) / 2);
                }
                else
                {
                    p = new Point(p.X - _grd.Width / 2, p.Y - _grd.Height / 2);
                }
                // The canvas builds the item at the computed top-left for the resolved path and
                // type.
                DesignerItem designerItem = desingerCanvas.CreateDesignerItem(_grd, designerItemType, p, rootPath);

                AddFuncModel(designerItem);


                var da = new FileModel();
                // isIntelliscale stays false throughout, so items added through this method are
                // never intelli-scaled.
                da.IntelliScale = isIntelliscale;
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.SourcePath = rootPath;
                da.SourceName = title + Path.GetExtension(rootPath);
                var userControl = designerItem.Content as Control;
                if (userControl != null)
                {

                    // Flash controls keep their own view model as data context and receive the
                    // FileModel through it; all other controls get the FileModel as their data
                    // context directly.
                    if (designerItem.ChildTypeExtend == DesignerItemType.Flash)
                    {
                        (userControl.DataContext as WelneVel.DrawingBoard.BasicElements.FileControls.ViewModel.FlashDisplayerViewModel).FileModel = da;
                    }
                    else if (designerItem.ChildTypeExtend == DesignerItemType.Video)
                    {
                        userControl.DataContext = da;
                        // Videos are re-centred through the arrangement model using the item's
                        // size. Their proportion is stored as height over width, so 1080 over 1920
                        // gives 0.5625.
                        designerItem.ItemArrangementModel.LocationX = (GlobalConstantCU.ViewboxWidth - designerItem.Width) / 2;
                        designerItem.ItemArrangementModel.LocationY = (GlobalConstantCU.ViewboxHeight - designerItem.Height) / 2;
                        designerItem.OriginalProportion = (tt_height.Value) / (double)(tt_width.Value);
                        // The size limits read from the video file are applied to the outer item.
                        designerItem.MinHeight = minHeight;
                        designerItem.MinWidth = minWidth;
                        designerItem.MaxWidth = maxWidth;
                        designerItem.MaxHeight = maxHeight;

                        // The video control receives a back reference to the item that wraps it.
                        if (_grd is VideoDisplayer)
                        {
                            (_grd as VideoDisplayer).ParentItem = designerItem;
                        }
                    }
                    else
                    {
                        userControl.DataContext = da;
                    }

                    #region 滑动资源
                    // Double-click forwarding is wired only for Text and JXBFile items; see
                    // AddImageDouleClickEvent.
                    AddImageDouleClickEvent(designerItem);
                    #endregion
                    // The title is the resolved file name with its extension, such as
                    // "lesson.mp4".
                    designerItem.Title = System.IO.Path.GetFileName(rootPath);

                }
                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                designerItem.Focus();
                //锁定课件
                Course.Instance.IsDrawing = false;
                Course.Instance.IsHitTest = false;
                // Switches to hand editing mode; these flags and the hit-test change apply to
                // Course.Instance.CurrentBoard even when a different board was passed in.
                Course.Instance.EditingModeType = EditingModeType.HandleMode;
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
                return designerItem;
            }
            catch (Exception e)
            {
                Log.Error(e);
                MessageNotifier.Show("文件已损坏，无法添加到白板！", NotifyType.Warning);
                return null;
            }
        }

        /// <summary>
        /// Adds a rich-text box showing text. index and name are stored on its FileModel, and
        /// category goes to the canvas when the item is created. Failures are logged, shown as a
        /// warning and return null.
        /// </summary>
        public DesignerItem AddText(string text, CourseBoard board, string index = "", string name = "", SourceCategory category = SourceCategory.Unknown)
        {
            try
            {
                if (Course.Instance == null)
                {
                    return null;
                }

                DesignerItemType designerItemType = DesignerItemType.TextBox;
                RTBText _grd = new RTBText();
                // New text boxes start at 300 by 50.
                _grd.Width = 300;
                _grd.Height = 50;
                if (_grd == null)
                {
                    return null;
                }
                // As in AddResourse, a null board argument means the current board.
                var board1 = board ?? Course.Instance.CurrentBoard;
                if (board1 == null)
                {
                    return null;
                }
                var desingerCanvas = board1.DesingerCanvas;
                if (desingerCanvas == null)
                {
                    return null;
                }
                _grd.Text = text;
                desingerCanvas.designerItemType = designerItemType;
                bool isIntelliscale = false;

                // This overload takes the text, not a path, as its second argument, and no
                // position is given.
                DesignerItem designerItem = desingerCanvas.CreateDesignerItem(_grd, text, category);
                // The text control keeps a reference to its item, and IsFixScale is turned off for
                // text items.
                _grd.SetParentItem(designerItem);
                designerItem.IsFixScale = false;
                AddFuncModel(designerItem);


                var da = new FileModel();
                da.IntelliScale = isIntelliscale;
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.Index = index;
                da.ProductName = name;
                // The FileModel is set on the text control itself rather than read back from
                // designerItem.Content.
                _grd.DataContext = da;

                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                designerItem.Focus();
                //锁定课件
                Course.Instance.IsDrawing = false;
                Course.Instance.IsHitTest = false;
                Course.Instance.EditingModeType = EditingModeType.HandleMode;
                // Same mode changes as AddResourse, again applied to the current board's canvas.
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
                return designerItem;
            }
            catch (Exception e)
            {
                Log.Error(e);
                MessageNotifier.Show("添加文本到白板失败！", NotifyType.Warning);
                return null;
            }
        }


        /// <summary>
        /// 添加图片到白板上
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public void AddResourseByJXB(string _path, Point p, CourseBoard board, ref FileModel currentFileModel, ref DesignerItem currentUploadingItem)
        {
            // Adds a JXB file item at a fixed 310 by 140 and marks it loading. The created
            // FileModel and item go back through the ref parameters; on an early return or
            // exception they keep the caller's values. Exceptions are only logged, with no message
            // to the user.
            try
            {
                if (Course.Instance == null)
                {
                    return;
                }

                DesignerItemType designerItemType = DesignerItemType.JXBFile;
                string rootPath = string.Empty;
                string title = string.Empty;
                // JXB files use their own factory method, with the type starting as JXBFile and
                // passed by ref like the other outputs.
                var _grd = FileControlFactory.GetFileControlByJXB(_path, ref designerItemType, ref rootPath, ref title,
                    Course.Instance.RootPath + "\\" + Course.Instance.WorkingPath + "\\" + "Resources") as Control;
                if (_grd == null)
                {
                    return;
                }

                var board1 = board ?? Course.Instance.CurrentBoard;
                if (board1 == null)
                {
                    return;
                }
                var desingerCanvas = board1.DesingerCanvas;
                if (desingerCanvas == null)
                {
                    return;
                }
                desingerCanvas.designerItemType = designerItemType;

                // Fixed size for every file; placement then follows the same (0,0)-means-centre
                // rule as AddResourse, so (0,0) on 1920 by 1080 gives (805, 470).
                _grd.Width = 310;
                _grd.Height = 140;

                if (p.X == 0 && p.Y == 0)
                {
                    p = new Point((GlobalConstantCU.ViewboxWidth - _grd.Width) / 2, (GlobalConstantCU.ViewboxHeight - _grd.Height) / 2);
                }
                else
                {
                    p = new Point(p.X - _grd.Width / 2, p.Y - _grd.Height / 2);
                }

                DesignerItem designerItem = desingerCanvas.CreateDesignerItem(_grd, designerItemType, p, rootPath);
                // IsLoading is set here and nothing in this method clears it.
                designerItem.IsLoading = true;
                AddFuncModel(designerItem);


                var da = new FileModel();
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.SourcePath = rootPath;
                da.SourceName = title + Path.GetExtension(rootPath);

                var userControl = designerItem.Content as Control;
                if (userControl != null)
                {
                    userControl.DataContext = da;
                }
                // The ref outputs are assigned only after the item and its model both exist.
                currentFileModel = da;
                designerItem.Title = System.IO.Path.GetFileName(rootPath);
                currentUploadingItem = designerItem;
                AddImageDouleClickEvent(designerItem);
                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                designerItem.Focus();
                //锁定课件
                Course.Instance.IsDrawing = false;
                Course.Instance.IsHitTest = false;
                // Unlike AddResourse, the editing mode is left as it was.
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;

            }
            catch (Exception e)
            {
                Log.Error(e);
            }
        }

        /// <summary>
        /// Double-click forwarding is hooked only for Text and JXBFile items, and always on the
        /// current board's canvas rather than on the item's own board.
        /// </summary>
        public void AddImageDouleClickEvent(DesignerItem item)
        {
            DesignerItemType designerItemType = item.ChildTypeExtend;
            if (designerItemType == DesignerItemType.Text || designerItemType == DesignerItemType.JXBFile)
            {
                //先移除、再加、不然会加载多次
                Course.Instance.CurrentBoard.DesingerCanvas.OnImageDouleClick -= DesingerCanvas_OnImageDouleClick;
                Course.Instance.CurrentBoard.DesingerCanvas.OnImageDouleClick += DesingerCanvas_OnImageDouleClick;
            }
        }

        /// <summary>
        /// Set within the assembly and called whenever the canvas reports an image double-click.
        /// </summary>
        public Action OnImageDouleClick { get; internal set; }

        public void DesingerCanvas_OnImageDouleClick()
        {
            // Does nothing while no handler is set.
            if (OnImageDouleClick != null)
            {
                OnImageDouleClick.Invoke();
            }
        }
        /// <summary>
        /// 添加图片到白板上
        /// </summary>
        /// <param name="_path"></param>
        /// <returns></returns>
        public void AddResourseImgs(DisplayImg displayimg, Point p, uint width, uint height, string index = "", SourceCategory category = SourceCategory.Unknown)
        {
            // Adds one image fitted inside a width by height box at p while keeping its aspect
            // ratio; InsertImageList calls it once per grid cell. Non-image paths are logged and
            // skipped, and exceptions are not caught here.
            DesignerItemType designerItemType = DesignerItemType.Text;
            string rootPath = string.Empty;
            string title = string.Empty;
            System.Windows.UIElement _grd = FileControlFactory.GetFileControl(displayimg.Path, ref designerItemType, ref rootPath, ref title,
                    Course.Instance.RootPath + "\\" + Course.Instance.WorkingPath + "\\" + "Resources");
            if (_grd != null)
            {
                var desingerCanvas = Course.Instance.CurrentBoard.DesingerCanvas;
                desingerCanvas.designerItemType = designerItemType;
                // The type is written to the canvas before this check, so a rejected non-image
                // still leaves its type there.
                if (designerItemType != DesignerItemType.Image)
                {
                    Log.Info("只允许图片进行对比！");
                    return;
                }
                var size = BitmapImageUtilities.GetPixelSize(rootPath, true);

                // The image fills the box's width when it is relatively wider than the box,
                // otherwise its height. A 1600 by 900 image (1.78) in a 950 by 530 box (1.79)
                // comes out 942 by 530.
                double proportion = (double)size.Width / (double)size.Height;
                double desiredProportion = (double)width / (double)height;
                if (proportion > desiredProportion)
                {
                    (_grd as UserControl).Width = width;
                    (_grd as UserControl).Height = (width) / proportion;
                }
                else
                {
                    (_grd as UserControl).Width = height * proportion;
                    (_grd as UserControl).Height = height;

                }
                // The canvas receives both p and the full cell size, while the control inside was
                // sized to the fitted image above.
                DesignerItem designerItem = desingerCanvas.CreateDesignerItem(_grd, p, width, height, rootPath);
                AddFuncModel(designerItem);
                designerItem.SourceCategory = category;
                designerItem.Title = displayimg.Name;

                var da = new FileModel();
                // Intelli-scaling is on only for Problem and Answer images; index carries the cell
                // number, "1" to "6" from InsertImageList.
                da.IntelliScale = (category == SourceCategory.Problem || category == SourceCategory.Answer);
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.SourcePath = rootPath;
                da.SourceName = title + Path.GetExtension(rootPath);
                da.Index = index;
                da.ProductName = displayimg.Name;
                var userControl = designerItem.Content as Control;
                if (userControl != null)
                {
                    userControl.DataContext = da;
                }
                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                //锁定课件
                Course.Instance.IsDrawing = false;
                Course.Instance.IsHitTest = false;
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
            }
        }

        /// <summary>
        /// 添加图片到白板上
        /// </summary>
        /// <param name="rotateAngle">图片需要旋转的角度</param>
        public void AddResourseImg(DisplayImg displayimg, SourceCategory category = SourceCategory.Unknown, double rotateAngle = 0)
        {
            // Adds one file from displayimg to the current board with no explicit position, sizing
            // it by type and category. rotateAngle is applied only to problem, answer, flip and
            // solution items. Exceptions are not caught here.
            DesignerItemType designerItemType = DesignerItemType.Text;
            string rootPath = string.Empty;
            string title = string.Empty;
            var _grd = FileControlFactory.GetFileControl(displayimg.Path, ref designerItemType, ref rootPath, ref title,
                    Course.Instance.RootPath + "\\" + Course.Instance.WorkingPath + "\\" + "Resources");
            if (_grd != null)
            {
                var desingerCanvas = Course.Instance.CurrentBoard.DesingerCanvas;
                desingerCanvas.designerItemType = designerItemType;
                DesignerItem designerItem;
                if (designerItemType == DesignerItemType.Image)
                {
                    double width = GlobalConstantCU.ViewboxWidth;
                    double height = GlobalConstantCU.ViewboxHeight;
                    var size = BitmapImageUtilities.GetPixelSize(rootPath, true);
                    // Problem, Answer, FlipImage and Solution images fill the viewbox on their
                    // limiting side even when they are smaller, so on 1920 by 1080 an 800 by 600
                    // image (1.33) becomes 1440 by 1080.
                    if (category == SourceCategory.Answer || category == SourceCategory.FlipImage || category == SourceCategory.Problem || category == SourceCategory.Solution)
                    {
                        double proportion = (double)size.Width / (double)size.Height;
                        double widthRatio = widthRatio = width / height;
                        if (proportion > widthRatio)
                        {
                            (_grd as UserControl).Width = width;
                            (_grd as UserControl).Height = width / proportion;
                        }
                        else
                        {
                            (_grd as UserControl).Width = height * proportion;
                            (_grd as UserControl).Height = height;

                        }
                    }
                    else if (size.Width < width && size.Height < height)
                    {
                        (_grd as UserControl).Width = size.Width;
                        (_grd as UserControl).Height = size.Height;

                    }
                    else
                    {
                        // Other images exceeding the viewbox: landscape ones take the full width
                        // with height of width minus 140 over the proportion, portrait and square
                        // ones take the full height. A 3000 by 1500 image on 1920 by 1080 becomes
                        // 1920 by 890.
                        double proportion = (double)size.Width / (double)size.Height;
                        if (proportion > 1)
                        {
                            (_grd as UserControl).Width = width;
                            (_grd as UserControl).Height = (width - 140) / proportion;

                        }
                        else
                        {

                            (_grd as UserControl).Width = height * proportion;
                            (_grd as UserControl).Height = height;

                        }
                    }

                    //单页文献
                    if (category == SourceCategory.Article)
                    {
                        (_grd as UserControl).MaxWidth = GlobalConstantCU.ItemMaxWidth;
                        (_grd as UserControl).MaxHeight = GlobalConstantCU.ItemMaxHeight;
                        (_grd as UserControl).Width = GlobalConstantCU.ViewboxWidth;
                        (_grd as UserControl).Height = GlobalConstantCU.ViewboxHeight;

                        // Article images override the size chosen above with the full viewbox and
                        // caps, then lose their inner border as full-screen images do.
                        Border border = LogicalTreeHelperEx.FindChild<Border>(_grd);
                        if (border != null)
                        {
                            border.BorderThickness = new Thickness();
                        }
                    }
                }
                else
                {
                    (_grd as UserControl).Width = 250;
                    (_grd as UserControl).Height = 222;
                }
                // Created with the category but no position.
                designerItem = desingerCanvas.CreateDesignerItem(_grd, rootPath, category);
                // Rotation is applied only for these four categories and only when the item has an
                // arrangement model.
                if (category == SourceCategory.Problem || category == SourceCategory.Answer || category == SourceCategory.FlipImage || category == SourceCategory.Solution)
                {
                    if (designerItem.ItemArrangementModel != null)
                    {
                        designerItem.ItemArrangementModel.RotateAngle = rotateAngle;
                    }
                }
                // The caller's DisplayImg is updated in place to the path the factory resolved.
                displayimg.Path = rootPath;
                AddFuncModel(designerItem);
                designerItem.SourceCategory = category;
                designerItem.Title = displayimg.Name;

                // The outer item of an Article image gets the same full-viewbox size and caps as
                // its content.
                if (designerItemType == DesignerItemType.Image && category == SourceCategory.Article)
                {
                    designerItem.MaxWidth = GlobalConstantCU.ItemMaxWidth;
                    designerItem.MaxHeight = GlobalConstantCU.ItemMaxHeight;
                    designerItem.Width = GlobalConstantCU.ViewboxWidth;
                    designerItem.Height = GlobalConstantCU.ViewboxHeight;
                }

                var da = new FileModel();
                // As in AddResourseImgs, only Problem and Answer images are intelli-scaled.
                da.IntelliScale = (category == SourceCategory.Problem || category == SourceCategory.Answer);
                da.ArrangeVM = designerItem.ItemArrangementModel;
                da.SourcePath = rootPath;
                da.SourceName = title + Path.GetExtension(rootPath);
                da.ProductName = displayimg.Name;
                var userControl = designerItem.Content as Control;
                if (userControl != null)
                {
                    userControl.DataContext = da;
                }
                // Unlike AddResourse, the item is not focused and the editing mode is not changed.
                FileControlFactory.SetFileParent(_grd, designerItem, designerItemType);
                //锁定课件
                Course.Instance.IsDrawing = false;
                Course.Instance.IsHitTest = false;
                Course.Instance.CurrentBoard.DesingerCanvas.IsHitTestVisible = true;
            }
        }


        /// <summary>
        /// Splits the viewbox into a grid by image count. Two images sit side by side, three or
        /// four fill two rows of two, and five or six fill two rows of three. Other counts add
        /// nothing. Cells are numbered "1" upward in list order, and each goes through
        /// AddResourseImgs.
        /// </summary>
        public void InsertImageList(List<DisplayImg> list, SourceCategory category = SourceCategory.Unknown)
        {
            double width = GlobalConstantCU.ViewboxWidth;
            double height = GlobalConstantCU.ViewboxHeight;
            double width1 = width;
            double height1 = height;
            // width1 starts equal to width, so x is 0; y below is 0 by the same reasoning, and the
            // grid starts at the top-left corner.
            double x = (width - width1) / 2;
            double y;
            switch (list.Count)
            {
                case 2:
                    {
                        y = (height - height1) / 2;
                        // With two images on 1920 by 1080, each cell is 950 by 1080 and the second
                        // starts at x 970.
                        width1 = width1 / 2 - widthmargin / 2;

                        // Sizes are truncated to uint when passed, so fractional cell sizes lose
                        // their fraction.
                        AddResourseImgs(list[0], new Point(x, y), (uint)width1, (uint)height1, "1", category);
                        AddResourseImgs(list[1], new Point(x + width1 + widthmargin, y), (uint)width1, (uint)height1, "2", category);
                        break;
                    }
                case 3:
                    {
                        y = (height - height1) / 2;
                        width1 = width1 / 2 - widthmargin / 2;
                        // With three or four images, cells are 950 by 530, with rows at y 0 and
                        // 550 and columns at x 0 and 970; with three the bottom-right cell stays
                        // empty.
                        height1 = height1 / 2 - heightmargin / 2;
                        AddResourseImgs(list[0], new Point(x, y), (uint)width1, (uint)height1, "1", category);
                        AddResourseImgs(list[1], new Point(x + width1 + widthmargin, y), (uint)width1, (uint)height1, "2", category);
                        AddResourseImgs(list[2], new Point(x, y + height1 + heightmargin), (uint)width1, (uint)height1, "3", category);
                        break;
                    }
                case 4:
                    {
                        y = (height - height1) / 2;
                        width1 = width1 / 2 - widthmargin / 2;
                        height1 = height1 / 2 - heightmargin / 2;
                        AddResourseImgs(list[0], new Point(x, y), (uint)width1, (uint)height1, "1", category);
                        AddResourseImgs(list[1], new Point(x + width1 + widthmargin, y), (uint)width1, (uint)height1, "2", category);
                        AddResourseImgs(list[2], new Point(x, y + height1 + heightmargin), (uint)width1, (uint)height1, "3", category);
                        AddResourseImgs(list[3], new Point(x + width1 + widthmargin, y + height1 + heightmargin), (uint)width1, (uint)height1, "4", category);
                        break;
                    }
                case 5:
                    {
                        y = (height - height1) / 2;
                        // widthmargin / 3 is integer division, so with 20 a cell is 640 minus 6,
                        // or 634, wide. The columns start at x 0, 647 and 1294, since 2*20/3 is 13
                        // and 4*20/3 is 26, and the rows match the four-image case. With five
                        // images the bottom-right cell stays empty.
                        width1 = width1 / 3 - widthmargin / 3;
                        height1 = height1 / 2 - heightmargin / 2;
                        AddResourseImgs(list[0], new Point(x, y), (uint)width1, (uint)height1, "1", category);
                        AddResourseImgs(list[1], new Point(x + width1 + 2 * widthmargin / 3, y), (uint)width1, (uint)height1, "2", category);
                        AddResourseImgs(list[2], new Point(x + width1 * 2 + 4 * widthmargin / 3, y), (uint)width1, (uint)height1, "3", category);
                        AddResourseImgs(list[3], new Point(x, y + height1 + heightmargin), (uint)width1, (uint)height1, "4", category);
                        AddResourseImgs(list[4], new Point(x + width1 + 2 * widthmargin / 3, y + height1 + heightmargin), (uint)width1, (uint)height1, "5", category);
                        break;
                    }
                case 6:
                    {
                        y = (height - height1) / 2;
                        width1 = width1 / 3 - widthmargin / 3;
                        height1 = height1 / 2 - heightmargin / 2;
                        AddResourseImgs(list[0], new Point(x, y), (uint)width1, (uint)height1, "1", category);
                        AddResourseImgs(list[1], new Point(x + width1 + 2 * widthmargin / 3, y), (uint)width1, (uint)height1, "2", category);
                        AddResourseImgs(list[2], new Point(x + width1 * 2 + 4 * widthmargin / 3, y), (uint)width1, (uint)height1, "3", category);
                        AddResourseImgs(list[3], new Point(x, y + height1 + heightmargin), (uint)width1, (uint)height1, "4", category);
                        AddResourseImgs(list[4], new Point(x + width1 + 2 * widthmargin / 3, y + height1 + heightmargin), (uint)width1, (uint)height1, "5", category);
                        AddResourseImgs(list[5], new Point(x + width1 * 2 + 4 * widthmargin / 3, y + height1 + heightmargin), (uint)width1, (uint)height1, "6", category);
                        break;
                    }
            }
        }
        #endregion
    }
}
