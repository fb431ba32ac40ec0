/*
 * Carries the student screen shown to the class: which student, a reserved protocol number, the
 * latest screenshot bytes and an optional handwriting-image path, as JSON and protobuf. A student
 * id equal to the character 0 is a stop signal rather than a real student, so consumers must test
 * for it before looking the id up.
 */
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// DataProtocol is a ushort, so it ranges from 0 to 65535. DataContent holds a whole image, and
    /// nothing here limits its size.
    /// </summary>
    [ProtoContract]
    public class TerminalShowerScreenData
    {
        /// <summary>
        /// 学生ID
        /// <P>如果这个值为字符0，则表示指示服务端停止学生上屏</P>
        /// </summary>
        [JsonProperty("showerInteractiveId")]
        [ProtoMember(1)]
        public string TerminalShowerInteractiveId { get; set; }

        /// <summary>
        /// 数据协议，备用
        /// </summary>
        [JsonProperty("dataProtocol")]
        [ProtoMember(2)]
        public ushort DataProtocol { get; set; }

        /// <summary>
        /// 数据正文
        /// <P>
        /// byte数组:从<showerInteractiveId>字段中对应的学生终端获取到的最新屏幕截图
        /// </P>.
        /// </summary>
        [JsonProperty("dataContent")]
        [ProtoMember(3)]
        public byte[] DataContent { get; set; }

        /// <summary>
        /// 需要显示的图片内容。
        /// <P>
        /// 是笔迹数据的接收路径.为空时，清空显示笔迹层内容；非空时只要不为空白，有前缀的路径或不带前缀的相对路径都可以。
        /// 例如：
        /// 相对路径: base92//upload_dir/ipad/penData/data/20140515_18/1400143505594.jpg
        /// </P>
        /// <para>例如带无前缀有斜杠的：base92//upload_dir/ipad/penData/data/20140515_18/1400143505594.jpg</para>
        /// <para>例如带无前缀无斜杠的：upload_dir/ipad/penData/data/20140515_18/1400143505594.jpg</para>
        /// </summary>
        [JsonProperty("penPageAddress")]
        [ProtoMember(4)]
        public string PenPageAddress { get; set; }
    }
}
