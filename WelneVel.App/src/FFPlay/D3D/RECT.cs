/*
 * Mirrors the Win32 RECT. Sequential layout keeps the edge order Left, Top, Right, Bottom for
 * interop.
 */
using System.Runtime.InteropServices;

namespace FFPlay.D3D
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    public struct RECT
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;
    }
}
