/*
 * Holds content service settings read from JSON, all as plain strings: domains and gateway or
 * portal bases, query endpoints for subjects, periods, editions, volumes, textbooks, chapters and
 * resources, and personal disk settings. No property is computed or checked here, so a missing key
 * leaves its value null.
 */
using Newtonsoft.Json;
// ReSharper disable InconsistentNaming

namespace WelneVel.App.Modules.User.Model.Platform
{
    public class Cms
    {
        /// <summary>
        /// PersonDiskOpen is a string, not a bool, so it holds whatever text arrives, with no
        /// parsing into a flag.
        /// </summary>
        [JsonProperty("personDiskOpen")]
        public string PersonDiskOpen { get; set; }

        /// <summary>
        /// LocalCmsFt, LocalCmsGateway and LocalCmsPortal form one set, with matching hjy-prefixed
        /// and domain-suffixed sets further down; nothing in this class chooses among them.
        /// </summary>
        [JsonProperty("localCmsFt")]
        public string LocalCmsFt { get; set; }

        [JsonProperty("queryUserNetdiskDirTree")]
        public string QueryUserNetdiskDirTree { get; set; }

        [JsonProperty("querySubjects")]
        public string QuerySubjects { get; set; }

        [JsonProperty("localCmsGateway")]
        public string LocalCmsGateway { get; set; }

        [JsonProperty("cmsPortalDomain")]
        public string CmsPortalDomain { get; set; }

        [JsonProperty("cmsPersonDisk")]
        public string CmsPersonDisk { get; set; }

        [JsonProperty("queryChapters")]
        public string QueryChapters { get; set; }

        [JsonProperty("netdiskRes")]
        public string NetdiskRes { get; set; }

        [JsonProperty("localCmsPortal")]
        public string LocalCmsPortal { get; set; }

        [JsonProperty("queryPeriods")]
        public string QueryPeriods { get; set; }

        [JsonProperty("queryResourcesByDirId")]
        public string QueryResourcesByDirId { get; set; }

        [JsonProperty("hjyCmsPortal")]
        public string HjyCmsPortal { get; set; }

        [JsonProperty("resourceMenu")]
        public string ResourceMenu { get; set; }

        [JsonProperty("cmsGatewayDomain")]
        public string CmsGatewayDomain { get; set; }

        [JsonProperty("queryEditions")]
        public string QueryEditions { get; set; }

        [JsonProperty("eduDomain")]
        public string EduDomain { get; set; }

        [JsonProperty("cmsFtDomain")]
        public string CmsFtDomain { get; set; }

        [JsonProperty("hjyCmsFt")]
        public string HjyCmsFt { get; set; }

        [JsonProperty("queryMyPushEduResource")]
        public string QueryMyPushEduResource { get; set; }

        [JsonProperty("queryVolumes")]
        public string QueryVolumes { get; set; }

        [JsonProperty("queryTextbooks")]
        public string QueryTextbooks { get; set; }

        [JsonProperty("hjyCmsGateway")]
        public string HjyCmsGateway { get; set; }

        [JsonProperty("cmsGetCapacity")]
        public string CmsGetCapacity { get; set; }

        [JsonProperty("queryEduCloudRes")]
        public string QueryEduCloudRes { get; set; }

        /// <summary>
        /// CmsOpenApi stays a string like the rest; no property here turns it into a flag the way
        /// Aam.IsOpenApi does for OpenPlatform.
        /// </summary>
        [JsonProperty("cmsOpenApi")]
        public string CmsOpenApi { get; set; }
    }
}
