/*
 * Receives blocks sent by ReliableUnicastSender on one UDP socket and raises DataReceived once for
 * each completed block. Two timers share the per-source buffers. On each tick the receive timer
 * reads one datagram, acknowledges it at once, and files its payload under the sender's endpoint
 * and block id. The monitor timer looks for blocks whose subpackages are all present, records
 * their ids as delivered, removes them from assembly, and hands the joined bytes to DataReceived
 * handlers on the thread pool. Because delivered ids are recorded, late resends of a finished
 * block are acknowledged without the block being delivered twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;

using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Toolkit.Extension;
using TELNERIO.Toolkit.Net;
using TELNERIO.Toolkit.Synchronization;
using TELNERIO.Toolkit.Timer;

namespace TELNERIO.Communication.Foundation.UDP
{
    public class ReliableUnicastReceiver : IDisposable
    {
        #region	属性

        /// <summary>
        /// 本地Udp接收器
        /// </summary>
        private UdpClient udpReceiver;

        /// <summary>
        /// 当前的绑定端口
        /// </summary>
        public IPEndPoint LocalEndPoint {
            get
            {
                try
                {
                    // Before Dispose this gives the bound port, which is how a caller learns the
                    // port bound by the first constructor's helper. After Dispose the socket is
                    // null, the access throws, and null is returned.
                    return this.udpReceiver.Client.LocalEndPoint as IPEndPoint;
                }
                catch  {
                    return null;
                }
            }
        }

        /// <summary>
        /// 接收块数据缓冲区
        /// key是来源IP地址字符串
        /// </summary>
        private MultiSortedList<string, ClientReceiveBlockDataBuffer> receiveBuffer;

        /// <summary>
        /// 接收数据的缓冲池容量-块数据个数
        /// </summary>
        private uint recvBufferCapacityOfBlockData;

        /// <summary>
        /// 接收Timer
        /// </summary>
        private SingleThreadTimer recvTimer;

        /// <summary>
        /// 监控Timer
        /// </summary>
        private SingleThreadTimer monitorTimer;

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="maxClients" type="uint">
        ///     <para>最大可服务的客户端终端数，默认1024个</para>
        /// </param>
        /// <param name="recvBufferCapacityOfBlockData" type="uint">
        ///     <para>每个终端上的单块数据的缓冲池容量，默认100个</para>
        /// </param>
        public ReliableUnicastReceiver(uint maxClients = 1024, uint recvBufferCapacityOfBlockData = 100)
        {
            // The per-source capacity is kept so that each ClientReceiveBlockDataBuffer created
            // later, one for each new source endpoint, gets it.
            this.recvBufferCapacityOfBlockData = recvBufferCapacityOfBlockData;

            // 绑定本地端口
            this.udpReceiver = NetClientHelper.CreateUdpClient(IPAddress.Any.ToString());

            // 初始化接收数据缓冲池
            receiveBuffer = new MultiSortedList<string, ClientReceiveBlockDataBuffer>(maxClients);

            // 初始化数据接收Timer
            this.recvTimer = new SingleThreadTimer();
            // Both timers start inside the constructor, so datagrams can be received and
            // acknowledged before any DataReceived handler is attached.
            this.recvTimer.Interval = 5;
            this.recvTimer.Elapsed += RecvTimer_Elapsed;
            this.recvTimer.Start();

            // 初始化监控Timer
            this.monitorTimer = new SingleThreadTimer();
            this.monitorTimer.Interval = 5;
            this.monitorTimer.Elapsed += MonitorTimer_Elapsed;
            this.monitorTimer.Start();
        }

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="localListenPort" type="ushort">
        ///     <para>本地监听的端口</para>
        /// </param>
        /// <param name="maxClients" type="uint">
        ///     <para>最大可服务的客户端终端数，默认1024个</para>
        /// </param>
        /// <param name="recvBufferCapacityOfBlockData" type="uint">
        ///     <para>每个终端上的单块数据的缓冲池容量，默认100个</para>
        /// </param>
        public ReliableUnicastReceiver(ushort localListenPort, uint maxClients = 1024, uint recvBufferCapacityOfBlockData = 100)
        {
            this.recvBufferCapacityOfBlockData = recvBufferCapacityOfBlockData;

            // 绑定本地端口
            IPEndPoint localEp = new IPEndPoint(IPAddress.Any, localListenPort);
            // Binding IPAddress.Any on the given port accepts datagrams on every local interface.
            // The constructor throws if the port cannot be bound.
            this.udpReceiver = new UdpClient(localEp);

            // 初始化接收数据缓冲池
            receiveBuffer = new MultiSortedList<string, ClientReceiveBlockDataBuffer>(maxClients);

            // 初始化数据接收Timer
            this.recvTimer = new SingleThreadTimer();
            this.recvTimer.Interval = 5;
            this.recvTimer.Elapsed += RecvTimer_Elapsed;
            this.recvTimer.Start();

            // 初始化监控Timer
            this.monitorTimer = new SingleThreadTimer();
            this.monitorTimer.Interval = 5;
            this.monitorTimer.Elapsed += MonitorTimer_Elapsed;
            this.monitorTimer.Start();
        }

        #endregion	构造FUN

        #region	定时器

        /// <summary>
        /// Both loops work on snapshots of the key lists, so entries the receive timer adds during
        /// the scan are picked up on a later tick.
        /// </summary>
        private void MonitorTimer_Elapsed()
        {
            // 监控是否有块数据可以完成接收
            List<string> clientkeys = this.receiveBuffer.KeyList.ToList();
            if (clientkeys == null || clientkeys.Count <= 0)
            {
                return;
            }

            foreach (var clientkey in clientkeys)
            {
                ClientReceiveBlockDataBuffer receiveBufferOfClient = this.receiveBuffer[clientkey];
                if (receiveBufferOfClient != null)
                {
                    List<ulong> blockIds = receiveBufferOfClient.ReceiveBuffer.KeyList.ToList();
                    if (blockIds != null && blockIds.Count > 0)
                    {
                        foreach (var blockId in blockIds)
                        {
                            DatagramPackageInfo curData = receiveBufferOfClient.ReceiveBuffer[blockId];
                            // A block that is still missing any index stays in ReceiveBuffer and
                            // is checked again on the next tick.
                            if (curData != null && curData.IsCompletePackage)
                            {
                                // The id is recorded as delivered so that later resends of this
                                // block, which the receive timer still acknowledges, are no longer
                                // stored.
                                receiveBufferOfClient.HasReceivedBlockIdList.Add(blockId, blockId);
                                receiveBufferOfClient.ReceiveBuffer.Remove(blockId);

                                // The handler runs later on the thread pool, so this loop does not
                                // wait for it, and several blocks can be handled at the same time.
                                OnDataReceived(curData.PackageContent, curData.SourceAddr);
                            }
                        }
                    }
                }
            }
        }

        public event Action<byte[], IPEndPoint> DataReceived;

        private void OnDataReceived(byte[] data, IPEndPoint remoteEp)
        {
            // Empty data or a missing endpoint is not delivered. With no handler attached the
            // block is lost, because the monitor timer has already removed it from the buffer.
            if (this.DataReceived != null && data != null && data.Length > 0 && remoteEp != null)
            {
                // The delegate is copied so that a handler removed on another thread after the
                // check cannot leave a null to invoke.
                Action<byte[], IPEndPoint> handler = this.DataReceived;
                System.Threading.ThreadPool.QueueUserWorkItem(state =>
                {
                    // Exceptions from a handler are caught here so they cannot bring down the
                    // process from a thread-pool thread.
                    try
                    {
                        handler(data, remoteEp);
                    }
                    catch
                    { }
                });
            }
        }

        #endregion	定时器

        #region	接收Timer相关方法

        /// <summary>
        /// 接收Timer的触发方法
        /// </summary>
        private void RecvTimer_Elapsed()
        {
            // 有异步接收数据包
            if (this.udpReceiver != null)
            {
                try
                {
                    IPEndPoint srcIPEndPoint = null;
                    // Receive blocks until a datagram arrives, so each tick handles at most one
                    // datagram. If the socket is closed the exception ends up in the catch below.
                    byte[] recvData = this.udpReceiver.Receive(ref srcIPEndPoint);
                    if (srcIPEndPoint != null && recvData != null && recvData.Length > 0)
                    {
                        // 验证是否存在缓存池
                        if (!receiveBuffer.IsExsit(srcIPEndPoint.ToString()))
                        {
                            // The key is the endpoint's address-and-port text, so two senders on
                            // one host using different ports get separate buffers.
                            receiveBuffer.Add(srcIPEndPoint.ToString(), new ClientReceiveBlockDataBuffer(recvBufferCapacityOfBlockData, srcIPEndPoint));
                        }

                        ClientReceiveBlockDataBuffer curBuffer = receiveBuffer[srcIPEndPoint.ToString()];
                        if (curBuffer != null)
                        {
                            ulong tmp_blockId = 0;
                            uint tmp_sumOfSubpackage = 0, tmp_indexOfSubpackage = 0;
                            byte[] tmp_dataContent = null;
                            // 解析出数据包内容
                            if (DatagramPackageInfo.ResolveSubpackage(recvData,
                                ref tmp_blockId, ref tmp_sumOfSubpackage, ref tmp_indexOfSubpackage, ref tmp_dataContent))
                            {
                                // 先进行消息回复,不管数据是否已经接收全，只要收到了就进行回复，以便发送方快速的确认
                                byte[] ackData = DatagramPackageInfo.CreateAckData(tmp_blockId, tmp_indexOfSubpackage);
                                // The ack is sent before the duplicate checks. A resend of a
                                // subpackage that is already stored, or of a block already
                                // delivered, is still acknowledged, and the sender stops repeating
                                // it.
                                this.udpReceiver.Send(ackData, ackData.Length, srcIPEndPoint);

                                if (!curBuffer.HasReceivedBlockIdList.IsExsit(tmp_blockId))       // 验证是否已经完成，若已经完成就忽略
                                {
                                    if (!curBuffer.ReceiveBuffer.IsExsit(tmp_blockId))
                                    {
                                        // The first datagram of a block sets its subpackage count
                                        // and its source. AddSubpackage then parses the header
                                        // again and checks it against these values.
                                        curBuffer.ReceiveBuffer.Add(tmp_blockId, new DatagramPackageInfo(tmp_blockId, tmp_sumOfSubpackage, srcIPEndPoint));
                                    }

                                    DatagramPackageInfo curReceived = curBuffer.ReceiveBuffer[tmp_blockId];
                                    // A complete block waits here for the monitor timer, and
                                    // further datagrams for it are not added.
                                    if (curReceived != null && !curReceived.IsCompletePackage)
                                    {
                                        curReceived.AddSubpackage(recvData, srcIPEndPoint);
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                { }
            }
        }

        #endregion	接收Timer相关方法

        #region	IDisposable 成员

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            if (this.recvTimer != null)
            {
                // The timers are unhooked and stopped before the socket closes, so later ticks no
                // longer call the handlers. A Receive that is already blocked fails when Close
                // runs, and its exception is caught.
                this.recvTimer.Elapsed -= RecvTimer_Elapsed;
                this.recvTimer.Stop();
                this.recvTimer = null;
            }

            if (this.monitorTimer != null)
            {
                this.monitorTimer.Elapsed -= MonitorTimer_Elapsed;
                this.monitorTimer.Stop();
                this.monitorTimer = null;
            }

            if (this.udpReceiver != null)
            {
                try
                {
                    this.udpReceiver.Close();
                }
                catch
                { }
                // Nulling the socket makes a handler that is still running skip its receive, and
                // makes LocalEndPoint return null.
                this.udpReceiver = null;
            }
        }

        #endregion
    }
}
