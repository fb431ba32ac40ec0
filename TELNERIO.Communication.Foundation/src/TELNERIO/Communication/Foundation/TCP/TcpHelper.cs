/*
 * Sends a byte array over a new TCP connection that is opened, written and closed within one call,
 * with no length prefix or other framing. SendAsyn runs SendSyn on a thread-pool thread and drops
 * its result. SendSyn reports success as a bool and catches every exception from connecting or
 * writing.
 */
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace TELNERIO.Communication.Foundation.TCP
{
    public static class TcpHelper
    {
        /// <summary>
        /// 异步发送数据到指定地址
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>数据内容</para>
        /// </param>
        /// <param name="destinationHostEp" type="System.Net.IPEndPoint">
        ///     <para>目标地址</para>
        /// </param>
        public static void SendAsyn(byte[] data, IPEndPoint destinationHostEp)
        {
            if (data == null || data.Length == 0 || destinationHostEp == null)
            {
                return;
            }

            // The caller never learns whether the send worked, and the default 2000 ms timeout
            // applies.
            ThreadPool.QueueUserWorkItem(state =>
            {
                SendSyn(data, destinationHostEp);
            });
        }

        /// <summary>
        /// 同步发送数据到指定地址
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>数据内容</para>
        /// </param>
        /// <param name="destinationHostEp" type="System.Net.IPEndPoint">
        ///     <para>目标地址</para>
        /// </param>
        public static bool SendSyn(byte[] data, IPEndPoint destinationHostEp, int sendTimeOut = 2000)
        {
            if (data == null || data.Length == 0)
            {
                return false;
            }

            if (destinationHostEp == null || destinationHostEp.Address == null)
            {
                return false;
            }

            TcpClient tcpSender = null;
            NetworkStream networkStream = null;
            try
            {
                tcpSender = new TcpClient();
                tcpSender.Connect(destinationHostEp);
                // The timeout is set after Connect, so it limits the write but not the connection
                // attempt.
                tcpSender.SendTimeout = sendTimeOut;
                networkStream = tcpSender.GetStream();
                networkStream.Write(data, 0, data.Length);
                networkStream.Flush();
                // Close(2) gives the stream up to 2 ms to send any remaining data before it
                // closes.
                networkStream.Close(2);
                tcpSender.Close();

                return true;
            }
            // 目标服务器可能离线
            catch
            {
                if (tcpSender != null)
                {
                    // Both objects are released on failure whatever step threw, so a failed send
                    // leaves no open socket behind.
                    tcpSender.Close();
                }

                if (networkStream != null)
                {
                    networkStream.Dispose();
                }
                return false;
            }
        }
    }
}
