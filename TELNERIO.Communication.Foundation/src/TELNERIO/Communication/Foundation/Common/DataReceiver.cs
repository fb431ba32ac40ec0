/*
 * Wraps one of three receiving transports behind a single DataReceived event. The constructor
 * picks a reliable UDP receiver, a short-connection TCP listener or a long-connection TCP receiver
 * from the protocol type, subscribes to its data event, and starts it in the two TCP cases. Each
 * incoming payload is paired with its sender's end point in a DataReceiveEventArgs and raised
 * through OnReceiveData. Only the field for the chosen protocol is set, so LocalEndPoint and
 * Dispose act on whichever field is non-null.
 */
using System;
using System.Net;
using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Communication.Foundation.TCP;

namespace TELNERIO.Communication.Foundation.Common
{
    /// <summary>
    /// 可靠数据接收者
    /// </summary>
    public class DataReceiver : IDisposable
    {
        #region 字段

        /// <summary>
        /// Set only for CommunicationProtocolType.TCP; the other two fields below belong to UDP and
        /// LongTCP in the same way, and all three are null after Dispose.
        /// </summary>
        TcpClientListener shortTcpListener = null;

        ReliableUnicastReceiver udpListener = null;

        TcpReceiver longTcpListener = null;

        #endregion

        #region 创建和析构

        /// <summary>
        /// 创建
        /// </summary>
        /// <param name="protocolType">传输协议类型</param>
        /// <param name="recvBufferSize">TCP接收缓存区大小</param>
        /// <param name="readOutSize">客户端接收缓冲区 为了提高接收速度 设置的该值用来作为Socket.BeginReceive的第二个参数</param>
        /// <param name="maxClients">TCP最大的同时通讯的客户端数目</param>
        public DataReceiver(CommunicationProtocolType protocolType,int recvBufferSize = 0, int readOutSize = 0, int maxClients = 200)
        {
            // A protocol value outside the three cases leaves every listener null, so nothing is
            // ever raised and LocalEndPoint returns null.
            switch (protocolType)
            {
                case CommunicationProtocolType.UDP:
                    // recvBufferSize, readOutSize and maxClients are not used for UDP.
                    udpListener = new Communication.Foundation.UDP.ReliableUnicastReceiver(1024u, 100u);
                    udpListener.DataReceived += new Action<byte[], IPEndPoint>(Listener_DataReceived);
                    break;
                case CommunicationProtocolType.TCP:
                    shortTcpListener = new TcpClientListener();
                    // Only positive values overwrite the listener's own settings, so zero keeps
                    // its defaults, while maxClients is applied as 200 unless a non-positive value
                    // is passed.
                    if (recvBufferSize > 0)
                    {
                        shortTcpListener.RecvBufferSize = recvBufferSize;
                    }
                    if (readOutSize > 0)
                    {
                        shortTcpListener.ReadOutSize = readOutSize;
                    }
                    if (maxClients > 0)
                    {
                        shortTcpListener.MaxClients = maxClients;
                    }
                    // Subscribing before Start means no payload can arrive while the handler is
                    // still unattached.
                    shortTcpListener.TcpDataReceived += new Action<byte[], IPEndPoint>(Listener_DataReceived);
                    shortTcpListener.Start();
                    break;
                case CommunicationProtocolType.LongTCP:
                    longTcpListener = new TcpReceiver(0);
                    // Only the receive buffer size is applied for long TCP; readOutSize and
                    // maxClients are ignored in this branch.
                    if (recvBufferSize != 0)
                    {
                        longTcpListener.RecvBufferSize = recvBufferSize;
                    }
                    longTcpListener.TcpDataReceived += new Action<string, byte[], byte[], IPEndPoint>(LongListener_DataReceived);
                    longTcpListener.StartReceive();
                    break;
            }
        }

        void Listener_DataReceived(byte[] data, IPEndPoint remoteEp)
        {
            OnReceiveData(new DataReceiveEventArgs(remoteEp, data));
        }

        /// <summary>
        /// The token and prefix bytes are dropped, so DataReceived subscribers only see the payload
        /// and the sender's end point.
        /// </summary>
        void LongListener_DataReceived(string token, byte[] prifixData, byte[] data, IPEndPoint remoteEp)
        {
            OnReceiveData(new DataReceiveEventArgs(remoteEp, data));
        }


        /// <summary>
        /// 析构
        /// </summary>
        public void Dispose()
        {
            // Each listener is unhooked, stopped and then nulled, so a second Dispose call finds
            // nothing left to do.
            if (null != shortTcpListener)
            {
                // Removing a newly created delegate still detaches the handler added in the
                // constructor, because delegates with the same target and method compare equal.
                shortTcpListener.TcpDataReceived -= new Action<byte[], IPEndPoint>(Listener_DataReceived);
                shortTcpListener.Stop();
                shortTcpListener = null;
            }
            if (null != udpListener)
            {
                udpListener.DataReceived -= new Action<byte[], IPEndPoint>(Listener_DataReceived);
                udpListener.Dispose();
                udpListener = null;
            }
            if (null != longTcpListener)
            {
                longTcpListener.TcpDataReceived -= new Action<string, byte[], byte[], IPEndPoint>(LongListener_DataReceived);
                longTcpListener.StopReceive();
                longTcpListener = null;
            }
        }

        #endregion

        #region 属性

        /// <summary>
        /// 本地终点
        /// </summary>
        public IPEndPoint LocalEndPoint
        {
            get 
            {
                // Since only one listener is ever set, the order of these checks does not change
                // the result.
                if (null != udpListener)
                {
                    return udpListener.LocalEndPoint;
                }
                else if (null != shortTcpListener)
                {
                    return shortTcpListener.LocalEndPoint;
                }
                else if (null != longTcpListener)
                {
                    return longTcpListener.LocalEndPoint;
                }
                return null;
            }
        }

        #endregion

        #region 事件

        /// <summary>
        /// 接收到数据事件
        /// </summary>
        public event EventHandler<DataReceiveEventArgs> DataReceived;

        private void OnReceiveData(DataReceiveEventArgs e)
        {
            // Copying the event to a local first means a handler removed on another thread between
            // the null check and the call cannot cause a NullReferenceException.
            EventHandler<DataReceiveEventArgs> handle = DataReceived;
            if (null != handle)
            {
                handle(this, e);
            }
        }
        #endregion
    }

    /// <summary>
    /// 数据接收事件参数
    /// </summary>
    public class DataReceiveEventArgs : EventArgs
    {
        /// <summary>
        /// 数据接收事件参数
        /// </summary>
        /// <param name="remoteEp"></param>
        /// <param name="data"></param>
        public DataReceiveEventArgs(IPEndPoint remoteEp, byte[] data)
        {
            RemoteEndPoint = remoteEp;
            Data = data;
        }

        /// <summary>
        /// 发送方的终点
        /// </summary>
        public IPEndPoint RemoteEndPoint { get; private set; }

        /// <summary>
        /// 接收到的数据
        /// </summary>
        public byte[] Data { get; private set; }
    }
}
