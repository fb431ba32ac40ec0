/*
 * Native entry points for DirectShow setup: creating a bind context, parsing a display name into a
 * moniker, raw memory copying, and showing a COM object's property pages.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace AForge.Video.DirectShow.Internals
{
	static class Win32
	{
		[DllImport("ole32.dll")]
		public	static extern int CreateBindCtx( int reserved, out IBindCtx ppbc );
    
		/// <summary>
		/// pchEaten is passed by ref and receives how many characters of the name were consumed.
		/// </summary>
		[DllImport("ole32.dll")]
		public	static extern int MkParseDisplayName( IBindCtx pbc, [MarshalAs(UnmanagedType.LPWStr)] string szUserName, ref int pchEaten, out IMoniker ppmk );

		/// <summary>
		/// The C calling convention is declared as Cdecl; count is in bytes.
		/// </summary>
		[DllImport("ntdll.dll",CallingConvention=CallingConvention.Cdecl)]
		public unsafe static extern int memcpy( byte* dst, byte* src, int count );

        /// <summary>
        /// Page CLSIDs and the reserved argument travel as raw pointers; the int result is an
        /// HRESULT.
        /// </summary>
        [DllImport("oleaut32.dll")]
        public static extern int OleCreatePropertyFrame(IntPtr hwndOwner, int x, int y,
            [MarshalAs(UnmanagedType.LPWStr)] string caption, int cObjects,
            [MarshalAs(UnmanagedType.Interface)] ref object ppUnk, int cPages,
            IntPtr lpPageClsID, int lcid, int dwReserved, IntPtr lpvReserved);
	}
}
