namespace TELNERIO.Education.IntelligentClass.Communication.Data.Command
{
    /// <summary>
    /// 教师命令数据包，由 TeacherCommandPool 保存；调用方不读取其中的成员
    /// </summary>
    public class TeacherCommandData
    {
    }
}
