namespace IntelligentClass.CommonData.Model
{
    /// <summary>
    /// 是否测试环境
    /// </summary>
    public enum EnvType
    {
        /// <summary>
        /// 测试环境
        /// </summary>
        测试,

        /// <summary>
        /// 正式环境
        /// </summary>
        正式
    }
}
