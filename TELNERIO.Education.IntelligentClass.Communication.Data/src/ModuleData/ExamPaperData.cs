/*
 * An exam paper travels as ExamPaperData wrapping one ExamPaperDataContent, which holds the
 * question list and a spare protocol number.
 */
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// Protocol is reserved and reads as 0 whenever the sender leaves it out.
    /// </summary>
    [ProtoContract]
    public class ExamPaperDataContent
    {
        /// <summary>
        /// 所有题目列表
        /// </summary>
        [JsonProperty("list")]
        [ProtoMember(1)]
        public List<ExamQuestionData> Questions { get; set; }

        /// <summary>
        /// 协议类型，备用
        /// </summary>
        [JsonProperty("protocol")]
        [ProtoMember(2)]
        public int Protocol { get; set; }
    }

    /// <summary>
    /// The wrapper reproduces the JSON shape {"data": {...}}, so the payload nests under a data
    /// key.
    /// </summary>
    [ProtoContract]
    public class ExamPaperData
    {
        /// <summary>
        /// 数据包
        /// </summary>
        [JsonProperty("data")]
        [ProtoMember(1)]
        public ExamPaperDataContent Data { get; set; }
    }
}
