namespace TELNERIO.Education.IntelligentClass.Communication.Data.Heartbeat
{
    /// <summary>
    /// 学生配额状态，正常状态是空闲，一些特殊状态需要清除
    /// </summary>
    public enum StudentQuotaStatusType
    {
        /// <summary>
        /// 空闲（正常状态）
        /// </summary>
        Available = 0,
        /// <summary>
        /// 配额被复用，平板已解除绑定
        /// </summary>
        Reuse = 1
    }
}
