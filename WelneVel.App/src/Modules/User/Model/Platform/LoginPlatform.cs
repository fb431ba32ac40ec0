/*
 * Describes one login platform read from JSON: login addresses, version, code and name, sync time,
 * nested PlatformParams, and auth and encryption fields. Three computed bools, IsUse70, IsYun and
 * IsEncrypt, turn string fields into flags by exact comparison; only IsYun is marked JsonIgnore.
 */
using System;
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class LoginPlatform
    {
        /// <summary>
        /// True only for the exact string "7", so "7.0" or null give false. PlatformParams has its
        /// own IsUse70, computed from Aam.UserApi, which does not depend on this one.
        /// </summary>
        public bool IsUse70 => PlatformVersion == "7";

        [JsonProperty("encryption")]
        public string Encryption { get; set; }

        /// <summary>
        /// 完整登录url
        /// </summary>
        [JsonProperty("loginUrl")]
        public string LoginUrl { get; set; }

        [JsonProperty("newLoginUrl")]
        public string NewLoginUrl { get; set; }

        [JsonProperty("baseurl")]
        public string BaseUrl { get; set; }

        [JsonProperty("platformVersion")]
        public string PlatformVersion { get; set; }

        /// <summary>
        /// The JSON key platformCode fills LoginPlatformCode, so the C# name differs from the key.
        /// </summary>
        [JsonProperty("platformCode")]
        public string LoginPlatformCode { get; set; }

        [JsonProperty("platformName")]
        public string PlatformName { get; set; }

        [JsonProperty("platformUrl")]
        public string PlatformUrl { get; set; }

        /// <summary>
        /// A non-nullable DateTime, so a missing key leaves DateTime.MinValue.
        /// </summary>
        [JsonProperty("syncTime")]
        public DateTime SyncTime { get; set; }


        [JsonProperty("platformParams")]
        public PlatformParams PlatformParams { get; set; }

        /// <summary>
        /// 常在平台标记
        /// </summary>
        [JsonProperty("authFlag")]
        public string AuthFlag { get; set; }

        /// <summary>
        /// 是否常在平台
        /// </summary>
        [JsonIgnore]
        public bool IsYun => AuthFlag == "0";

        /// <summary>
        /// 常在平台code
        /// </summary>
        [JsonProperty("authPlatformCode")]
        public string AuthPlatformCode { get; set; }

        /// <summary>
        /// 常在平台hub
        /// </summary>
        [JsonProperty("authApiUrl")]
        public string AuthApiUrl { get; set; }

        /// <summary>
        /// 是否支持加密
        /// </summary>
        [JsonProperty("isEncrypt")]
        public string IsEncryptJson { get; set; }

        /// <summary>
        /// Exact match on "1", so null, "0" or "true" give false.
        /// </summary>
        public bool IsEncrypt => string.Equals(IsEncryptJson, "1");

        /// <summary>
        /// 机构配置
        /// </summary>
        [JsonProperty("jmLoginUrl")]
        public string JmLoginUrl { get; set; }
    }
}
