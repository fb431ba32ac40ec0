namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 监控类型
    /// </summary>
    public enum TerminalMonitorType
    {
        /// <summary>
        /// 截图
        /// </summary>
        Screenshot = 1,
        /// <summary>
        /// 远控
        /// </summary>
        RemoteControl = 2
    }
}
