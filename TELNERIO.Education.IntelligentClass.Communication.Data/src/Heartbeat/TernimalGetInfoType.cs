namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 终端获取班级详细信息的方式
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum TernimalGetInfoType
    {
    }
}
