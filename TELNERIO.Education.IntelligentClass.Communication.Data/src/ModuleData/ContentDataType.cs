namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 命令请求体 00710 的 contentDataType 值
    /// </summary>
    public enum ContentDataType
    {
        /// <summary>
        /// 显示
        /// </summary>
        Show = 1,
        /// <summary>
        /// 不再提示
        /// </summary>
        NoMorePrompt = 2
    }
}
