/*
 * A single instance holds the current slide show. The one-second timer and OpenPPTAndPlayAsync
 * both hand candidates to SetShow, which turns a stopped show into null and raises change events
 * only when the show actually changes. Commands reach the show only while it runs, and their
 * failures are logged rather than thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using PowerPoint;
using WelneVel.CommonUtils;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.App.Modules.PPT
{
    /// <summary>
    /// Follows the presentation slide show: one opened from the toolbar, or (while started) one the
    /// user runs outside, looked for every second. Commands go to the show while it runs.
    /// </summary>
    public class PPTMonitor : INotifyPropertyChanged
    {
        private const int SW_MAXIMIZE = 3;
        private const int SW_MINIMIZE = 6;

        /// <summary>
        /// Static so that Start and Stop share one timer; it is null while monitoring is off.
        /// </summary>
        private static Timer _timer;
        private SlideShow _show;

        public static PPTMonitor Instance { get; } = new PPTMonitor();

        private PPTMonitor() { }

        public bool HasFullScreen => _show?.IsRunning == true;

        /// <summary>
        /// Window handle of the running show, 0 without one.
        /// </summary>
        public static int CurrentHwnd => Instance.HasFullScreen ? Instance._show.Hwnd : 0;

        public static void Start()
        {
            if (_timer == null)
            {
                // The first tick comes at once, then one every 1000 ms on a thread-pool thread.
                // While the current show runs it is passed back unchanged, so a search happens
                // only when there is no running show.
                _timer = new Timer(_ => Instance.SetShow(Instance.HasFullScreen ? Instance._show : SlideShowHost.FindRunning()), null, 0, 1000);
            }
        }

        public static void Stop()
        {
            _timer?.Dispose();
            // Cleared so a later Start creates a new timer.
            _timer = null;
        }

        public static async Task OpenPPTAndPlayAsync(string path)
        {
            // Opening and starting the show runs on the thread pool, and SetShow then runs
            // wherever the await resumes.
            var show = await Task.Run(() => SlideShowHost.OpenAndPlay(path));
            Instance.SetShow(show);
        }

        public static void Exit() => Send(PPTCmd.ExitPlay);
        public static void Maximize() => Send(PPTCmd.Maximize);
        public static void Minimize() => Send(PPTCmd.Minimize);
        public static void TurnNext() => Send(PPTCmd.TurnNext);
        public static void TurnPrevious() => Send(PPTCmd.TurnPrevious);
        public static void TurnMouse() => Send(PPTCmd.TurnMouse);
        public static void TurnPen() => Send(PPTCmd.TurnPen);
        public static void TurnEraser() => Send(PPTCmd.TurnEraser);

        private static void Send(PPTCmd cmd)
        {
            var show = Instance._show;
            // Commands without a running show are dropped silently.
            if (show == null || !show.IsRunning)
            {
                return;
            }
            try
            {
                switch (cmd)
                {
                    case PPTCmd.TurnNext:
                        show.Next();
                        break;
                    case PPTCmd.TurnPrevious:
                        show.Previous();
                        break;
                    case PPTCmd.TurnMouse:
                        show.SetPointer(SlidePointer.Arrow);
                        break;
                    case PPTCmd.TurnPen:
                        show.SetPointer(SlidePointer.Pen);
                        break;
                    case PPTCmd.TurnEraser:
                        show.SetPointer(SlidePointer.Eraser);
                        break;
                    case PPTCmd.Maximize:
                        // Maximize and minimize act directly on the show's window through user32.
                        ShowWindow(new IntPtr(show.Hwnd), SW_MAXIMIZE);
                        break;
                    case PPTCmd.Minimize:
                        ShowWindow(new IntPtr(show.Hwnd), SW_MINIMIZE);
                        break;
                    case PPTCmd.ExitPlay:
                        show.Exit();
                        // Cleared with needActiveWindow false, so an exit ordered here brings no
                        // window back.
                        Instance.SetShow(null, false);
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors from the show are logged with the command name and swallowed.
                Log.Warning($"PPT {cmd}: {ex.Message}");
            }
        }

        /// <summary>
        /// The toolbar and the main window follow the show through "PPT开始放映" and "PPT退出放映".
        /// A show the app itself ends, or one that ends while the toolbar is open, brings no window
        /// back.
        /// </summary>
        private void SetShow(SlideShow show, bool needActiveWindow = true)
        {
            if (show?.IsRunning != true)
            {
                // Turning a stopped show into null lets the reference check below treat every
                // stopped state alike.
                show = null;
            }
            if (ReferenceEquals(_show, show))
            {
                // If the show is the same as before, there is no property change and no global
                // event, so the timer's ticks stay quiet.
                return;
            }
            _show = show;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasFullScreen)));
            // The exit event carries whether a window should be reactivated, which is false when
            // the show was ended here or while a ToolWindow instance exists.
            if (show != null)
                GlobalEvent.FireEvent("PPT开始放映");
            else
                GlobalEvent.FireEvent("PPT退出放映", needActiveWindow && !Singleton<Tools.ToolWindow>.HasInstance);
        }

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
