/*
 * Describes one network message for monitoring: its direction, both endpoints, the student
 * identity, protocol labels, the operation that caused it and a loosely typed extra payload. It is
 * serialized as JSON and as protobuf with fixed field numbers 1 to 14. The parameterless
 * constructor fills a complete default record, and the three-argument constructor runs it first
 * and then sets only the operation classification. Field 14 uses protobuf-net's DynamicType, so
 * Additional's runtime type is written with its value and must be available to the reader.
 */
using ProtoBuf;
using System;
using Newtonsoft;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 发送端获取到的等待被发送的网络监控消息
    /// </summary>
    [ProtoContract]
    public class NetworkMonitor
    {
        /// <summary>
        /// 传输方向
        /// 1.接收,2.发送
        /// </summary>
        [JsonProperty("transmissionDirection")]
        [ProtoMember(1)]
        public int TransmissionDirection { get; set; }

        /// <summary>
        /// 终端IP
        /// 发送方:消息发往的IP
        /// 接收方:消息来源的IP
        /// </summary>
        [JsonProperty("terminalIP")]
        [ProtoMember(2)]
        public string TerminalIP { get; set; }

        /// <summary>
        /// 终端端口
        /// 发送方:消息发往的端口
        /// 接收方:消息来源的端口
        /// </summary>
        [JsonProperty("terminalPort")]
        [ProtoMember(3)]
        public ushort TerminalPort { get; set; }

        /// <summary>
        /// 学生ID
        /// 发送方:为:0
        /// 接收方:消息来源的学生ID
        /// </summary>
        [JsonProperty("stuId")]
        [ProtoMember(4)]
        public string StuId { get; set; }

        /// <summary>
        /// 学生名称
        /// 发送方:为空
		/// 接收方:消息来源的学生名称
		///	如果对方没有发送StuName值,这里设置为空
        /// </summary>
        [JsonProperty("stuName")]
        [ProtoMember(5)]
        public string StuName { get; set; }

        /// <summary>
        /// 协议类型
        /// 发送方和接收方的意思 ，跟 TransmissionDirection的值有关
        /// </summary>
        [JsonProperty("protocolType")]
        [ProtoMember(6)]
        public string ProtocolType { get; set; }

        /// <summary>
        /// 协议方式
        /// 发送方和接收方的意思 ，跟 TransmissionDirection的值有关
        /// 组播/单播
        /// </summary>
        [JsonProperty("protocolMode")]
        [ProtoMember(7)]
        public string ProtocolMode { get; set; }

        /// <summary>
        /// 发送方的IP
        /// 发送方:填写本机IP,假如接收不到本机IP,填写 0.0.0.0
        /// 接收方:消息来源的IP
        /// </summary>
        [JsonProperty("sendIP")]
        [ProtoMember(8)]
        public string SendIP { get; set; }

        /// <summary>
        /// 发送方的端口
        /// 发送方:填写本机端口,假如接收不到本机端口,填写 0
        /// 接收方:消息来源的端口
        /// </summary>
        [JsonProperty("sendPort")]
        [ProtoMember(9)]
        public ushort SendPort { get; set; }

        /// <summary>
        /// 操作类型
        /// </summary>
        [JsonProperty("operationType")]
        [ProtoMember(10)]
        public OperationType OperationType { get; set; }

        /// <summary>
        /// 操作源头,只有OperationType值为Operation的才需要填写这个属性
        /// </summary>
        [JsonProperty("operationSource")]
        [ProtoMember(11)]
        public OperationSource OperationSource { get; set; }

        /// <summary>
        /// 操作模块
        /// </summary>
        [JsonProperty("operationModule")]
        [ProtoMember(12)]
        public OperationModule OperationModule { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonProperty("operationTime")]
        [ProtoMember(13)]
        public DateTime OperationTime { get; set; }

        /// <summary>
        /// 附加属性,必须是可以被Protobuf.AutoType序列化的
        /// </summary>
        [JsonProperty("additional")]
        [ProtoMember(14, DynamicType = true)]
        public object Additional { get; set; }

        public NetworkMonitor()
        {
            // Direction 1 is the receive value in the field's 1/2 scheme, so a caller building a
            // send record must set 2 afterwards.
            TransmissionDirection = 1;
            TerminalIP = "0.0.0.0";
            TerminalPort = 0;
            StuId = "0";
            StuName = "";
            // The protocol defaults to UDP with multicast mode, so a unicast or non-UDP message
            // needs both fields overwritten.
            ProtocolType = "UDP";
            ProtocolMode = "组播";
            SendIP = "0.0.0.0";
            SendPort = 0;
            // The time is stamped with local time when the object is built, not when it is sent,
            // so a record built early carries that earlier time.
            OperationTime = DateTime.Now;
        }

        /// <summary>
        /// Chaining with : this() applies every default above before the three classification
        /// fields are set. The parameter names shadow the properties, which is why the assignments
        /// need this.
        /// </summary>
        public NetworkMonitor(OperationType OperationType, OperationSource OperationSource, OperationModule OperationModule) : this()
        {
            this.OperationType = OperationType;
            this.OperationSource = OperationSource;
            this.OperationModule = OperationModule;
        }
    }
}
