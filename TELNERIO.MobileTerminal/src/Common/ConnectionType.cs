namespace TELNERIO.MobileTerminal.Common
{
    /// <summary>
    /// 连接类型；值为该连接上每个数据包前缀头的字节长度
    /// </summary>
    public enum ConnectionType
    {
        /// <summary>
        /// TCP文件传输：前缀头为2字节的ProtocolTagEnum
        /// </summary>
        TcpFileTransfer = 2
    }
}
