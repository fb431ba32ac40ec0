/*
 * Carries one student terminal's writing snapshot: a JPEG background, an opaque block of stroke
 * bytes, the stroke canvas size, two address strings and a count of strokes so far. These are
 * serialized as JSON and as protobuf members 1 to 9. HandwritingData is raw bytes, so its inner
 * format is set by whoever fills it, and this class does not parse it. JSON keys such as
 * handwritingWdith must keep their exact spelling, because Json.NET matches them against what the
 * other end sends.
 */
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 书写数据：屏幕检测、学生截屏
    /// 1）用于接收PAD返回的截屏数据
    /// 2）用于接收PAD返回的板书数据
    /// 3）用于接收C/S返回的屏幕检测数据
    /// </summary>
    [ProtoContract]
    public class TerminalWritingData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("studentId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// Ptad=2，Pc=1，Phone=3
        /// </summary>
        [JsonProperty("studentTerminalType")]
        [ProtoMember(2)]
        public StudentTerminalType TerminalType { get; set; }

        /// <summary>
        /// 背景图片数据（jpeg格式）
        /// </summary>
        [JsonProperty("writingJpegData")]
        [ProtoMember(3)]
        public byte[] WritingJpegData { get; set; }

        /// <summary>
        /// 笔迹数据（外部使用时需要调用这个方法进行序列化TerminalWritingDataExtension.SerializeHandWritingData）
        /// </summary>
        [JsonProperty("handwritingData")]
        [ProtoMember(4)]
        public byte[] HandwritingData { get; set; }

        /// <summary>
        /// 事例：1370
        /// </summary>
        [JsonProperty("handwritingWdith")]
        [ProtoMember(5)]
        public int HandwritingWdith { get; set; }

        /// <summary>
        /// 事例：965
        /// </summary>
        [JsonProperty("handwritingHeight")]
        [ProtoMember(6)]
        public int HandwritingHeight { get; set; }

        /// <summary>
        /// Like PenPageAddress, this is free text, and this class checks neither its format nor
        /// whether it is present.
        /// </summary>
        [JsonProperty("writingSubscribeUrl")]
        [ProtoMember(7)]
        public string WritingSubscribeUrl { get; set; }

        /// <summary>
        /// 笔记数据的接收路径
        /// </summary>
        [JsonProperty("penPageAddress")]
        [ProtoMember(8)]
        public string PenPageAddress { get; set; }

        /// <summary>
        /// 表示学生终端已获取的笔迹信息中的笔迹次数.-1:表示终端并不能获取次数(同时TerminalWritingData<22730>大包通信中的handwritingData也为空).0:表示已做出笔迹，但笔迹为空白(不等于第一次笔迹)
        /// </summary>
        [JsonProperty("handwritingCount")]
        [ProtoMember(9)]
        public int HandwritingCount { get; set; }
    }
}
