using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 获取和更新课堂详细信息的参数
    /// </summary>
    [ProtoContract]
    public class ClassDetailInfoCommandData
    {
        /// <summary>
        /// 互动id
        /// </summary>
        [JsonProperty("interactiveId")]
        [ProtoMember(1)]
        public string InteractiveId { get; set; }

        /// <summary>
        /// 学生列表
        /// </summary>
        [JsonProperty("studentList")]
        [ProtoMember(2)]
        public StudentJoinClassInfoList StudentList { get; set; }
    }
}
