using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 课堂操作类命令参数集
    /// </summary>
    [ProtoContract]
    public class ClassOperCommandParams
    {
        /// <summary>
        /// 课堂上课操作子命令
        /// </summary>
        [JsonProperty("classRoomOperSubCommand")]
        [ProtoMember(1)]
        public ClassRoomOper ClassRoomOperSubCommand { get; set; }
    }
}
