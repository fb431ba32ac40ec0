using System.Drawing;

namespace WPFInterop.Interop
{
    /// <summary>
    /// 鼠标消息监听接口
    /// </summary>
    public interface IMouseHookUser
    {
        /// <summary>
        /// 签名
        /// </summary>
        /// <returns>true:消息传递给下一个hook,false：消息往下传递给标准消息服务程序</returns>
        bool SystemMouseHookProc(int code, int mainParameter, int additionalParameter, Point point, int extraInfo);
    }
}
