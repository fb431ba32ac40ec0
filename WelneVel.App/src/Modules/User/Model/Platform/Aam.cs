/*
 * Holds authentication service settings read from JSON: a remote-login check value, a temporary
 * ticket, login and service addresses, a user API selector, and open-platform details. Three
 * computed members build on these: IsOpenApi tests the platform kind, and the two login URL
 * properties join fixed paths onto OpenUrl for the two platform generations.
 */
using System;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class Aam
    {
        /// <summary>
        /// 异地登录校验
        /// </summary>
        [JsonProperty("aam_usessionid_check")]
        public string AamUsessionidCheck { get; set; }

        /// <summary>
        /// 临时ticket
        /// </summary>
        [JsonProperty("tempTicket")]
        public string TempTicket { get; set; }

        /// <summary>
        /// 登录完整url（浏览器登录支持）
        /// </summary>
        [JsonProperty("aam_url_user")]
        public string AamUrlUser { get; set; }

        /// <summary>
        /// 认证服务url
        /// </summary>
        [JsonProperty("login_url")]
        public string LoginUrl { get; set; }

        /// <summary>
        /// aam统一认证服务url用于反射aam数据原有业务逻辑
        /// </summary>
        [JsonProperty("aam_url")]
        public string AamUrl { get; set; }

        [JsonProperty("aam_url_queryClassStudentReq")]
        public string AamUrlQueryClassStudentReq { get; set; }

        /// <summary>
        /// 区分6.30/7.0登录/空间/c2c等接口基址
        /// </summary>
        [JsonProperty("userApi")]
        public string UserApi { get; set; }

        [JsonProperty("userDomain")]
        public string UserDomain { get; set; }

        [JsonProperty("openPlatform")]
        public string OpenPlatform { get; set; }

        /// <summary>
        /// OpenUrl is the base that OpenLoginUrl and OpenLogin7Url extend; while it is null both of
        /// them are null, since the ?. operator skips UrlCombine.
        /// </summary>
        [JsonProperty("open_url")]
        public string OpenUrl { get; set; }

        [JsonProperty("userCKey")]
        public string UserCKey { get; set; }

        [JsonProperty("securityStatus")]
        public string SecurityStatus { get; set; }

        /// <summary>
        /// Lower-cases OpenPlatform before an exact compare, so "Open" or "OPEN" give true and null
        /// gives false. With no JsonIgnore on it, Json.NET also writes this property when
        /// serializing.
        /// </summary>
        public bool IsOpenApi => string.Equals(OpenPlatform?.ToLower(), "open");

        /// <summary>
        /// 基于open平台，6.30开放平台登录url
        /// </summary>
        public string OpenLoginUrl => OpenUrl?.UrlCombine("/aamif/rest/commonAccount/login?accessToken=");


        /// <summary>
        /// 基于open平台，7.0开放平台登录url
        /// </summary>
        public string OpenLogin7Url => OpenUrl?.UrlCombine("/account/api/account/login?accessToken=");
    }
}
