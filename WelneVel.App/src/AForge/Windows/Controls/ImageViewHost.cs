using System;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AForge.Video;

namespace AForge.Windows.Controls
{
	/// <summary>
	/// Shows the frames of a video source. Each new frame is kept for GetBitmap, shown, and reported
	/// through NewBuffer (raised on the source's thread).
	/// </summary>
	public class ImageViewHost : Image
	{
		private readonly object _frameLock = new object( );
		private System.Drawing.Bitmap _lastFrame;
		private IVideoSource _videoSource;

		public event Action NewBuffer;

		public IVideoSource VideoSource
		{
			get { return _videoSource; }
			set
			{
				if ( _videoSource != null )
				{
					_videoSource.NewFrame -= VideoSource_NewFrame;
				}
				_videoSource = value;
				if ( _videoSource != null )
				{
					_videoSource.NewFrame += VideoSource_NewFrame;
				}
			}
		}

		public bool IsRunning => _videoSource?.IsRunning == true;

		public void Start( ) => _videoSource?.Start( );

		public void SignalToStop( ) => _videoSource?.SignalToStop( );

		/// <summary>
		/// A copy of the last frame, or null before the first one.
		/// </summary>
		public System.Drawing.Bitmap GetBitmap( )
		{
			lock ( _frameLock )
			{
				return _lastFrame == null ? null : new System.Drawing.Bitmap( _lastFrame );
			}
		}

		private void VideoSource_NewFrame( object sender, NewFrameEventArgs eventArgs )
		{
			var frame = new System.Drawing.Bitmap( eventArgs.Frame );
			lock ( _frameLock )
			{
				_lastFrame?.Dispose( );
				_lastFrame = frame;
			}
			var source = WelneVel.App.Common.Screenshot.ToBitmapSource( new System.Drawing.Bitmap( frame ), true );
			source.Freeze( );
			Dispatcher.BeginInvoke( new Action( ( ) => Source = source ) );
			NewBuffer?.Invoke( );
		}
	}
}
