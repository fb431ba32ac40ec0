using System;

namespace WelneVel.App.Modules.User
{
    /// <summary>
    /// 登录异常
    /// </summary>
    public class LoginException : Exception
    {
        /// <summary>
        /// 错误码
        /// </summary>
        public string Code { get; private set; }

        /// <param name="code">错误码</param>
        /// <param name="message">处理后提示信息</param>
        public LoginException(string code, string message) : base(message)
        {
            // The code is kept apart from the message handed to Exception.
            this.Code = code;
        }
    }
}
