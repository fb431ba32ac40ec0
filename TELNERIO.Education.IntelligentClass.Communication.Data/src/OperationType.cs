namespace TELNERIO.Education.IntelligentClass.Communication.Data
{
    /// <summary>
    /// 网络监控消息的操作类型
    /// </summary>
    public enum OperationType
    {
        /// <summary>
        /// 操作，此时需要填写 OperationSource
        /// </summary>
        Operation = 1
    }
}
