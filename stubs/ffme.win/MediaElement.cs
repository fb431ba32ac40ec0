// Stand-in for Unosquare.FFME.MediaElement (the FFmpeg-backed WPF media element), which needs the FFmpeg
// libraries. A plain element that decodes nothing: it keeps the source (bindable), position and speed its
// caller sets, and moves its MediaState on Play/Pause/Stop/Close; no frame is drawn and no media event is
// raised.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Unosquare.FFME.Events;
using Unosquare.FFME.Shared;

namespace Unosquare.FFME
{
    public class MediaElement : Control, IDisposable
    {
        public static string FFmpegDirectory { get; set; }
        public static int FFmpegLoadModeFlags { get; set; } = FFmpegLoadMode.FullFeatures;
        public static bool EnableWpfMultiThreadedVideo { get; set; }

        public event EventHandler<MediaOpenedRoutedEventArgs> MediaOpened;
        public event RoutedEventHandler MediaEnded;
        public event EventHandler AudioDeviceStopped;

        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register(
            nameof(Source), typeof(Uri), typeof(MediaElement),
            new PropertyMetadata(null, (d, e) => ((MediaElement)d).MediaState = MediaState.Close));

        public Uri Source
        {
            get => (Uri)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }
        public TimeSpan Position { get; set; }
        public double SpeedRatio { get; set; } = 1;
        public MediaState MediaState { get; private set; } = MediaState.Close;
        /// <summary>
        /// Fixed to false and 0 here, where FFME reports these values from the opened media.
        /// </summary>
        public bool HasVideo => false;
        public int NaturalVideoWidth => 0;
        public int NaturalVideoHeight => 0;

        public Task<bool> Play() => SetState(MediaState.Play);
        public Task<bool> Pause() => SetState(MediaState.Pause);
        public Task<bool> Stop() => SetState(MediaState.Stop);
        public Task<bool> Close() => SetState(MediaState.Close);
        public Task<bool> ChangeMedia() => Task.FromResult(Source != null);

        private Task<bool> SetState(MediaState state)
        {
            MediaState = Source == null ? MediaState.Close : state;
            return Task.FromResult(MediaState == state);
        }

        public void Dispose() => MediaState = MediaState.Close;
    }
}

namespace Unosquare.FFME.Events
{
    public class MediaOpenedRoutedEventArgs : RoutedEventArgs
    {
    }
}

namespace Unosquare.FFME.Shared
{
    public static class FFmpegLoadMode
    {
        public const int FullFeatures = -1;
    }
}

namespace Unosquare.FFME.Platform
{
    public class GuiContext
    {
        public static GuiContext Current { get; } = new GuiContext();
        public bool IsInDebugMode => System.Diagnostics.Debugger.IsAttached;
    }
}
