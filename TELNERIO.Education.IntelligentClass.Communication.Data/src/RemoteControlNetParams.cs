/*
 * Carries the control server's port together with the settings of each local network interface:
 * its IPv4 address as a 32-bit number, Wi-Fi SSID, encryption key and hotspot flag.
 * RemoteControlNetParams is the envelope and owns the list of LocalNetSetting entries, for JSON
 * and protobuf.
 */
using Newtonsoft;
using ProtoBuf;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// The address is a uint, so converting it to or from dotted text needs the same byte order at
    /// both ends.
    /// </summary>
    [ProtoContract]
    public class LocalNetSetting
    {
        /// <summary>
        /// 本机IP IPV4
        /// </summary>
        [JsonProperty("hostAddress")]
        [ProtoMember(1)] 
        public uint HostAddress { get; set; }

        /// <summary>
        /// Wifi热点名称
        /// </summary>
        [JsonProperty("ssid")]
        [ProtoMember(2)] 
        public string Ssid { get; set; }

        /// <summary>
        /// 网络加密密钥
        /// </summary>
        [JsonProperty("encryptKey")]
        [ProtoMember(3)] 
        public string EncryptKey { get; set; }
        /// <summary>
        /// 是否为本地热点，历史原因这个字段实际类型为STRING类型（Android端数据类型转换的Bug）
        /// true or false
        /// </summary>
        [JsonProperty("isHotspot")]
        [ProtoMember(4)] 
        public bool IsHotspot { get; set; }
    }

    /// <summary>
    /// ServerPort ranges from 0 to 65535. LocalNetSettings is not initialized here, so it stays
    /// null until it is set or deserialized.
    /// </summary>
    [ProtoContract]
    public class RemoteControlNetParams
    {
        /// <summary>
        /// 中控端口
        /// 这里会改变 IntelligentClassEnv.reomoteControlNetParams.ServerPort的值 ，原本的写法是ushort
        /// </summary>
        [JsonProperty("serverPort")]
        [ProtoMember(1)]
        public ushort ServerPort { get; set; }

        /// <summary>
        /// 本机所有网络接口列表
        /// </summary>
        [JsonProperty("localNetSettings")]
        [ProtoMember(2)]
        public List<LocalNetSetting> LocalNetSettings { get; set; }
    }
}
