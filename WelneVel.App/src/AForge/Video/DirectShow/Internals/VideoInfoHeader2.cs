/*
 * Mirrors the DirectShow VIDEOINFOHEADER2 format block field by field. Sequential layout keeps the
 * declared order, so a native format buffer can be marshaled straight into it.
 */
using System.Runtime.InteropServices;

namespace AForge.Video.DirectShow.Internals
{
	[StructLayout( LayoutKind.Sequential ), ComVisible( false )]
	struct VideoInfoHeader2
	{
		public RECT SrcRect;
		public RECT TargetRect;
		public int BitRate;
		public int BitErrorRate;
		public long AverageTimePerFrame;
		public int InterlaceFlags;
		public int CopyProtectFlags;
        public int PictAspectRatioX;
        public int PictAspectRatioY;
		public int Reserved1;
		public int Reserved2;
		public BitmapInfoHeader BmiHeader;
	}
}
