/*
 * Sends a command to a local peer and blocks until that peer's result comes back. SendCmd puts an
 * 8-byte command id in front of the payload and sends it through a reliable unicast sender to a
 * loopback port. It then polls cmdExeResultDic every 100 ms. The receiver's DataReceived handler
 * fills that list from another thread, keyed by the same id echoed in the first 8 bytes of each
 * result packet. The id and the shared list are the only link between a request and its reply.
 */
using System;
using System.Text;
using TELNERIO.Toolkit.Net;
using System.Net;
using TELNERIO.Toolkit.Synchronization;
using System.Collections.Concurrent;
using System.Threading;
using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Communication.Foundation.Logger;

namespace TELNERIO.Communication.Foundation.CustomPipe
{

    /// <summary>
    /// 本地不可靠管道
    /// </summary>
    public class ClientPipe : IDisposable
    {
        /// <summary>
        /// 命令执行结果分析器
        /// </summary>
        private ReliableUnicastReceiver

            cmdExeResultReceiver;
        /// <summary>
        /// 命令发送器
        /// </summary>
        private

            ReliableUnicastSender
            cmdSender;


        /// <summary>
        /// 命令接受者地址
        /// </summary>
        private IPEndPoint

            cmdReceiveEp;

        /// <summary>
        /// 命令执行结果临时队列
        /// </summary>
        private MultiSortedList<ulong, byte[]> cmdExeResultDic = new

            MultiSortedList<ulong, byte[]>(100);
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="cmdExeResultReceivePort">命令执行结果接收端口</param>
        /// <param name="cmdReceivePort">命令接受端口</param>
        public ClientPipe(ushort

             cmdExeResultReceivePort, ushort
            cmdReceivePort)
        {


            // Results arrive on cmdExeResultReceivePort; the constructor's further arguments are
            // passed through as they stand.
            cmdExeResultReceiver = new

                ReliableUnicastReceiver(cmdExeResultReceivePort, 1024, 100);
            // Subscribes before any command can be sent, so a fast reply is not missed; every
            // accepted result ends up in cmdExeResultDic.
            cmdExeResultReceiver.DataReceived += CmdExeResultReceiver_DataReceived;

            // Commands always go to the IPv4 loopback address; only the port is configurable.
            cmdReceiveEp = new

                IPEndPoint(IPAddress.Loopback, cmdReceivePort);

            // The packet size set below applies to every later Send through this sender.
            cmdSender = new

                ReliableUnicastSender(100);
            //10240个字节最安全
            cmdSender.SubpackageSize = 1024 * 10;



        }

        /// <summary>
        /// 结果接收处理器
        /// </summary>
        /// <param name="data"></param>
        /// <param name="senderEp"></param>


        private void CmdExeResultReceiver_DataReceived(byte[] data, IPEndPoint senderEp)
        {

            if (senderEp == null || senderEp.Address == null ||
                !string.Equals(senderEp.Address.ToString(), IPAddress.Loopback.ToString()))
            {
                //关掉非本地消息
                return;
            }

            // A packet needs the 8-byte id plus at least one result byte, so a result that is
            // exactly 8 bytes long (an empty body) is discarded.
            if (data == null || data.Length <= 8)
            {

                return;
            }

            //解析
            var

                cmdId = BitConverter.ToUInt64(data, 0);
            // The result is the packet minus its id; for example, a 20-byte packet gives a 12-byte
            // result.
            var

                cmdExeResult = new

                    byte[data.Length - 8];
            // Copies rather than slices, so the stored result does not depend on the receiver's
            // buffer.
            Buffer.BlockCopy(data, 8, cmdExeResult, 0, data.Length -

                8);

            //添加到结果队列

            cmdExeResultDic.Add(cmdId, cmdExeResult);




        }

        /// <summary>
        /// 释放自身
        /// </summary>

        public void

            Dispose()
        {
            #region 命令采集
            // The handler is detached before disposing, so no result is added while the receiver
            // shuts down.
            if (cmdExeResultReceiver != null)
            {

                cmdExeResultReceiver.DataReceived -= CmdExeResultReceiver_DataReceived;

                cmdExeResultReceiver.Dispose();
                // Nulling the fields makes a second Dispose do nothing; SendCmd must not be called
                // after Dispose, because cmdSender is then null.
                cmdExeResultReceiver = null;

            }
            // The sender is released after the receiver, once no more results can be stored.
            if (cmdSender != null)
            {

                cmdSender.Dispose();
                cmdSender = null;
            }

            #endregion

        }


        /// <summary>
        /// 命令序列号
        /// </summary>
        private uint

            cmdSequenceNumber;

        /// <summary>
        /// 创建命令ID
        /// </summary>
        /// <returns></returns>
        private ulong

            CreateCommandId()
        {
            //系统启动后经过的毫秒数
            var

                tickMs = (uint)Environment.TickCount;
            //本机使用的tick时间保证从0开始及时重启机器也跟着重新开始
            var

                macheineContinueMs = BitConverter.GetBytes(tickMs);
            //命令序列号
            var

                cmdSnBuffer = BitConverter.GetBytes(cmdSequenceNumber++);


            //8个字节64位的长整型数据
            var

                cmdId = new

                    byte[8];
            //获取机器吧短暂的持续时间转成UInt32然后每个命令都累加个1实现唯一的序列化
            Buffer.BlockCopy(macheineContinueMs, 0, cmdId, 0, 4);
            // The sequence number fills the second four bytes; as a uint it wraps from 4294967295
            // back to 0.
            Buffer.BlockCopy(cmdSnBuffer, 0, cmdId, 4, 4);
            // On a little-endian machine, tick 1000 and sequence 5 give 5 * 2^32 + 1000 =
            // 21474837480.
            return BitConverter.ToUInt64(cmdId, 0);


        }

        /// <summary>
        /// 发送命令给服务器执行
        /// </summary>
        /// <param name="cmdData"></param>
        /// <returns></returns>

        public bool SendCmd(byte[] cmdData, out byte[] cmdExeResultData, uint

           timeout)
        {
            // Stays false unless a matching result is found within the timeout.
            bool

                result = false;
            // The out value is null on every failure path: bad input, a failed send, or a timeout.
            cmdExeResultData = null;
            //参数判断

            if (cmdData == null || cmdData.Length == 0)
                return result;

            //为每一个要发送的命令添加命令ID添加到包头
            var

                cmdId = CreateCommandId();
            //增加命令ID到命令数据头

            byte[]

                reqCmdData = new

                    byte[8 +
                    cmdData.Length];
            // The peer must echo these same 8 bytes at the front of its reply, because the handler
            // reads the id back from offset 0.
            Buffer.BlockCopy(BitConverter.GetBytes(cmdId), 0, reqCmdData, 0, 8);
            Buffer.BlockCopy(cmdData, 0, reqCmdData, 8, cmdData.Length);

            //发送命令
            if (cmdSender.Send(reqCmdData, cmdReceiveEp, 30000) == false)
            {
                // A failed send returns at once, without waiting for any result.
                return result;

            }




            //阻塞当前调用同时等待指定命令的执行完毕（通过轮询的方式）
            var

                startTick = Environment.TickCount;
            //设置等待时间
            while (Environment.TickCount - startTick <= timeout * 1000)
            {

                // The timeout is in seconds. For example, a timeout of 5 keeps the loop running
                // while 5000 ms or less have passed, which is about 50 lookups.
                var

                    exeResult = cmdExeResultDic[cmdId];
                // A null lookup means the result for this id has not arrived yet.
                if (exeResult == null)
                {

                    // The 100 ms sleep sets how finely the wait is measured, so a reply can be
                    // noticed up to about 100 ms late.
                    Thread.Sleep(100);
                    continue;
                }

                //命令执行成功
                cmdExeResultData = exeResult;
                //操作成功   
                result = true;
                // Stops at the first result found for this id.
                break;



            }
            // True only when a result was found; in that case cmdExeResultData holds the result
            // body without its id.
            return result;
        }


    }
}
