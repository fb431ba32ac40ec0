namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 互动答题卡发送的命令
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum FileSendCommand
    {
    }
}
