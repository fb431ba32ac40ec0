namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 课堂上课操作子命令
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum ClassRoomOper
    {
    }
}
