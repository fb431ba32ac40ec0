namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 班级类型
    /// </summary>
    public enum ClassType
    {
        /// <summary>
        /// 虚拟班
        /// </summary>
        虚拟班,
        /// <summary>
        /// 行政班
        /// </summary>
        行政班,
        /// <summary>
        /// 教学班
        /// </summary>
        教学班
    }
}
