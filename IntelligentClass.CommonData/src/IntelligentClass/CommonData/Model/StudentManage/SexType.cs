namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 性别类型
    /// </summary>
    public enum SexType
    {
        /// <summary>
        /// 未设置
        /// </summary>
        未设置 = -1,
        /// <summary>
        /// 女
        /// </summary>
        女 = 0,
        /// <summary>
        /// 男
        /// </summary>
        男 = 1
    }
}
