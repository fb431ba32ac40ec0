/*
 * Holds one monitoring result from a student terminal: the student id, whether it was a screenshot
 * or a remote-control session, the screenshot bytes and a handwriting page path.
 */
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// ScreenJpegData is kept as raw JPEG bytes, so a caller that needs an image must decode it
    /// itself.
    /// </summary>
    [ProtoContract]
    public class TerminalMonitorData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("interactiveId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// 监控类型：截图 = 1、远控 = 2
        /// </summary>
        [JsonProperty("monitorType")]
        [ProtoMember(2)]
        public TerminalMonitorType TerminalMonitorType { get; set; }

        /// <summary>
        /// 截图数据的图片，如果为空则表示从该设备获取数据失败
        /// </summary>
        [JsonProperty("screenJpegData")]
        [ProtoMember(3)]
        public byte[] ScreenJpegData { get; set; }//原始类型为:ImageSource

        /// <summary>
        /// 手写数据的接收路径
        /// </summary>
        [JsonProperty("penPageAddress")]
        [ProtoMember(4)]
        public string PenPageAddress { get; set; }
    }
}
