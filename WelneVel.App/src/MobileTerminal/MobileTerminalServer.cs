/*
 * Runs a TCP server that lets one remote controller, identified by IP address, drive the PC at a
 * time. An async accept callback admits or refuses each connection. A background thread reads
 * length-prefixed frames from the controller, decrypts them with the negotiated mode and raises
 * ControlCommandReceived. Replies go out through SendTcpData as encrypted length-prefixed frames.
 * The accept callback, the receive thread, the liveness timer and the public methods all share
 * currentControlStatusInfo, and changes to it are made under updateControlStatusLock. The expected
 * order is: construct, subscribe to the events, call Start, and finally Dispose. Every session
 * ends through ProcessStopControl.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Threading;
using System.Net.Sockets;
using System.Net;
using TELNERIO.Toolkit.Net;
using TELNERIO.Toolkit.Encrypt;
using TELNERIO.Toolkit.Counter;
using TELNERIO.Toolkit.Extension;
using TELNERIO.Toolkit.Serialize;
using WelneVel.App.MobileTerminal.Data;
using TELNERIO.MobileTerminal.Common;

namespace WelneVel.App.MobileTerminal
{
    public class MobileTerminalServer:IDisposable
    {
        /// <summary>
        /// Bound in the constructor to all interfaces on a free port, and set to null by Dispose.
        /// NewClientArrived checks for that null before doing anything.
        /// </summary>
        TcpListener terminalEntryPointListener;

        /// <summary>
        /// 是否允许控制者进入
        /// </summary>
        public bool IsAllowEntry { get; set; }

        #region part 1 准入客户端处理逻辑
        /// <summary>
        /// 处理新客户端接入
        /// </summary>
        /// <param name="ar"></param>
        private void NewClientArrived(IAsyncResult ar)
        {
            // Once Dispose has cleared these, the callback does nothing and does not re-arm
            // accept, so accepting stops.
            if (this.terminalEntryPointListener != null && isStarted)
            {
                try
                {
                    TcpClient newClient = terminalEntryPointListener.EndAcceptTcpClient(ar);
                    IPAddress ipAdress = (newClient.Client.RemoteEndPoint as IPEndPoint).Address;
                    //收到本机发起的请求
                    if (IPAddress.Loopback.Equals(ipAdress) || IPAddress.IPv6Loopback.Equals(ipAdress))
                    {
                        // A loopback peer gets no further handling here. The finally block still
                        // re-arms accept.
                        return;
                    }
                    // NoDelay sends small frames such as the 4-byte header immediately instead of
                    // batching them.
                    newClient.NoDelay = true;
                    newClient.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);

                    //禁止控制者进入
                    if (!this.IsAllowEntry)
                    {
                        // The refusal is encrypted with the current session's mode, which is
                        // RawData when nobody is in control, because the new client has not
                        // negotiated a mode of its own.
                        NotifyClientCommandData commandData = new NotifyClientCommandData
                        {
                            CommandHeader = NotifyClientOperType.NotifyRemoteControlFail,
                            CommandParams = new { Message = Tips.YDJT_Tip1 }//当前已禁止移动讲台连接
                        };
                        string cmdJson = JsonSerializer.Serialize(commandData);
                        SendTcpData(newClient, Encoding.UTF8.GetBytes(cmdJson), this.currentControlStatusInfo.EncryptMode);

                        MobileTerminalLogHelper.WriteInfo(string.Format("当前禁止控制者进入,有试图进入者已被阻止,来源:{0}", (newClient.Client.RemoteEndPoint as IPEndPoint).ToString()));
                        CloseTcpClient(ref newClient);
                        return;//禁止控制者进入
                    }

                    // Holding the lock keeps this admission decision from interleaving with the
                    // receive thread, the timer or KickoutClient ending the session.
                    lock (this.updateControlStatusLock)
                    {
                        MobileTerminalLogHelper.WriteInfo(string.Format("控制者连接进入,来源:{0}", (newClient.Client.RemoteEndPoint as IPEndPoint).ToString()));

                        //如果客户端已经连接上来了
                        if (newClient != null && newClient.Connected)
                        {
                            //未被控制
                            if (!currentControlStatusInfo.IsControlled)
                            {
                                //启动探测控制者存活定时器
                                this.controllerAliveHourglass.ResetInitialValue();
                                //替换为被控制状态
                                currentControlStatusInfo.IsControlled = true;
                                currentControlStatusInfo.ControllerTcpClient = newClient;
                                currentControlStatusInfo.ControllerEp = newClient.Client.RemoteEndPoint as IPEndPoint;

                                // true marks a fresh session. The false at the reconnect branch
                                // marks an existing session that has moved to a new socket.
                                this.OnControllStarted(true);//新连接触发
                            }
                            //已经被控制
                            else if (IsTheSameTcpClient(currentControlStatusInfo.ControllerTcpClient, newClient))
                            {
                                //启动探测控制者存活定时器
                                this.controllerAliveHourglass.ResetInitialValue();

                                // Closing the old socket makes the receive thread's blocking
                                // Receive on it fail. Because the field now holds newClient,
                                // ProcessStopControlIfCurrent ignores that failure and the
                                // reconnected session survives.
                                TcpClient preClient = currentControlStatusInfo.ControllerTcpClient;
                                CloseTcpClient(ref preClient);

                                currentControlStatusInfo.ControllerTcpClient = newClient;
                                currentControlStatusInfo.ControllerEp = newClient.Client.RemoteEndPoint as IPEndPoint;

                                this.OnControllStarted(false);//旧连接触发
                            }
                            else
                            {
                                // The connection comes from an IP address other than the current
                                // controller's, so it is told the PC is taken and is closed. The
                                // active session is left untouched.
                                NotifyClientCommandData commandData = new NotifyClientCommandData
                                {
                                    CommandHeader = NotifyClientOperType.NotifyRemoteControlFail,
                                    CommandParams = new { Message = Tips.YDJT_Tip2 }//PC已被控制，当前不允许连接
                                };
                                string cmdJson = JsonSerializer.Serialize(commandData);
                                SendTcpData(newClient, Encoding.UTF8.GetBytes(cmdJson), this.currentControlStatusInfo.EncryptMode);

                                CloseTcpClient(ref newClient);//已存在连接中,踢出
                            }
                        }
                    }
                }
                catch (SocketException ex)
                {
                    //强制关闭连接后,不需要打印日志
                    if (ex.ErrorCode != 10004)
                    {
                        // All other socket errors are logged. The error code excluded above is the
                        // one the existing comment ties to a forced close.
                        MobileTerminalLogHelper.WriteError(string.Format("移动终端接入控制过程中发生异常:{0}", ex.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    MobileTerminalLogHelper.WriteError(string.Format("移动终端接入控制过程中发生异常:{0}", ex.ToString()));
                }
                finally
                {
                    try
                    {
                        // Exactly one accept is pending at a time. Re-arming in finally keeps the
                        // listener accepting after every outcome, including the loopback return
                        // and exceptions. A failure here, such as on a stopped listener, is
                        // ignored.
                        terminalEntryPointListener.BeginAcceptTcpClient(new AsyncCallback(NewClientArrived), null);
                    }
                    catch
                    {

                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Holds the state of the single controller session. There is one instance per server: its
        /// properties are overwritten, and the object itself is never replaced.
        /// </summary>
        internal class ControlStatusInfo
        {
            public bool IsControlled { get; set; }
            public TcpClient ControllerTcpClient { get; set; }
            public IPEndPoint ControllerEp { get; set; }
            public EncryptMode EncryptMode { get; set; }//指定传输数据的加密算法
        }
        /// <summary>
        /// 存放控制器的相关信息
        /// </summary>
        ControlStatusInfo currentControlStatusInfo;
        /// <summary>
        /// Guards every change to currentControlStatusInfo. C# lock is re-entrant, so
        /// ProcessStopControlIfCurrent can call ProcessStopControl while already holding it.
        /// </summary>
        object updateControlStatusLock;

       
        /// <summary>
        /// 探测控制者存活的定时器秒数
        /// </summary>
        const int controllerAliveTimeout = 10;

        #region part 2 启动/停止本地服务
        /// <summary>
        /// Tcp本地监听终端位置
        /// </summary>
        public IPEndPoint LocalEp { get; private set; }
        /// <summary>
        /// 启动本地服务
        /// </summary>
        public void Start()
        {
            // Serializes Start against Dispose. A second Start while running returns without doing
            // anything.
            lock (this.startOrStopSynloc)
            {
                if (isStarted)
                {
                    return;
                }
                this.isStarted = true;

                this.terminalEntryPointListener.Start();
                // Read after the listener starts, so it reports the actual bound endpoint,
                // including the port chosen in the constructor.
                this.LocalEp = terminalEntryPointListener.LocalEndpoint as IPEndPoint;
                terminalEntryPointListener.BeginAcceptTcpClient(new AsyncCallback(this.NewClientArrived), null);

                // One receive thread per Start. The outer loop polls every 5 ms while nobody is in
                // control. The inner loop reads frames for as long as a session is active.
                Thread workThread = new Thread(() =>
                    {
                        while (this.isStarted)
                        {
                            System.Threading.Thread.Sleep(5);//让出5毫秒的CPU
                            while (this.currentControlStatusInfo.IsControlled)
                            {
                                TcpClient client = this.currentControlStatusInfo.ControllerTcpClient;
                                // The client can briefly be null because NewClientArrived sets
                                // IsControlled before ControllerTcpClient.
                                if (client == null)
                                {
                                    System.Threading.Thread.Sleep(3);
                                    continue;
                                }
                                
                                int tcpPackageLength = 0;
                                try
                                {
                                    //接收4字节(Int32类型)的长度头
                                    byte[] bufferHeader = new byte[4];
                                    // Receive may return fewer than 4 bytes. The loop below keeps
                                    // asking for the remainder, for example 1 byte and then the
                                    // remaining 3.
                                    int fetchLength = client.Client.Receive(bufferHeader, 0, 4, SocketFlags.None);
                                    while (fetchLength > 0 && fetchLength < 4)
                                    {
                                        int more = client.Client.Receive(bufferHeader, fetchLength, 4 - fetchLength, SocketFlags.None);
                                        // A zero or negative result is copied into fetchLength, so
                                        // a close in the middle of the header goes through the
                                        // same end-of-session checks as a close before it.
                                        if (more <= 0)
                                        {
                                            fetchLength = more;
                                            break;
                                        }
                                        fetchLength += more;
                                    }

                                    // A result of 0 from Receive means the peer shut the
                                    // connection down in an orderly way.
                                    if (fetchLength == 0)
                                    {
                                        MobileTerminalLogHelper.WriteInfo("移动端主动关闭了连接");
                                        ProcessStopControl();
                                        break;
                                    }
                                    else if (fetchLength < 0)
                                    {
                                        MobileTerminalLogHelper.WriteInfo("移动端中断连接");
                                        ProcessStopControl();
                                        break;
                                    }
                                    else
                                    {

                                        //确认客户端还活着
                                        controllerAliveHourglass.ResetInitialValue();

                                        //获得数据包长度
                                        tcpPackageLength = BitConverter.ToInt32(bufferHeader, 0);
                                        // Non-positive headers are control signals, not lengths.
                                        // 0, -1 and -2 switch the mode used to decrypt later
                                        // frames and to encrypt replies in SendTcpData. -3 is
                                        // accepted with no body. Each `continue` here applies to
                                        // the enclosing inner while loop, so the next header is
                                        // read. Any header has already reset the liveness timer.
                                        switch (tcpPackageLength)
                                        {
                                            //明文方式
                                            case 0:
                                                {
                                                    //切换为明文模式
                                                    this.currentControlStatusInfo.EncryptMode = EncryptMode.RawData;
                                                    continue;
                                                }
                                            //XOR加密方式
                                            case -1:
                                                {
                                                    //切换为XOR加密模式
                                                    this.currentControlStatusInfo.EncryptMode = EncryptMode.XOR;
                                                    continue;
                                                }
                                            //DES加密方式
                                            case -2:
                                                {
                                                    //切换为DES加密模式
                                                    this.currentControlStatusInfo.EncryptMode = EncryptMode.DES;
                                                    continue;
                                                }
                                            //for big cmd data
                                            case -3:
                                                {
                                                    continue;
                                                }
                                        }

                                        // Any other negative value cannot be a length, so the
                                        // session is ended.
                                        if (tcpPackageLength < 0)
                                        {
                                            MobileTerminalLogHelper.WriteError(string.Format("移动终端控制过程中,收到无效的数据包长度:{0}", tcpPackageLength));
                                            ProcessStopControl();
                                            break;
                                        }

                                        //根据获得的包长度，按实际到达的数据逐段获取整个数据包
                                        byte[] cipheredData;
                                        int hasFetched = 0;//已获取的总字节数
                                        bool remoteClosed = false;
                                        using (MemoryStream packageStream = new MemoryStream())
                                        {
                                            // The buffer is capped at the socket's receive buffer
                                            // size. Max(1) keeps it non-empty. Example: a
                                            // 100000-byte frame with a 65536-byte
                                            // ReceiveBufferSize uses 65536 bytes, read as 65536
                                            // and then 34464.
                                            byte[] receiveBuffer = new byte[Math.Max(1, Math.Min(tcpPackageLength, client.ReceiveBufferSize))];
                                            // Reading stops once the whole frame has arrived or
                                            // the session has been ended elsewhere, for example by
                                            // KickoutClient.
                                            while (this.currentControlStatusInfo.IsControlled && hasFetched < tcpPackageLength)
                                            {
                                                // Each Receive asks for no more than the bytes still
                                                // missing, so the next frame's header is never
                                                // consumed as body.
                                                int received = client.Client.Receive(receiveBuffer, 0, Math.Min(receiveBuffer.Length, tcpPackageLength - hasFetched), SocketFlags.None);
                                                if (received <= 0)
                                                {
                                                    remoteClosed = true;
                                                    break;
                                                }
                                                packageStream.Write(receiveBuffer, 0, received);
                                                hasFetched += received;
                                            }
                                            cipheredData = packageStream.ToArray();
                                        }
                                        if (remoteClosed)
                                        {
                                            MobileTerminalLogHelper.WriteInfo("移动端中断连接");
                                            ProcessStopControl();
                                            break;
                                        }
                                        // The frame is decrypted with the mode in force when it
                                        // arrived. Handlers receive the plaintext asynchronously
                                        // through OnControlCommandReceived.
                                        this.OnControlCommandReceived(DecryptData(cipheredData, this.currentControlStatusInfo.EncryptMode));
                                    }
                                }
                                catch (SocketException ex)
                                {
                                    if (ex.ErrorCode != 10053)//"你的主机中的软件中止了一个已建立的连接。"
                                    {
                                        MobileTerminalLogHelper.WriteError(string.Format("移动终端控制过程中,接收数据失败:{0},错误码:{1}", ex.Message, ex.ErrorCode));
                                    }
                                    // The session is ended only if this socket is still the
                                    // controller's. A failure caused by the reconnect path closing
                                    // an older socket is ignored.
                                    ProcessStopControlIfCurrent(client);
                                }
                                catch (OutOfMemoryException ex)
                                {
                                    // The length header is logged as well, so a frame large enough
                                    // to exhaust memory while the body stream grows can be traced.
                                    MobileTerminalLogHelper.WriteError(string.Format("移动终端控制过程中,接收数据失败:{0},tcpPackageLength:{1}", ex.ToString(), tcpPackageLength));
                                    ProcessStopControlIfCurrent(client);
                                }
                                catch (Exception ex)
                                {
                                    MobileTerminalLogHelper.WriteError(string.Format("移动终端控制过程中,接收数据失败:{0}", ex.ToString()));
                                    ProcessStopControlIfCurrent(client);
                                }
                            }
                        }
                    });
                // As a background thread it does not keep the process alive. It exits once Dispose
                // has cleared isStarted and ended the session.
                workThread.IsBackground = true;
                workThread.Start();
            }
        }
        /// <summary>
        /// 关闭本地服务
        /// </summary>
        public void Dispose()
        {
            lock (this.startOrStopSynloc)
            {
                // isStarted is cleared first, so the receive thread's outer loop and the accept
                // callback stop as soon as the session ends.
                this.isStarted = false;
                ProcessStopControl();
                StopControllerAliveHourglass();
                //停止监听进入客户端
                if (this.terminalEntryPointListener != null)
                {
                    try
                    {
                        // Errors from stopping the listener or closing its socket are swallowed so
                        // Dispose always completes.
                        this.terminalEntryPointListener.Stop();
                    }
                    catch
                    {

                    }
                    if (this.terminalEntryPointListener.Server != null)
                    {
                        try
                        {
                            this.terminalEntryPointListener.Server.Close();
                        }
                        catch
                        {

                        }
                    }
                    // Clearing the field makes any accept callback still in flight skip its work.
                    this.terminalEntryPointListener = null;
                }
            }
        }

        #endregion

        #region part 3 启动/停止服务控制,不影响真正的连接启停
        /// <summary>
        /// 控制被开始时触发
        /// </summary>
        public event Action<bool> ControllStarted;
        /// <summary>
        /// 触发控制被开始事件
        /// </summary>
        private void OnControllStarted(bool isNewEntry)
        {
            var handler = this.ControllStarted;
            if (handler != null)
            {
                // BeginInvoke queues the handler on a thread-pool thread. The call returns at
                // once, even though it is made while updateControlStatusLock is held.
                handler.BeginInvoke(isNewEntry, null, null);
            }
        }
        /// <summary>
        /// 控制被中断时触发
        /// </summary>
        public event Action ControllStopped;
        /// <summary>
        /// 触发控制被中断事件
        /// </summary>
        private void OnControllStopped()
        {
            var handler = this.ControllStopped;
            if (handler != null)
            {
                handler.BeginInvoke(null, null);
            }
        }

        /// <summary>
        /// 断开控制器并初始化连接信息
        /// </summary>
        private void ProcessStopControl()
        {
            // The IsControlled check makes repeated calls from the receive thread, the timer,
            // KickoutClient and Dispose end a session and raise ControllStopped only once.
            lock (this.updateControlStatusLock)
            {
                if (this.currentControlStatusInfo.IsControlled)
                {
                    TcpClient client = this.currentControlStatusInfo.ControllerTcpClient;

                    CloseTcpClient(ref client);
                    this.currentControlStatusInfo.IsControlled = false;
                    this.currentControlStatusInfo.ControllerTcpClient = null;
                    this.currentControlStatusInfo.ControllerEp = null;
                    // The mode goes back to RawData so the next controller starts in plain mode
                    // until it sends a mode header.
                    this.currentControlStatusInfo.EncryptMode = EncryptMode.RawData;

                    this.OnControllStopped();
                }
            }
        }

        /// <summary>
        /// 仅当指定客户端仍为当前控制者时断开控制
        /// </summary>
        private void ProcessStopControlIfCurrent(TcpClient client)
        {
            lock (this.updateControlStatusLock)
            {
                // This compares references, not endpoints, so a socket replaced by a same-IP
                // reconnect never ends the new session.
                if (ReferenceEquals(client, this.currentControlStatusInfo.ControllerTcpClient))
                {
                    ProcessStopControl();
                }
            }
        }

        #endregion Active

        #region part 4 踢出当前控制者
        /// <summary>
        /// 强制踢出当前客户端
        /// </summary>
        public void KickoutClient()
        {
            if (!this.currentControlStatusInfo.IsControlled)
            {
                return;
            }
            // The kick-out notice has only a header and no params.
            NotifyClientCommandData commandData = new NotifyClientCommandData
            {
                CommandHeader = NotifyClientOperType.KickOutRemoteControl
            };
            byte[] data = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(commandData));

            TcpClient client = this.currentControlStatusInfo.ControllerTcpClient;
            if (client != null)
            {
                SendTcpData(client, data, this.currentControlStatusInfo.EncryptMode);
            }
            // Closing is delayed by 600 ms after the notice is sent. ProcessStopControl then
            // closes the socket, which ends the receive thread's blocking Receive.
            System.Threading.Thread.Sleep(600);

            ProcessStopControl();
        }
        #endregion Kick

        #region part 5 下发控制结果(控制命令结果数据以序列化JSON传送
        /// <summary>
        /// 控制命令被客户端接收完成后触发
        /// </summary>
        public event Action<byte[]> ControlCommandReceived;
        /// <summary>
        /// 触发收到控制命令事件
        /// </summary>
        /// <param name="cmdData"></param>
        private void OnControlCommandReceived(byte[] cmdData)
        {
            var handler = this.ControlCommandReceived;
            if (handler != null)
            {
                handler.BeginInvoke(cmdData, null, null);
            }
        }

        /// <summary>
        /// 向当前控制者发送数据
        /// </summary>
        /// <param name="data">原始明文数据</param>
        /// <returns>
        /// 发送成功返回true,
        /// 未连接或发送失败返回false
        /// </returns>
        public bool SendData2Controller(byte[] data)
        {
            bool succeed = false;
            // Returns false without sending when no controller is connected. A successful send
            // counts as proof the controller is alive. A failed send ends the session.
            if (this.currentControlStatusInfo.IsControlled && currentControlStatusInfo.ControllerTcpClient != null)
            {
                succeed = SendTcpData(currentControlStatusInfo.ControllerTcpClient, data, this.currentControlStatusInfo.EncryptMode);
                if (succeed)
                {
                    controllerAliveHourglass.ResetInitialValue();
                }
                else
                {
                    ProcessStopControl();
                }
            }
            return succeed;
        }
        #endregion part 5 下发控制结果

        #region part 6 探测控制者存活性

        /// <summary>
        /// Created and started once in the constructor. It is reset on admission, on every received
        /// header, after successful sends and after each probe.
        /// </summary>
        Hourglass controllerAliveHourglass;
        void StartControllerAliveHourglass()
        {
            if (this.controllerAliveHourglass == null)
            {
                // controllerAliveTimeout is documented above as a number of seconds.
                this.controllerAliveHourglass = new Hourglass(controllerAliveTimeout);
                this.controllerAliveHourglass.TimeDried += ControllerAliveHourglass_TimeDried;
                this.controllerAliveHourglass.Start();
            }
        }

        /// <summary>
        /// When the timer runs out during a session, it probes the controller. A failed send, or a
        /// missing client, ends the session. Outside a session it does nothing.
        /// </summary>
        private void ControllerAliveHourglass_TimeDried()
        {
            if (currentControlStatusInfo.IsControlled)
            {
                TcpClient client = this.currentControlStatusInfo.ControllerTcpClient;
                if (client != null)
                {
                    try
                    {
                        // The probe is a bare, unencrypted 4-byte zero with no body. That is the
                        // same value which, arriving from the phone, the receive thread treats as
                        // a switch to plain mode.
                        client.Client.Send(BitConverter.GetBytes(0));//Hello
                        //启动探测控制者存活定时器
                        this.controllerAliveHourglass.ResetInitialValue();
                    }
                    catch (SocketException)
                    {
                        MobileTerminalLogHelper.WriteInfo(string.Format("探测控制者存活状态,发现其已失活"));
                        ProcessStopControl();//已失活,结束控制
                    }
                    catch (Exception)
                    {
                        MobileTerminalLogHelper.WriteInfo(string.Format("探测控制者存活状态,空包发送失败"));
                        ProcessStopControl();//已失活,结束控制
                    }
                }
                else
                {
                    ProcessStopControl();//已失活,结束控制
                }
            }
        }

        /// <summary>
        /// The handler is detached before Stop, so this subscription can no longer end sessions.
        /// Setting the field to null lets StartControllerAliveHourglass create a fresh timer later.
        /// </summary>
        void StopControllerAliveHourglass()
        {
            if (this.controllerAliveHourglass != null)
            {
                //停止探测控制者存活定时器
                this.controllerAliveHourglass.TimeDried -= ControllerAliveHourglass_TimeDried;
                this.controllerAliveHourglass.Stop();
                this.controllerAliveHourglass = null;
            }
        }

        #endregion

        #region part 7 数据收发辅助
        /// <summary>
        /// 按指定加密方式加密后发送数据(4字节长度头+数据体)
        /// </summary>
        /// <param name="client">目标客户端</param>
        /// <param name="data">原始明文数据</param>
        /// <param name="encryptMode">加密方式</param>
        /// <returns>发送成功返回true,否则返回false</returns>
        private bool SendTcpData(TcpClient client, byte[] data, EncryptMode encryptMode)
        {
            byte[] sendData = null;
            // Each mode selects its helper. DES uses the UTF-8 bytes of the key and IV constants.
            // A mode with no case leaves sendData null.
            switch (encryptMode)
            {
                case EncryptMode.RawData:
                    sendData = BytesExtension.Copy(data);
                    break;
                case EncryptMode.XOR:
                    sendData = XOREncryptAndDecryptHelper.Encrypt(data);
                    break;
                case EncryptMode.DES:
                    sendData = DESEncryptAndDecryptHelper.Encrypt(data, Encoding.UTF8.GetBytes(EncryptConstant.DesSecretKey), Encoding.UTF8.GetBytes(EncryptConstant.DesInitialVector));
                    break;
                case EncryptMode.RSA:
                    sendData = RSAEncryptAndDecryptHelper.Encrypt(data, RSAEncryptAndDecryptHelper.DefaultKeyContainerName);
                    break;
                case EncryptMode.EnXOR:
                    sendData = EnXOREncryptAndDecryptHelper.Encrypt(data);
                    break;
            }

            // A null or empty result sends nothing and returns false.
            if (sendData != null && sendData.Length != 0)
            {
                try
                {
                    // A frame is a 4-byte unsigned length in BitConverter byte order followed by
                    // the body, the same layout the receive thread parses. An exception from
                    // either Send is logged and gives false.
                    client.Client.Send(BitConverter.GetBytes((uint)sendData.Length));
                    client.Client.Send(sendData);
                    return true;
                }
                catch (Exception ex)
                {
                    MobileTerminalLogHelper.WriteError("反馈控制者信息时发生异常:" + ex.ToString());
                }
            }
            return false;
        }

        /// <summary>
        /// 关闭客户端连接并置空
        /// </summary>
        private void CloseTcpClient(ref TcpClient client)
        {
            // Only the caller's variable is set to null. Callers pass a local copy of
            // ControllerTcpClient, so fields are cleared separately, as ProcessStopControl does.
            if (client == null)
            {
                return;
            }
            if (client.Client != null)
            {
                try
                {
                    client.Client.Close();
                }
                catch
                {

                }
            }
            try
            {
                client.Close();
            }
            catch
            {

            }
            client = null;
        }

        /// <summary>
        /// 判断两个客户端是否来自同一IP
        /// </summary>
        private bool IsTheSameTcpClient(TcpClient tcpClient1, TcpClient tcpClient2)
        {
            // A missing client or socket counts as a different client, so the caller falls through
            // to refusing the connection.
            if (tcpClient1 == null || tcpClient1.Client == null || tcpClient2 == null || tcpClient2.Client == null)
            {
                return false;
            }
            IPEndPoint ep1 = (IPEndPoint)tcpClient1.Client.RemoteEndPoint;
            IPEndPoint ep2 = (IPEndPoint)tcpClient2.Client.RemoteEndPoint;
            return ep1 != null && ep2 != null && ep1.Address.ToString() == ep2.Address.ToString();
        }

        /// <summary>
        /// 按指定加密方式解密数据
        /// </summary>
        private byte[] DecryptData(byte[] cipherData, EncryptMode encryptMode)
        {
            // Returns null when the mode matches no case.
            byte[] plainData = null;
            switch (encryptMode)
            {
                case EncryptMode.RawData:
                    plainData = BytesExtension.Copy(cipherData);
                    break;
                case EncryptMode.XOR:
                    plainData = XOREncryptAndDecryptHelper.Decrypt(cipherData);
                    break;
                case EncryptMode.DES:
                    plainData = DESEncryptAndDecryptHelper.Decrypt(cipherData, Encoding.UTF8.GetBytes(EncryptConstant.DesSecretKey), Encoding.UTF8.GetBytes(EncryptConstant.DesInitialVector));
                    break;
                case EncryptMode.RSA:
                    plainData = RSAEncryptAndDecryptHelper.Decrypt(cipherData, RSAEncryptAndDecryptHelper.DefaultKeyContainerName);
                    break;
                case EncryptMode.EnXOR:
                    plainData = EnXOREncryptAndDecryptHelper.Decrypt(cipherData);
                    break;
            }
            return plainData;
        }
        #endregion

        public MobileTerminalServer()
        {
            // Both lock objects are created first, because every later step and both public entry
            // points depend on them.
            this.updateControlStatusLock = new object();
            this.startOrStopSynloc = new object();

            //默认初始为允许客户端连接的状态
            this.IsAllowEntry = true;

            this.currentControlStatusInfo = new ControlStatusInfo
            {
                IsControlled = false,
                ControllerEp = null,
                ControllerTcpClient = null,
                EncryptMode = EncryptMode.RawData
            };
            ushort emptyPort = 0;
            // PortHelper fills emptyPort. If it reports failure the constructor throws, so every
            // constructed server has a port.
            if (!PortHelper.TryGetAvailableTcpPort(ref emptyPort, 9000))
            {
                throw new Exception("构造MobileTerminalServer失败,无法获取可用的端口号");
            }
            IPEndPoint entryPoint = new IPEndPoint(IPAddress.Any, emptyPort);

            // The listener is created here but not started until Start.
            this.terminalEntryPointListener = new TcpListener(entryPoint);

            // The liveness timer starts at construction, before Start. Its handler does nothing
            // until a session exists.
            this.StartControllerAliveHourglass();
        }
        /// <summary>
        /// Written only under startOrStopSynloc, but read without a lock by the accept callback and
        /// the receive thread.
        /// </summary>
        private bool isStarted = false;

        object startOrStopSynloc;
    }
}
