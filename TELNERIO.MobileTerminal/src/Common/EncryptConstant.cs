namespace TELNERIO.MobileTerminal.Common
{
    /// <summary>
    /// 加密的常量
    /// </summary>
    public static class EncryptConstant
    {
        /// <summary>
        /// DES密钥[密钥必须为8个字符]
        /// </summary>
        public static readonly string DesSecretKey = "CHANGEME";
        /// <summary>
        /// DES向量[必须为8个字符]
        /// </summary>
        public static readonly string DesInitialVector = "CHANGEIV";
    }
}
