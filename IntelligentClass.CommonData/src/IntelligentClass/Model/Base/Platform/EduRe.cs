/*
 * Maps one entry of the eduRes list in PlatformParams: a platform's code and name, a button tag,
 * and an optional login platform code, all as raw strings.
 */
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    internal class EduRe
    {
        [JsonProperty("platformCode")]
        public string PlatformCode { get; set; }
        [JsonProperty("platformName")]
        public string PlatformName { get; set; }
        /// <summary>
        /// 按钮description
        /// </summary>
        [JsonProperty("selectTag")]
        public string SelectTag { get; set; }
        /// <summary>
        /// 当带上loginPlatformCode统一登录
        /// </summary>
        [JsonProperty("loginPlatformCode")]
        public string LoginPlatformCode { get; set; }
    }
}
