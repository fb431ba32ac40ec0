using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 终端提交答题卡数据
    /// 例如：服务器解析学生提交的答题卡数据，并转换成这个类对象
    /// </summary>
    [ProtoContract]
    public class TerminalAnswerCardData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("studentId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// 学生终端类型
        /// </summary>
        [JsonProperty("studentTerminalType")]
        [ProtoMember(2)]
        public StudentTerminalType TerminalType { get; set; }

        /// <summary>
        /// 答题卡数据类型
        /// 1// 选择
        /// 3// 键入
        /// </summary>
        [JsonProperty("dataType")]
        [ProtoMember(3)]
        public CommitDataType DataType { get; set; }

        /// <summary>
        /// 答案数据集合json
        /// </summary>
        [JsonProperty("answerJson")]
        [ProtoMember(4)]
        public string AnswerData { get; set; }

        /// <summary>
        /// 答题卡提交时间
        /// </summary>
        [JsonProperty("submitTime")]
        [ProtoMember(5)]
        public string SubmitTime { get; set; }

        /// <summary>
        /// 命令请求体 <00710 的 contentDataType 值
        ///  1 显示
        ///  2 不再提示
        /// </summary>
        [JsonProperty("contentDataType")]
        [ProtoMember(6)]
        public ContentDataType ContentDataType { get; set; }
    }
}
