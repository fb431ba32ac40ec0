/*
 * Sends one block at a time to a ReliableUnicastReceiver over UDP and waits until every subpackage
 * has been acknowledged. Send splits the data into a DatagramSubpackageInfo stored under a new
 * block id and then polls. Meanwhile, on each tick the send timer sends every subpackage still
 * buffered. The receive timer reads acknowledgements on the same socket, removes the matching
 * subpackage, and drops the block when none remain. Send succeeds once its block is gone or empty.
 * On timeout it removes the block itself so the timer stops resending it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Toolkit.Net;
using TELNERIO.Toolkit.Synchronization;
using TELNERIO.Toolkit.Timer;

namespace TELNERIO.Communication.Foundation.UDP
{
    public class ReliableUnicastSender : IDisposable
    {
        #region	属性

        /// <summary>
        /// 本地Udp发送器
        /// </summary>
        private UdpClient udpSender;

        /// <summary>
        /// 发送块数据缓冲区
        /// key是块数据Id
        /// </summary>
        private MultiSortedList<ulong, DatagramSubpackageInfo> toSendDataBuffer;

        /// <summary>
        /// 发送Timer
        /// </summary>
        private SingleThreadTimer sendTimer;

        /// <summary>
        /// 确认消息接收Timer
        /// </summary>
        private SingleThreadTimer receiveTimer;

        /// <summary>
        /// 块数据流水号
        /// </summary>
        private uint sequenceNumberOfBlock;

        /// <summary>
        /// 子分包数据大小
        /// </summary>
        private uint subpackageSize = 1450;

        /// <summary>
        /// 子分包数据大小
        /// </summary>
        public uint SubpackageSize { get { return this.subpackageSize; } set { this.subpackageSize = value; } }

        /// <summary>
        /// 内部资源同步操作锁
        /// </summary>
        private object innerSynLock = new object();

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="sendBufferCapacityOfBlockData" type="uint">
        ///     <para>发送缓冲池-块数据容量</para>
        /// </param>
        public ReliableUnicastSender(uint sendBufferCapacityOfBlockData = 100)
        {
            // 初始化数据发送缓冲池
            this.toSendDataBuffer = new MultiSortedList<ulong, DatagramSubpackageInfo>(sendBufferCapacityOfBlockData);

            // 绑定一个有效可用端口
            this.udpSender = NetClientHelper.CreateUdpClient(IPAddress.Any.ToString());

            // 初始化接收Timer
            this.receiveTimer = new SingleThreadTimer();
            // The receiver replies to the address the subpackage came from, so acknowledgements
            // arrive on udpSender itself and are read there.
            this.receiveTimer.Interval = 5;
            this.receiveTimer.Elapsed += ReceiveTimer_Elapsed;
            this.receiveTimer.Start();

            // 初始化发送Timer
            this.sendTimer = new SingleThreadTimer();
            this.sendTimer.Interval = 5;
            this.sendTimer.Elapsed += SendTimer_Elapsed;
            this.sendTimer.Start();
        }

        #endregion	构造FUN

        #region	Timer相关定时触发操作方法

        /// <summary>
        /// 接收Timer的触发方法
        /// </summary>
        private void ReceiveTimer_Elapsed()
        {
            // 有异步接收数据包
            if (this.udpSender != null)
            {
                IPEndPoint recvIPEndPoint = null;
                try
                {
                    // Receive blocks until a datagram arrives. An ack for a block that is no
                    // longer buffered changes nothing, and any error is caught below.
                    byte[] recvData = this.udpSender.Receive(ref recvIPEndPoint);

                    ulong tmp_blockId = 0;
                    uint tmp_indexOfSubpackage = 0;
                    if (DatagramSubpackageInfo.ResolveHeader(recvData, ref tmp_blockId, ref tmp_indexOfSubpackage))
                    {
                        DatagramSubpackageInfo subpackageInfo = this.toSendDataBuffer[tmp_blockId];
                        if (subpackageInfo != null)
                        {
                            // Removing the index stops the send timer from resending that
                            // subpackage.
                            subpackageInfo.ToSendSubpackageList.Remove(tmp_indexOfSubpackage);
                            if (subpackageInfo.ToSendSubpackageList.Count <= 0)
                            {
                                // Send polls for this removal of the emptied block.
                                this.toSendDataBuffer.Remove(tmp_blockId);
                            }
                        }
                    }
                }
                catch
                { }
            }
        }

        /// <summary>
        /// 发送Timer的触发方法
        /// </summary>
        private void SendTimer_Elapsed()
        {
            // 有异步发送数据的请求
            List<ulong> blockIds = this.toSendDataBuffer.KeyList.ToList();	// 添加变量，防止循环时数据被修改了
            // Every buffered subpackage of every block is sent again on each tick, with no
            // separate timer per packet, until its ack removes it.
            foreach (var blockId in blockIds)
            {
                DatagramSubpackageInfo currentBlock = this.toSendDataBuffer[blockId];
                if (currentBlock != null)
                {
                    List<uint> indexIds = currentBlock.ToSendSubpackageList.KeyList.ToList();	// 添加变量，防止循环时数据被修改了
                    foreach (var indexOfSubpackage in indexIds)
                    {
                        byte[] subpackage = currentBlock.ToSendSubpackageList[indexOfSubpackage];

                        if (subpackage != null && subpackage.Length > 0
                            && this.udpSender != null && currentBlock.TargetAddr != null)
                        {
                            try
                            {
                                // A failed send is ignored. The subpackage stays in the list and
                                // is tried again on the next tick.
                                this.udpSender.Send(subpackage, subpackage.Length, currentBlock.TargetAddr);
                            }
                            catch
                            { }
                        }
                    }
                }
            }
        }

        #endregion	Timer相关定时触发操作方法

        #region	保留方法

        /// <summary>
        /// 新建块数据ID
        /// </summary>
        /// <param name="sequenceNumberOfBlock" type="uint">
        ///     <para>块数据序列号：即认同发送块数据需要有一个递增的序列号，用于区别块数据的</para>
        /// </param>
        /// <returns type="ulong">
        ///     <para>混合当前时间计数与序列号生成的块数据Id</para>
        /// </returns>
        private ulong CreateBlockId(uint sequenceNumberOfBlock)
        {
            byte[] blockId = new byte[8];
            // Bytes 0 to 3 hold the tick count as a uint and bytes 4 to 7 hold the sequence
            // number. On a little-endian machine the tick count is the low half of the id and the
            // sequence number the high half, so sequence 3 at tick count 1000 gives 3 × 2^32 +
            // 1000.
            Buffer.BlockCopy(BitConverter.GetBytes((uint)Environment.TickCount), 0, blockId, 0, 4);
            Buffer.BlockCopy(BitConverter.GetBytes(sequenceNumberOfBlock), 0, blockId, 4, 4);

            return BitConverter.ToUInt64(blockId, 0);
        }

        #endregion	保留方法

        #region	公共方法

        /// <summary>
        /// 可靠Udp单播函数-仅支持广域网终端发送
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>数据内容</para>
        /// </param>
        /// <param name="targetAddr" type="System.Net.IPEndPoint">
        ///     <para>数据目标主机地址</para>
        /// </param>
        /// <param name="sendTimeout" type="uint">
        ///     <para>发送超时时长，超过这个时长则表示发送超时返回</para>
        /// </param>
        /// <returns type="bool">
        ///     <para>是否发送成功；</para>
        /// </returns>
        public bool Send(byte[] data, IPEndPoint targetAddr, uint sendTimeout = 30000)
        {
            bool result = false;

            // The lock covers the whole wait. Concurrent callers are served one after another,
            // each waiting until the block before it finishes or times out.
            lock (this.innerSynLock)
            {
                if (data == null || data.Length == 0 || targetAddr == null)
                {
                    // Invalid input returns false before the sequence number is advanced.
                    return result;
                }

                // 创建块数据Id
                ulong blockId = CreateBlockId(this.sequenceNumberOfBlock);

                // 放入子分包发送缓存池
                this.toSendDataBuffer.Add(blockId, new DatagramSubpackageInfo(blockId, data, this.subpackageSize, targetAddr));

                // 等待发送结束，直到超时
                int startTime = Environment.TickCount;
                // The int subtraction gives the elapsed milliseconds even when TickCount wraps,
                // and it is compared with the uint timeout as a long. With the default 30000 the
                // loop checks about every 10 ms for up to 30 seconds.
                while (Environment.TickCount - startTime <= sendTimeout)
                {
                    // 验证子分包是否全部发送出去了
                    DatagramSubpackageInfo curData = this.toSendDataBuffer[blockId];
                    // A null here counts as the block having been removed by the receive timer
                    // after its last ack.
                    if (curData == null || curData.ToSendSubpackageList.Count <= 0)   // 块数据发送完成
                    {
                        result = true;
                        break;
                    }
                    else
                    {
                        Thread.Sleep(10);   // 休息一下继续验证
                    }
                }

                if (!result)
                {
                    // On timeout the block is removed so the send timer stops resending it. A late
                    // ack for it then finds nothing to remove.
                    this.toSendDataBuffer.Remove(blockId);
                }

                // The sequence number advances after every accepted call, whether it succeeded or
                // not, so two blocks created within the same tick count still get different ids.
                ++this.sequenceNumberOfBlock;
            }

            // 返回结果
            return result;
        }

        #endregion	公共方法

        #region	IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (this.receiveTimer != null)
            {
                // The handlers are unhooked and the timers stopped before the socket is closed, so
                // no later tick sends or receives on the closed socket. A Receive that is already
                // blocked fails and is caught.
                this.receiveTimer.Elapsed -= ReceiveTimer_Elapsed;
                this.receiveTimer.Stop();
                this.receiveTimer = null;
            }

            if (this.sendTimer != null)
            {
                this.sendTimer.Elapsed -= SendTimer_Elapsed;
                this.sendTimer.Stop();
                this.sendTimer = null;
            }

            if (this.udpSender != null)
            {
                try
                {
                    this.udpSender.Close();
                }
                catch
                { }
                this.udpSender = null;
            }
        }

        #endregion
    }
}
