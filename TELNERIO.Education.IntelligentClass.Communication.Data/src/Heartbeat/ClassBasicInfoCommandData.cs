using Newtonsoft.Json;
using ProtoBuf;


namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 获取和更新课堂基本信息基本信息的参数
    /// </summary>
    [ProtoContract]
    public class ClassBasicInfoCommandData
    {
        /// <summary>
        /// 学生加入班级的方式类型
        /// </summary>
        [JsonProperty("studentJoinClassType")]
        [ProtoMember(1)]
        public StudentJoinClassType StudentJoinClassType { get; set; }


        #region 数据初始化的时候使用

        /// <summary>
        /// 软件版本号
        /// </summary>
        [JsonProperty("teacherSoftwareVersion")]
        [ProtoMember(2)]
        public string TeacherSoftwareVersion { get; set; }

        /// <summary>
        /// 互动id
        /// </summary>
        [JsonProperty("interactiveId")]
        [ProtoMember(3)]
        public string InteractiveId { get; set; }

        /// <summary>
        /// 班级id
        /// </summary>
        [JsonProperty("classId")]
        [ProtoMember(4)]
        public string ClassId { get; set; }

        /// <summary>
        /// 班级名称
        /// </summary>
        [JsonProperty("className")]
        [ProtoMember(5)]
        public string ClassName { get; set; }


        /// <summary>
        /// 老师id
        /// </summary>
        [JsonProperty("teacherId")]
        [ProtoMember(6)]
        public string TeacherId { get; set; }



        /// <summary>
        /// 老师的名称
        /// </summary>
        [JsonProperty("teacherName")]
        [ProtoMember(7)]
        public string TeacherName { get; set; }

        /// <summary>
        /// 科目id
        /// </summary>
        [JsonProperty("subjectId")]
        [ProtoMember(8)]
        public string SubjectId { get; set; }

        /// <summary>
        /// 科目名称
        /// </summary>
        [JsonProperty("subjectFullName")]
        [ProtoMember(9)]
        public string SubjectFullName { get; set; }

        /// <summary>
        /// 章节名
        /// </summary>
        [JsonProperty("chapterName")]
        [ProtoMember(10)]
        public string ChapterName { get; set; }

        /// <summary>
        /// 组播IP
        /// </summary>
        [JsonProperty("commandGroupIp")]
        [ProtoMember(11)]
        public string CommandGroupIp { get; set; }


        /// <summary>
        /// 组播端口
        /// </summary>
        [JsonProperty("comandGroupPort")]
        [ProtoMember(12)]
        public ushort ComandGroupPort { get; set; }

        /// <summary>
        /// 远程控制命令监听端口
        /// </summary>
        [JsonProperty("remoteControlCommandListenPort")]
        [ProtoMember(13)]
        public ushort RemoteControlCommandListenPort { get; set; }


        /// <summary>
        /// 终端心跳监听端口
        /// </summary>
        [JsonProperty("ternimalHeartBeatListenPort")]
        [ProtoMember(14)]
        public ushort TernimalHeartBeatListenPort { get; set; }

        /// <summary>
        /// 终端获取班级详细信息的方式
        /// </summary>
        [JsonProperty("ternimalGetClassDetailInfoType")]
        [ProtoMember(15)]
        public TernimalGetInfoType TernimalGetClassDetailInfoType { get; set; }


        /// <summary>
        /// 终端请求班级详细信息的端口
        /// </summary>
        [JsonProperty("ternimalRequestClassDetailInfoPort")]
        [ProtoMember(16)]
        public ushort TernimalRequestClassDetailInfoPort { get; set; }


        /// <summary>
        /// 是否被授权
        /// </summary>
        [JsonProperty("isAuthorized")]
        [ProtoMember(17)]
        public bool IsAuthorized { get; set; }

        /// <summary>
        /// 授权的最大终端数量,本系统中，这个值等于授权的学生数量，
        /// </summary>
        [JsonProperty("maxClientCount")]
        [ProtoMember(18)]
        public uint MaxClientCount { get; set; }

        /// <summary>
        /// 学生列表
        /// </summary>
        [JsonProperty("studentList")]
        [ProtoIgnore]
        public StudentJoinClassInfoList StudentList { get; set; }

        /// <summary>
        /// 班级的互动信息，这个信息保存在广播方
        /// </summary>
        [JsonIgnore]
        [ProtoMember(19)]
        public ClassInteractiveInfo ClassInteractiveInfo { get; set; }


        /// <summary>
        /// 保留的监听端口，用于报文获取执行文件回馈的数据包
        /// </summary>
        [JsonProperty("reservedListenPort1")]
        [ProtoMember(20)]
        public ushort ReservedListenPort1 { get; set; }

        /// <summary>
        /// 老师登陆方式
        /// </summary>
        [JsonProperty("teacherLoginType")]
        [ProtoMember(21)]
        public LoginType TeacherLoginType { get; set; }

        /// <summary>
        /// pin码
        /// </summary>
        [JsonProperty("pinCode")]
        [ProtoMember(22)]
        public string PinCode { get; set; }


        /// <summary>
        /// 互动类型，例如单设别互动，双设备互动
        /// </summary>
        [JsonProperty("remoteControlType")]
        [ProtoMember(23)]
        public RemoteControlType RemoteControlType { get; set; }

        /// <summary>
        /// 课次编号
        /// </summary>
        [JsonProperty("courseNum")]
        [ProtoMember(24)]
        public string CourseNum { get; set; }

        #endregion

    }
}
