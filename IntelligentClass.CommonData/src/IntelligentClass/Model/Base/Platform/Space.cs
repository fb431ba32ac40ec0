/*
 * Holds the space section of the platform parameters: the workspace, upload, photo and other
 * addresses, kept as raw strings. Each is null when its key is missing, and no members are derived
 * from them.
 */
using Newtonsoft.Json;

namespace IntelligentClass.Model.Base.Platform
{
    internal class Space
    {
        /// <summary>
        /// 工作台地址
        /// </summary>
        [JsonProperty("workspaceUrl")]
        public string WorkspaceUrl { get; set; }
        /// <summary>
        /// 个人空间上传文件的地址
        /// </summary>
        [JsonProperty("spaceVisitUrl")]
        public string SpaceVisitUrl { get; set; }
        /// <summary>
        /// ?应该是搜索历史的地址
        /// </summary>
        [JsonProperty("edu_user_experience")]
        public string EduUserExperience { get; set; }
        /// <summary>
        /// 个人照片上传的地址
        /// </summary>
        [JsonProperty("personPicUrl")]
        public string PersonPicUrl { get; set; }
        /// <summary>
        /// 没传
        /// </summary>
        [JsonProperty("esekUrl")]
        public string EsekUrl { get; set; }
    }
}
