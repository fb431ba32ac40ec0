/*
 * Root of the platformParams JSON, with one property per section and eduRes as a list; a section
 * missing from the JSON stays null. IsUse70 is true only when Aam.UserApi is exactly "1". A value
 * of "2", a null UserApi or a null Aam gives false, and LoginPlatform.IsUse70 then falls back to
 * false.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace IntelligentClass.Model.Base.Platform
{
    /// <summary>
    /// 平台参数
    /// </summary>
    internal class PlatformParams
    {
        /// <summary>
        /// 使用 urs7.0 登录
        /// </summary>
        public bool IsUse70 => this.Aam?.UserApi == "1";
        [JsonProperty("jxzs")]
        public Jxzs Jxzs { get; set; }
        [JsonProperty("cms")]
        public Cms Cms { get; set; }
        /// <summary>
        /// 统一登陆配置的资源平台列表
        /// </summary>
        [JsonProperty("eduRes")]
        public IList<EduRe> EduRes { get; set; }
        [JsonProperty("hdkt")]
        public Hdkt Hdkt { get; set; }
        [JsonProperty("space")]
        public Space Space { get; set; }
        [JsonProperty("aam")]
        public Aam Aam { get; set; }
    }
}
