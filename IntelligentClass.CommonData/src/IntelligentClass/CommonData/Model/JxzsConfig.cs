/*
 * Top-level shape of the config response, holding result fields plus the nested urlDomain and
 * clientParam objects.
 */
using Newtonsoft.Json;

namespace IntelligentClass.CommonData.Model
{
    public class JxzsConfig
    {
        [JsonProperty("resultMsg")]
        public string ResultMsg { get; set; }
        [JsonProperty("install_flash_player_ppapi")]
        public string InstallFlashPlayerPpapi { get; set; }
        [JsonProperty("sentEventCount")]
        public string SentEventCount { get; set; }
        [JsonProperty("result")]
        public string Result { get; set; }
        /// <summary>
        /// systemTime is read as a long, so a non-numeric value fails deserialization.
        /// </summary>
        [JsonProperty("systemTime")]
        public long SystemTime { get; set; }
        /// <summary>
        /// Typed as object, so Newtonsoft keeps whatever JSON it meets (a string, a number, or a
        /// JToken for objects) without conversion.
        /// </summary>
        [JsonProperty("freeApplyUrl")]
        public object FreeApplyUrl { get; set; }
        [JsonProperty("findPasswordUrl")]
        public string FindPasswordUrl { get; set; }
        /// <summary>
        /// Null when the response has no urlDomain key, and the same holds for clientParam.
        /// </summary>
        [JsonProperty("urlDomain")]
        public UrlDomain UrlDomain { get; set; }
        [JsonProperty("clientParam")]
        public ClientParam ClientParam { get; set; }
        [JsonProperty("install_flash_player_ax")]
        public string InstallFlashPlayerAx { get; set; }
        [JsonProperty("helpCenterUrl")]
        public string HelpCenterUrl { get; set; }
        [JsonProperty("qqCustomerUrl")]
        public string QqCustomerUrl { get; set; }
    }
}
