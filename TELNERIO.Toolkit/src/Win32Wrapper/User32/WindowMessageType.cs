/*
 * Window message codes with explicit values; declaration order differs from numeric order.
 */
namespace TELNERIO.Toolkit.Win32Wrapper.User32
{
    public enum WindowMessageType
    {
        UserBase = 0x0400,
        Command = 0x0111,
        SysCommand = 0x0112,
        CopyData = 0x004A,
    }
}
