using TELNERIO.Toolkit.Win32Wrapper.User32;

namespace TELNERIO.Toolkit.Win32Wrapper.ApiMessage.WndMessage
{
    /// <summary>
    /// 窗口消息编号，取自WindowMessageType
    /// </summary>
    public static class WindowMessageDescriptor
    {
        /// <summary>
        /// These follow WindowMessageType, so changing that enum changes both constants.
        /// </summary>
        public const int WM_COMMAND = (int)WindowMessageType.Command;
        public const int WM_SYSCOMMAND = (int)WindowMessageType.SysCommand;
    }
}
