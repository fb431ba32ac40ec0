namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生加入班级的方式类型
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum StudentJoinClassType
    {
    }
}
