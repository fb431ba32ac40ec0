/*
 * Holds a group of platform settings read from JSON, all as plain strings: resource query
 * endpoints, group and level values, version and type tags, points settings and a disk transfer
 * value.
 */
using Newtonsoft.Json;

// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class Jxzs
    {
        [JsonProperty("queryExcellentProducts")]
        public string QueryExcellentProducts { get; set; }

        [JsonProperty("aam_group")]
        public string AamGroup { get; set; }

        [JsonProperty("platformResTag")]
        public string PlatformResTag { get; set; }

        [JsonProperty("sercretType")]
        public string SercretType { get; set; }

        [JsonProperty("coursecenter_url_teacher")]
        public string CoursecenterUrlTeacher { get; set; }

        [JsonProperty("queryMyPushClassicResource")]
        public string QueryMyPushClassicResource { get; set; }

        [JsonProperty("platform_level")]
        public string PlatformLevel { get; set; }

        [JsonProperty("orgVersion")]
        public string OrgVersion { get; set; }

        [JsonProperty("hjyAddPointPlatform")]
        public string HjyAddPointPlatform { get; set; }

        /// <summary>
        /// The separate key sercret_type binds to SercretType1, so it and sercretType are kept
        /// apart and neither overwrites the other on reading.
        /// </summary>
        [JsonProperty("sercret_type")]
        public string SercretType1 { get; set; }

        [JsonProperty("cmsType")]
        public string CmsType { get; set; }

        /// <summary>
        /// HjyAddPointTime is text, not a number or date, so no parsing happens on reading.
        /// </summary>
        [JsonProperty("hjyAddPointTime")]
        public string HjyAddPointTime { get; set; }

        [JsonProperty("ysykResPlatform")]
        public string YsykResPlatform { get; set; }

        [JsonProperty("wktFileToCmsDisk")]
        public string WktFileToCmsDisk { get; set; }
    }
}
