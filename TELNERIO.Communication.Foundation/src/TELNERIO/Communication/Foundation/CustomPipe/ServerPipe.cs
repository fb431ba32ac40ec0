/*
 * Runs a local command endpoint. A reliable UDP receiver on cmdReceivePort accepts messages only
 * from the loopback address, strips an 8-byte header and hands the rest to the CommandReceived
 * handler. A non-empty reply gets the same 8 header bytes put back in front and is sent by a
 * reliable UDP sender to the loopback address on cmdExeResultReceivePort.
 */
using System;
using System.Net;
using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Communication.Foundation.Common;

namespace TELNERIO.Communication.Foundation.CustomPipe
{
    /// <summary>
    /// 命令接收管道
    /// </summary>
    public class ServerPipe : IDisposable
    {
        #region 字段
        //命令接收者
        ReliableUnicastReceiver cmdReceiver = null;
        //命令执行结果发送者
        TELNERIO.Communication.Foundation.UDP.ReliableUnicastSender cmdExeResultSender = null;
        //命令执行结果接收端
        IPEndPoint cmdExeResultReceiveEp = null;
        #endregion

        #region 构造和析构函数

        /// <summary>
        /// 构造函数
        /// </summary>
        public ServerPipe(ushort cmdReceivePort, ushort cmdExeResultReceivePort)
        {
            //接收端 响应领导的命令
            cmdReceiver = new Communication.Foundation.UDP.ReliableUnicastReceiver(cmdReceivePort, 1024, 100);
            cmdReceiver.DataReceived += new Action<byte[], IPEndPoint>(CmdReceiver_DataReceived);

            // Replies always go to this fixed loopback port, not back to the sender's own end
            // point.
            cmdExeResultReceiveEp = new IPEndPoint(IPAddress.Loopback, cmdExeResultReceivePort);

            //结果发送端 
            cmdExeResultSender = new TELNERIO.Communication.Foundation.UDP.ReliableUnicastSender(100);
            cmdExeResultSender.SubpackageSize = 10240;
        }

        private void CmdReceiver_DataReceived(byte[] data, IPEndPoint senderEp)
        {
            if (senderEp == null || senderEp.Address == null || ! string.Equals(senderEp.Address.ToString(), IPAddress.Loopback.ToString()))
            {
                return;
            }

            // More than 8 bytes are required, since exactly 8 would leave an empty command.
            if (data == null || data.Length <= 8)
            {
                return;
            }

            // Example: a 20-byte message yields a 12-byte command taken from bytes 8 to 19.
            byte[] real_data = new byte[data.Length - 8];
            Buffer.BlockCopy(data, 8, real_data, 0, data.Length-8);

            byte[] result = OnCommandReceived(real_data);
            if (result == null || result.Length == 0)
            {
                return;
            }

            //加上前八个字节
            byte[] final_result = new byte[8 + result.Length];
            // Continuing the example, a 5-byte result becomes a 13-byte reply made of the original
            // 8 header bytes followed by the result.
            Buffer.BlockCopy(data, 0, final_result, 0, 8);
            Buffer.BlockCopy(result, 0, final_result, 8, result.Length);

            try
            {
                // The bool result of Send is ignored, and any exception is swallowed so it cannot
                // escape the receiver's callback.
                cmdExeResultSender.Send(final_result, cmdExeResultReceiveEp, 30000);
            }
            catch { }
        }


        /// <summary>
        /// 析构函数
        /// </summary>
        public void Dispose()
        {
            if (null != cmdReceiver)
            {
                cmdReceiver.DataReceived -= new Action<byte[], IPEndPoint>(CmdReceiver_DataReceived);
                cmdReceiver.Dispose();
                cmdReceiver = null;
            }
            if (null != cmdExeResultSender)
            {
                cmdExeResultSender.Dispose();
                cmdExeResultSender = null;
            }
        }

        #endregion

        #region 命令接收事件

        /// <summary>
        /// 命令接收事件
        /// </summary>
        public event Func<byte[], byte[]> CommandReceived;

        /// <summary>
        /// 触发命令接收事件
        /// </summary>
        /// <param name="cmdContent">命令</param>
        /// <returns>响应结果；为null表示不响应</returns>
        private byte[] OnCommandReceived(byte[] cmdContent)
        {
            byte[] result = null;
            Func<byte[], byte[]> handle = CommandReceived;
            if (handle != null)
            {
                // With several subscribers, invoking the multicast Func runs them all but returns
                // only the last one's result; with none, null is returned and no reply is sent.
                result = handle(cmdContent);
            }
            return result;
        }
        #endregion
    }
}
