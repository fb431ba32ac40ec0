using Newtonsoft.Json;
using ProtoBuf;



namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 答题卡命令
    /// </summary>
    [ProtoContract]
    public class AnswerCardCommandParams:ICommandProtocolType
    {
        /// <summary>
        /// 所用的协议类型
        /// </summary>
        [JsonProperty("protocolType")]
        [ProtoMember(1)]
        public CommandProtocolType ProtocolType { get; set; }

        /// <summary>
        /// 答题卡操作子命令
        /// </summary>
        [JsonProperty("answerCardSubCommand")]
        [ProtoMember(2)]
        public AnswerCardSubCommand AnswerCardSubCommand { get; set; }

        /// <summary>
        /// 接收学生答案端口,该值在Command.ReceiveAnswerCard命令下设置
        /// </summary>
        [JsonProperty("receiveAnswerPort")]
        [ProtoMember(3)]
        public ushort ReceiveAnswerPort { get; set; }

        /// <summary>
        /// 互动答题卡发送的命令
        /// </summary>
        [JsonProperty("answerCardSendCommand")]
        [ProtoMember(4)]
        public FileSendCommand AnswerCardSendCommand { get; set; }

    }
}
