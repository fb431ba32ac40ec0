namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 操作源头，只有 OperationType 为 Operation 时填写
    /// 调用方未命名任何取值，收到的整数值原样传递
    /// </summary>
    public enum OperationSource
    {
    }
}
