/*
 * Lets a borderless window be resized from edge and corner thumbs, and optionally keeps the
 * taskbar visible when the window is maximized. Pressing a thumb maps its Tag to a direction and
 * sends the window a system size command, so the operating system runs the drag itself. When
 * IsMaximizedShowTaskbar is true, a message hook on the host window rewrites the maximize position
 * and size to the current monitor's work area. The hook is added on Loaded or when the property
 * turns true, and removed on Unloaded or when it turns false.
 */
using System;
using WelneVel.CommonUtils;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace WelneVel.App.Controls
{
    /// <summary>
    /// ResizeWindowControl.xaml 的交互逻辑
    /// </summary>
    public partial class ResizeWindowControl : UserControl
    {
        /// <summary>
        /// When true, maximizing the host window fills only the monitor's work area rather than the
        /// whole screen; defaults to false.
        /// </summary>
        public bool IsMaximizedShowTaskbar
        {
            get { return (bool)GetValue(IsMaximizedShowTaskbarProperty); }
            set { SetValue(IsMaximizedShowTaskbarProperty, value); }
        }
        public static readonly DependencyProperty IsMaximizedShowTaskbarProperty =
        DependencyProperty.Register("IsMaximizedShowTaskbar", typeof(bool), typeof(ResizeWindowControl), new PropertyMetadata(false, OnIsMaximizedShowTaskbarChanged));

        /// <summary>
        /// Attaches or detaches the message hook when the property changes, but only once the
        /// control sits inside a window.
        /// </summary>
        private static void OnIsMaximizedShowTaskbarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var resizeWindowControl = (ResizeWindowControl)d;
            if (Window.GetWindow(resizeWindowControl) == null) return;
            if (e.NewValue == null) return;
            // Removing before adding keeps repeated true assignments from registering the hook
            // more than once.
            if ((bool)e.NewValue)
            {
                resizeWindowControl._RemoveHook();
                resizeWindowControl._AddHook();
            }
            else
            {
                resizeWindowControl._RemoveHook();
            }
        }

        /// <summary>
        /// One delegate instance is kept so that RemoveHook gets the same object AddHook registered
        /// and can match it.
        /// </summary>
        HwndSourceHook _sourceHook = WindowProc;
        /// <summary>
        /// Holds the control's Width and Height as they were when a thumb was pressed.
        /// </summary>
        private Size _beforeDragSize;

        public ResizeWindowControl()
        {
            InitializeComponent();

            Loaded += ResizeWindowControl_Loaded;
            Unloaded += ResizeWindowControl_Unloaded;
        }

        private void ResizeWindowControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) == null) return;
            // Detaches on unload so the window no longer gets the maximize override.
            _RemoveHook();
        }

        private void ResizeWindowControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (Window.GetWindow(this) == null) return;
            if (!IsMaximizedShowTaskbar) return;
            // Attaches on load only when the option is on; otherwise the window keeps the default
            // maximize behaviour.
            _AddHook();
        }

        private void _AddHook()
        {
            // The handle is zero until the window's native handle exists, and in that case no hook
            // is changed.
            var hwnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).AddHook(_sourceHook);
            }
        }
        private void _RemoveHook()
        {
            var hwnd = new WindowInteropHelper(Window.GetWindow(this)).Handle;
            if (hwnd != IntPtr.Zero)
            {
                HwndSource.FromHwnd(hwnd).RemoveHook(_sourceHook);
            }
        }

        [DllImport("User32")]
        internal static extern IntPtr MonitorFromWindow(IntPtr handle, int flags);


        [DllImport("user32")]
        internal static extern bool GetMonitorInfo(IntPtr hMonitor, MONITORINFO lpmi);

        /// <summary>
        /// Hook for the host window's messages; it reacts only to WM_GETMINMAXINFO and ignores all
        /// other messages.
        /// </summary>
        private static IntPtr WindowProc(
       IntPtr hwnd,
       int msg,
       IntPtr wParam,
       IntPtr lParam,
       ref bool handled)
        {
                switch (msg)
                {
                    case 0x0024: /* WM_GETMINMAXINFO */
                        WmGetMinMaxInfo(hwnd, lParam);
                        break;
                }
            
            // handled is never set, so the message still gets its remaining processing after this
            // hook.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads the MINMAXINFO that lParam points to, puts the nearest monitor's work area into
        /// its maximize fields, and writes it back.
        /// </summary>
        private static void WmGetMinMaxInfo(IntPtr hwnd, IntPtr lParam)
        {
            MINMAXINFO mmi = (MINMAXINFO)Marshal.PtrToStructure(lParam, typeof(MINMAXINFO));
            // ## Get the target monitor
            const int MONITOR_DEFAULTTONEAREST = 0x00000002;
            IntPtr monitor = MonitorFromWindow(hwnd, MONITOR_DEFAULTTONEAREST);
            if (monitor != IntPtr.Zero)
            {
                MONITORINFO monitorInfo = new MONITORINFO();
                GetMonitorInfo(monitor, monitorInfo);
                RECT rcWorkArea = monitorInfo.rcWork;
                RECT rcMonitorArea = monitorInfo.rcMonitor;
                // The position is the work area's offset from the monitor's own corner, and the
                // size is the work area's extent. For a monitor spanning 0,0 to 1920,1080 with a
                // 40-pixel taskbar at the bottom, the work area gives position 0,0 and size 1920
                // by 1040.
                mmi.ptMaxPosition.x = Math.Abs(rcWorkArea.left - rcMonitorArea.left);
                mmi.ptMaxPosition.y = Math.Abs(rcWorkArea.top - rcMonitorArea.top);
                mmi.ptMaxSize.x = Math.Abs(rcWorkArea.right - rcWorkArea.left);
                mmi.ptMaxSize.y = Math.Abs(rcWorkArea.bottom - rcWorkArea.top);
            }
            // The structure is written back even when no monitor was found, so lParam then keeps
            // its incoming values.
            Marshal.StructureToPtr(mmi, lParam, true);
        }
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        #region 拖拽窗体边触发缩放窗体的方法

        /// <summary>
        /// 缩放窗口
        /// </summary>
        /// <param name="direction"></param>
        private void ResizeWindow(ResizeDirection direction)
        {
            // Adds the direction to the SC_SIZE base; Left (1) gives 61441 and BottomRight (8)
            // gives 61448. The window then resizes from that edge or corner while the mouse is
            // held.
            SendMessage(new WindowInteropHelper(Window.GetWindow(this)).Handle, (uint)0x0112/*WM_SYSCOMMAND*/, (IntPtr)(61440 + (int)direction)/*SC_SIZE*/, IntPtr.Zero);
        }

        /// <summary>
        /// 缩放窗口方向
        /// </summary>
        private enum ResizeDirection
        {
            /// <summary>
            /// 左
            /// </summary>
            Left = 1,
            /// <summary>
            /// 右
            /// </summary>
            Right = 2,
            /// <summary>
            /// 上
            /// </summary>
            Top = 3,
            /// <summary>
            /// 左上角
            /// </summary>
            TopLeft = 4,
            /// <summary>
            /// 右上角
            /// </summary>
            TopRight = 5,
            /// <summary>
            /// 下
            /// </summary>
            Bottom = 6,
            /// <summary>
            /// 左下角
            /// </summary>
            BottomLeft = 7,
            /// <summary>
            /// 右下角
            /// </summary>
            BottomRight = 8,
        }




        #endregion

        /// <summary>
        /// Handles a press on any resize thumb, choosing the edge or corner from the thumb's Tag.
        /// </summary>
        private void ResizeThumb_PreviewMouseDown(object sender, MouseEventArgs e)
        {
            _beforeDragSize.Width = this.Width;
            _beforeDragSize.Height = this.Height;
            // Tag text such as "LeftTop" maps to TopLeft; a Tag not listed falls to default and
            // starts no resize.
            string tag = (sender as Thumb).Tag.ToString();
            switch (tag)
            {
                case "Left":
                    ResizeWindow(ResizeDirection.Left);
                    break;
                case "Top":
                    ResizeWindow(ResizeDirection.Top);
                    break;
                case "Right":
                    ResizeWindow(ResizeDirection.Right);
                    break;
                case "Bottom":
                    ResizeWindow(ResizeDirection.Bottom);
                    break;
                case "LeftTop":
                    ResizeWindow(ResizeDirection.TopLeft);
                    break;
                case "RightTop":
                    ResizeWindow(ResizeDirection.TopRight);
                    break;
                case "LeftBottom":
                    ResizeWindow(ResizeDirection.BottomLeft);
                    break;
                case "RightBottom":
                    ResizeWindow(ResizeDirection.BottomRight);
                    break;
                default:
                    break;
            }
        }
    }
}
