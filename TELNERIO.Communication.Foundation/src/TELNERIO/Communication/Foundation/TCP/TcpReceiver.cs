/*
 * Accepts TCP clients on a listening socket and splits each connection's byte stream into frames:
 * an optional fixed-size prefix, a 4-byte payload length, then the payload. StartReceive creates
 * the listener, posts the first BeginAccept and starts one background dispatcher thread.
 * ReceiveConnect registers each accepted socket under a GUID token and starts a chain of
 * ReceiveData reads that first fill the header and then the payload. Completed frames are copied
 * out and queued, and the dispatcher thread dequeues them and raises TcpDataReceived, so handlers
 * run on that one thread rather than on I/O callbacks. SendData frames outgoing bytes the same way
 * and writes them to the client found by token. StopReceive closes every client and the listener,
 * which also ends the dispatcher loop.
 */
using System;

using System.Collections.Generic;

using System.Linq;

using System.Text;

using System.Threading;


using TELNERIO.Toolkit.Synchronization;

using

     TELNERIO.Toolkit.Net;

using System.Net.Sockets;

using System.Net;


using TELNERIO.Communication.Foundation.Logger;

using TELNERIO.Toolkit.Extension;

using TELNERIO.Toolkit.Timer;

using TELNERIO.Toolkit.Encrypt;



namespace TELNERIO.Communication.Foundation.TCP

{
    /// <summary>

    /// TCP接收器程序

    /// </summary>

    public class

        TcpReceiver

    {

        /// <summary>
        /// Receive state for one connection; one instance is created for each accepted socket and
        /// passed as the async state of every BeginReceive on that socket.
        /// </summary>
        private class ReceiveInfo

        {

            /// <summary>
            /// GUID string naming the connection to callers: it is handed to TcpDataReceived and is
            /// the key SendData and CloseClient search for.
            /// </summary>
            public string Token { get; private set; }



            private Socket socket;

            /// <summary>
            /// Settable so StopReceive can clear it after closing the socket.
            /// </summary>
            public Socket Socket { get { return this.socket; } set { this.socket = value; } }

            public IPEndPoint RemoteEp { get; private set; }

            /// <summary>
            /// Bytes of the current frame already in recvBuffer, header included; reset to 0 after
            /// each complete frame.
            /// </summary>
            private int recvLength;

            public int RecvLength { get { return this.recvLength; } set { this.recvLength = value; } }

            /// <summary>
            /// Holds one frame at a time starting at offset 0 (prefix, length field, payload), so a
            /// frame can be no larger than this array.
            /// </summary>
            private byte[] recvBuffer;

            public byte[]

                RecvBuffer { get { return this.recvBuffer; } set { this.recvBuffer = value; } }



            public ReceiveInfo(Socket

                socket, IPEndPoint remoteEp, int

                recvLength, byte[]

                recvBuffer)

            {

                this.Token = Guid.NewGuid().ToString();

                this.socket = socket;

                this.RemoteEp = remoteEp;

                this.recvLength = recvLength;

                this.recvBuffer = recvBuffer;

            }


        }





        #region 域

        /// <summary>
        /// Null whenever the receiver is stopped; IsStart, LocalEndPoint and the dispatcher loop
        /// all key off this field.
        /// </summary>
        private Socket

            listenSocket;

        /// <summary>
        /// Created once in StartReceive and reused for every BeginReceive and BeginAccept, so no
        /// delegate is allocated per call.
        /// </summary>
        private

            AsyncCallback

            receiveDataCallback;

        private

            AsyncCallback

            receiveConnectCallback;



        /// <summary>
        /// Size of the length field that follows the prefix; it carries the payload length as a
        /// 32-bit integer.
        /// </summary>
        private const

            ushort fixHeaderLength = 4;


        //描述数据包前缀头长度

        private

            ushort prifixHeaderLength;

        /// <summary>
        /// Bytes a reader must collect before the payload length is known: prefix plus length
        /// field, e.g. a prefix of 2 gives 6.
        /// </summary>
        private

            ushort totalHeaderLength = fixHeaderLength;



        /// <summary>
        /// Guards listenSocket in start, stop and the two status properties; the receive callbacks
        /// and SendData do not take this lock.
        /// </summary>
        private object innerRootSynlock = new object();
        /// <summary>

        /// 接收到的每个客户端的数据缓存

        /// </summary>

        private MultiList<ReceiveInfo> receiveInfoList = new

            MultiList<ReceiveInfo>();
        /// <summary>

        /// 接收到的数据的缓存

        /// </summary>

        private MultiQueue<Tuple<string, byte[], byte[], IPEndPoint>> hasReceivedDataCache = new

            MultiQueue<Tuple<string, byte[], byte[], IPEndPoint>>();



        /// <summary>
        /// Buffer size given to each client when it is accepted, default 8 MiB (8388608 bytes); the
        /// largest accepted payload is this minus the header, e.g. 8388604 with no prefix. Changing
        /// it affects only clients accepted afterwards.
        /// </summary>
        private int recvBufferSize = 1024 * 1024 * 8;

        /// <summary>
        /// Passed to Listen only when the listener is created, so a change takes effect on the next
        /// start.
        /// </summary>
        private

            int

            backlog = 10;



        #endregion


        #region 属性


        /// <summary>

        /// 接收缓冲各的大小，最大8M，（最大支持4294967296）

        /// </summary>

        public int RecvBufferSize { get { return recvBufferSize; } set { recvBufferSize = value; } }

        /// <summary>

        /// 排队最大接收队列长度(小于等于0则不工作)

        /// </summary>

        public int Backlog { get { return backlog; } set { backlog = value; } }
        /// <summary>

        /// 是否支持端口复用

        /// </summary>

        public bool IsEnableReuseAddress { get; set; }

        /// <summary>

        /// 当前监听本地（如果启动）

        /// </summary>

        public IPEndPoint LocalEndPoint

        {

            get

            {

                lock (innerRootSynlock)

                {

                    // Stays null while stopped.
                    IPEndPoint

                        ep = null;

                    if (listenSocket != null)

                    {

                        ep = listenSocket.LocalEndPoint as IPEndPoint;

                    }

                    return ep;

                }

            }

        }
        /// <summary>

        /// 是否已经启动监听

        /// </summary>

        public bool IsStart

        {

            get

            {

                lock (innerRootSynlock)

                {

                    // Running means a listen socket exists; StopReceive and a failed StartReceive
                    // both reset it to null.
                    return listenSocket != null;

                }

            }

        }


        #endregion


        #region 事件

        /// <summary>

        /// Tcp数据接收

        /// </summary>

        public event Action<string, byte[], byte[], IPEndPoint> TcpDataReceived;
        /// <summary>

        /// Tcp数据接收

        /// </summary>

        /// <param name="data"></param>

        private void OnTcpDataReceived(string token, byte[] prifixData, byte[] data, IPEndPoint

            clientEp)

        {

            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null invocation; this is called from the dispatcher thread.
            var

                handle = TcpDataReceived;

            if (handle != null)

            {

                handle(token, prifixData, data, clientEp);

            }

        }

        /// <summary>

        /// SOCKET异常发生

        /// </summary>

        public event Action<SocketException> SocketExceptionOccured;
        /// <summary>

        /// SOCKET异常发生

        /// </summary>

        /// <param name="e"></param>

        private void

            OnSocketExceptionOccured(SocketException

            e)

        {

            var

                handle = SocketExceptionOccured;

            if (handle != null)

            {

                // Handlers run on a thread-pool thread, so callers inside receive callbacks or
                // holding innerRootSynlock are not held up by them; handler exceptions are
                // swallowed.
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    try
                    {
                        handle(e);
                    }
                    catch
                    { }
                });

            }

        }


        #endregion



        /// <summary>

        ///构造函数

        /// </summary>

        /// <param name="prifixHeaderLength">每个数据包中前缀头的长度</param>

        public TcpReceiver(ushort

            prifixHeaderLength = 0)

        {

            this.prifixHeaderLength = prifixHeaderLength;

            // Example: a prefix length of 8 makes readers collect 12 header bytes before the
            // payload.
            totalHeaderLength = (ushort)(fixHeaderLength + this.prifixHeaderLength);




        }


        #region 方法



        /// <summary>

        /// 开始监控

        /// </summary>

        public void StartReceive()

        {

            lock (innerRootSynlock)

            {

                // A second call while running does nothing, since the body runs only when
                // listenSocket is null.
                try

                {

                    //初始化值

                    if (listenSocket == null)

                    {

                        listenSocket =

                            NetClientHelper.CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp, IPAddress.Any);


                        // Set only on a newly created listener; a failure to set it is ignored.
                        if (this.IsEnableReuseAddress == true)

                        {

                            try

                            {

                                listenSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                            }

                            catch { }

                        }

                        //启动本地TCP监听服务，backlog参数用于指定排队的最大长度

                        listenSocket.Listen(this.backlog);


                        this.receiveDataCallback = new AsyncCallback(this.ReceiveData);
                        this.receiveConnectCallback = new AsyncCallback(this.ReceiveConnect);
                        //开始异步监控

                        this.listenSocket.BeginAccept(this.receiveConnectCallback, null);
                        //开启消息派发


                        ThreadStart

                            invokeDispatcher = delegate()

                            {

                                //清空一下数据

                                this.hasReceivedDataCache.Clear();

                                // Single consumer of hasReceivedDataCache: frames from all clients
                                // are delivered one at a time in queue order on this thread.
                                Tuple<string, byte[], byte[], IPEndPoint>

                                    dataTuple;

                                // Ends once StopReceive nulls listenSocket; frames still queued
                                // then stay until the next start clears the queue.
                                while (this.IsStart)

                                {

                                    // Polls with a 3 ms sleep when empty instead of blocking on a
                                    // signal.
                                    if (this.hasReceivedDataCache.TryDequeue(out dataTuple) == false)

                                    {

                                        //队列为空时稍作等待

                                        Thread.Sleep(3);

                                        continue;

                                    }

                                    //数据派发

                                    try

                                    {

                                        this.OnTcpDataReceived(dataTuple.Item1, dataTuple.Item2, dataTuple.Item3, dataTuple.Item4);

                                    }

                                    catch

                                    {

                                        // A handler exception drops only that frame; the loop
                                        // keeps serving the rest.
                                        continue;

                                    }

                                }

                            };

                        // Background thread, so it does not keep the process alive.
                        new Thread(invokeDispatcher)

                        {

                            IsBackground = true

                        }

                        .Start();

                    }

                }

                catch (SocketException

                    ex)

                {

                    // Returns to the stopped state so a later StartReceive can try again; the
                    // failure is reported asynchronously.
                    this.listenSocket = null;



                    //发送Socket异常

                    this.OnSocketExceptionOccured(ex);

                }

            }



        }

        /// <summary>

        /// 停止监控

        /// </summary>

        public void StopReceive()

        {

            lock (innerRootSynlock)

            {

                // Each client socket is closed and its Socket reference cleared; the callback
                // returns true for every entry.
                receiveInfoList.Foreach(r =>

                {

                    //关闭客户端连接

                    CloseSocket(r.Socket);

                    // A pending ReceiveData for this client then finds a null socket and ends in
                    // its catch without closing anything.
                    r.Socket = null;

                    return true;

                });

                 //清空连接列表

                receiveInfoList.Clear();

                // Closing the listener completes the outstanding BeginAccept; ReceiveConnect then
                // either sees listenSocket already null and skips it, or its EndAccept and re-arm
                // fail inside catch blocks.
                CloseSocket(this.listenSocket);


                // Also stops the dispatcher thread at its next loop check.
                this.listenSocket = null;


            }

        }



        /// <summary>
        /// Null until EnableKeepalive runs; when set, ReceiveConnect applies it to each newly
        /// accepted client.
        /// </summary>
        private byte[] keepAliveOptionValues;



        /// <summary>

        /// 设置TCP心跳

        /// </summary>

        /// <param name="keepAliveTime">空闲多长时间后，开始探测 单位:S</param>

        /// <param name="keepAliveInterval">探测间隔 单位:S</param>

        public void EnableKeepalive(uint keepAliveTime, uint

            keepAliveInterval)

        {

            // Lays out the 12-byte tcp_keepalive structure used by IOControlCode.KeepAliveValues:
            // on/off flag, idle time and probe interval, each a 32-bit value in milliseconds, e.g.
            // (60, 5) gives 1, 60000 and 5000. Only connections accepted after this call get it.
            this.keepAliveOptionValues = new byte[12];

            //是否启用Keep-Alive

            BitConverter.GetBytes((uint)1).CopyTo(keepAliveOptionValues, 0);

            //Keep-Alive的空闲时间，单位为毫秒

            BitConverter.GetBytes((uint)keepAliveTime * 1000).CopyTo(keepAliveOptionValues, 4);

            //重试间隔时间，单位为毫秒

            BitConverter.GetBytes((uint)keepAliveInterval * 1000).CopyTo(keepAliveOptionValues, 8);


        }
        /// <summary>

        /// 发送数据

        /// </summary>

        /// <param name="token"></param>

        /// <param name="prifixData"></param>

        /// <param name="data"></param>

        /// <param name="timeout">发送超时秒数（默认30秒，如果设置为0则表示不设置）</param>

        /// <returns></returns>

        public Boolean SendData(string token, byte[] prifixData, byte[] data, uint timeout = 30)

        {


            //添加前缀头的数据长度

            int

                dataLength = data == null ? 0 : data.Length;

            //合并所有为一个数据通讯包

            byte[]

                dataBuffer = BytesExtension.Combine(BytesExtension.Combine(prifixData, BitConverter.GetBytes((UInt32)dataLength)), data);



            // The frame built above is the prefix bytes, a 4-byte length in BitConverter's machine
            // byte order, then data; e.g. a 2-byte prefix and 5 data bytes give 11 bytes, and null
            // data is sent with length 0. The peer reads the length at the offset of its
            // configured prefix length, so the prefix sent must have that size.
            ReceiveInfo

                targetReceiveInfo = null;
            //目标客服端

            receiveInfoList.Foreach(r =>

            {

                // token is dereferenced here, outside the try, so it must not be null; the
                // callback returns false on the match and true otherwise.
                if (token.Equals(r.Token))

                {

                    targetReceiveInfo = r;

                    return false;

                }

                return true;

            });

            // Returns false without sending when no client has this token or its socket is cleared
            // or not connected.
            if (targetReceiveInfo != null && targetReceiveInfo.Socket != null && targetReceiveInfo.Socket.Connected)

            {

                try

                {

                    // A timeout of 0 leaves the socket's existing SendTimeout in place; otherwise
                    // seconds become milliseconds, e.g. 30 gives 30000.
                    if (timeout > 0)

                    {
                      targetReceiveInfo.Socket.SendTimeout = (int)timeout * 1000;
                    }

                    //调用同步接口

                    targetReceiveInfo.Socket.Send(dataBuffer);



                    // Send is synchronous, so the caller is blocked until the socket accepts the
                    // whole buffer or the timeout expires.
                    return true;

                }

                catch (Exception ex)

                {

                    //发送失败则直接关闭

                    CloseClient(token);

                    // Any send failure closes and forgets the client; only a SocketException
                    // reaches the event, and the method returns false.
                    if (ex is SocketException)

                    {

                        this.OnSocketExceptionOccured(ex as SocketException);

                    }



                }

            }



            return false;



        }
        /// <summary>

        /// 关闭客户端

        /// </summary>

        /// <param name="token"></param>

        public void CloseClient(string token)

        {

            // Unknown tokens, including null, match nothing and leave the list unchanged.
            ReceiveInfo

                   targetReceiveInfo = receiveInfoList.Find(r =>

                   {

                       return r.Token.Equals(token);

                   });

            if (targetReceiveInfo != null)

            {

                // Closing makes any pending read for this client fail; that read's catch looks the
                // entry up by socket and removes it only if still present.
                this.CloseSocket(targetReceiveInfo.Socket);

                receiveInfoList.Remove(targetReceiveInfo);

            }


        }
        /// <summary>

        /// 关闭Socket

        /// </summary>

        /// <param name="s"></param>

        private void CloseSocket(Socket s)

        {

            if (s != null)

            {

                // Shutdown and Close are tried separately with errors ignored, so a socket already
                // shut down or closed does not stop the other step.
                try

                {

                    //表示表示通信双方都禁用发送和接收数据的功能

                    s.Shutdown(SocketShutdown.Both);

                }

                catch { }

                try

                {

                    s.Close();

                }

                catch { }

            }



        }

        #region TCP回调相关
        /// <summary>

        /// 监听客户端请求回调

        /// </summary>

        private void ReceiveConnect(IAsyncResult

            iar)

        {

            // Completion of BeginAccept: registers the new client with its own recvBufferSize
            // buffer, starts a read of exactly totalHeaderLength bytes, then posts the next
            // accept, so accepts are handled one at a time.
            Socket

                tempSocket = null;

            //发送了连接请求以后就接收请求

            if (this.listenSocket != null)

            {

                try

                {

                    //接收请求

                    tempSocket = listenSocket.EndAccept(iar);

                    // Keep-alive applies only if EnableKeepalive ran earlier; NoDelay turns off
                    // Nagle batching and DontLinger lets Close return without waiting for unsent
                    // data.
                    if (keepAliveOptionValues != null)

                    {

                        tempSocket.IOControl(IOControlCode.KeepAliveValues, keepAliveOptionValues, null);

                    }

                    //启动无延时发送

                    tempSocket.NoDelay = true;

                    //设置监听关闭socket时，Do not linger.

                    //情景是：尽量较少TIME_WAIT状态.

                    //1.希望保持连接，即时关闭也不需要做不必要的等待，就让它保持TIME_WAIT状态

                    //2.希望高效快速关闭而不用担心TIME_WAIT

                    tempSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontLinger, true);

                    //获取对端终结器

                    IPEndPoint

                        remoteEp = tempSocket.RemoteEndPoint as IPEndPoint;

                    //创建新的数据接收缓存

                    ReceiveInfo

                        recvInfo = new ReceiveInfo(tempSocket, remoteEp, 0, new byte[this.recvBufferSize]);
                    //将数据接收缓存添加到列表里

                    this.receiveInfoList.Add(recvInfo);

                    //启动客户端请求读取异步


                    tempSocket.BeginReceive(recvInfo.RecvBuffer, 0, totalHeaderLength,

                                            SocketFlags.None,

                                            this.receiveDataCallback,

                                            recvInfo);



                }

                catch (Exception ex)

                {

                    // tempSocket is null when EndAccept itself failed; otherwise the
                    // half-registered client is closed and removed by socket.
                    if (tempSocket != null)

                    {

                        //关闭客户端数据连接

                        this.CloseSocket(tempSocket);

                        //判根据Socket对象删除客户端信息

                        var

                            tmp = receiveInfoList.Find(r => { return tempSocket.Equals(r.Socket); });

                        if (tmp != null)

                        {

                            receiveInfoList.Remove(tmp);

                        }



                    }

                    //发送Socket异常

                    if (ex is SocketException)

                    {

                        this.OnSocketExceptionOccured(ex as SocketException);

                    }

                }



            }

            // 启动服务器监听线程服务

            if (this.listenSocket != null)

            {

                try

                {

                    // Re-armed after the handling above even when it failed, as long as the
                    // listener exists; an error here is ignored and leaves no accept pending.
                    this.listenSocket.BeginAccept(this.receiveConnectCallback, null);

                }

                catch { }

            }

        }



        /// <summary>

        /// 客户端请求读取数据回调

        /// </summary>

        /// <param name="iar"></param>

        private void ReceiveData(IAsyncResult

            iar)

        {

            // Completion of a BeginReceive; each call handles one read and either posts the next
            // read or ends the connection's chain, so at most one read is outstanding per client.
            if (iar == null)

            { return; }

            //获取当前请求连接下所有的缓冲内容

            var

                receiveInfo = iar.AsyncState as ReceiveInfo;


            if (receiveInfo == null)

            { return; }

            // Read once here; the catch below uses this same reference to close and remove the
            // client.
            var

                connectSocket = receiveInfo.Socket;

            try

            {



                // A socket no longer connected ends the read chain without closing it or removing
                // its entry.
                if (!connectSocket.Connected)


                { return; }


                //读取一批数据

                int readLength = connectSocket.EndReceive(iar);

                // Counts the frame's bytes across reads, e.g. a 6-byte header arriving as 4 then 2
                // bytes.
                receiveInfo.RecvLength += readLength;



                //判断对方是否断开连接（包括数据包未接收完时断开）

                if (readLength == 0)

                {

                    //表示远程主机关闭套接字。发出此错误表明，当尝试在远程主机上输入或输出数据时，发生异常终止的Socket

                    CloseSocket(connectSocket);

                    //判根据Socket对象删除客户端信息

                    var

                        tmp = receiveInfoList.Find(r => { return connectSocket.Equals(r.Socket); });

                    if (tmp != null)

                    {

                        receiveInfoList.Remove(tmp);

                    }

                    // A zero-byte read means the peer closed the connection, also mid-frame; the
                    // partial frame is dropped and a parameterless SocketException reports the
                    // disconnect.
                    this.OnSocketExceptionOccured(new SocketException());

                    return;


                }
                    //少于数据最小结构头部

                else if (receiveInfo.RecvLength <

                    totalHeaderLength)

                {
                    if (receiveInfo.RecvLength < 0)

                        return;


                    // Still inside the header: request only the missing header bytes at the
                    // current offset, e.g. total 6 with 4 received asks for 2 at offset 4.
                    connectSocket.BeginReceive(receiveInfo.RecvBuffer, receiveInfo.RecvLength,

                                            totalHeaderLength - receiveInfo.RecvLength, SocketFlags.None,

                                            this.receiveDataCallback,

                                            receiveInfo);



                }

                else

                {

                    //获取数据的长度

                    int

                        msgLength = BitConverter.ToInt32(receiveInfo.RecvBuffer, prifixHeaderLength);

                    // The length sits right after the prefix and is read as a signed 32-bit value;
                    // a negative length or one that cannot fit beside the header in recvBufferSize
                    // throws MessageSize, which the catch turns into closing the connection.
                    if (msgLength < 0 || msgLength >

                        recvBufferSize - totalHeaderLength)

                    {

                        //超出缓存大小：关闭连接

                        throw new SocketException((int)SocketError.MessageSize);

                    }


                    //多余数据最小结构头部

                    if (receiveInfo.RecvLength - totalHeaderLength <


                        msgLength)

                    {

                        //数据未接收完毕


                        if (receiveInfo.RecvLength > receiveInfo.RecvBuffer.Length ||

                            msgLength + totalHeaderLength >

                            receiveInfo.RecvBuffer.

                            Length)

                        {

                            // RecvBuffer.Length is checked too because recvBufferSize may have
                            // changed since this buffer was allocated. Otherwise the next read
                            // asks for exactly the rest of the frame: with header 4 and length
                            // 100, after 64 bytes it asks for 40 at offset 64.
                            throw new SocketException((int)SocketError.MessageSize);

                        }

                        //继续接收

                        connectSocket.BeginReceive(receiveInfo.RecvBuffer, receiveInfo.RecvLength,

                                                msgLength +

                                                totalHeaderLength -

                                                receiveInfo.RecvLength, SocketFlags.None,

                                                this.receiveDataCallback,

                                                receiveInfo);

                    }

                    else if (receiveInfo.RecvLength - totalHeaderLength ==

                        msgLength)

                    {

                        // Reads never ask past the frame end, so a complete frame is the equal
                        // case; a zero-length payload is consumed but not queued.
                        if (msgLength > 0)

                        {
                            // Prefix and payload are copied into new arrays because RecvBuffer is
                            // reused from offset 0 for the next frame right after queueing; the
                            // prefix stays null when no prefix is configured.
                            byte[]

                                prifixData = null;


                            if (prifixHeaderLength > 0)

                            {

                                //析出前缀数据

                                //创建前缀数据并复制前缀数据到指定的数组

                                prifixData = new byte[prifixHeaderLength];

                                //数据拷贝

                                Buffer.BlockCopy(receiveInfo.RecvBuffer, 0, prifixData, 0, prifixHeaderLength);

                            }


                            //析出出数据

                            //创建接收数据包的缓存并复制数据到指定的数组

                            byte[]

                                recvData = new byte[msgLength];

                            //数据拷贝

                            Buffer.BlockCopy(receiveInfo.RecvBuffer, totalHeaderLength, recvData, 0, msgLength);


                            //打包待派发的数据放到新的空间里

                            Tuple<string, byte[], byte[], IPEndPoint>

                                dataTuple = new Tuple<string, byte[], byte[], IPEndPoint>(receiveInfo.Token, prifixData, recvData,

                                    connectSocket.RemoteEndPoint as IPEndPoint);
                            //入列

                            this.hasReceivedDataCache.Enqueue(dataTuple);






                        }
                        //还原包的缓存的状态

                        receiveInfo.RecvLength = 0;

                        //继续接收数据包头信息

                        connectSocket.BeginReceive(receiveInfo.RecvBuffer, 0, totalHeaderLength,

                                                SocketFlags.None,

                                                this.receiveDataCallback,

                                                receiveInfo);

                    }



                }



            }

            //连接已经断开

            catch (Exception ex)

            {

                // Any failure, including both MessageSize checks, closes the client and removes
                // its entry by socket; this is skipped when StopReceive had already cleared the
                // socket.
                if (connectSocket != null)

                {

                    //关闭客户端数据连接

                    this.CloseSocket(connectSocket);
                    //判根据Socket对象删除客户端信息

                    var

                        tmp = receiveInfoList.Find(r => { return connectSocket.Equals(r.Socket); });

                    if (tmp != null)

                    {

                        receiveInfoList.Remove(tmp);

                    }


                }
                //发送Socket异常

                if (ex is SocketException)

                {

                    // Other errors, such as a NullReferenceException from a cleared socket, are
                    // not reported.
                    this.OnSocketExceptionOccured(ex as SocketException);

                }

            }

        }
        #endregion
        #endregion








    }

}
