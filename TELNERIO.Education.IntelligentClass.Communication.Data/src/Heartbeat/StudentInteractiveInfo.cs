using Newtonsoft.Json;
using ProtoBuf;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生绑定互动终端信息,增加学生名字
    /// </summary>
    [ProtoContract]
    public class StudentInteractiveInfo
    {
        /// <summary>
        /// 学生id
        /// </summary>
        [JsonProperty("sId")]
        [ProtoMember(1)]
        public string StudentId { get; set; }
        /// <summary>
        /// 学生姓名
        /// </summary>
        [JsonProperty("sName")]
        [ProtoMember(2)]
        public string StudentName { get; set; }
        /// <summary>
        /// 绑定的终端设备的id
        /// </summary>
        [JsonProperty("tId")]
        [ProtoMember(3)]
        public string AssociatedTerminalId { get; set; }


        /// <summary>
        /// 学生配额状态，正常状态是空闲，一些特殊状态需要清除
        /// </summary>
        [JsonProperty("sT")]
        [ProtoMember(4)]
        public StudentQuotaStatusType StudentQuotaStatusType { get; set; }


        /// <summary>
        /// 绑定的手宝设备id
        /// </summary>
        [JsonProperty("pId")]
        [ProtoMember(5)]
        public string AssociatePenId { get; set; }

    }
}
