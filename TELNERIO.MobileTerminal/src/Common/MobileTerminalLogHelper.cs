/*
 * Prefixes each message with a module tag and a level, Info or Error, then passes it to the shared
 * foundation logger.
 */
namespace TELNERIO.MobileTerminal.Common
{
    /// <summary>
    /// 移动终端日志，写入通讯基础库的网络日志
    /// </summary>
    public static class MobileTerminalLogHelper
    {
        public static void WriteInfo(string message)
        {
            Communication.Foundation.Logger.Logger.Write("[MobileTerminal][Info] " + message);
        }

        public static void WriteError(string message)
        {
            Communication.Foundation.Logger.Logger.Write("[MobileTerminal][Error] " + message);
        }
    }
}
