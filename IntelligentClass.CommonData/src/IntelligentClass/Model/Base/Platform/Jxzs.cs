/*
 * Holds the jxzs section of the platform parameters as raw strings. Values that look numeric, such
 * as the platform level and the org version, must be parsed by readers. SercretType and
 * SercretType1 come from two different keys, sercretType and sercret_type, and are not linked.
 */
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    /// <summary>
    /// 精品展示模块
    /// </summary>
    internal class Jxzs
    {
        /// <summary>
        /// Raw value of queryExcellentProducts; null when the key is absent.
        /// </summary>
        [JsonProperty("queryExcellentProducts")]
        public string QueryExcellentProducts { get; set; }
        /// <summary>
        /// 分组序号(获取区域信息）
        /// </summary>
        [JsonProperty("aam_group")]
        public string AamGroup { get; set; }
        [JsonProperty("platformResTag")]
        public string PlatformResTag { get; set; }
        /// <summary>
        /// 没啥用,传sercretType1
        /// </summary>
        [JsonProperty("sercretType")]
        public string SercretType { get; set; }
        /// <summary>
        /// 课程中心的地址
        /// </summary>
        [JsonProperty("coursecenter_url_teacher")]
        public string CoursecenterUrlTeacher { get; set; }
        /// <summary>
        /// 老师发布的优秀资源，但是不参与展示
        /// </summary>
        [JsonProperty("queryMyPushClassicResource")]
        public string QueryMyPushClassicResource { get; set; }
        /// <summary>
        /// 当前平台的层级
        /// </summary>
        [JsonProperty("platform_level")]
        public string PlatformLevel { get; set; }
        /// <summary>
        /// 取域名的规则序号(编辑器的地址在用)
        /// </summary>
        [JsonProperty("orgVersion")]
        public string OrgVersion { get; set; }
        /// <summary>
        /// hjyAddPointPlatform and hjyAddPointTime are bound separately; nothing here checks that
        /// both are present.
        /// </summary>
        [JsonProperty("hjyAddPointPlatform")]
        public string HjyAddPointPlatform { get; set; }
        /// <summary>
        /// 获取平台授权的key
        /// </summary>
        [JsonProperty("sercret_type")]
        public string SercretType1 { get; set; }
        /// <summary>
        /// Raw cmsType string. It is separate from Cms.CmsOpenApi and is not read by Cms.IsOpenApi.
        /// </summary>
        [JsonProperty("cmsType")]
        public string CmsType { get; set; }
        [JsonProperty("hjyAddPointTime")]
        public string HjyAddPointTime { get; set; }
        [JsonProperty("ysykResPlatform")]
        public string YsykResPlatform { get; set; }
    }
}
