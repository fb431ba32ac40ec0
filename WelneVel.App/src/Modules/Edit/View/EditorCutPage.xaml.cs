/*
 * Code-behind for the WPF editing page. It sets itself as DataContext and exposes commands that
 * create effect models (stickers, custom images, text, mosaic) or import and delete library media,
 * all writing into the shared EditorModel. Each new effect is passed to
 * EditorModel.AddBaseTimeModel and then AddEffect. A library drag starts in
 * Local_PreviewMouseMove, which shows a floating copy that Local_QueryContinueDrag moves. Over the
 * timeline, Axis_DragOver draws an insertion line and stores an insert time, which Axis_Drop then
 * uses. Only the constructor that takes an EditorModel creates the commands and wires the list
 * refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Effects;
using TELNERIO.Toolkit.MathCompute;
using TY.WPF.ToolKit;
using WelneVel.App.Common;
using WelneVel.App.Controls;
using WelneVel.App.Modules.Edit.Extensions;
using WelneVel.App.Modules.Edit.Model;
using WelneVel.App.Modules.Edit.Model.Effect;
using WelneVel.CommonUtils;
using StringExtensions = WelneVel.CommonUtils.StringExtensions;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.CommonUtils.Async;

namespace WelneVel.App.Modules.Edit.View
{
    public partial class EditorCutPage : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Null until the EditorModel constructor assigns it; most command handlers below
        /// dereference it without a check.
        /// </summary>
        private EditorModel _editorModel;
        /// <summary>
        /// 编辑模型
        /// </summary>
        public EditorModel EditorModel
        {
            get { return _editorModel; }
            set
            {
                if (Equals(_editorModel, value)) return;
                _editorModel = value;

                // These four command properties have no backing field and build a new command on
                // every read, so these notifications make bindings fetch fresh instances after the
                // model is replaced.
                OnPropertyChanged(nameof(AddChartleCommand));
                OnPropertyChanged(nameof(AddCustomImageCommand));
                OnPropertyChanged(nameof(DeleteCustomImageCommand));
                OnPropertyChanged(nameof(AddMosaicCommand));
                OnPropertyChanged(nameof(EditorModel));
            }
        }

        /// <summary>
        /// Starts true, is switched off while a library tile is being dragged, and is switched back
        /// on when DoDragDrop returns or throws.
        /// </summary>
        private bool _isAxisEnabled = true;

        /// <summary>
        /// 用于时间轴组件接收鼠标事件
        /// </summary>
        public bool IsAxisEnabled
        {
            get { return _isAxisEnabled; }
            set
            {
                if (_isAxisEnabled == value) return;
                _isAxisEnabled = value;

                OnPropertyChanged(nameof(IsAxisEnabled));
            }
        }

        /// <summary>
        /// View over the library items followed by one IsLast placeholder; built once in the
        /// constructor and refreshed when EditorModel.LocalVideoList changes.
        /// </summary>
        private ICollectionView _localVideoListView;
        /// <summary>
        /// 本地视频列表视图
        /// </summary>
        public ICollectionView LocalVideoListView
        {
            get { return _localVideoListView; }
            set
            {
                if (Equals(_localVideoListView, value)) return;
                _localVideoListView = value;
                OnPropertyChanged(nameof(LocalVideoListView));
            }
        }

        private ICommand _addNewCommand;
        /// <summary>
        /// 录制新视频命令
        /// </summary>
        public ICommand AddNewCommand
        {
            get { return _addNewCommand; }
            set
            {
                if (Equals(_addNewCommand, value)) return;
                _addNewCommand = value;
                OnPropertyChanged(nameof(AddNewCommand));
            }
        }

        private ICommand _openLocalVideoCommand;
        /// <summary>
        /// 打开本地视频命令
        /// </summary>
        public ICommand OpenLocalVideoCommand
        {
            get { return _openLocalVideoCommand; }
            set
            {
                if (Equals(_openLocalVideoCommand, value)) return;
                _openLocalVideoCommand = value;
                OnPropertyChanged(nameof(OpenLocalVideoCommand));
            }
        }

        private ICommand _deleteLocalVideoCommand;
        /// <summary>
        /// 删除本地视频命令
        /// </summary>
        public ICommand DeleteLocalVideoCommand
        {
            get { return _deleteLocalVideoCommand; }
            set
            {
                if (Equals(_deleteLocalVideoCommand, value)) return;
                _deleteLocalVideoCommand = value;
                OnPropertyChanged(nameof(DeleteLocalVideoCommand));
            }
        }

        #region 剪辑视频

        /// <summary>
        /// Assigned once in the constructor; the private setter keeps outside code from replacing
        /// it.
        /// </summary>
        private ICommand _editTypeConverteCommand;
        public ICommand EditTypeConverteCommand
        {
            get { return _editTypeConverteCommand; }
            private set
            {
                if (Equals(_editTypeConverteCommand, value)) return;
                _editTypeConverteCommand = value;

                OnPropertyChanged(nameof(EditTypeConverteCommand));
            }
        }

        /// <summary>
        /// Maps the label passed as the command parameter to EditorModel.EffectType: the four known
        /// labels select None, Chartlet, Markup or Character, and any other string, null included,
        /// falls back to None.
        /// </summary>
        private void OnEditTypeConverteCommand(string editType)
        {
            switch (editType)
            {
                case "视频剪辑":
                    EditorModel.EffectType = EffectType.None;
                    break;
                case "添加贴图":
                    EditorModel.EffectType = EffectType.Chartlet;
                    break;
                case "添加标记":
                    EditorModel.EffectType = EffectType.Markup;
                    break;
                case "添加文字":
                    EditorModel.EffectType = EffectType.Character;
                    break;
                default:
                    EditorModel.EffectType = EffectType.None;
                    break;
            }
        }
        #endregion

        #region 贴图
        /// <summary>
        /// Builds a new command on every read. Its string parameter is either a pack-relative path
        /// of a built-in sticker or a file name inside EditorModel.CustomImageFolder; the branch
        /// below sets title and size before the model goes onto the timeline.
        /// </summary>
        public ICommand AddChartleCommand
        {
            get
            {
                return new DelegateCommand<string>(imageFileRelateUriString =>
                {
                    // Defaults: a position drawn by RandomHelper.GetRandomInt(100, 400) on each
                    // axis and a 220 by 220 box; the parameter is stored both as Tag, which
                    // DeleteCustomImageCommand matches against, and as the image source.
                    var chartletModel = new EffectImageModel
                    {
                        EffectType = EffectType.Chartlet,
                        LeftInCanvas = RandomHelper.GetRandomInt(100, 400),
                        TopInCanvas = RandomHelper.GetRandomInt(100, 400),
                        Width = 220,
                        Height = 220,
                        Tag = imageFileRelateUriString,
                        ImageFileUriString = imageFileRelateUriString,
                        IsEnableShotNotify = true,
                    };

                    // Built-in stickers are pack-relative paths that start with "/WelneVel". Any
                    // other value is a file name inside CustomImageFolder.
                    if (!imageFileRelateUriString.StartsWith("/WelneVel"))
                    {
                        chartletModel.Title = "自定义图片";

                        // 检查宽高
                        var bitmapSize =
                            ImageHelper.GetBitmapSize(StringExtensions.PathCombine(EditorModel.CustomImageFolder,
                                imageFileRelateUriString));
                        // The bounds form a 16:9 box, 576 tall and 576 × 16 / 9 = 1024 wide. An
                        // image larger than this on either side is scaled to fit; a smaller one
                        // keeps its own pixel size.
                        var maxHeight = 576.0;
                        var maxWidth = maxHeight * 16.0 / 9.0;
                        if (bitmapSize.Width > maxWidth || bitmapSize.Height > maxHeight)
                        {

                            var scaleRatio = maxWidth / maxHeight;
                            // Comparing aspect ratios picks the limiting side. Example: 2048 × 768
                            // has ratio 2.67 > 1.78, so width becomes 1024 and height 1024 / 2048
                            // × 768 = 384; 600 × 1200 has ratio 0.5, so height becomes 576 and
                            // width 576 / 1200 × 600 = 288.
                            if (bitmapSize.Width / bitmapSize.Height > scaleRatio)
                            {
                                // 比较宽, 则直接拉宽
                                chartletModel.Width = maxWidth;
                                chartletModel.Height = maxWidth / bitmapSize.Width * bitmapSize.Height;
                            }
                            else
                            {
                                chartletModel.Height = maxHeight;
                                // 比较高
                                chartletModel.Width = maxHeight / bitmapSize.Height * bitmapSize.Width;
                            }

                            // Centers the scaled image in a 1280 by 720 area (1024 × 5 / 4 =
                            // 1280), replacing the random position. For 1024 × 384 this gives left
                            // (1280 − 1024) / 2 = 128 and top (720 − 384) / 2 = 168. Images that
                            // are not scaled keep their random position.
                            chartletModel.LeftInCanvas = (maxWidth * 5.0 / 4.0 - chartletModel.Width) / 2.0;
                            chartletModel.TopInCanvas = (720.0 - chartletModel.Height) / 2.0;
                        }
                        else
                        {
                            // 保持当前大小即可
                            chartletModel.Width = bitmapSize.Width;
                            chartletModel.Height = bitmapSize.Height;
                        }
                    }
                    else
                    {
                        // For a built-in path, the title is the file name without its last
                        // extension, so a path ending in sticker.png gives sticker. The name must
                        // contain a dot, because LastIndexOf returns −1 otherwise and Substring
                        // then throws.
                        var fileInfo = new FileInfo(imageFileRelateUriString);
                        var fileName = fileInfo.Name;
                        chartletModel.Title = fileName.Substring(0, fileName.LastIndexOf('.'));
                        chartletModel.Width = 220;
                        chartletModel.Height = 220;
                    }

                    // Timeline registration comes before AddEffect; the text and mosaic commands
                    // use the same order.
                    EditorModel.AddBaseTimeModel(chartletModel, true);
                    EditorModel.AddEffect(chartletModel);
                });
            }
        }
        #endregion

        #region 文字
        private ICommand _addCharacterCommand;
        public ICommand AddCharacterCommand
        {
            get
            {
                return _addCharacterCommand;
            }
            set
            {
                if (Equals(_addCharacterCommand, value)) return;
                _addCharacterCommand = value;

                OnPropertyChanged(nameof(AddCharacterCommand));
            }
        }

        /// <summary>
        /// 添加文字
        /// </summary>
        /// <param name="control"></param>
        private void OnAddCharacterCommand(object control)
        {
            // The clicked Button carries the style: its Tag becomes the stroke color string and
            // its Foreground brush the fill color. A parameter that is not a Button turns the cast
            // into null and this line throws.
            var typeStr = (control as Button).Tag.ToString();
            var foregroundStr = (control as Button).Foreground.ToString().ToLower();
            //解决 #ffff8080 转成 #ff8080
            if (foregroundStr.Length == 9)
            {
                // A 9-character string is #AARRGGBB. Substring(3) drops the # and both alpha
                // digits, so any transparency in the brush is lost. Strings of any other length
                // are stored unchanged.
                foregroundStr = "#" + foregroundStr.Substring(3);
            }

            // Text effect with a fixed 300 × 60 box, font size 36, stroke thickness 2 and a
            // placeholder title.
            var chartletModel = new EffectTextModel
            {
                EffectType = EffectType.Character,
                LeftInCanvas = RandomHelper.GetRandomInt(100, 400),
                TopInCanvas = RandomHelper.GetRandomInt(100, 400),
                Width = 300,
                Height = 60,
                CharacterStrokenColorString = typeStr,
                CharacterFillColorString = foregroundStr,
                CharacterStrokenThickness = 2,
                CharacterFontSize = 36,
                Title = "这里是文本内容",
                IsEnableShotNotify = true,
            };

            EditorModel.AddBaseTimeModel(chartletModel, true);

            EditorModel.AddEffect(chartletModel);

            // The new text is selected at once; the image and mosaic commands do not set
            // SelectedTimeModel here.
            EditorModel.SelectedTimeModel = chartletModel;
        }

        #endregion

        #region 马克笔

        private ICommand _switchMarkTypeCommand;
        public ICommand SwitchMarkTypeCommand
        {
            get { return _switchMarkTypeCommand; }
            set
            {
                if (Equals(_switchMarkTypeCommand, value)) return;
                _switchMarkTypeCommand = value;

                OnPropertyChanged(nameof(SwitchMarkTypeCommand));
            }
        }

        private void OnSwitchMarkTypeCommand(string markTypeStr)
        {
            // The parameter is the numeric value of an EffectMarkupType, so "2" becomes
            // (EffectMarkupType)2. int.Parse throws on null or non-numeric text, and the cast does
            // not check that the value is defined.
            EffectMarkupType markType = (EffectMarkupType)int.Parse(markTypeStr);

            EditorModel.EffectMarkupType = markType;
        }
        #endregion

        #region 自定义素材库
        /// <summary>
        /// Imports a picture into the custom library. The memory check can cancel before the dialog
        /// opens; otherwise the chosen file is copied into EditorModel.CustomImageFolder under a
        /// new name and placed on the canvas at once.
        /// </summary>
        public ICommand AddCustomImageCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (MemoryHelper.CheckOverMemory()) return;

                    var filters = new List<string> { "*.jpg", "*.png", "*.bmp" };
                    var openFileDialog = new System.Windows.Forms.OpenFileDialog
                    {
                        Title = "打开文件",
                        Filter = "图片文件|" + string.Join(";", filters.ToArray())
                    };
                    if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

                    var extension = Path.GetExtension(openFileDialog.FileName);

                    // Format N gives 32 hex digits without hyphens, so importing the same file
                    // twice produces two separate library entries; the original extension is kept.
                    var newFileName = Guid.NewGuid().ToString("N") + extension;
                    var targetPath = StringExtensions.PathCombine(EditorModel.CustomImageFolder, newFileName);

                    try
                    {
                        File.Copy(openFileDialog.FileName, targetPath, true);

                        // New images go to the front of the library and are then placed on the
                        // canvas straight away. A GUID name never starts with "/WelneVel", so
                        // AddChartleCommand treats it as a custom image.
                        EditorModel.CustomImages.Insert(0, newFileName);

                        AddChartleCommand.Execute(newFileName);
                    }
                    catch (Exception ex)
                    {
                        // A failed copy or placement is only logged and reported, with no message
                        // to the user. If the copy and Insert already succeeded, the new library
                        // entry remains.
                        Logger.Log.Error(ex.ToString());
                        AppCenter.TrackException(ex, "导入图片失败");
                    }
                });
            }
        }

        /// <summary>
        /// Removes a name from the custom library only when no effect in CutEffectList has a Tag
        /// whose string equals it. Only the CustomImages list is changed here.
        /// </summary>
        public ICommand DeleteCustomImageCommand
        {
            get
            {
                return new DelegateCommand<string>(imageName =>
                {
                    var hasUsed = EditorModel.CutEffectList.FirstOrDefault(c => c.Tag?.ToString() == imageName);
                    if (hasUsed != null)
                    {
                        // The info dialog appears only when no InfoWindow instance exists yet;
                        // either way the method returns without deleting.
                        if (!Singleton<InfoWindow>.HasInstance)
                        {
                            Singleton<InfoWindow>.Instance.InfoText = "该图片在时间轴使用中，无法从素材库中删除，\n如果需要删除此图片，请先从时间轴删除";
                            Singleton<InfoWindow>.Instance.Owner = Window.GetWindow(this);
                            Singleton<InfoWindow>.ShowDialog();
                        }

                        return;
                    }

                    // Removal happens only inside this branch. If a ConfirmWindow instance already
                    // exists, nothing is asked and nothing is removed; otherwise the user's answer
                    // decides.
                    if (!Singleton<ConfirmWindow>.HasInstance)
                    {
                        Singleton<ConfirmWindow>.Instance.ConfirmText = "确认删除吗？";
                        Singleton<ConfirmWindow>.Instance.Owner = Window.GetWindow(this);
                        if (!Singleton<ConfirmWindow>.ShowDialog()) return;

                        EditorModel.CustomImages.Remove(imageName);
                    }
                });
            }
        }
        #endregion

        #region 马赛克
        /// <summary>
        /// Adds a MosaicImageModel that uses the built-in mosaic image in a 220 × 50 box. Its
        /// EffectType is Chartlet, the same value the image stickers use.
        /// </summary>
        public ICommand AddMosaicCommand
        {
            get
            {
                return new DelegateCommand(() =>
                {
                    if (MemoryHelper.CheckOverMemory()) return;
                    var mosaicImgName = "/WelneVel.App;Component/Images/Edit/马赛克80.png";
                    var mosaicModel = new MosaicImageModel
                    {
                        EffectType = EffectType.Chartlet,
                        LeftInCanvas = RandomHelper.GetRandomInt(100, 400),
                        TopInCanvas = RandomHelper.GetRandomInt(100, 400),
                        Width = 220,
                        Height = 50,
                        Tag = mosaicImgName,
                        ImageFileUriString = mosaicImgName,
                        IsEnableShotNotify = true,
                        Title = "马赛克",
                    };

                    EditorModel.AddBaseTimeModel(mosaicModel, true);

                    EditorModel.AddEffect(mosaicModel);
                });
            }
        }
        #endregion

        /// <summary>
        /// Loads only the XAML; commands, the list view and DataContext are set up by the
        /// EditorModel overload.
        /// </summary>
        public EditorCutPage()
        {
            InitializeComponent();
        }

        public EditorCutPage(EditorModel editorModel)
            : this()
        {
            EditorModel = editorModel;

            //加入空间收集首页
            var lastLocalVideoList = new List<LocalVideo> { new LocalVideo { IsLast = true } };

            //视频收集面板数据变更事件
            LocalVideoListView = new CollectionViewSource { Source = EditorModel.LocalVideoList.Concat(lastLocalVideoList) }.View;

            AddNewCommand = new DelegateCommand(OnAddNewCommand);
            OpenLocalVideoCommand = new DelegateCommand(OnOpenLocalVideoCommand);
            DeleteLocalVideoCommand = new DelegateCommand<LocalVideo>(OnDeleteLocalVideoCommand);

            EditTypeConverteCommand = new DelegateCommand<string>(OnEditTypeConverteCommand);

            SwitchMarkTypeCommand = new DelegateCommand<string>(OnSwitchMarkTypeCommand);

            AddCharacterCommand = new DelegateCommand<object>(OnAddCharacterCommand);

            // With the page as its own DataContext, XAML bindings resolve to the properties above.
            // The CollectionChanged handler is attached on Loaded and detached on Unloaded, so the
            // model holds no reference to it while the page is out of the visual tree.
            DataContext = this;
            Loaded += (s, e) =>
            {
                EditorModel.LocalVideoList.CollectionChanged += LocalVideoList_CollectionChanged;
            };
            Unloaded += (s, e) =>
            {
                EditorModel.LocalVideoList.CollectionChanged -= LocalVideoList_CollectionChanged;
            };
        }

        /// <summary>
        /// The view's source is a lazy LINQ Concat that raises no change events of its own. Refresh
        /// re-enumerates it, so added or removed library items appear, still followed by the
        /// placeholder.
        /// </summary>
        private void LocalVideoList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            LocalVideoListView.Refresh();
        }

        #region 拖拽
        /// <summary>
        /// Floating copy of the dragged tile and the screen cursor position at drag start; both are
        /// set in Local_PreviewMouseMove and read by Local_QueryContinueDrag.
        /// </summary>
        VisualCopyAdorner _overlayElement;
        POINT _previewPoint;

        /// <summary>
        /// Matches the Win32 POINT layout that GetCursorPos fills: two 32-bit integers in screen
        /// pixels.
        /// </summary>
        public struct POINT
        {
            public Int32 X;
            public Int32 Y;
        }

        public static class Win32
        {
            [DllImport("user32.dll")]
            public static extern Boolean GetCursorPos(ref POINT point);
        }

        /// <summary>
        /// The attribute lets the bare catch also receive corrupted-state exceptions on .NET
        /// Framework. DoDragDrop blocks until the drop or cancel finishes, so the timeline is
        /// disabled and the overlay shown only for the length of one drag.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void Local_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed) return;
            try
            {
                IsAxisEnabled = false;

                var copyVideoRoot = sender as Grid;
                _overlayElement = new VisualCopyAdorner(copyVideoRoot, 0.8);
                var layer = AdornerLayer.GetAdornerLayer(this);
                layer.Add(_overlayElement);

                // Cursor position at drag start; later positions are measured from here.
                Win32.GetCursorPos(ref _previewPoint);

                var localVideo = copyVideoRoot.DataContext as LocalVideo;
                var dragObject = new DataObject(typeof(LocalVideo), localVideo);
                DragDrop.DoDragDrop(copyVideoRoot, dragObject, DragDropEffects.Copy);

                IsAxisEnabled = true;

                layer.Remove(_overlayElement);
            }
            catch
            {
                IsAxisEnabled = true;
            }
        }

        /// <summary>
        /// Runs repeatedly while the drag is in progress. It moves the overlay by the cursor's
        /// travel since the drag began, converting screen pixels to WPF units by dividing by the
        /// DPI and multiplying by 96; for example, 288 px at DpiX 144 gives 192.
        /// </summary>
        private void Local_QueryContinueDrag(object sender, QueryContinueDragEventArgs e)
        {
            POINT mousePoint = new POINT();
            Win32.GetCursorPos(ref mousePoint);
            _overlayElement.LeftOffset = (mousePoint.X - _previewPoint.X) / SystemTool.DpiX * 96;
            _overlayElement.TopOffset = (mousePoint.Y - _previewPoint.Y) / SystemTool.DpiY * 96;
        }

        /// <summary>
        /// Insertion-line state shared by Axis_DragOver, Axis_DragLeave and Axis_Drop. A non-null
        /// _layer means the line is on screen, and _insertTimePosition is the position the last
        /// DragOver computed, which Axis_Drop uses as the new clip's start.
        /// </summary>
        private LineAdorner _lineElement;
        private AdornerLayer _layer;
        private double _insertTimePosition;
        private void Axis_DragOver(object sender, DragEventArgs e)
        {
            // 阻止拖动系统文件进入此区域
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;

                return;
            }

            // Positions are measured against the ScrollViewer around the element under the cursor,
            // and its HorizontalOffset is added so the scrolled-out part of the timeline is
            // counted.
            var scrollViewer = (e.OriginalSource as DependencyObject)?.FindAnchestor<ScrollViewer>();

            // 时间轴控件不能重复启用添加装饰器, 如果重复启用，会出现新的时间轴覆盖前面一个时间轴
            if (_layer == null)
            {
                _lineElement = new LineAdorner(scrollViewer, -1.0);
                _layer = AdornerLayer.GetAdornerLayer(this);

                _layer.Add(_lineElement);
            }

            var postion = e.GetPosition(scrollViewer);
            var xOffset = postion.X + scrollViewer.HorizontalOffset;
            // 160 pixels of content equal one TimeUnit, scaled by 1000 into the units of
            // StartPosition and Duration. Example: xOffset 320 with TimeUnit 5 gives 320 / 160 × 5
            // × 1000 = 10000.
            var currentTime = xOffset / 160.0 * EditorModel.TimeUnit * 1000; // 1000倍

            // 查找鼠标落在那个视频元素上面
            var videoModel = EditorModel.CutVideoList.FirstOrDefault(c =>
                currentTime >= c.StartPosition && currentTime <= c.StartPosition + c.Duration);
            // The first clip whose range contains the cursor time, inclusive at both ends, is
            // used; at an exact boundary between two clips, the one earlier in CutVideoList wins.
            if (videoModel != null)
            {
                var middleOfSelectedVideoModel = videoModel.ElementWidth / 2.0;
                // A cursor past the clip's horizontal middle inserts after it, otherwise before
                // it. The line moves to that element edge scaled by GlobalConstantCU.WKScale, and
                // the stored time is the clip's end or start minus 0.1.
                if (xOffset >= videoModel.ElementStartPosition + middleOfSelectedVideoModel)
                {
                    _lineElement.LeftOffset = (videoModel.ElementStartPosition + videoModel.ElementWidth) *
                                              GlobalConstantCU.WKScale;
                    _insertTimePosition = videoModel.StartPosition + videoModel.AxisDuration - 0.1;
                }
                else
                {
                    _lineElement.LeftOffset = videoModel.ElementStartPosition * GlobalConstantCU.WKScale;
                    _insertTimePosition = videoModel.StartPosition - 0.1;
                }

                return;
            }

            // 计算鼠标落在最后元素后面
            _lineElement.LeftOffset = EditorModel.MaxVideoDuration / 1000.0 / EditorModel.TimeUnit * 160.0 *
                                      GlobalConstantCU.WKScale;
            // With no clip under the cursor, the line goes to the end of all video, converting
            // MaxVideoDuration back to pixels with the inverse of the formula above. The insert
            // time is MaxVideoDuration − 0.1 clamped at 0, so an empty timeline with
            // MaxVideoDuration 0 gives 0.
            _insertTimePosition = EditorModel.MaxVideoDuration - 0.1 < 0 ? 0 : EditorModel.MaxVideoDuration - 0.1;
        }

        /// <summary>
        /// Removing the line and clearing _layer makes the next DragOver create a fresh
        /// LineAdorner, and makes Axis_Drop return early.
        /// </summary>
        private void Axis_DragLeave(object sender, DragEventArgs e)
        {
            if (_layer != null)
            {
                _layer.Remove(_lineElement);
                _layer = null;
            }
        }

        /// <summary>
        /// Acts only after a DragOver has drawn the line, which it removes first. For LocalVideo
        /// data, it builds a clip that covers the whole source from offset 0 and places it at
        /// _insertTimePosition; any other data is ignored.
        /// </summary>
        private async void Axis_Drop(object sender, DragEventArgs e)
        {
            if (MemoryHelper.CheckOverMemory()) return;

            if (_layer == null || _lineElement == null) return;

            GlobalEvent.FireEvent("设置加载状态", "导入中...");

            try
            {
                _layer.Remove(_lineElement);
                _layer = null;

                var dataObject = e.Data;

                //本地视频资源拖放
                if (dataObject.GetDataPresent(typeof(LocalVideo)))
                {
                    var localVideo = dataObject.GetData(typeof(LocalVideo)) as LocalVideo;

                    var cutVideoModel = new CutVideoModel
                    {
                        FileName = localVideo.FileName,
                        Duration = localVideo.Duration,
                        OriginStartPosition = 0.0,
                        Width = localVideo.Width,
                        Height = localVideo.Height,
                        Rotate = localVideo.Rotate,
                        OriginDuration = localVideo.Duration,
                        StartPosition = _insertTimePosition,
                        TimeUnit = EditorModel.TimeUnit
                    };

                    EditorModel.AddBaseTimeModel(cutVideoModel, true);

                    // The clip is registered on the timeline before DragDropVideoAsync runs; when
                    // that returns false, it stays registered but is flagged IsDetached.
                    if (!(await EditorModel.DragDropVideoAsync(cutVideoModel)))
                    {
                        cutVideoModel.IsDetached = true;
                    }
                }
            }
            catch (Exception ex)
            {
                AppCenter.TrackException(ex, "拖动本地视频到时间轴异常");
                Logger.Log.Error(ex.ToString());
            }
            finally
            {
                // Clears the loading status set before the try, on success or failure; the
                // tracking call after the block runs in both cases.
                GlobalEvent.FireEvent<string>("设置加载状态", null);
            }

            BehaviorManager.Track("编辑-结束拖动本地视频");
        }

        #endregion

        /// <summary>
        /// 添加新录制的视频
        /// </summary>
        public void OnAddNewCommand()
        {
            // Pauses playback through the global event, minimizes the editor window and shows the
            // ToolWindow singleton. OpenToolCommand runs first only when that window already
            // existed.
            if (MemoryHelper.CheckOverMemory()) return;

            GlobalEvent.FireEvent("设置播放器状态", false);

            var window = Window.GetWindow(this);
            if (window != null) window.WindowState = WindowState.Minimized;

            if (Singleton<Tools.ToolWindow>.HasInstance)
            {
                Singleton<Tools.ToolWindow>.Instance.OpenToolCommand.Execute(null);
            }
            Singleton<Tools.ToolWindow>.Instance.Show();
        }

        public async void OnOpenLocalVideoCommand()
        {
            if (MemoryHelper.CheckOverMemory()) return;

            // Audio patterns for the dialog's second filter entry; the first entry lists video
            // types, with label and pattern separated by |.
            var filters = new List<string>
            {
                "*.mp3",
                "*.wma",
                "*.aac",
                "*.wav",
                "*.m4a",
                "*.ogg",
                "*.flac"
            };

            var openFileDialog = new System.Windows.Forms.OpenFileDialog
            {
                Title = "打开文件",
                Filter = "视频文件|*.rm;*.rmvb;*.flv;*.avi;*.mp4;*.mkv;*.wmv;*.mpg;*.asf;*.webm;*.mov;*.f4v;*.3gp" +
                         "|音频文件|" + string.Join(";", filters.ToArray())
            };
            if (openFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

            GlobalEvent.FireEvent("设置加载状态", "正在打开文件…");
            try
            {
                var extension = Path.GetExtension(openFileDialog.FileName);
                // Audio versus video is decided by VideoModelExtension.IsAudio on the path, not by
                // which filter entry the user chose.
                if (VideoModelExtension.IsAudio(openFileDialog.FileName))
                {
                    await EditorModel.ImportAudioAsync(openFileDialog.FileName);
                }
                else
                {
                    await EditorModel.ImportVideoAsync(openFileDialog.FileName);
                }
            }
            catch (Exception ex)
            {
                // Unlike Grid_Drop, a failed import here also shows an info dialog owned by this
                // page's window.
                Logger.Log.Error(ex.ToString());
                AppCenter.TrackException(ex, "导入文件失败");
                var infoWindow = Singleton<InfoWindow>.Instance;
                infoWindow.InfoText = "导入文件失败";
                infoWindow.OKText = "确定";
                infoWindow.Owner = Window.GetWindow(this);
                infoWindow.ShowDialog();
            }
            finally
            {
                GlobalEvent.FireEvent<string>("设置加载状态", null);
            }
        }

        /// <summary>
        /// Checks CutVideoList, then CutAudioList, then CutMusicList for a clip with the same
        /// FileName (ordinal, case-sensitive) and stops at the first match; a file in use is not
        /// deleted.
        /// </summary>
        public void OnDeleteLocalVideoCommand(LocalVideo localVideo)
        {
            var hasVideoUsed = EditorModel.CutVideoList.FirstOrDefault(c => string.Equals(c.FileName, localVideo.FileName)) != null;
            if (!hasVideoUsed)
            {
                hasVideoUsed = EditorModel.CutAudioList.FirstOrDefault(c => string.Equals(c.FileName, localVideo.FileName)) != null;
            }

            if (!hasVideoUsed)
            {
                hasVideoUsed = EditorModel.CutMusicList.FirstOrDefault(c => string.Equals(c.FileName, localVideo.FileName)) != null;
            }

            if (hasVideoUsed)
            {
                if (!Singleton<InfoWindow>.HasInstance)
                {
                    Singleton<InfoWindow>.Instance.InfoText = "该文件在时间轴使用中，无法从素材库中删除，\n如果需要删除此文件，请从时间轴删除";
                    Singleton<InfoWindow>.Instance.Owner = Window.GetWindow(this);
                    Singleton<InfoWindow>.ShowDialog();
                }

                return;
            }

            // Deletion runs only when no ConfirmWindow instance exists yet and the user confirms,
            // the same guard the custom image delete uses.
            if (!Singleton<ConfirmWindow>.HasInstance)
            {
                Singleton<ConfirmWindow>.Instance.ConfirmText = "确认删除吗？";
                Singleton<ConfirmWindow>.Instance.Owner = Window.GetWindow(this);
                if (!Singleton<ConfirmWindow>.ShowDialog()) return;

                EditorModel.DeleteLocalVideoAsync(localVideo);
            }
        }

        /// <summary>
        /// 允许拖动到此处打开视频文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Grid_Drop(object sender, DragEventArgs e)
        {
            if (MemoryHelper.CheckOverMemory()) return;

            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                GlobalEvent.FireEvent("设置加载状态", "正在打开文件…");
                try
                {
                    var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                    // Only the first dropped file is imported; any others are ignored.
                    var file = files.GetValue(0).ToString();

                    if (VideoModelExtension.IsAudio(file))
                    {
                        await EditorModel.ImportAudioAsync(file);
                    }
                    else
                    {
                        await EditorModel.ImportVideoAsync(file);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(ex.ToString());
                    AppCenter.TrackException(ex, "导入文件失败");
                }
                finally
                {
                    GlobalEvent.FireEvent<string>("设置加载状态", null);
                }
            }
        }

        /// <summary>
        /// 允许拖动文件到视频面板
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Grid_DragOver(object sender, DragEventArgs e)
        {
            // Accepts a file drop only when its first file is recognized as video or audio,
            // matching Grid_Drop, which also reads only the first file.
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                var file = files.GetValue(0).ToString();

                if (VideoModelExtension.IsVideo(file) || VideoModelExtension.IsAudio(file))
                {
                    e.Effects = DragDropEffects.Copy;
                }
                else
                {
                    e.Effects = DragDropEffects.None;
                }
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marking the event handled stops it from routing further, so the effect chosen here
            // is the one used.
            e.Handled = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the handler to a local before the null check means an unsubscribe between
            // the check and the call cannot null it.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
