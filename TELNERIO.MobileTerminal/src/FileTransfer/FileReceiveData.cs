namespace TELNERIO.MobileTerminal.FileTransfer
{
    /// <summary>
    /// 文件接收数据
    /// </summary>
    public class FileReceiveData
    {
        /// <summary>
        /// 文件ID
        /// </summary>
        public int FileID { get; set; }
        /// <summary>
        /// 文件MD5
        /// </summary>
        public string MD5 { get; set; }
        /// <summary>
        /// 文件名称
        /// </summary>
        public string ShortName { get; set; }
        /// <summary>
        /// 本地缓存文件路径
        /// </summary>
        public string LocalFilePath { get; set; }
        /// <summary>
        /// 文件大小
        /// </summary>
        public uint TotalSize { get; set; }
        /// <summary>
        /// 已接收到的大小
        /// </summary>
        public uint HasReceivedSize { get; set; }
        /// <summary>
        /// 文件的来源
        /// </summary>
        public int FileSource { get; set; }
        /// <summary>
        /// 文件的扩展名
        /// </summary>
        public string FileExtension { get; set; }
    }
}
