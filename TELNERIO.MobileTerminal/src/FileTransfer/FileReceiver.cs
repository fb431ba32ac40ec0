/*
 * Runs a TCP endpoint for one file-transfer session. A client sends a DES-encrypted JSON command
 * announcing files, gets back the offset to resume each file from, then sends data packets tagged
 * with a file id, which are appended through FileCacheManager. The constructor prepares a
 * year-month cache folder under common application data and deletes sibling folders that sort
 * before it. Start sets up the TcpReceiver and a one-second timer, and Stop undoes this and
 * flushes the cache. toRecvFileAddtionCache holds one tuple per announced file and is shared by
 * the receive handler, the timer callback and the socket-error handler. After each start command,
 * the timer reports progress every second until all announced bytes have arrived or a send fails.
 */
namespace TELNERIO.MobileTerminal.FileTransfer
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Text;
    using TELNERIO.Communication.Foundation.TCP;
    using TELNERIO.MobileTerminal.Common;
    using TELNERIO.Toolkit.Encrypt;
    using TELNERIO.Toolkit.IO;
    using TELNERIO.Toolkit.Serialize;
    using TELNERIO.Toolkit.Synchronization;
    using TELNERIO.Toolkit.Timer;

    /// <summary>
    /// 文件接收器
    /// </summary>
    public class FileReceiver : IDisposable
    {
        /// <summary>
        /// Wire envelope of a JSON command: "command" carries the command code, and "params" the
        /// payload. The payload is kept as object so it can be parsed again into a concrete list.
        /// </summary>
        internal class CommandData
        {
            [Newtonsoft.Json.JsonProperty("command")]
            public CommandHeader CommandHeader { get; set; }

            [Newtonsoft.Json.JsonProperty("params")]
            public object CommandParams { get; set; }
        }

        internal enum CommandHeader
        {
            StartSendFile = 902,
            StopSendFile = 911
        }

        /// <summary>
        /// One file announced in a start command. The lower-case property names match the JSON
        /// keys, and fid links later data packets to this file.
        /// </summary>
        internal class FileItem
        {
            public int fid { get; set; }
            public string fileName { get; set; }
            public string fileExt { get; set; }
            public uint fileSize { get; set; }
            public string md5 { get; set; }
            public int source { get; set; }
        }

        /// <summary>
        /// One entry of the reply to a start command. filePos is the byte offset the client should
        /// resume from, taken from the cache's received count.
        /// </summary>
        internal class FileFeedbackItem
        {
            public int fid { get; set; }
            public string md5 { get; set; }
            public uint filePos { get; set; }
        }

        /// <summary>
        /// 加密的模式
        /// </summary>
        private EncryptMode encryptMode = EncryptMode.DES;

        /// <summary>
        /// 该属性带有文件接收的根目录，用于存储所要缓存文件信息
        /// </summary>
        public readonly string RecvFilesRootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolderOption.DoNotVerify), "ReceivedFiles");
        /// <summary>
        /// TCP数据传输接收器
        /// </summary>
        private TcpReceiver tcpDataReceiver;
        /// <summary>
        /// 文件缓存管理器
        /// </summary>
        private FileCacheManager fileCacheManager;
        /// <summary>
        /// 当前连接客户端的Token
        /// </summary>
        private string currentClientToken = string.Empty;
        /// <summary>
        /// 待接收的文件与来源对
        /// </summary>
        private MultiList<Tuple<string, int, string, int, string>> toRecvFileAddtionCache = new MultiList<Tuple<string, int, string, int, string>>();
        /// <summary>
        /// 监测定时器
        /// </summary>
        private SingleThreadTimer monitorTimer;
        /// <summary>
        /// 同步锁对象
        /// </summary>
        private object innerSynlock = new object();
        /// <summary>
        /// 是否已开启
        /// </summary>
        private bool isStarted = false;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FileReceiver()
        {
            //创建文件缓存根目录
            if (!Directory.Exists(RecvFilesRootFolder))
            {
                Directory.CreateDirectory(RecvFilesRootFolder);
            }

            //创建当前年月的子目录
            string currentYMFolderName = string.Format("{0}{1}", DateTime.Now.Year, DateTime.Now.Month.ToString("D2"));
            // The folder name is the four-digit year followed by the two-digit month, so string
            // order and time order agree for such names.
            string thisYMStorageFolder = Path.Combine(RecvFilesRootFolder, currentYMFolderName);

            if (!Directory.Exists(thisYMStorageFolder))
            {
                Directory.CreateDirectory(thisYMStorageFolder);
            }

            //清除过期文件缓存目录
            string[] subDirectories = Directory.GetDirectories(RecvFilesRootFolder, "*", SearchOption.TopDirectoryOnly);

            if (subDirectories != null)
            {
                foreach (string subDirectory in subDirectories)
                {
                    // Full paths share the root prefix, so the comparison comes down to folder
                    // names. Any folder that sorts before the current month's folder is deleted
                    // with all its contents, including folders whose names are not dates.
                    int comaprisonResult = string.Compare(thisYMStorageFolder, subDirectory);

                    if (comaprisonResult > 0)
                    {
                        Directory.Delete(subDirectory, true);
                    }
                }
            }

            //初始化
            this.tcpDataReceiver = new TcpReceiver((ushort)ConnectionType.TcpFileTransfer);
            // The cache lives in this month's folder, so resume state only carries over while the
            // month is unchanged; older folders are removed by the next construction.
            this.fileCacheManager = new FileCacheManager(thisYMStorageFolder);
            // The timer is created without a handler; MonitorTimer_Elapsed is attached only when a
            // start command is handled.
            this.monitorTimer = new SingleThreadTimer();
        }

        /// <summary>
        /// 销毁文件接收器对象
        /// </summary>
        public void Dispose()
        {
            // Dispose only stops the receiver, which also flushes the cache.
            this.Stop();
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        public void Start()
        {
            lock (this.innerSynlock)
            {
                // The flag is checked under the lock, so a repeated Start does nothing.
                if (this.isStarted)
                {
                    return;
                }

                // A 1000 ms tick, so the client and subscribers get a progress report about once a
                // second.
                this.monitorTimer.Interval = 1000;
                this.monitorTimer.Start();

                this.tcpDataReceiver.Backlog = 10;
                this.tcpDataReceiver.RecvBufferSize = 1024 * 100;
                this.tcpDataReceiver.EnableKeepalive(10, 2);
                // The handlers are attached before StartReceive, so the first packet already has a
                // handler.
                this.tcpDataReceiver.TcpDataReceived += TcpDataReceiver_TcpDataReceived;
                this.tcpDataReceiver.SocketExceptionOccured += TcpDataReceiver_SocketExceptionOccured;
                this.tcpDataReceiver.StartReceive();
                // Read after StartReceive, so LocalEp holds the endpoint the receiver is using.
                this.LocalEp = this.tcpDataReceiver.LocalEndPoint;

                this.isStarted = true;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        public void Stop()
        {
            lock (this.innerSynlock)
            {
                if (!this.isStarted)
                {
                    return;
                }

                // Handlers are detached before receiving stops, so no late packet is processed
                // during shutdown.
                this.tcpDataReceiver.TcpDataReceived -= TcpDataReceiver_TcpDataReceived;
                this.tcpDataReceiver.SocketExceptionOccured -= TcpDataReceiver_SocketExceptionOccured;
                this.tcpDataReceiver.StopReceive();

                monitorTimer.Elapsed -= MonitorTimer_Elapsed;
                monitorTimer.Stop();

                // Flushing on stop saves the received counts so a later session can resume from
                // them.
                this.fileCacheManager.FlushCache();

                this.isStarted = false;
            }
        }

        /// <summary>
        /// 文件接收任务启动
        /// </summary>
        public event Action<Dictionary<int, Tuple<string, string>>> FileReceiveTaskStarted;

        /// <summary>
        /// 触发文件接收启动
        /// </summary>
        /// <param name="toReceiveFiles"></param>
        private void OnFileReceiveTaskStarted(Dictionary<int, Tuple<string, string>> toReceiveFiles)
        {
            if (this.FileReceiveTaskStarted != null)
            {
                // Invoked synchronously on the calling thread, which here is the TCP receive
                // handler.
                this.FileReceiveTaskStarted(toReceiveFiles);
            }
        }

        /// <summary>
        /// 文件接收进度更新后触发
        /// </summary>
        public event Action<List<FileReceiveData>> FileReceiveProgressUpdated;
        /// <summary>
        /// 文件接收进度更新后触发
        /// </summary>
        /// <param name="fileReceiveDataList"></param>
        private void OnFileReceiveProgressUpdated(List<FileReceiveData> fileReceiveDataList)
        {
            if (this.FileReceiveProgressUpdated != null)
            {
                // BeginInvoke runs subscribers asynchronously, so a slow handler does not hold up
                // the timer tick.
                this.FileReceiveProgressUpdated.BeginInvoke(fileReceiveDataList, null, null);
            }
        }

        /// <summary>
        /// 错误发生后触发
        /// </summary>
        public event Action<Exception> ExceptionOccured;
        /// <summary>
        /// 错误发生后触发
        /// </summary>
        /// <param name="ex"></param>
        private void OnExceptionOccured(Exception ex)
        {
            if (this.ExceptionOccured != null)
            {
                this.ExceptionOccured.BeginInvoke(ex, null, null);
            }
        }

        /// <summary>
        /// 本地监听的端口的IP端气端点
        /// </summary>
        public IPEndPoint LocalEp { get; private set; }

        /// <summary>
        /// 关闭当前连接的客户端,并发送关闭原因
        /// </summary>
        /// <param name="reasonMsg"></param>
        public void CloseClientWithReason(string reasonMsg)
        {
            // Does nothing until some client has sent a packet, because currentClientToken is set
            // only on receipt.
            if (!string.IsNullOrWhiteSpace(this.currentClientToken))
            {
                string closeReasonJson = JsonSerializer.Serialize(
                    new
                    {
                        result = "000002",
                        reason = reasonMsg
                    }
                );

                byte[] closeReasonData = Encoding.UTF8.GetBytes(closeReasonJson);

                // The reason is sent with the ProgressResult tag before the connection is closed,
                // so it goes out before the disconnect.
                this.tcpDataReceiver.SendData(currentClientToken, BitConverter.GetBytes((ushort)ProtocolTagEnum.ProgressResult), closeReasonData, 30);
                this.tcpDataReceiver.CloseClient(currentClientToken);
            }
        }

        /// <summary>
        /// 监视定器逝去后执行
        /// </summary>
        private void MonitorTimer_Elapsed()
        {
            // Totals are summed as uint across all announced files.
            uint toRecvFilesTotalBytes = 0;
            uint hasRecvFilesBytes = 0;

            List<FileReceiveData> fileReceiveDataList = new List<FileReceiveData>();
            string token = string.Empty;

            // Returning true from the callback continues the scan, so every announced file is
            // visited.
            this.toRecvFileAddtionCache.Foreach((fileAddtionInfo) =>
            {
                string fileMd5 = fileAddtionInfo.Item1;
                int fileId = fileAddtionInfo.Item2;
                // All tuples come from the latest start command and share its token; the last one
                // visited decides where the report is sent.
                token = fileAddtionInfo.Item3;
                int fileSource = fileAddtionInfo.Item4;
                uint fileTotalSize = 0;
                uint fileHasReceivedSize = 0;
                string filePath = string.Empty;
                string shortName = fileAddtionInfo.Item5;

                // Files the cache does not know contribute nothing to the totals or the list.
                if (this.fileCacheManager.GetFileCacheInfo(fileMd5, ref fileTotalSize, ref fileHasReceivedSize, ref filePath))
                {
                    toRecvFilesTotalBytes += fileTotalSize;
                    hasRecvFilesBytes += fileHasReceivedSize;

                    fileReceiveDataList.Add(new FileReceiveData()
                    {
                        FileID = fileId,
                        MD5 = fileMd5,
                        ShortName = shortName,
                        LocalFilePath = filePath,
                        TotalSize = fileTotalSize,
                        HasReceivedSize = fileHasReceivedSize,
                        FileExtension = FileHelper.GetActualExtension(shortName),
                        FileSource = fileSource
                    });
                }

                return true;
            });

            // Subscribers get a list on every tick, even an empty one.
            this.OnFileReceiveProgressUpdated(fileReceiveDataList);

            // The client gets cumulative bytes, total bytes and a completion flag. With files of
            // 100 and 50 bytes and 100 and 20 received, it gets current 120, total 150 and
            // isComplete false.
            string progressResultJson = JsonSerializer.Serialize(
                new
                {
                    result = "000000",
                    reason = "success",
                    fileParams = new
                    {
                        current = hasRecvFilesBytes,
                        total = toRecvFilesTotalBytes,
                        isComplete = toRecvFilesTotalBytes == hasRecvFilesBytes,
                    }
                }
            );

            byte[] progressData = Encoding.UTF8.GetBytes(progressResultJson);

            // If the send fails, the handler unsubscribes itself so reports stop, and subscribers
            // get an exception; the flush below still runs.
            if (!this.tcpDataReceiver.SendData(token, BitConverter.GetBytes((ushort)ProtocolTagEnum.ProgressResult), progressData, 30))
            {
                monitorTimer.Elapsed -= MonitorTimer_Elapsed;
                this.OnExceptionOccured(new Exception("反馈数据失败,网络连接已断开"));
            }

            // Flushing on every tick saves progress, so a restarted receiver can resume.
            this.fileCacheManager.FlushCache();

            // When all bytes have arrived the handler unsubscribes; the timer keeps running idle
            // until the next start command attaches it again. With no registered files both sums
            // are 0, so this happens on the first tick.
            if (hasRecvFilesBytes == toRecvFilesTotalBytes)
            {
                monitorTimer.Elapsed -= MonitorTimer_Elapsed;
            }
        }

        /// <summary>
        /// TCP接收器异常触发后执行
        /// </summary>
        /// <param name="socketException"></param>
        private void TcpDataReceiver_SocketExceptionOccured(SocketException socketException)
        {
            // A socket error is reported only while some announced file is incomplete; a
            // disconnect after a full transfer raises nothing, and neither does one with no
            // announced files.
            bool isAllFilesHasFinishTransfer = true;

            this.toRecvFileAddtionCache.Foreach((f) =>
            {
                string fileMd5 = f.Item1;
                uint fileTotalSize = 0;
                uint fileHasReceivedSize = 0;
                string filePath = string.Empty;

                // A file the cache does not know counts as unfinished, and returning false stops
                // the scan at the first such file.
                if (!this.fileCacheManager.GetFileCacheInfo(fileMd5, ref fileTotalSize, ref fileHasReceivedSize, ref filePath) || fileTotalSize != fileHasReceivedSize)
                {
                    isAllFilesHasFinishTransfer = false;
                    return false;
                }

                return true;
            });

            if (!isAllFilesHasFinishTransfer)
            {
                string errorMsg = "文件接收过程中,客户端已取消或断开网络连接";
                this.OnExceptionOccured(new Exception(errorMsg, socketException));
            }
        }

        /// <summary>
        /// TCP收到数据后执行
        /// </summary>
        /// <param name="token"></param>
        /// <param name="prifixData"></param>
        /// <param name="data"></param>
        /// <param name="remoteEp"></param>
        private void TcpDataReceiver_TcpDataReceived(string token, byte[] prifixData, byte[] data, IPEndPoint remoteEp)
        {
            // Every packet needs a two-byte tag prefix; shorter prefixes are ignored.
            if (prifixData == null || prifixData.Length < 2)
            {
                return;
            }

            // The token is stored before dispatch, so CloseClientWithReason targets whoever sent
            // the latest packet.
            this.currentClientToken = token;

            // BitConverter reads the tag in the machine's byte order.
            switch ((ProtocolTagEnum)BitConverter.ToUInt16(prifixData, 0))
            {
                //收到命令
                case ProtocolTagEnum.JsonCommand:
                    {
                        try
                        {
                            // Key and IV are the UTF-8 bytes of the EncryptConstant strings; DES
                            // needs 8 bytes for each.
                            byte[] desKey = Encoding.UTF8.GetBytes(EncryptConstant.DesSecretKey);
                            byte[] desInitV = Encoding.UTF8.GetBytes(EncryptConstant.DesInitialVector);

                            //对字节流解密
                            byte[] jsonCommandData = Toolkit.Encrypt.DESEncryptAndDecryptHelper.Decrypt(data, desKey, desInitV);

                            //对对解密后的数据序列化
                            CommandData commandData = JsonSerializer.DeSerialize<CommandData>(Encoding.UTF8.GetString(jsonCommandData));


                            // Commands with no params, and command codes other than StartSendFile,
                            // are ignored.
                            if (commandData != null && commandData.CommandParams != null)
                            {
                                //收到开始交付文件命令,则反馈各个文件候从哪个位置开始发送
                                if (commandData.CommandHeader == CommandHeader.StartSendFile)
                                {
                                    // The params were parsed only as object, so they are parsed
                                    // again from their string form into the file list.
                                    List<FileItem> fileItems = JsonSerializer.DeSerialize<List<FileItem>>(commandData.CommandParams.ToString());

                                    if (fileItems != null)
                                    {
                                        // A new start command replaces the previous file list, so
                                        // data packets for the old fids are dropped from then on.
                                        this.toRecvFileAddtionCache.Clear();
                                        List<FileFeedbackItem> fileFeedbackItems = new List<FileFeedbackItem>();

                                        //从命令中获取需要任务发送的文件,交付文件缓存管理器进行管理
                                        foreach (var cmdFileItem in fileItems)
                                        {
                                            // Lower-cased to match the cache's keys.
                                            string lowerMd5 = cmdFileItem.md5.ToLower();
                                            string fileNew = FileHelper.ValidFileName(cmdFileItem.fileName, "");

                                            // If the name yields nothing usable, a name is built
                                            // from the current tick count plus the announced
                                            // extension, such as a tick number followed by ".pdf".
                                            if (string.IsNullOrWhiteSpace(fileNew))
                                            {
                                                fileNew = DateTime.Now.Ticks.ToString() + cmdFileItem.fileExt;
                                            }

                                            // This registers the file, or keeps an existing
                                            // entry's progress; the lookup after it reads the
                                            // received count as the resume offset. If the MD5 was
                                            // rejected, the lookup fails and filePos stays 0.
                                            this.fileCacheManager.UpdateFileCache(lowerMd5, cmdFileItem.fileSize);
                                            uint fileTotalSize = 0;
                                            uint fileHasReceivedSize = 0;
                                            string filePath = string.Empty;
                                            this.fileCacheManager.GetFileCacheInfo(lowerMd5, ref fileTotalSize, ref fileHasReceivedSize, ref filePath);
                                            // Tuple order is md5, fid, token, source, display
                                            // name; the other handlers read Item1 to Item5 in this
                                            // order.
                                            this.toRecvFileAddtionCache.Add(new Tuple<string, int, string, int, string>(lowerMd5, cmdFileItem.fid, token, cmdFileItem.source, fileNew));

                                            // The md5 is echoed in the case the client sent.
                                            fileFeedbackItems.Add(new FileFeedbackItem()
                                            {
                                                md5 = cmdFileItem.md5,
                                                fid = cmdFileItem.fid,
                                                filePos = fileHasReceivedSize
                                            });
                                        }

                                        //组合反馈json文件命令
                                        string feedbackJsonCommand = JsonSerializer.Serialize(new CommandData()
                                        {
                                            CommandHeader = CommandHeader.StartSendFile,
                                            CommandParams = fileFeedbackItems
                                        });

                                        //反馈文件信息
                                        byte[] feedbackData = Encoding.UTF8.GetBytes(feedbackJsonCommand);
                                        // The reply uses the JsonCommand tag and the same command
                                        // code, and is sent as plain UTF-8 without DES.
                                        this.tcpDataReceiver.SendData(token, BitConverter.GetBytes((ushort)ProtocolTagEnum.JsonCommand), feedbackData, 30);

                                        // Keyed by fid, so a duplicate fid keeps its last entry.
                                        // The value holds the raw announced name, not the checked
                                        // one.
                                        Dictionary<int, Tuple<string, string>> toReceiveFileDic = new Dictionary<int, Tuple<string, string>>();

                                        fileItems.ForEach(f =>
                                        {
                                            toReceiveFileDic[f.fid] = new Tuple<string, string>(f.md5.ToLower(), f.fileName);
                                        });

                                        // Subscribers hear of the task before the first progress
                                        // tick.
                                        this.OnFileReceiveTaskStarted(toReceiveFileDic);

                                        //启动监视器,实时反馈任务状态
                                        monitorTimer.Elapsed -= MonitorTimer_Elapsed;
                                        // Removing before adding keeps a single subscription even
                                        // after repeated start commands.
                                        monitorTimer.Elapsed += MonitorTimer_Elapsed;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any decrypt, parse or send failure is reported, and the client's
                            // connection is closed.
                            string errorMsg = "文件接收过程中,解析命令和反馈文件信息时出错";
                            this.OnExceptionOccured(new Exception(errorMsg, ex));
                            tcpDataReceiver.CloseClient(token);
                        }

                        break;
                    }
                //收到文件数据
                case ProtocolTagEnum.Files:
                    {
                        try
                        {
                            // Packet layout is a 4-byte fid, a 4-byte sequence number, then the
                            // payload; packets with no payload are ignored.
                            if (data.Length <= 8)
                            {
                                return;
                            }

                            int fid = BitConverter.ToInt32(data, 0);
                            int fidSeq = BitConverter.ToInt32(data, 4);
                            byte[] bytesFileData = new byte[data.Length - 8];
                            Buffer.BlockCopy(data, 8, bytesFileData, 0, data.Length - 8);
                            Tuple<string, int, string, int, string> fileCacheItem = null;

                            // Finds the first tuple with this fid; returning false ends the scan.
                            this.toRecvFileAddtionCache.Foreach((f) =>
                            {
                                if (f.Item2 == fid)
                                {
                                    fileCacheItem = f;
                                    return false;
                                }

                                return true;
                            });

                            if (fileCacheItem != null)
                            {
                                // The chunk goes to the entry's received offset, so payloads must
                                // arrive in file order.
                                this.fileCacheManager.WriteFileData(fileCacheItem.Item1, bytesFileData);
                            }
                        }
                        catch (Exception ex)
                        {
                            string errorMsg = "文件接收过程中,读取并写入文件数据时出错";
                            this.OnExceptionOccured(new Exception(errorMsg, ex));
                        }

                        break;
                    }
                // Other tags, including ProgressResult and None, are ignored.
                default:
                    {
                        break;
                    }
            }
        }
    }
}
