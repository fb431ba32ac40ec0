/*
 * Keeps one TCP connection open to a fixed endpoint and writes length-prefixed frames over it.
 * Each constructor connects at once, so construction throws if the peer cannot be reached. Send,
 * ReConnect and Dispose take the same lock, so a frame is never written while the client is being
 * replaced or closed, and frames sent from different threads do not interleave. Send returns false
 * instead of throwing when a write fails, and the caller decides when to call ReConnect. After
 * Dispose the client is null, so Send keeps returning false until ReConnect builds a new client.
 */
using System;
using System.Net;
using System.Net.Sockets;

using TELNERIO.Communication.Foundation.TCP;

namespace TELNERIO.Communication.Foundation.TCP
{
    /// <summary>
    /// 长链接TCP发送器
    /// </summary>
    public class LongTcpSender : IDisposable
    {
        #region	属性

        /// <summary>
        /// 包头长度
        /// </summary>
        private const int headLength = 4;       // 数据长度信息

        /// <summary>
        /// 数据接收方目标地址:注意目前使用的非安全连接
        /// </summary>
        private IPEndPoint destinationHostEp;

        /// <summary>
        /// 数据接收方目标地址:注意目前使用的非安全连接
        /// </summary>
        public IPEndPoint DestinationHostEp { get { return this.destinationHostEp; } }

        /// <summary>
        /// 数据发送器
        /// </summary>
        private TcpClient tcpSender;

        /// <summary>
        /// 发送数据的锁操作
        /// </summary>
        private object synLock = new object();

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="destinationHostEp" type="System.Net.IPEndPoint">
        ///     <para>数据接收方地址</para>
        /// </param>
        public LongTcpSender(IPEndPoint destinationHostEp)
        {
            // The endpoint is kept so that ReConnect can dial the same address and port again
            // later.
            this.destinationHostEp = destinationHostEp;
            this.tcpSender = new TcpClient(this.destinationHostEp.Address.ToString(), this.destinationHostEp.Port);
        }

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="destinationHostname" type="string">
        ///     <para>数据接收方主机名</para>
        /// </param>
        /// <param name="destinationHostPort" type="int">
        ///     <para>数据接收方主机端口</para>
        /// </param>
        public LongTcpSender(string destinationHostname, int destinationHostPort)
        {
            this.tcpSender = new TcpClient(destinationHostname, destinationHostPort);
            // The resolved remote endpoint is stored, not the host name, so ReConnect returns to
            // the address picked on the first connect even if the name later resolves to another
            // one.
            this.destinationHostEp = (IPEndPoint)this.tcpSender.Client.RemoteEndPoint;
        }

        #endregion	构造FUN

        #region	公共方法

        /// <summary>
        /// 发送数据：注意，若Tcp客户端已经关闭无法连接时这里仅是提示发送失败（有时间需要残留消息发送出去），而不会抛异常
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>发送的字节内容</para>
        /// </param>
        /// <param name="sendTimeOut" type="int">
        ///     <para>异步发送时的超时时间</para>
        /// </param>
        /// <returns type="bool">
        ///     <para>发送结果</para>
        /// </returns>
        public bool Send(byte[] data, int sendTimeOut = 2000)
        {
            lock (synLock)
            {
                // An empty array is rejected here, so a frame with a zero length prefix is never
                // written.
                if (data == null || data.Length <= 0 || this.destinationHostEp == null
                    || this.destinationHostEp.Address == null || tcpSender == null)
                {
                    return false;
                }

                return SendData(data, sendTimeOut);
            }
        }

        /// <summary>
        /// 重连连接
        /// </summary>
        /// <returns type="bool">
        ///     <para>是否连接成功</para>
        /// </returns>
        public bool ReConnect()
        {
            lock (synLock)
            {
                if (this.tcpSender != null)
                {
                    try
                    {
                        // The old client is closed first so its socket is not left open. Errors
                        // from Close are ignored because the client is being replaced anyway.
                        this.tcpSender.Close();
                    }
                    catch
                    {
                    }
                }

                // A failed connect is reported as false rather than thrown to the caller.
                try
                {
                    this.tcpSender = new TcpClient(this.destinationHostEp.Address.ToString(), this.destinationHostEp.Port);

                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        #endregion	公共方法

        #region IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            lock (synLock)
            {
                // Close runs under the send lock, so it cannot cut off a frame that another thread
                // is writing.
                Close();
            }
        }

        #endregion

        #region	私有方法

        /// <summary>
        /// 发送数据：注意，若Tcp客户端已经关闭无法连接时这里仅是提示发送失败（有时间需要残留消息发送出去），而不会抛异常
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>待发送的原始字节数组，不需要解析和保护</para>
        /// </param>
        /// <param name="sendTimeOut" type="int">
        ///     <para>异步发送时的超时时间</para>
        /// </param>
        /// <returns type="bool">
        ///     <para>发送结果</para>
        /// </returns>
        private bool SendData(byte[] data, int sendTimeOut)
        {
            if (data == null || data.Length < 0)
            {
                return false;
            }

            //### 数据格式：数据长度（4字节） + 数据
            byte[] sendData = new byte[headLength + data.Length];

            // 填充数据长度 - 索引0 ~ 3
            Array.Copy(BitConverter.GetBytes(data.Length), 0, sendData, 0, headLength);

            // 填充数据
            Array.Copy(data, 0, sendData, headLength, data.Length);

            // By here sendData holds a 4-byte length followed by the payload. A 5-byte payload
            // becomes a 9-byte frame whose first four bytes carry 5 in the machine's byte order
            // (little-endian on common hardware), and the reader has to use the same order.
            if (tcpSender != null)
            {
                if (sendTimeOut > 0)
                {
                    // A timeout of zero or less keeps the SendTimeout the client already has,
                    // which is no limit until a positive value has been set once.
                    this.tcpSender.SendTimeout = sendTimeOut;
                }

                Socket socket = tcpSender.Client;
                if (socket != null)
                {
                    try
                    {
                        // The whole frame goes to the socket in one call. Any socket error,
                        // including the send timeout, ends in false.
                        socket.Send(sendData, sendData.Length, SocketFlags.None);
                        return true;
                    }
                    catch
                    {
                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// 关闭连接
        /// </summary>
        private void Close()
        {
            if (this.tcpSender != null)
            {
                try
                {
                    this.tcpSender.Close();
                }
                catch
                {
                }
                // Nulling the client makes later Send calls stop at the null check, and ReConnect
                // then builds a fresh client.
                this.tcpSender = null;
            }
        }

        #endregion	私有方法
    }
}
