/*
 * Lets a command declare its scope, either global or a list of target ids, and decide for each
 * terminal whether that terminal should respond.
 */
using System.Collections.Generic;

namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 带作用域的命令，终端据此判断是否响应
    /// </summary>
    public interface ICommandTargetScope
    {
        CommandTargetType CommandTargetType { get; set; }

        List<string> CommandTargetList { get; set; }

        bool IsNeedToResponseCommand(string targetId);
    }
}
