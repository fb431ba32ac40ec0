/*
 * Gathers what one student terminal reports: which student, which terminal kind and id, a
 * class-operation command, and a hand-up flag.
 */
using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// Only JSON names are attached here, with no ProtoContract or ProtoMember attributes.
    /// </summary>
    public class TernimalCommandParams
    {
        /// <summary>
        /// 学生Id
        /// </summary>
        [JsonProperty("studentId")]
        public string StudentId
        {
            get;
            set;
        }
        /// <summary>
        /// 终端类型
        /// </summary>
        [JsonProperty("studentTerminalType")]
        public StudentTerminalType StudentTerminalType
        {
            get;
            set;
        }


        /// <summary>
        /// Serialised under the JSON name "studentClassOperCommand".
        /// </summary>
        [JsonProperty("studentClassOperCommand")]
        public StudentClassOperCommand StudentClassOperCommand
        {
            get;
            set;
        }

        /// <summary>
        /// 终端id
        /// </summary>
        [JsonProperty("terminalId")]
        public string TerminalId
        {
            get;
            set;
        }

        /// <summary>
        /// 是否请求发言
        /// </summary>
        [JsonProperty("isHandup")]
        public bool IsHandup
        {
            get;
            set;
        }


    }
}
