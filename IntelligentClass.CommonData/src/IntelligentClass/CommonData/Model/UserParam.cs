/*
 * Carries the login identity of the current user, with platform details and a token that are
 * visible only inside this assembly.
 */
using IntelligentClass.Model.Base.Platform;

namespace IntelligentClass.CommonData.Model
{
    public class UserParam
    {
        public string UserId { get; set; }//用户ID
        public string SessionId { get; set; } //usession,SessionId

        public string PlatformCode { get; set; }//平台名字
        public string LoginPlatformCode { get; set; }//登录平台

        public string OrgId { get; set; } //授权ID

        internal PlatformParams PlatformParams { get; set; } //6 0/7 0分辨字段
        /// <summary>
        /// False when PlatformParams is null, otherwise whatever PlatformParams.IsUse70 reports.
        /// </summary>
        internal bool IsUse70 => PlatformParams?.IsUse70 ?? false;
        internal string AccessToken { get; set; }//7 0 身份验证
    }
}
