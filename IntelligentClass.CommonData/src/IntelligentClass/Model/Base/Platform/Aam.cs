/*
 * Holds the aam section of the platform parameters as raw strings, each left null when its JSON
 * key is missing. PlatformParams.IsUse70 reads UserApi from here. Three read-only properties
 * derive values from OpenPlatform and OpenUrl without changing any state.
 */
using System;
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    internal class Aam
    {
        /// <summary>
        /// 会话接口,https请求，url后传会话id，校验会话是否失效
        /// </summary>
        [JsonProperty("aam_usessionid_check")]
        public string AamUsessionidCheck { get; set; }
        /// <summary>
        /// queryClassStudentReq接口的参数
        /// </summary>
        [JsonProperty("tempTicket")]
        public string TempTicket { get; set; }

        /// <summary>
        /// 根据条件获取用户信息
        /// </summary>
        [JsonProperty("aam_url_user")]
        public string AamUrlUser { get; set; }
        /// <summary>
        /// 登录地址
        /// </summary>
        [JsonProperty("login_url")]
        public string LoginUrl { get; set; }

        /// <summary>
        /// 获取班级学生信息接口的地址
        /// </summary>
        [JsonProperty("aam_url")]
        public string AamUrl { get; set; }
        /// <summary>
        /// 获取班级学生信息接口
        /// </summary>
        [JsonProperty("aam_url_queryClassStudentReq")]
        public string AamUrlQueryClassStudentReq { get; set; }

        /// <summary>
        /// 下载版接口数据类型（ 1：返回urs4.0数据 2：返回urs7.0数据，可为空   空则返回urs4.0数据）
        /// </summary>
        [JsonProperty("userApi")]
        public string UserApi { get; set; }
        /// <summary>
        /// 漫游域名   指定用户访问域名，可为空 为空则使用默认域名
        /// </summary>
        [JsonProperty("userDomain")]
        public string UserDomain { get; set; }
        /// <summary>
        /// 开平学校域模式 ，不指定平台则进入默认平台，开平模式（open:自定义域名，easy：自定义平台，可不传则进入默认平台）
        /// </summary>
        [JsonProperty("openPlatform")]
        public string OpenPlatform { get; set; }
        /// <summary>
        /// 开平学校参数，域名前缀
        /// </summary>
        [JsonProperty("open_url")]
        public string OpenUrl { get; set; }

        /// <summary>
        /// 35版客户端AES加密key，可不传
        /// </summary>
        [JsonProperty("userCKey")]
        public string UserCKey { get; set; }

        /// <summary>
        /// 安全模式，1：开启安全模式（35，666平台可用） 默认的安全模式为开启，由C端修改，默认为0：关闭安全模式
        /// </summary>
        [JsonProperty("securityStatus")]
        public string SecurityStatus { get; set; }
        /// <summary>
        /// Lowercases OpenPlatform and compares it with "open". "Open" or "OPEN" give true; null,
        /// empty or any other value gives false.
        /// </summary>
        public bool IsOpenApi => "open".Equals(OpenPlatform?.ToLower());
        /// <summary>
        /// Appends the commonAccount login path to OpenUrl through UrlCombine. The result ends in
        /// "accessToken=" with no token value, and it is null when OpenUrl is null.
        /// </summary>
        public string OpenLoginUrl => OpenUrl?.UrlCombine("/aamif/rest/commonAccount/login?accessToken=");
        /// <summary>
        /// Built the same way but with the account API path. It does not depend on IsOpenApi or
        /// UserApi, so it is non-null whenever OpenUrl is set.
        /// </summary>
        public string OpenLogin7Url => OpenUrl?.UrlCombine("/account/api/account/login?accessToken=");
    }
}
