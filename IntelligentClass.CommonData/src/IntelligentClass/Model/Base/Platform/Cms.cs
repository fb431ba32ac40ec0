/*
 * Holds the cms section of the platform parameters: addresses and domains for the resource
 * platform, the personal network disk and the EduCloud gateway. Each is the raw string from the
 * JSON key named in its attribute. A missing key leaves its property null, so readers must check
 * before combining URLs. IsOpenApi is the only derived member.
 */
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    internal class Cms
    {
        /// <summary>
        /// 获取用户个人网盘信息(查询剩余网盘空间跳转地址)
        /// </summary>
        [JsonProperty("personDiskOpen")]
        public string PersonDiskOpen { get; set; }
        /// <summary>
        /// 学前地址
        /// </summary>
        [JsonProperty("localCmsFt")]
        public string LocalCmsFt { get; set; }
        /// <summary>
        /// 查询个人网盘目录树
        /// </summary>
        [JsonProperty("queryUserNetdiskDirTree")]
        public string QueryUserNetdiskDirTree { get; set; }
        /// <summary>
        /// 查询平台配置的科目
        /// </summary>
        [JsonProperty("querySubjects")]
        public string QuerySubjects { get; set; }
        /// <summary>
        /// 网关地址
        /// </summary>
        [JsonProperty("localCmsGateway")]
        public string LocalCmsGateway { get; set; }
        /// <summary>
        /// 资源平台域名
        /// </summary>
        [JsonProperty("cmsPortalDomain")]
        public string CmsPortalDomain { get; set; }
        /// <summary>
        /// 获取个人网盘相关信息
        /// </summary>
        [JsonProperty("cmsPersonDisk")]
        public string CmsPersonDisk { get; set; }
        /// <summary>
        /// 查询章节列表
        /// </summary>
        [JsonProperty("queryChapters")]
        public string QueryChapters { get; set; }
        /// <summary>
        /// 获取个人网盘目录树及文件信息
        /// </summary>
        [JsonProperty("netdiskRes")]
        public string NetdiskRes { get; set; }
        /// <summary>
        /// An independent raw value; nothing in this class chooses between the local and hjy
        /// variants of an address.
        /// </summary>
        [JsonProperty("localCmsPortal")]
        public string LocalCmsPortal { get; set; }
        /// <summary>
        /// 查询版本列表
        /// </summary>
        [JsonProperty("queryPeriods")]
        public string QueryPeriods { get; set; }
        /// <summary>
        /// 根据目录编码查询资源列表
        /// </summary>
        [JsonProperty("queryResourcesByDirId")]
        public string QueryResourcesByDirId { get; set; }
        /// <summary>
        /// Raw value of hjyCmsPortal; null when the payload omits it.
        /// </summary>
        [JsonProperty("hjyCmsPortal")]
        public string HjyCmsPortal { get; set; }
        /// <summary>
        /// 获取最外层目录列表
        /// </summary>
        [JsonProperty("resourceMenu")]
        public string ResourceMenu { get; set; }
        /// <summary>
        /// 网关域名
        /// </summary>
        [JsonProperty("cmsGatewayDomain")]
        public string CmsGatewayDomain { get; set; }
        /// <summary>
        /// 查询学段列表
        /// </summary>
        [JsonProperty("queryEditions")]
        public string QueryEditions { get; set; }
        /// <summary>
        /// EduCloud网关域名
        /// </summary>
        [JsonProperty("eduDomain")]
        public string EduDomain { get; set; }
        /// <summary>
        /// cms学前的域名
        /// </summary>
        [JsonProperty("cmsFtDomain")]
        public string CmsFtDomain { get; set; }
        /// <summary>
        /// Raw value of hjyCmsFt, kept separate from LocalCmsFt and CmsFtDomain.
        /// </summary>
        [JsonProperty("hjyCmsFt")]
        public string HjyCmsFt { get; set; }
        /// <summary>
        /// 查询个人网盘信息（按文件夹分类）
        /// </summary>
        [JsonProperty("queryMyPushEduResource")]
        public string QueryMyPushEduResource { get; set; }
        /// <summary>
        /// 数据结构没有这个字段
        /// </summary>
        [JsonProperty("queryVolumes")]
        public string QueryVolumes { get; set; }
        /// <summary>
        /// 查询教科书(教材列表)
        /// </summary>
        [JsonProperty("queryTextbooks")]
        public string QueryTextbooks { get; set; }
        /// <summary>
        /// Raw value of hjyCmsGateway. LocalCmsGateway and CmsGatewayDomain are bound from their
        /// own keys and are never filled from this one.
        /// </summary>
        [JsonProperty("hjyCmsGateway")]
        public string HjyCmsGateway { get; set; }
        /// <summary>
        /// 查询个人网盘空间大小（查询剩余网盘空间）
        /// </summary>
        [JsonProperty("cmsGetCapacity")]
        public string CmsGetCapacity { get; set; }
        /// <summary>
        /// 根据目录编码查询资源列表
        /// </summary>
        [JsonProperty("queryEduCloudRes")]
        public string QueryEduCloudRes { get; set; }
        /// <summary>
        /// Mode string read by IsOpenApi. Any text is accepted here; it is only interpreted there.
        /// </summary>
        [JsonProperty("cmsOpenApi")]
        public string CmsOpenApi { get; set; }
        /// <summary>
        /// Same test as Aam.IsOpenApi but on this section's own key, so the two flags can differ.
        /// For example, cmsOpenApi "Open" gives true even when the aam openPlatform value is empty.
        /// </summary>
        public bool IsOpenApi => "open".Equals(CmsOpenApi?.ToLower());
    }
}
