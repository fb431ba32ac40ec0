using System;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using WelneVel.CommonUtils;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Kind of media a VideoDisplayer shows.
    /// </summary>
    public enum MediaType
    {
        Video,
    }

    /// <summary>
    /// Plays a video file on the board.
    /// </summary>
    public class VideoDisplayer : MediaDisplayer
    {
        public VideoDisplayer(MediaType type, Uri source) : base(source)
        {
            var panel = new DockPanel { Background = Brushes.Black };
            var bar = NewButtonBar();
            DockPanel.SetDock(bar, Dock.Bottom);
            panel.Children.Add(bar);
            panel.Children.Add(Media);
            Content = panel;
        }

        /// <summary>
        /// Reads the video's pixel size (waiting up to 5 s for the file to open) and works out the
        /// item sizes: the shown size is the video fitted into two thirds of the view, the least a
        /// fifth of it, the most the video fitted into the whole view. The rotation is not read
        /// (WPF does not expose it) and is 0. A file that does not open throws.
        /// </summary>
        public static void GetVideoInfo(string path, out int? width, out int? height, out int rotationAngle,
            out double minWidth, out double minHeight, out double maxWidth, out double maxHeight)
        {
            var player = new MediaPlayer();
            var frame = new DispatcherFrame();
            bool failed = false;
            player.MediaOpened += (s, e) => frame.Continue = false;
            player.MediaFailed += (s, e) => { failed = true; frame.Continue = false; };
            var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(5) };
            timer.Tick += (s, e) => { failed = true; frame.Continue = false; };
            timer.Start();
            player.Open(new Uri(path, UriKind.RelativeOrAbsolute));
            Dispatcher.PushFrame(frame);
            timer.Stop();
            double w = player.NaturalVideoWidth, h = player.NaturalVideoHeight;
            player.Close();
            if (failed || w <= 0 || h <= 0)
            {
                throw new InvalidOperationException("无法读取视频信息：" + path);
            }
            rotationAngle = 0;
            double fit = Math.Min(GlobalConstantCU.ViewboxWidth / w, GlobalConstantCU.ViewboxHeight / h);
            width = (int)(w * fit * 2 / 3);
            height = (int)(h * fit * 2 / 3);
            maxWidth = w * fit;
            maxHeight = h * fit;
            minWidth = maxWidth / 5;
            minHeight = maxHeight / 5;
        }
    }
}
