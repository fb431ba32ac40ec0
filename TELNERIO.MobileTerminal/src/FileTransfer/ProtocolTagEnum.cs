namespace TELNERIO.MobileTerminal.FileTransfer
{
    /// <summary>
    /// 该枚举公开数据的类型
    /// </summary>
    public enum ProtocolTagEnum
    {
        /// <summary>
        /// The values are 16-bit wire tags; 0 matches no handled case.
        /// </summary>
        None,

        /// <summary>
        /// 命令[包括:文件信息]
        /// </summary>
        JsonCommand = 1,
        /// <summary>
        /// 文件传输
        /// </summary>
        Files,
        /// <summary>
        /// 文件传输进度
        /// </summary>
        ProgressResult
    }
}
