namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 操作模块
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum OperationModule
    {
    }
}
