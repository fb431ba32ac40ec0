namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 命令作用域
    /// </summary>
    public enum CommandTargetType
    {
        /// <summary>
        /// 所有终端都响应
        /// </summary>
        Global = 0,
        /// <summary>
        /// 只有目标列表中的终端响应
        /// </summary>
        Specified = 1
    }
}
