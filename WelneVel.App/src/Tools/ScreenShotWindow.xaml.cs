/*
 * Captures the whole virtual screen into a bitmap once and shows it behind a canvas where a mouse
 * drag defines a rectangle, kept in a ScreenShotModel bound as DataContext. The mouse handlers
 * rewrite ShotLeft, ShotTop, ShotWidth and ShotHeight on each move, and the model's setters clamp
 * the size and raise change notifications for the selection overlay. _start marks a drag in
 * progress, and _finished tells the Closed handler whether the selection was completed or
 * abandoned.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using WelneVel.App.Common;
using WelneVel.CommonUtils;

namespace WelneVel.App.Tools
{
    public class ScreenShotModel : ObservableObject
    {
        public int MINHEIGHT = 64;
        public int MINWIDTH = 64;

        private Double _shotTop;
        private Double _shotLeft;
        private Double _shotHeight;
        private Double _shotWidth;
        private System.Drawing.Bitmap _currentBitmap;

        public Double ShotTop
        {
            get
            {
                return _shotTop;
            }
            set
            {
                if (value != _shotTop)
                {
                    _shotTop = value;
                    Notify("ShotTop");
                }
            }
        }

        public Double ShotLeft
        {
            get
            {
                return _shotLeft;
            }
            set
            {
                if (value != _shotLeft)
                {
                    _shotLeft = value;
                    Notify("ShotLeft");
                }

            }
        }

        public Double ShotHeight
        {
            get
            {
                return _shotHeight;
            }
            set
            {
                if (value != _shotHeight)
                {
                    // Clamping happens after the comparison with the stored value, so the 0
                    // assigned on mouse down is stored as MINHEIGHT (64 by default); ShotWidth
                    // follows the same rule with MINWIDTH.
                    _shotHeight = Math.Max(MINHEIGHT, value);
                    Notify("ShotHeight");
                }
            }
        }

        public Double ShotWidth
        {
            get
            {
                return _shotWidth;
            }
            set
            {
                if (value != _shotWidth)
                {
                    _shotWidth = Math.Max(MINWIDTH, value);
                    Notify("ShotWidth");
                }
            }
        }
        /// <summary>
        /// Raises no change notification; the window disposes this bitmap when it closes.
        /// </summary>
        public System.Drawing.Bitmap CurrentBitmap
        {
            get
            {
                return _currentBitmap;
            }
            set
            {
                _currentBitmap = value;
            }
        }
    }

    /// <summary>
    /// Full-screen picker over a still image of the virtual screen. Dragging selects a rectangle
    /// (window units, at least MINWIDTH × MINHEIGHT); releasing the mouse raises Shoted and the
    /// "屏幕区域选择完成" event (left, top, width, height) and closes. Esc or the right button fires
    /// "屏幕区域选择放弃" and closes.
    /// </summary>
    public partial class ScreenShotWindow : Window
    {
        private readonly ScreenShotModel _model = new ScreenShotModel();
        private System.Windows.Point? _start;
        private bool _finished;

        public event Action<ScreenShotModel> Shoted;

        public ScreenShotWindow()
        {
            InitializeComponent();
            // VirtualScreen spans all monitors in device pixels, and its Left or Top is negative
            // when a monitor lies left of or above the primary one; CopyFromScreen copies from
            // that origin into the bitmap at (0,0).
            var screen = System.Windows.Forms.SystemInformation.VirtualScreen;
            var bitmap = new Bitmap(screen.Width, screen.Height, PixelFormat.Format32bppArgb);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.CopyFromScreen(screen.Left, screen.Top, 0, 0, bitmap.Size);
            }
            _model.CurrentBitmap = bitmap;
            imgBackground.Source = Screenshot.ToBitmapSource(bitmap, false);

            // These WPF values are in device-independent units, so canvas coordinates are in those
            // units and are not scaled to bitmap pixels here.
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
            DataContext = _model;
            Closed += ScreenShotWindow_Closed;
        }

        private void Canvas_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _start = e.GetPosition(canvas);
            _model.ShotLeft = _start.Value.X;
            _model.ShotTop = _start.Value.Y;
            _model.ShotWidth = 0;
            _model.ShotHeight = 0;
            selection.Visibility = Visibility.Visible;
            // Capture keeps MouseMove and MouseLeftButtonUp arriving at the canvas even when the
            // pointer leaves it.
            canvas.CaptureMouse();
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e)
        {
            if (_start == null)
            {
                return;
            }
            var p = e.GetPosition(canvas);
            // The minimum corner and absolute differences let the drag go in any direction: start
            // (100,100) and pointer (40,130) give left 40, top 100, width 60 and height 30, each
            // raised to 64 by the model.
            _model.ShotLeft = Math.Min(p.X, _start.Value.X);
            _model.ShotTop = Math.Min(p.Y, _start.Value.Y);
            _model.ShotWidth = Math.Abs(p.X - _start.Value.X);
            _model.ShotHeight = Math.Abs(p.Y - _start.Value.Y);
        }

        private void Canvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (_start == null)
            {
                return;
            }
            // Cleared before releasing capture, so any MouseMove raised during the release returns
            // early.
            _start = null;
            canvas.ReleaseMouseCapture();
            // Set before Close so ScreenShotWindow_Closed skips the abandon event; Shoted handlers
            // run before Close and still see the bitmap undisposed.
            _finished = true;
            Shoted?.Invoke(_model);
            GlobalEvent.FireEvent("屏幕区域选择完成", _model.ShotLeft, _model.ShotTop, _model.ShotWidth, _model.ShotHeight);
            Close();
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Window_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            Close();
        }

        private void ScreenShotWindow_Closed(object sender, EventArgs e)
        {
            if (!_finished)
            {
                GlobalEvent.FireEvent("屏幕区域选择放弃");
            }
            // A handler of Shoted may have taken (and disposed) the bitmap.
            _model.CurrentBitmap?.Dispose();
            _model.CurrentBitmap = null;
        }
    }
}
