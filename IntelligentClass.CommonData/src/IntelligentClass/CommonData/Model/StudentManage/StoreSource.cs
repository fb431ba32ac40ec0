namespace IntelligentClass.CommonData.Model.StudentManage
{
    /// <summary>
    /// 数据来源
    /// </summary>
    public enum StoreSource
    {
        /// <summary>
        /// 云端平台
        /// </summary>
        云端平台 = 0,
        /// <summary>
        /// 互动课堂平台
        /// </summary>
        互动课堂平台 = 1
    }
}
