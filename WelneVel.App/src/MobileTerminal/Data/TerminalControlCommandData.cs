/*
 * JSON shapes for messages between the phone app and the PC, plus the fixed texts the server puts
 * in refusal notices. The JsonProperty names fix the wire field names. The params fields are typed
 * object, so any value (for example an anonymous object) is serialized as it is into "params" or
 * "commandContent".
 */
using Newtonsoft.Json;

namespace WelneVel.App.MobileTerminal.Data
{
    public static class Tips
    {
        /// <summary>
        /// The static constructor runs once, before first use of any property, and the private
        /// setters leave it as the only place these texts are assigned.
        /// </summary>
        static Tips()
        {
            //WARNING:不要修改顺序
            YDJT_Tip0 = "移动讲台控制";
            // MobileTerminalServer sends this as the Message of a NotifyRemoteControlFail notice
            // when IsAllowEntry is false.
            YDJT_Tip1 = "当前已禁止移动讲台连接";
            // MobileTerminalServer sends this as the Message of a NotifyRemoteControlFail notice
            // when a different IP connects while a controller is already active.
            YDJT_Tip2 = "PC已被控制，当前不允许连接";
            YDJT_Tip3 = "当前不允许连接";
            YDJT_Tip4 = "解析命令参数失败";
            YDJT_Tip5 = "用户已取消操作";
            YDJT_Tip6 = "您已被移除连接";
            YDJT_Tip7 = "用户已关闭连接";
            YDJT_Tip8 = "启动失败";
        }
        public static string YDJT_Tip0 { get; private set; }
        public static string YDJT_Tip1 { get; private set; }
        public static string YDJT_Tip2 { get; private set; }
        public static string YDJT_Tip3 { get; private set; }
        public static string YDJT_Tip4 { get; private set; }
        public static string YDJT_Tip5 { get; private set; }
        public static string YDJT_Tip6 { get; private set; }
        public static string YDJT_Tip7 { get; private set; }
        public static string YDJT_Tip8 { get; private set; }
    }

    /// <summary>
    /// 手机APP传递给Pc端控制
    /// </summary>
    public class TerminalControlCommandData
    {
        /// <summary>
        /// 控制类型
        /// </summary>
        [JsonProperty("command")]
        public TerminalControlCommandType Command { get; set; }
        /// <summary>
        /// 控制配置文件,序列化后的字符串
        /// </summary>
        [JsonProperty("params")]
        public object CommandParams { get; set; }
    }

    /// <summary>
    /// 手机端有选择的传递信息
    /// 目前主要用于传递手机型号信息
    /// </summary>
    public class MobilePhoneInfo
    {
        /// <summary>
        /// 数据结构实际上是---手机型号-App版本号-手机系统版本-手机型号
        /// </summary>
        [JsonProperty("model")]
        public string Model { get; set; }

        /// <summary>
        /// APP版本号
        /// </summary>
        [JsonProperty("version")]
        public string AppVersion { get; set; }
        /// <summary>
        /// 手机系统版本
        /// </summary>
        [JsonProperty("phoneVersion")]
        public string PhoneVersion { get; set; }
        /// <summary>
        /// 手机型号
        /// </summary>
        [JsonProperty("phoneModelName")]
        public string PhoneModelName { get; set; }


        public override string ToString()
        {
            // The format ends with a trailing space, and null fields format as empty text.
            // Example: Model "A", AppVersion "2.1", PhoneVersion "10" and PhoneModelName "B" give
            // "PhoneInfo:A Ver:2.1 10 B ".
            return string.Format("PhoneInfo:{0} Ver:{1} {2} {3} ",
            Model, AppVersion, PhoneVersion, PhoneModelName);
        }
    }

    /// <summary>
    /// 向客户端的反馈信息
    /// </summary>
    public class NotifyClientCommandData
    {
        /// <summary>
        /// 命令头,为NotifyClientOperType,用于判断具体的指令
        /// </summary>
        [JsonProperty("commandHeader")]
        public NotifyClientOperType CommandHeader { get; set; }
        /// <summary>
        /// 控制配置文件,序列化后的字符串
        /// </summary>
        [JsonProperty("commandContent")]
        public object CommandParams { get; set; }
    }

}
