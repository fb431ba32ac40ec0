/*
 * Shows a PDF page as an image under an ink canvas and draws on it what a digital pen writes on
 * the matching printed sheet. Pen events from PenManager select the page and deliver point
 * batches. On a page switch the image is swapped and each page's strokes are parked in a
 * dictionary. Point batches are scaled from pen units to image pixels, turned into strokes through
 * BezierHelper, and mirrored as mouse moves. The handlers do their UI work through
 * Dispatcher.Invoke and use the scale factors computed in Loaded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Ink;
using System.IO;
using TELNERIO.Device.Pen;
using WelneVel.CommonUtils;
using Logger = WelneVel.CommonUtils.Logger;
using WelneVel.App.Controls;
using WelneVel.App.Common;

namespace WelneVel.App.Modules.PDF
{
    /// <summary>
    /// PDFWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PDFWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Pen page id that maps to page 1; page numbers are derived as pageId - _StartPage + 1, so
        /// a pageId one above this gives page 2.
        /// </summary>
        private ulong _StartPage = 841032960;
        private int _lastPage;
        /// <summary>
        /// True when the next pressured points must begin a new stroke rather than extend the last
        /// one; end markers, off-page points and empty batches set it, and any point with force
        /// clears it.
        /// </summary>
        private bool _isNewPoint = true;
        double _PDFWidth;
        double _PDFHeight;
        private double _ScaleX;
        private double _ScaleY;
        private int _CurrentPage;
        /// <summary>
        /// Strokes parked per page number while another page is shown; they are put back on the
        /// canvas when the pen returns to that page.
        /// </summary>
        private Dictionary<int, StrokeCollection> _strokeDic = new Dictionary<int, StrokeCollection>();
        private Cursor _penCursor;
        /// <summary>
        /// Ticks of the last move with the button pressed; Dc_MouseMove shows the hand cursor once
        /// more than one second (10,000,000 ticks) has passed since then.
        /// </summary>
        private long _lastWriteTicks = DateTime.Now.Ticks;

        public int CurrentPage { get { return _CurrentPage; } set { if (_CurrentPage == value) return; _CurrentPage = value; OnPropertyChanged("CurrentPage"); } }

        private string _MaskText;
        public string MaskText { get { return _MaskText; } set { if (string.Equals(_MaskText, value)) return; _MaskText = value; OnPropertyChanged("MaskText"); } }

        public PDFWindow()
        {
            InitializeComponent();
            // Both start at 1, so the first page switch saves the canvas strokes under page 1.
            _lastPage = CurrentPage = 1;
            DataContext = this;
            this.Loaded += PDFWindow_Loaded;
            Closed += PDFWindow_Closed;
            TELNERIO.Device.Pen.PenManager.Instance.NewPenPoints += Instance_NewPenPoints;
            TELNERIO.Device.Pen.PenManager.Instance.PageSwitched += Instance_PageSwitched;
        }

        private async void PDFWindow_Loaded(object sender, RoutedEventArgs e)
        {
            _penCursor = ColorCursorsHelper.CreateCursor(new SolidColorBrush(Colors.Red));
            dc.UseCustomCursor = true;
            dc.Cursor = _penCursor;
            dc.DefaultDrawingAttributes.Color = System.Windows.Media.Colors.Red;
            var pdfBmf = PDFService.Default[1] as BitmapFrame;
            pageImage.Source = pdfBmf;

            // Pen-space extent of the page, computed from the page size in points (pixels * 72 /
            // DPI); it is used only as the divisor for the scale factors below.
            int realW = (int)((pdfBmf.Width * 72.0 / pdfBmf.DpiX) / 2.8346 / 2.371 * 64 * 0.64);
            int realH = (int)((pdfBmf.Height * 72.0 / pdfBmf.DpiY) / 2.8346 / 2.371 * 64 * 0.64);
                       
            this._PDFWidth = pdfBmf.Width;
            this._PDFHeight = pdfBmf.Height;
            Logger.Log.Info("PDFHeight:" + _PDFHeight.ToString());
            // Multiplying a pen coordinate by these gives an image pixel: for a 1000-pixel-wide
            // image and a realW of 500, ScaleX is 2 and pen X 100 lands at pixel 200.
            this._ScaleX = (double)pdfBmf.Width / realW;
            this._ScaleY = (double)pdfBmf.Height / realH;

            GlobalEvent.FireEvent("PDF全屏");
            GlobalEvent.On("PDF切换橡皮擦", OnTurnErase);
            GlobalEvent.On("PDF切换鼠标", OnTurnPen);

            // Attached here rather than in the constructor; from then on the pen subscriptions
            // follow the window's visibility.
            IsVisibleChanged += new DependencyPropertyChangedEventHandler(PDFWindow_IsVisibleChanged);
            App.SetHwnd(new WindowInteropHelper(this).Handle.ToInt32());
            // Yields for 10 ms before asking for the guide; while a PDFGuidWindow exists, both pen
            // handlers ignore all input.
            await Task.Delay(10);
            PDFService.Default.ShowGuidIfNeed("ShowPDFGuid");
        }

        private void PDFWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // NewValue is a boxed bool. When the window becomes visible, the handle is recorded
            // and the pen handlers are attached; when it is hidden, they are detached, so a hidden
            // window draws nothing.
            if (bool.Parse(e.NewValue.ToString()))
            {
                App.SetHwnd(new WindowInteropHelper(this).Handle.ToInt32());
                TELNERIO.Device.Pen.PenManager.Instance.NewPenPoints += Instance_NewPenPoints;
                TELNERIO.Device.Pen.PenManager.Instance.PageSwitched += Instance_PageSwitched;
            }
            else
            {
                TELNERIO.Device.Pen.PenManager.Instance.NewPenPoints -= Instance_NewPenPoints;
                TELNERIO.Device.Pen.PenManager.Instance.PageSwitched -= Instance_PageSwitched;
            }
        }

        private void PDFWindow_Closed(object sender, EventArgs e)
        {
            TELNERIO.Device.Pen.PenManager.Instance.NewPenPoints -= Instance_NewPenPoints;
            TELNERIO.Device.Pen.PenManager.Instance.PageSwitched -= Instance_PageSwitched;
            // Removes the handlers that Loaded registered.
            GlobalEvent.Un("PDF切换鼠标", this);
            GlobalEvent.Un("PDF切换橡皮擦", this);
        }

        private void OnTurnErase()
        {
            // With editing mode EraseByPoint the canvas erases instead of inking; the next pen write
            // switches back to ink.
            dc.Cursor = new Cursor(App.GetResourceStream(new Uri("../../Images/PDF/eraser.cur", UriKind.RelativeOrAbsolute)).Stream);
            dc.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }

        private void OnTurnPen()
        {
            // Restores ink mode with the red pen cursor; DoExamPoints calls this whenever pen
            // input arrives while the canvas is in another mode.
            dc.Cursor = _penCursor;
            dc.EditingMode = InkCanvasEditingMode.Ink;
            dc.DefaultDrawingAttributes.Color = System.Windows.Media.Colors.Red;

        }

        private void Instance_PageSwitched(string strPenSerial, ulong pageId)
        {
            if (Singleton<PDFGuidWindow>.HasInstance)
                return;

            // page is unsigned, so a pageId below _StartPage - 1 wraps to a huge value and fails
            // the > 20 test; values from 0 to 20 pass, and a pageId equal to _StartPage gives 1.
            var page = pageId - _StartPage + 1;
            if (page > 20 || page < 0)
                return;
            CurrentPage = (int)(page);
            // Runs synchronously on the UI thread, so _lastPage only advances after the strokes
            // have been swapped.
            Dispatcher.Invoke(() =>
            {
                // Saves the canvas strokes under the page being left, replacing any earlier copy,
                // and clears the canvas before the new page's strokes are loaded.
                if (_strokeDic.ContainsKey(_lastPage))
                {
                    _strokeDic[_lastPage].Clear();
                    _strokeDic[_lastPage].Add(dc.Strokes);
                    dc.Strokes.Clear();
                }
                else
                {
                    var sc = new StrokeCollection(dc.Strokes);
                    _strokeDic.Add(_lastPage, sc);
                    dc.Strokes.Clear();
                }
                if (_strokeDic.ContainsKey(CurrentPage))
                {
                    dc.Strokes.Add(_strokeDic[CurrentPage]);
                }
                pageImage.Source = PDFService.Default[CurrentPage];
            });
            _lastPage = CurrentPage;
        }

        private void Instance_NewPenPoints(List<PenPointModel> pointList)
        {
            if (Singleton<PDFGuidWindow>.HasInstance)
                return;
            // Only the first point decides the page, the branch taken and whether the batch is
            // used at all.
            var firstPoint = pointList.FirstOrDefault();

            var pageId = firstPoint.PageId;
            // A point with no page id is dropped unless it is an end marker, which must still
            // reach DoExamPoints so the stroke is closed.
            if (pageId <= 0 && !firstPoint.IsEnd)
                return;

            // Batches with NoteId 250, and end markers, are drawn; pressured points from any other
            // note raise a warning instead.
            if (firstPoint.NoteId == 250 || firstPoint.IsEnd)
            {
                var page = (int)(pageId - _StartPage + 1);
                // Pages outside 1 to 20 are dropped, except for end markers, which go on so the
                // stroke is closed.
                if (page <= 0 || page >= 21)
                {
                    if (!firstPoint.IsEnd)
                        return;
                }
                // Writing on another sheet first switches the shown page and then draws.
                if (page != CurrentPage)
                {
                    Instance_PageSwitched(null, pageId);
                }
                DoExamPoints(pointList);
            }
            else
            {
                // The warning is skipped while an InfoWindow is open, and it is shown at most once
                // every 3 seconds (30,000,000 ticks).
                if (!Singleton<InfoWindow>.HasInstance)
                {
                    if (firstPoint.Force > 0)
                    {
                        if (DateTime.Now.Ticks - _showErrorTicks > 30000000)
                        {
                            _showErrorTicks = DateTime.Now.Ticks;
                            Dispatcher.Invoke(() =>
                            {
                                MessageNotifier.Error("请在打印出来的对应的纸质试卷上书写");
                            });
                        }
                    }
                }
            }
        }

        private long _showErrorTicks = DateTime.Now.Ticks;
        private void DoExamPoints(List<PenPointModel> pointList)
        {
            StylusPointCollection spc = new StylusPointCollection();            

            // Captured before the loop because this batch's choice between a new and a continued
            // stroke depends on the state left by the previous batch, while the loop sets the
            // state for the next one.
            var isPreviouseNewPoint = _isNewPoint;
            Dispatcher.Invoke(() =>
            {
                // Pen input brings the window to the front and forces ink mode.
                if (!IsActive)
                    Activate();

                if (dc.EditingMode != InkCanvasEditingMode.Ink)
                {
                    OnTurnPen();
                }

                var currentConfig = PenManager.Instance.CurrentPen.CurrentConfig;


                foreach (var point in pointList)
                {
                    // End markers only close the stroke; they add no point.
                    if (point.IsEnd)
                    {
                        _isNewPoint = true;
                        continue;
                    }
                    if (point.Force > 0)//有压感才是有效的点
                    {
                        _isNewPoint = false;
                    }

                    // x and y are image pixels; the stylus point uses them directly, while the
                    // mouse position subtracts the scroll offsets.
                    double x = point.X * _ScaleX;
                    double y = point.Y * _ScaleY;
                    // Horizontal margin when the page is narrower than the screen, for example
                    // (1920 - 1000) / 2 = 460. It shifts the mouse position onto the centred page
                    // and is 0 for wider pages.
                    var space = (SystemParameters.PrimaryScreenWidth - _PDFWidth) / 2.0;
                    space = space > 0 ? space : 0;
                    // Scrolls 50 pixels per point towards any point that falls outside the screen,
                    // so the view follows the pen in steps.
                    if (x - scrollViewer.HorizontalOffset > SystemParameters.PrimaryScreenWidth)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset + 50);
                    }
                    else if (x - scrollViewer.HorizontalOffset < 0)
                    {
                        scrollViewer.ScrollToHorizontalOffset(scrollViewer.HorizontalOffset - 50);
                    }
                    if (y - scrollViewer.VerticalOffset > SystemParameters.PrimaryScreenHeight)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + 50);
                    }
                    else if (y - scrollViewer.VerticalOffset < 0)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - 50);
                    }

                    // Points with a negative coordinate are not drawn and end the current stroke.
                    if (x >= 0 && y >= 0)
                    {
                        var sp = new System.Windows.Point();
                        sp.X = x + space - scrollViewer.HorizontalOffset;
                        sp.Y = y - scrollViewer.VerticalOffset;

                        if (point.Force > 0)//有压感才是有效的点
                        {
                            spc.Add(new StylusPoint(x, y) { PressureFactor = (float)point.Force });
                        }

                        // Every on-page point moves the mouse, with or without pressure, so pen
                        // movement without pressure shows as a cursor trail only.
                        TELNERIO.Device.Pen.MouseHelper.MouseMove(sp.X, sp.Y);

                    }
                    else
                    {
                        _isNewPoint = true;
                    }
                }


                // With no pressured point the batch adds nothing, and the next batch starts a new
                // stroke.
                if (spc.Count == 0 || dc.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    _isNewPoint = true;
                    return;
                }

                // A new stroke starts if the previous batch ended one; otherwise the points extend
                // the last stroke.
                if (isPreviouseNewPoint)
                {
                    BezierHelper.AddNewStroke(spc, dc);
                }
                else
                {
                    BezierHelper.AddContinueStroke(spc, dc);
                }
            });
        }

        #region 将笔记屏的轨迹点 显示为鼠标滑动的轨迹

        //设置鼠标光标 为红色的画笔
        private void _SetPenColorCursor()
        {
            dc.Cursor = _penCursor;
            _lastWriteTicks = DateTime.Now.Ticks;
        }
        private Task _setCursorTask;
        private int _resetMS;

        /// <summary>
        /// 当鼠标移动到 笔迹画布上时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dc_MouseMove(object sender, MouseEventArgs e)
        {
            // Only in ink mode: a pressed button keeps the pen cursor and stamps _lastWriteTicks,
            // and after a second without that the hand cursor is shown.
            if (dc.EditingMode == InkCanvasEditingMode.Ink)
            {
                //如果鼠标按住，说明在书写
                if (e.LeftButton == MouseButtonState.Pressed)
                {
                    _SetPenColorCursor();
                }

                if (DateTime.Now.Ticks - _lastWriteTicks > 10000000)
                {
                    dc.Cursor = Cursors.Hand;
                }

                // Each move resets the countdown to 300 ms. A single background task counts it
                // down in 100 ms steps, waking early if it reaches 0, and then hides the cursor on
                // the UI thread. The cursor therefore vanishes about 300 ms after the last move.
                _resetMS = 300;
                if (_setCursorTask == null || _setCursorTask.IsCompleted)
                {
                    _setCursorTask = Task.Run(() =>
                    {
                        while (_resetMS > 0)
                        {
                            _resetMS -= 100;
                            SpinWait.SpinUntil(() => _resetMS <= 0, 100);
                        }
                        Dispatcher.Invoke(() =>
                        {
                            dc.Cursor = Cursors.None;
                        });
                    });
                }
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised by the CurrentPage and MaskText setters only when the value changes.
        /// </summary>
        public virtual void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
