namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 答题卡操作子命令
    /// </summary>
    public enum AnswerCardSubCommand
    {
        /// <summary>
        /// 接收学生答案，此时设置 ReceiveAnswerPort
        /// </summary>
        ReceiveAnswerCard = 1
    }
}
