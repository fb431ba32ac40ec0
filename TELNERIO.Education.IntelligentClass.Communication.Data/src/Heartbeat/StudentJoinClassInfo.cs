using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生上课信息
    /// </summary>
    [ProtoContract]
    public class StudentJoinClassInfo
    {
        /// <summary>
        /// 学生Id
        /// </summary>
        [JsonProperty("sId")]
        [ProtoMember(1)]
        public string StudentId { get; set; }

        /// <summary>
        /// 学生名称
        /// </summary>
        [JsonProperty("sName")]
        [ProtoMember(2)]
        public string StudentName { get; set; }

        /// <summary>
        /// 组id
        /// </summary>
        [JsonProperty("gId")]
        [ProtoMember(3)]
        public string GroupId { get; set; }

        /// <summary>
        /// 组名称
        /// </summary>
        [JsonProperty("gName")]
        [ProtoMember(4)]
        public string GroupName { get; set; }


        /// <summary>
        /// 关联设备Id
        /// </summary>
        [JsonProperty("tId")]
        [ProtoMember(5)]
        public string AssociatedTerminalId { get; set; }
        /// <summary>
        /// 关联手宝设备Id
        /// </summary>
        [JsonProperty("pId")]
        [ProtoMember(6)]
        public string AssociatedPenId { get; set; }


    }
}
