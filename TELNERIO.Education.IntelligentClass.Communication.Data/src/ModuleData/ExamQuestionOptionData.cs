/*
 * One answer choice of a question: its letter label, its text and a spare correctness flag, with
 * JSON and protobuf mappings.
 */
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// OrderABC must agree with the option's index in OptionCollection, so A pairs with index 0 and
    /// B with index 1.
    /// </summary>
    [ProtoContract]
    public class ExamQuestionOptionData
    {
        /// <summary>
        /// 答案序号，同时也是<ExamQuestionData>的OptionCollection列表的位置序号。例如：A、B、C...以此类推
        /// </summary>
        [JsonProperty("orderABC")]
        [ProtoMember(1)]
        public string OrderABC { get; set; }

        /// <summary>
        /// 题目选项的内容
        /// </summary>
        [JsonProperty("Content")]
        [ProtoMember(2)]
        public string Content { get; set; }

        /// <summary>
        /// 当前选项是不是正确答案，备用
        /// </summary>
        [JsonProperty("IsRight")]
        [ProtoMember(3)]
        public bool IsRight { get; set; }
    }

}
