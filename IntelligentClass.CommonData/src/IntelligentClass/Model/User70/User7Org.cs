using Newtonsoft.Json;

namespace IntelligentClass.Model.User70
{
    /// <summary>
    /// 在user7系统的一条org记录 
    /// </summary>
    class User7Org
    {
        /// <summary>
        /// 学校预警临界值
        /// </summary>
        [JsonProperty("attr")]
        public object Attr { get; set; }
        /// <summary>
        /// 组织机构ID
        /// </summary>
        [JsonProperty("org_id")]
        public string OrgId { get; set; }
        /// <summary>
        /// 组织机构类型编码（1级教育局单位、2级学校机构、3级学院机构、4级学科机构、5级年级机构、6级班级机构） 1|2|3|4|5|6
        /// </summary>
        [JsonProperty("org_type")]
        public string OrgType { get; set; }
        /// <summary>
        /// 用户机构类型编码 teacher 教师  student 学生 parent 家长   stuParent   学生家长     pad  pad平板
        /// </summary>
        [JsonProperty("user_type")]
        public string UserType { get; set; }
        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("createtime")]
        public string Createtime { get; set; }
        /// <summary>
        /// 顶层机构 id
        /// </summary>
        [JsonProperty("top_org_id")]
        public string TopOrgId { get; set; }
        /// <summary>
        /// 更新时间
        /// </summary>
        [JsonProperty("updatetime")]
        public string Updatetime { get; set; }
        /// <summary>
        /// 排序序号
        /// </summary>
        [JsonProperty("display_order")]
        public string DisplayOrder { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        [JsonProperty("org_name")]
        public string OrgName { get; set; }
        /// <summary>
        /// 顶层机构名称
        /// </summary>
        [JsonProperty("top_org_name")]
        public string TopOrgName { get; set; }
        /// <summary>
        /// 顶层学校 id
        /// </summary>
        [JsonProperty("top_school_id")]
        public string TopSchoolId { get; set; }
        /// <summary>
        /// 顶层学校名称
        /// </summary>
        [JsonProperty("top_school_name")]
        public string TopSchoolName { get; set; }
    }
}
