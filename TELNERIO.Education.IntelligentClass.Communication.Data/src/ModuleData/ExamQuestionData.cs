/*
 * Describes one exam question for terminals: its id, creation time, numeric type, stem text,
 * option list, correct answer, explanation and blank count. It nests ExamQuestionOptionData and is
 * itself listed inside ExamPaperDataContent. Most JSON keys are PascalCase, except optionList, and
 * each must match the peer's spelling exactly.
 */
using ProtoBuf;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// RightAnswer packs every part of the answer into one string. The separator is not defined in
    /// this class, so the writer and the reader must agree on it. Type and BlankCount are plain
    /// ints with no checks here, so consumers must handle any value they receive.
    /// </summary>
    [ProtoContract]
    public class ExamQuestionData
    {
        /// <summary>
        /// 题目ID
        /// </summary>
        [JsonProperty("Id")]
        [ProtoMember(1)]
        public string Id { get; set; }

        /// <summary>
        /// 秒数(未使用)
        /// </summary>
        [JsonProperty("ShowTimeStr")]
        [ProtoMember(2)]
        public string ShowTimeStr { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        [JsonProperty("CreateTime")]
        [ProtoMember(3)]
        public string CreateTime { get; set; }

        /// <summary>
        /// 题目类型
        /// </summary>
        [JsonProperty("Type")]
        [ProtoMember(4)]
        public int Type { get; set; }

        /// <summary>
        /// 题干
        /// </summary>
        [JsonProperty("Content")]
        [ProtoMember(5)]
        public string Content { get; set; }

        /// <summary>
        /// 选项列表
        /// </summary>
        [JsonProperty("optionList")]
        [ProtoMember(6)]
        public List<ExamQuestionOptionData> OptionCollection { get; set; }

        /// <summary>
        /// 答案，使用分隔符分开每个选项的答案
        /// </summary>
        [JsonProperty("RightAnswer")]
        [ProtoMember(7)]
        public string RightAnswer { get; set; }

        /// <summary>
        /// 解析
        /// </summary>
        [JsonProperty("Analysis")]
        [ProtoMember(8)]
        public string Analysis { get; set; }

        /// <summary>
        /// 填空的个数
        /// </summary>
        [JsonProperty("BlankCount")]
        [ProtoMember(9)]
        public int BlankCount { get; set; }
    }
}
