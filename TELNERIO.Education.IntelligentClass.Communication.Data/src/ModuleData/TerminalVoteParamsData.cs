/*
 * One student's vote, pairing the student id with the chosen answer, in JSON and protobuf.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// With several choices, the letters arrive joined in the single VoteResult string.
    /// </summary>
    [ProtoContract]
    public class TerminalVoteParamsData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("studentId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// 投票结果
        /// A/B/AC
        /// </summary>
        [JsonProperty("answer")]
        [ProtoMember(2)]
        public string VoteResult { get; set; }
    }
}
