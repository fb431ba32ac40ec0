namespace WelneVel.App.Modules.User
{
    /// <summary>
    /// The user fields every resource-platform request carries.
    /// </summary>
    public class UserQuery
    {
        public UserQuery(string userId, string sessionId, string platformCode, string loginPlatformCode)
        {
            UserId = userId;
            SessionId = sessionId;
            PlatformCode = platformCode;
            LoginPlatformCode = loginPlatformCode;
        }

        public string UserId { get; }

        public string SessionId { get; }

        public string PlatformCode { get; }

        public string LoginPlatformCode { get; }

        /// <summary>
        /// 软件类型（与 App.SoftType 相同）
        /// </summary>
        public string Src { get; } = "8";

        /// <summary>
        /// 客户端版本（程序集版本，与 App.VersionStr 相同）
        /// </summary>
        public string Version { get; } = typeof(UserQuery).Assembly.GetName().Version.ToString();
    }
}
