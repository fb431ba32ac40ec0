using ProtoBuf;
using System.Collections.Generic;
using Newtonsoft.Json;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 终端中的文件的接收状态
    /// </summary>
    [ProtoContract]
    public class TerminalFileItemRecvState
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        [JsonProperty("id")]
        [ProtoMember(1)]
        public string FileID { get; set; }

        /// <summary>
        /// 这个值可能会为 null/0/1
        /// </summary>
        [JsonProperty("isFinish")]
        [ProtoMember(2)]
        public TerminalBehaviorResultType IsFinish { get; set; }
    }

    /// <summary>
    /// 终端返回的文件接收结果反馈
    /// </summary>
    [ProtoContract]
    public class TerminalFileRecvResultFeedbackParamsData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("studentId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// 所有文件信息数据
        /// </summary>
        [JsonProperty("fileStates")]
        [ProtoMember(2)]
        public List<TerminalFileItemRecvState> FileStates { get; set; }
    }
}
