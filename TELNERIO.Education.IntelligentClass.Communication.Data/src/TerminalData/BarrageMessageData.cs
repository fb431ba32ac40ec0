using System;
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.TerminalData
{
    [ProtoContract]
    public class BarrageMessageData
    {
        //发送方 填写 0
        //服务端转发后，下发的是一个自增的数字
        [JsonProperty("Sequence")]
        [ProtoMember(1)]
        public uint Sequence { get; set; }

        [JsonProperty("StudentId")]
        [ProtoMember(2)]
        public string StudentId { get; set; }

        [JsonProperty("Message")]
        [ProtoMember(3)]
        public string Message { get; set; }

        /// <summary>
        /// Time is a DateTime, so its Kind and offset follow each serializer's date handling; both
        /// peers need the same convention.
        /// </summary>
        [JsonProperty("Time")]
        [ProtoMember(4)]
        public DateTime Time { get; set; }
    }

    [ProtoContract]
    public class BarrageMessageAckData
    {
        // 通讯ACK 时，填写<BarrageMessageData>的 Sequence 字段值
        [JsonProperty("Sequence")]
        [ProtoMember(1)]
        public uint Sequence { get; set; }
    }
}
