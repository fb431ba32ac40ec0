using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    /// <summary>
    /// Here "platformCode" binds to LoginPlatformCode, whereas in EduRe the same key binds to
    /// PlatformCode.
    /// </summary>
    internal class LoginPlatform
    {
        /// <summary>
        /// False when PlatformParams is null, so a response without "platformParams" counts as not
        /// using urs7.0.
        /// </summary>
        public bool IsUse70 => this.PlatformParams?.IsUse70 ?? false;

        /// <summary>
        /// 加密方式
        /// </summary>
        [JsonProperty("encryption")]
        public string Encryption { get; set; }

        /// <summary>
        /// 登录 urs4 的链接
        /// </summary>
        [JsonProperty("loginUrl")]
        public string LoginUrl { get; set; }

        /// <summary>
        /// 登录 urs7 的链接
        /// </summary>
        [JsonProperty("newLoginUrl")]
        public string NewLoginUrl { get; set; }

        /// <summary>
        /// 平台版本
        /// </summary>
        [JsonProperty("platformVersion")]
        public string PlatformVersion { get; set; }

        /// <summary>
        /// 平台代码
        /// </summary>
        [JsonProperty("platformCode")]
        public string LoginPlatformCode { get; set; }

        /// <summary>
        /// 平台名称
        /// </summary>
        [JsonProperty("platformName")]
        public string PlatformName { get; set; }

        /// <summary>
        /// 平台URL
        /// </summary>
        [JsonProperty("platformUrl")]
        public string PlatformUrl { get; set; }

        /// <summary>
        /// 同步时间
        /// </summary>
        [JsonProperty("syncTime")]
        public string SyncTime { get; set; }

        /// <summary>
        /// 登录需要的参数
        /// </summary>
        [JsonProperty("platformParams")]
        public PlatformParams PlatformParams { get; set; }
    }

}
