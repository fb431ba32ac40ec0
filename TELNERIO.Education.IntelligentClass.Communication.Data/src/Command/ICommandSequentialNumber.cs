/*
 * Marks a command that carries a 64-bit sequence number, which its holder can both read and set.
 */
namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 带序列号的命令
    /// </summary>
    public interface ICommandSequentialNumber
    {
        long CommandSequentialNumber { get; set; }
    }
}
