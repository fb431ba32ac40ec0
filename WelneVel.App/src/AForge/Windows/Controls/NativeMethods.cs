/*
 * Declares ntdll's memcpy in IntPtr and pointer forms for raw byte copies, plus an enum naming two
 * render targets.
 */
using System;
using System.Runtime.InteropServices;

namespace AForge.Windows.Controls
{
	static class NativeMethods
	{
		[DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern IntPtr memcpy( IntPtr dest, IntPtr source, int length );

		[DllImport("ntdll.dll", CallingConvention = CallingConvention.Cdecl)]
		public unsafe static extern int memcpy( byte* dst, byte* src, int count );
	}

	public enum VideoRenderType
	{
		D3DImage = 0,
		WriteableBitmap = 1
	}
}
