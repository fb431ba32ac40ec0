using System.Runtime.InteropServices;

namespace AForge.Video.DirectShow.Internals
{
	/// <summary>
	/// Win32 RECT: Left, Top, Right, Bottom.
	/// </summary>
	[StructLayout( LayoutKind.Sequential ), ComVisible( false )]
	struct RECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}

	/// <summary>
	/// Win32 BITMAPINFOHEADER.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, Pack = 2 ), ComVisible( false )]
	struct BitmapInfoHeader
	{
		/// <summary>
		/// The fields add up to 40 bytes. Every int already sits at a multiple of 4, so Pack = 2
		/// does not change the layout.
		/// </summary>
		public int Size;
		public int Width;
		public int Height;
		public short Planes;
		public short BitCount;
		public int Compression;
		public int ImageSize;
		public int XPelsPerMeter;
		public int YPelsPerMeter;
		public int ColorsUsed;
		public int ColorsImportant;
	}
}
