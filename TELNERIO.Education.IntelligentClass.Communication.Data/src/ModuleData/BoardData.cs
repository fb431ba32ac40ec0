using ProtoBuf;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// When IsAll is true the student list is left empty and every student is targeted; otherwise
    /// the list names the targets. BoardContent travels as raw bytes in protobuf and as a base64
    /// string in Newtonsoft JSON.
    /// </summary>
    [ProtoContract]
    public class BoardData
    {
        /// <summary>
        /// 是否所有学生，如果为true,则studentIdList为空
        /// </summary>
        [JsonProperty("isAll")]
        [ProtoMember(1)]
        public bool IsAll { get; set; }

        /// <summary>
        /// 学生id列表
        /// </summary>
        [JsonProperty("studentIdList")]
        [ProtoMember(2)]
        public List<string> TerminalInteractiveIdList { get; set; }

        /// <summary>
        /// 书写板背景颜色
        /// #ffffff
        /// </summary>
        [JsonProperty("boardBackgroundColor")]
        [ProtoMember(3)]
        public string BoardBackgroundColor { get; set; }

        /// <summary>
        /// 书写板内容数据，书写板的所有图块 byte[]类型
        /// 例如BoardContent: 为 服务端向终端发送<30900>数据的部分数据，
        /// 这部分为中控http请求得到的响应体数据 JSON.parseObject(res.rawBody, ShowScreenData.class); 其中的data.screenContent
        /// </summary>
        [JsonProperty("boardContent")]
        [ProtoMember(4)]
        public byte[] BoardContent { get; set; }

        /// <summary>
        /// 提示角度
        /// </summary>
        [JsonProperty("angle")]
        [ProtoMember(5)]
        public int Angle { get; set; }
    }
}
