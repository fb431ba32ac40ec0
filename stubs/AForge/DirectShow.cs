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
        public Size FrameSize { get; }
    }

    public enum CameraControlProperty
    {
    }

    public enum CameraControlFlags
    {
    }

    public class VideoCaptureDevice : IVideoSource
    {
        private readonly string _moniker;

        public VideoCaptureDevice(string deviceMoniker) { _moniker = deviceMoniker; }

        public event NewFrameEventHandler NewFrame;
        public event VideoSourceErrorEventHandler VideoSourceError;
        public event PlayingFinishedEventHandler PlayingFinished;

        public VideoCapabilities[] VideoCapabilities { get; } = new VideoCapabilities[0];
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => false;

        public void Start()
        {
            VideoSourceError?.Invoke(this, new VideoSourceErrorEventArgs("no capture device: " + _moniker));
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
