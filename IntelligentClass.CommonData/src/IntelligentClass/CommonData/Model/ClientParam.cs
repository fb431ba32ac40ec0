/*
 * Carries the client settings block found under clientParam in the config JSON, as a flat set of
 * strings.
 */
using Newtonsoft.Json;

namespace IntelligentClass.CommonData.Model
{
    /// <summary>
    /// Every member is a string, including counts, day limits and times such as offlineLoginCount
    /// or checkMsgTime, so a caller needing a number must parse the text and handle a missing key,
    /// which leaves the property null.
    /// </summary>
    public class ClientParam
    {
        [JsonProperty("OCRSecretId")]
        public string OCRSecretId { get; set; }
        [JsonProperty("fxUrl")]
        public string FxUrl { get; set; }
        [JsonProperty("commentsLength")]
        public string CommentsLength { get; set; }
        [JsonProperty("OCRAppId")]
        public string OCRAppId { get; set; }
        [JsonProperty("slientUpdateTime")]
        public string SlientUpdateTime { get; set; }
        [JsonProperty("OCRSecretKey")]
        public string OCRSecretKey { get; set; }
        [JsonProperty("mbox")]
        public string Mbox { get; set; }
        [JsonProperty("offlineLoginCount")]
        public string OfflineLoginCount { get; set; }
        /// <summary>
        /// edu_brain_status needs JsonProperty because its underscores differ from the C# name.
        /// </summary>
        [JsonProperty("edu_brain_status")]
        public string EduBrainStatus { get; set; }
        [JsonProperty("checkMsgTime")]
        public string CheckMsgTime { get; set; }
        [JsonProperty("offlineLoginDays")]
        public string OfflineLoginDays { get; set; }
        [JsonProperty("xapiPassword")]
        public string XapiPassword { get; set; }
        [JsonProperty("checkMsg")]
        public string CheckMsg { get; set; }
        [JsonProperty("resNewTime")]
        public string ResNewTime { get; set; }
        [JsonProperty("xapiUserName")]
        public string XapiUserName { get; set; }
        [JsonProperty("xapiDomain")]
        public string XapiDomain { get; set; }
        [JsonProperty("xapiEventCount")]
        public string XapiEventCount { get; set; }
    }
}
