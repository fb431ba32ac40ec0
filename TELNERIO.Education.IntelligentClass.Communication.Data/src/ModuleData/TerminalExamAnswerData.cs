using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 终端提交的考试答案数据
    /// 例如：中控服务器解析学生终端提交过来的答題數據，并将数据传入到此对象
    /// </summary>
    [ProtoContract]
    public class TerminalExamAnswerData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("userId")]
        [ProtoMember(1)]
        public string UserId { get; set; }
         
        /// <summary>
        /// 学生名字
        /// </summary>
        [JsonProperty("userName")]
        [ProtoMember(2)]
        public string UserName { get; set; }

        /// <summary>
        /// 答题耗时
        /// </summary>
        [JsonProperty("consumeTime")]
        [ProtoMember(3)]
        public string ConsumeTime { get; set; }

        /// <summary>
        /// 答题提交时间
        /// </summary>
        [JsonProperty("submitTime")]
        [ProtoMember(4)]
        public string SubmitTime { get; set; }

        /// <summary>
        /// 提交类型
        /// 例如："已作答"，"未作答"
        /// </summary>
        [JsonProperty("commitType")]
        [ProtoMember(5)]
        public string CommitType { get; set; }

        /// <summary>
        /// 题目ID列表
        /// </summary>
        [JsonProperty("paperQuesIdList")]
        [ProtoMember(6)]
        public List<string> PaperQuesIdList { get; set; }

        /// <summary>
        /// 学生所选的答案ID列表
        /// </summary>
        [JsonProperty("paperQuesAnswerList")]
        [ProtoMember(7)]
        public List<string> PaperQuesAnswerList { get; set; }

        /// <summary>
        /// 协议类型，对应<C2MExamEvent>
        /// 选择 = 1
        /// 键入 = 3
        /// </summary>
        [JsonProperty("protocol")]
        [ProtoMember(8)]
        public int Protocol { get; set; }

        /// <summary>
        /// 数据类型，对应<C2MExamDataType>
        /// 准备考试 = 1
        /// 考试中 = 2
        /// </summary>
        [JsonProperty("dataType")]
        [ProtoMember(9)]
        public int DataType { get; set; }

        /// <summary>
        /// 提交的原始数据
        /// </summary>
        [JsonProperty("commitData")]
        [ProtoMember(10)]
        public string CommitData { get; set; }
    }
}
