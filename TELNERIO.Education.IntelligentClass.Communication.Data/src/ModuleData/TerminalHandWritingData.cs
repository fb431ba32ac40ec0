/*
 * Models a student's handwriting as nested serializable data. TerminalHandWritingData holds the
 * student id, terminal type, page size and a list of strokes. Each HandWritingDataPath is one
 * stroke with a colour, width, pen-or-eraser type and a list of HandWritingDataPoint samples. The
 * same objects round-trip through JSON by the short names and through protobuf by the member
 * numbers, so renaming a key or renumbering a member breaks compatibility with the peer. None of
 * the lists is initialized here, so code reading them must allow for null.
 */
using System;
using System.Collections.Generic;
using ProtoBuf;
using Newtonsoft;
using Newtonsoft.Json;
using TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// A sample carries no timestamp, so its position in the Points list is the only ordering
    /// information.
    /// </summary>
    [ProtoContract]
    public class HandWritingDataPoint
    {
        /// <summary>
        /// Coordinates are whole numbers, so fractional positions cannot be represented.
        /// </summary>
        [JsonProperty("x")]
        [ProtoMember(1)]
        public int X { get; set; }

        [JsonProperty("y")]
        [ProtoMember(2)]
        public int Y { get; set; }

        /// <summary>
        /// Pressure is the only floating-point value in a sample, and this class enforces no range
        /// on it.
        /// </summary>
        [JsonProperty("pressure")]
        [ProtoMember(3)]
        public float Pressure { get; set; }
    }
     
    /// <summary>
    /// Type is a plain int rather than an enum, so values other than 1 (pen) and 2 (eraser)
    /// deserialize without error and must be handled by the consumer.
    /// </summary>
    [ProtoContract]
    public class HandWritingDataPath
    {
        /// <summary>
        /// 画笔颜色
        /// #ff0000
        /// </summary>
        [JsonProperty("paintColor")]
        [ProtoMember(1)]
        public string PaintColor { get; set; }

        /// <summary>
        /// 画笔宽度
        /// </summary>
        [JsonProperty("paintWidth")]
        [ProtoMember(2)]
        public int PaintWidth { get; set; }

        /// <summary>
        /// 1=画笔,2=橡皮擦
        /// write = 1,//画笔
        /// erase = 2//橡皮擦
        /// </summary>
        [JsonProperty("type")]
        [ProtoMember(3)]
        public int Type { get; set; }

        /// <summary>
        /// 存储HandWritingDataPoint类对象
        /// </summary>
        [JsonProperty("points")]
        [ProtoMember(4)]
        public List<HandWritingDataPoint> Points { get; set; }
    }

    /// <summary>
    /// 笔迹数据类
    /// </summary>
    [ProtoContract]
    public class TerminalHandWritingData
    {
        /// <summary>
        /// 学生ID
        /// </summary>
        [JsonProperty("studentId")]
        [ProtoMember(1)]
        public string TerminalInteractiveId { get; set; }

        /// <summary>
        /// Ptad=2，Pc=1，Phone=3，中控编号=4
        /// PtadHD = 5,//HD终端
        /// </summary>
        [JsonProperty("studentTerminalType")]
        [ProtoMember(2)]
        public StudentTerminalType TerminalType { get; set; }

        /// <summary>
        /// 图片宽度
        /// 1370
        /// </summary>
        [JsonProperty("pageWidth")]
        [ProtoMember(3)]
        public int PageWidth { get; set; }

        /// <summary>
        /// 图片高度
        /// 965
        /// </summary>
        [JsonProperty("pageHeight")]
        [ProtoMember(4)]
        public int PageHeight { get; set; }

        /// <summary>
        /// 画笔轨迹存储列表，存储<HandWritingDataPath>类对象
        /// </summary>
        [JsonProperty("paths")]
        [ProtoMember(5)]
        public List<HandWritingDataPath> Paths { get; set; }

        /// <summary>
        /// 当前笔迹数据属于笔迹状态的第几个状态：
        /// 例如：clsid=1896355157 中的笔迹个数：当第一次发布笔迹，指示这个值为1,第二次为2...以此类推。
        /// -1:表示终端并不能获取此字段指示的值
        /// </summary>
        [JsonProperty("handwritingCount")]
        [ProtoMember(6)]
        public int HandwritingCount { get; set; }
    }
}
