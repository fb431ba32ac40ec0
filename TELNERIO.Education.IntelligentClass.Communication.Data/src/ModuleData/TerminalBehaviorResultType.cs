/*
 * Two-state result of a terminal action: 0 is unfinished, which is also the default value, and 1
 * is finished.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.ModuleData
{
    /// <summary>
    /// 终端行为的结果，例如文件是否接收完成
    /// </summary>
    public enum TerminalBehaviorResultType
    {
        Unfinished = 0,
        Finished = 1
    }
}
