/*
 * Holds a group of service settings read from JSON, mostly domain or data strings for package
 * download, download counts and points, plus one login switch; each property is bound to its exact
 * camelCase key.
 */
using Newtonsoft.Json;

namespace WelneVel.App.Modules.User.Model.Config
{
    public class WktConfig
    {
        /// <summary>
        /// 云课包下载
        /// </summary>
        [JsonProperty("ebookpacakgeDomain")]
        public string EbookpacakgeDomain { get; set; }

        [JsonProperty("wfdDomain")]
        public string WfdDomain { get; set; }

        /// <summary>
        /// A bool, so a missing key leaves it false.
        /// </summary>
        [JsonProperty("wktlogin")]
        public bool Wktlogin { get; set; }

        [JsonProperty("ebookpackageJiFenData")]
        public string EbookpackageJiFenData { get; set; }

        /// <summary>
        /// 云课包下载次数
        /// </summary>
        [JsonProperty("ebookpackageCountDomain")]
        public string EbookpackageCountDomain { get; set; }
    }
}
