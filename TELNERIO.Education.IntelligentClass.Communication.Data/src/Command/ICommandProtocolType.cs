/*
 * Marks a command that carries a CommandProtocolType, which its holder can both read and set.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 带协议类型的命令
    /// </summary>
    public interface ICommandProtocolType
    {
        CommandProtocolType ProtocolType { get; set; }
    }
}
