/*
 * Accepts TCP connections on all local addresses and handles each one on its own thread-pool
 * worker. The worker reads until the peer closes its side, buffers everything in memory, then
 * raises TcpDataReceived once with all the bytes and the client endpoint. So one connection
 * carries one message, and the connection closing marks where the message ends. A read error
 * closes the connection and raises TcpReceiveExceptionOccurred instead. Start and Stop share
 * innerRootSynlock and the isStarted flag. Stop clears the flag and stops the listener on a
 * separate thread, which makes the blocked accept fail and ends the accept loop.
 */
using System;


using System.Linq;



using TELNERIO.Toolkit.Synchronization;

using

    TELNERIO.Toolkit.Net;

using System.Net;

using System.Net.Sockets;

using System.IO;

using System.Threading;

using TELNERIO.Communication.Foundation.Logger;



namespace TELNERIO.Communication.Foundation.TCP

{
    /// <summary>

    /// 每个客户端连接使用一个线程接收数据的TCP监听器

    /// </summary>

    public class TcpClientListener

    {

        /// <summary>

        /// 最大客户端支持

        /// </summary>

        private int _maxClients = 50;
        /// <summary>

        /// 最大客户端支持

        /// </summary>

        public int MaxClients { get { return this._maxClients; } set { this._maxClients = value; } }

        /// <summary>

        /// 接收缓冲区的大小

        /// </summary>

        private int _recvBufferSize = 8192;
        /// <summary>

        /// 接收缓冲区的大小

        /// </summary>

        public int RecvBufferSize { get { return this._recvBufferSize; } set { this._recvBufferSize = value; } }
        /// <summary>

        /// 每一次读取的大小

        /// </summary>

        private int _readOutSize = 1024;
        /// <summary>

        /// 每一次读取的大小

        /// </summary>

        public int ReadOutSize { get { return this._readOutSize; } set { this._readOutSize = value; } }


        /// <summary>
        /// Written only under innerRootSynlock; the accept thread and reader workers read it
        /// without the lock to know when to quit.
        /// </summary>
        private bool isStarted = false;

        /// <summary>

        /// 是否支持端口复用

        /// </summary>

        public bool IsEnableReuseAddress { get; set; }

        /// <summary>

        /// Tcp监听器

        /// </summary>

        private TcpListener tcpListener;

        /// <summary>
        /// Serializes Start, Stop and the endpoint properties, which all touch tcpListener and
        /// isStarted.
        /// </summary>
        private object innerRootSynlock = new object();



        public TcpClientListener()
        {


        }



        /// <summary>

        /// 启动监听

        /// </summary>

        public void Start()
        {

            // Under the lock, a repeated Start cannot create a second listener.
            lock (innerRootSynlock)
            {

                if (isStarted)

                { return; }

                // Set before the accept thread exists, so that thread's loop condition is already
                // true when it starts.
                this.isStarted = true;

                //创建监听Tcp,监听所有的地址

                IPAddress

                    address = IPAddress.Any;

                // The port is chosen inside the helper; read ListenerPort after Start to learn it.
                tcpListener = NetClientHelper.CreateTcpListener(address);


                // Address reuse is applied only when enabled before Start; a failure to set it is
                // ignored.
                if (tcpListener.Server != null && this.IsEnableReuseAddress == true)

                {

                    try

                    {

                        tcpListener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

                    }

                    catch { }

                }

                //启动服务

                tcpListener.Start(this._maxClients);
                //启动监听线程

                new Thread(() =>

                {

                    // Checked once per accepted connection. After Stop, AcceptTcpClient throws,
                    // the catch swallows it, and this check ends the loop.
                    while (isStarted)

                    {

                        try

                        {

                            //等待连接

                            TcpClient

                                cl = tcpListener.AcceptTcpClient();

                            // Buffer settings are read per connection, so changes made after Start
                            // apply to the next client accepted.
                            cl.ReceiveBufferSize = _recvBufferSize;

                            // Taken right away so the endpoint can still be reported after the
                            // socket is closed.
                            IPEndPoint

                                remoteEp = (IPEndPoint)cl.Client.RemoteEndPoint;



                            // Each connection blocks one pool thread in Read until the peer closes
                            // or the read fails.
                            ThreadPool.QueueUserWorkItem((state) =>

                            {

                                // Collects all reads from the connection; the stream is disposed
                                // once the worker finishes.
                                using (MemoryStream

                                    mstream = new MemoryStream())

                                {



                                    //获取数据流

                                    NetworkStream

                                        ns = cl.GetStream();

                                    try

                                    {

                                        //判断是否要结束了

                                        #region 读取数据

                                        while (isStarted)

                                        {


                                            int

                                                readLen = 0;

                                            // Each read asks for at most ReadOutSize bytes and may
                                            // get fewer.
                                            byte[]

                                                readData = new byte[_readOutSize];


                                            if (ns.CanRead)

                                            {
                                                //读取一批数据

                                                readLen = ns.Read(readData, 0, readData.Length);

                                                // Read returns 0 once the peer stops sending. For
                                                // example, with ReadOutSize 1024, a client that
                                                // sends 2500 bytes and closes may be read as 1024,
                                                // 1024 and 452 bytes, then 0, and the event gets all
                                                // 2500 bytes.
                                                if (readLen <= 0)

                                                {

                                                    //表面客户端已经关闭了

                                                    break;

                                                }



                                                //写入到内存

                                                mstream.Write(readData, 0, readLen);


                                            }

                                        }

                                        #endregion


                                        //数据读取完成否则就是表面客户端已经关闭了

                                        ns.Close();
                                        //关闭socket

                                        this.CloseTcpClient(cl);
                                    }
                                    catch (Exception ex)

                                    {

                                        // On error, the stream and socket are closed before the
                                        // failure is reported.
                                        if (ns != null)

                                        { 
                                            
                                            ns.Close();
                                            //关闭socket

                                            this.CloseTcpClient(cl);
                                        }


                                        this.OnTcpReceiveExceptionOccurred(ex, remoteEp);
                                        // Returning here means a failed connection raises only the
                                        // exception event, never the data event.
                                        return;

                                    }


                                    // Also reached when the loop ends because Stop cleared
                                    // isStarted, so whatever bytes were gathered by then are still
                                    // delivered. This runs on the pool worker after the socket has
                                    // been closed.
                                    this.OnTcpDataReceived(mstream.ToArray(), remoteEp);

                                }
                            });


                        }
                        catch
                        {
                        }

                    }

                    // Reached only after Stop, once isStarted reads false.
                    return;

                })

                    //线程为后台线程

                { IsBackground = true }

                    //启动线程

                    .Start();



            }

        }


        /// <summary>

        /// 停止TCP服务器端

        /// </summary>

        private void StopListener(TcpListener listener)

        {



            if (listener != null)

            {

                try

                {

                    // Stopping the listener makes a blocked AcceptTcpClient throw, which is what
                    // lets the accept thread leave its loop.
                    listener.Stop();

                }

                catch { }

                // Until this runs, ListenerPort and LocalEndPoint may still reach the stopped
                // listener; a read from its closed socket fails and gives 0 or null.
                Interlocked.CompareExchange(ref this.tcpListener, null, listener); // Start may have made a new one

            }



        }

        /// <summary>

        /// 关闭TCP连接

        /// </summary>

        /// <param name="cl"></param>

        private void CloseTcpClient(TcpClient

            cl)

        {

            if (cl != null)

            {
                try

                {

                    // The socket is closed only if it is still connected, while TcpClient.Close
                    // below always runs. Each has its own try, so a failure in one does not skip
                    // the other.
                    if (cl.Client != null && cl.Client.Connected == true)

                    {

                        cl.Client.Close();

                    }



                }

                catch { }

                try

                {
                    //关闭TCP连接

                    cl.Close();
                }
                catch { }

            }

        }

        /// <summary>

        /// 停止监听

        /// </summary>

        public void Stop()

        {

            lock (innerRootSynlock)

            {



                // Stop before Start, or a second Stop, returns without doing anything.
                if (!isStarted)

                { return; }

                // Clearing the flag under the lock ends the accept loop and the reader loops on
                // their next check.
                this.isStarted = false;


                //async
                var listener = this.tcpListener;



                // The listener is stopped on a background thread, so Stop returns without waiting.
                // The captured local means this exact listener is stopped, even if a new Start
                // replaces the field.
                new Thread(() =>

                {

                    this.StopListener(listener);

                    return;

                })

                { IsBackground = true }

                .Start();



            }

        }





        #region 事件

        /// <summary>

        /// 派发Tcp数据

        /// </summary>

        public event Action<byte[], IPEndPoint> TcpDataReceived;
        /// <summary>

        /// 派发Tcp数据

        /// </summary>

        /// <param name="data"></param>

        private void OnTcpDataReceived(byte[] data, IPEndPoint

            clientEp)

        {

            var

                handle = TcpDataReceived;

            if (handle != null)

            {

                // Handler exceptions are not caught here; they escape from the connection's pool
                // worker.
                handle(data, clientEp);

            }



        }
        /// <summary>

        /// 派发接收Tcp数据时的异常

        /// </summary>

        public event Action<Exception, IPEndPoint> TcpReceiveExceptionOccurred;
        /// <summary>

        /// 派发接收Tcp数据时的异常

        /// </summary>

        /// <param name="ex"></param>

        /// <param name="clientEp"></param>

        private void OnTcpReceiveExceptionOccurred(Exception ex, IPEndPoint

            clientEp)

        {

            var

              handle = TcpReceiveExceptionOccurred;

            if (handle != null)

            {

                // Invoked from inside the read error handler; exceptions thrown by the handler are
                // not caught here either.
                handle(ex, clientEp);

            }



        }


        #endregion



        #region 属性

        /// <summary>

        /// 监听本地端口（如果启动）

        /// </summary>

        public ushort ListenerPort

        {

            get

            {

                lock (innerRootSynlock)

                {

                    // 0 is returned before Start, after Stop completes, or when the endpoint can't
                    // be read.
                    ushort

                        port = 0;


                    if (tcpListener != null)

                    {

                        try

                        {

                            // Port numbers are at most 65535, so the cast to ushort keeps the
                            // value.
                            port = (ushort)(tcpListener.Server.LocalEndPoint as IPEndPoint).Port;

                        }

                        catch { }

                    }



                    return port;


                }

            }



        }
        /// <summary>

        /// 监听本地端口（如果启动）

        /// </summary>

        public IPEndPoint LocalEndPoint

        {

            get

            {

                lock (innerRootSynlock)

                {

                    // null is returned before Start, after Stop completes, or when the endpoint
                    // can't be read.
                    IPEndPoint

                        ep = null;



                    if (tcpListener != null)

                    {

                        try

                        {



                            // Shows the address the listener is bound to, which is IPAddress.Any
                            // as set in Start, together with the actual port.
                            ep = tcpListener.Server.LocalEndPoint as IPEndPoint;

                        }

                        catch { }

                    }

                    return ep;



                }

            }

        }





        #endregion



    }



}
