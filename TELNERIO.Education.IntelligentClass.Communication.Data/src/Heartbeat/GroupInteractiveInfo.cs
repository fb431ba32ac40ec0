/*
 * Represents one named student group, with its id, display name and its members as
 * StudentInteractiveInfo entries. It can be serialized both as JSON and as protobuf.
 */
using System.Collections.Generic;
using Newtonsoft;
using Newtonsoft.Json;
using ProtoBuf;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// The short JSON keys gId and gName and the member numbers 1 to 3 must stay fixed to match
    /// what peers send.
    /// </summary>
    [ProtoContract]
    public class GroupInteractiveInfo
    {
        /// <summary>
        /// 分组ID
        /// </summary>
        [JsonProperty("gId")]
        [ProtoMember(1)]
        public string GroupId { get; set; }

        /// <summary>
        /// 分组名称
        /// </summary>
        [JsonProperty("gName")]
        [ProtoMember(2)]
        public string GroupName { get; set; }

        /// <summary>
        /// 分组学生列表
        /// </summary>
        [JsonProperty("students")]
        [ProtoMember(3)]
        public List<StudentInteractiveInfo> Students { get; set; }
    }
}
