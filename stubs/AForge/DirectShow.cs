// Stand-in for AForge.Video.DirectShow (DirectShow capture devices of AForge.NET), which needs Windows
// and a camera. Plain: no capture device is found here; a VideoCaptureDevice opened by moniker reports
// no capabilities and, when started, fails with VideoSourceError and finishes with DeviceLost.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public FilterInfo(string monikerString) { MonikerString = monikerString; Name = monikerString; }

        public string Name { get; }
        public string MonikerString { get; }
    }

    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
        public int AverageFrameRate { get; set; }
    }

    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus,
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0x0,
        Auto = 0x0001,
        Manual = 0x0002,
    }

    public class VideoCaptureDevice : IVideoSource
    {
        public VideoCaptureDevice(string deviceMoniker) { Source = deviceMoniker; }

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        public string Source { get; }
        public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => false;

        public void Start()
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("no capture device: " + Source));
            PlayingFinished?.Invoke(this, ReasonToFinishPlaying.DeviceLost);
        }

        public void SignalToStop()
        {
        }

        public void WaitForStop()
        {
        }
    }
}
