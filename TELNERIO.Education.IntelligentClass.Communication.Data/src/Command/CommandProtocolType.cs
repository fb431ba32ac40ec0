namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 命令所用的协议类型
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum CommandProtocolType
    {
    }
}
