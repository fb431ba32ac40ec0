namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 答题卡数据类型
    /// </summary>
    public enum CommitDataType
    {
        /// <summary>
        /// 选择
        /// </summary>
        Choice = 1,
        /// <summary>
        /// 键入
        /// </summary>
        Input = 3
    }
}
