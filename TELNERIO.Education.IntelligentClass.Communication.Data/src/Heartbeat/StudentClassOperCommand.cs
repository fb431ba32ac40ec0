namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生终端请求的课堂操作
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum StudentClassOperCommand
    {
    }
}
