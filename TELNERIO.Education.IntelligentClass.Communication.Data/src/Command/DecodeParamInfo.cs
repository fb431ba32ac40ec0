/*
 * Carries a decoder's width, height, frame rate and an opaque byte blob of extra parameters,
 * serialisable both as JSON under the given names and as protobuf.
 */
using ProtoBuf;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// The ProtoMember numbers 1 to 4 are what identify each field on the protobuf wire, so
    /// renumbering them breaks exchange with peers that use the existing numbers.
    /// </summary>
    [ProtoContract]
    public class DecodeParamInfo : IDecodeParams
    {
        /// <summary>
        /// 解码器宽度
        /// </summary>
        [JsonProperty("decodeWith")]
        [ProtoMember(1)]
        public int DecodeWith { get; set; }
        /// <summary>
        /// 解码器高度
        /// </summary>
        [JsonProperty("decodeHeight")]
        [ProtoMember(2)]
        public int DecodeHeight { get; set; }
        /// <summary>
        /// 解码器帧率
        /// </summary>
        [JsonProperty("fps")]
        [ProtoMember(3)]
        public int Fps { get; set; }
        /// <summary>
        /// 解码器附带的参数
        /// </summary>
        [JsonProperty("decodeParams")]
        [ProtoMember(4)]
        public byte[] DecodeParams { get; set; }
    }
}
