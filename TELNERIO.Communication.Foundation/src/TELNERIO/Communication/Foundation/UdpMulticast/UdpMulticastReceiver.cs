/*
 * Receives UDP multicast datagrams for one group and port on every local address, and raises
 * MulticastDataReceived for each datagram that passes a filter on the source address. Start opens
 * one socket per local address that LocalNetworkHelper reports. Each socket is bound to the group
 * port and joined to the group on its address, and a background thread per socket loops while
 * isStartReceive is true. Stop clears the flag and closes the sockets, which ends each blocked
 * Receive. Handlers run on thread-pool threads, so they can run at the same time and out of
 * arrival order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using TELNERIO.Toolkit.NetUtilities;
using TELNERIO.Toolkit.Synchronization;

namespace TELNERIO.Communication.Foundation.UdpMulticast
{
    /// <summary>
    /// 组播数据接收器
    /// </summary>
    public class UdpMulticastReceiver
    {
        #region	属性

        /// <summary>
        /// Pairs a socket with the thread that reads it. Stop uses only the socket.
        /// </summary>
        internal class MulticastRecvWorkerUnit
        {
            public UdpClient RecvClient { get; set; }
            public Thread RecvThread { get; set; }
        }

        /// <summary>
        /// 是否启用地址重用
        /// </summary>
        public bool IsEnableReuseAddress { get; set; } = true;

        /// <summary>
        /// 组播IP
        /// </summary>
        private string multicastIp = string.Empty;

        /// <summary>
        /// 组播端口
        /// </summary>
        private ushort multicastPort;

        /// <summary>
        /// Holds one unit per local address that joined the group. Start and Stop both clear it.
        /// </summary>
        private List<MulticastRecvWorkerUnit> udpReceiveWorkerUnitList = new List<MulticastRecvWorkerUnit>();

        /// <summary>
        /// 内部同步操作根资源锁
        /// </summary>
        private object innerRootSynlock = new object();

        /// <summary>
        /// 接收组播数据发送方的Ip列表过滤器
        /// </summary>
        private MultiList<string> multicastSrcHostIpFilterList = new MultiList<string>();

        /// <summary>
        /// 组播数据发送方的Ip列表黑/白过滤器
        /// </summary>
        public MultiList<string> MulticastSrcHostIpFilterList { get { return this.multicastSrcHostIpFilterList; } }

        /// <summary>
        /// 黑白名单状态：默认允许名单外的数据包被接收到（即：黑名单，除非自身的数据发送出去的）
        /// </summary>
        private bool isWhiteListFilter = false;

        /// <summary>
        /// 黑白名单状态：默认允许名单外的数据包被接收到（即：黑名单，除非自身的数据发送出去的）
        /// </summary>
        public bool IsWhiteListFilter { get { return this.isWhiteListFilter; } set { this.isWhiteListFilter = value; } }

        /// <summary>
        /// 组播数据接收状态：false停止接收、true正在进行接收
        /// </summary>
        private bool isStartReceive = false;

        /// <summary>
        /// A value of zero or less keeps the socket's default receive buffer size.
        /// </summary>
        private int udpReceiveBufferSize = -1;

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="multicastIp" type="string">
        ///     <para>组播的Ip地址</para>
        /// </param>
        /// <param name="multicastPort" type="ushort">
        ///     <para>组播端口</para>
        /// </param>
        /// <param name="receiveBufferSize" type="int">
        ///     <para>接收缓冲池大小</para>
        /// </param>
        public UdpMulticastReceiver(string multicastIp, ushort multicastPort, int receiveBufferSize = -1)
        {
            // Nothing is opened here. The group address is parsed only in Start and Stop, and
            // Start catches a parse failure like any other failure for an address.
            this.multicastIp = multicastIp;
            this.multicastPort = multicastPort;
            this.udpReceiveBufferSize = receiveBufferSize;
        }

        #endregion	构造FUN

        #region	公共方法

        /// <summary>
        /// 开启接收
        /// </summary>
        /// <returns type="bool">
        ///     <para>是否开启成功</para>
        /// </returns>
        public bool Start()
        {
            lock (this.innerRootSynlock)
            {
                // Calling Start again while receiving returns false and leaves the running sockets
                // as they are.
                if (isStartReceive)
                {
                    return false;
                }

                udpReceiveWorkerUnitList.Clear();
                List<string> localIps = null;
                LocalNetworkHelper.TryGetLocalIpAddressEx(ref localIps);
                if (localIps != null)
                {
                    // The flag is set before any thread starts, because each thread's loop ends as
                    // soon as it reads false.
                    isStartReceive = true;  // 设置状态
                    foreach (var localIp in localIps)
                    {
                        UdpClient client = null;
                        try
                        {
                            client = new UdpClient();
                            // 使用端口重用方法
                            if (this.IsEnableReuseAddress)
                            {
                                // Address reuse has to be set before Bind. With it, several
                                // sockets, one per local address, can bind the same port. Without
                                // it, the binds after the first normally fail and those addresses
                                // are skipped.
                                client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                            }
                            // 绑定任意地址：绑定单播地址的套接字收不到发往组播地址的数据包（网卡由加入组播时指定）
                            client.Client.Bind(new IPEndPoint(IPAddress.Any, this.multicastPort));

                            if (udpReceiveBufferSize > 0)
                            {
                                client.Client.ReceiveBufferSize = udpReceiveBufferSize;
                            }

                            // 添加成员到多播组
                            client.JoinMulticastGroup(IPAddress.Parse(this.multicastIp), IPAddress.Parse(localIp));
                        }
                        catch (Exception)
                        {
                            // An address that fails any step is skipped, and the other addresses
                            // are still tried.
                            continue;
                        }

                        // The lambda captures the client declared in this iteration, so each
                        // thread reads only its own socket.
                        Thread readThread = new Thread(() =>
                        {
                            IPEndPoint recvAddr = null;
                            while (isStartReceive)
                            {
                                if (client != null)
                                {
                                    try
                                    {
                                        // 接收数据
                                        byte[] recvData = client.Receive(ref recvAddr);

                                        // 对源Ip地址进行黑白名单过滤
                                        bool isAllow = true;
                                        // The filter compares only the source address text, not
                                        // the port. In whitelist mode unlisted senders are
                                        // dropped; in blacklist mode listed senders are dropped. A
                                        // datagram without a source address passes.
                                        if (recvAddr != null && recvAddr.Address != null)
                                        {
                                            if (this.isWhiteListFilter && !this.multicastSrcHostIpFilterList.Contains(recvAddr.Address.ToString()))
                                            {
                                                isAllow = false;
                                            }
                                            if (!this.isWhiteListFilter && this.multicastSrcHostIpFilterList.Contains(recvAddr.Address.ToString()))
                                            {
                                                isAllow = false;
                                            }
                                        }

                                        if (isAllow)
                                        {
                                            // 开始处理
                                            OnMulticastDataReceived(recvData, recvAddr);
                                        }
                                    }
                                    catch (ObjectDisposedException)
                                    {
                                        // 套接字已关闭，退出本线程
                                        break;
                                    }
                                    catch
                                    { }
                                }
                            }
                        })
                        { IsBackground = true };
                        // These are background threads, so they do not keep the process alive if
                        // Stop is never called.
                        readThread.Start();

                        udpReceiveWorkerUnitList.Add(new MulticastRecvWorkerUnit()
                        {
                            RecvClient = client,
                            RecvThread = readThread
                        });
                    }
                }

                // Start succeeds if at least one address joined the group. Otherwise the flag is
                // reset so a later Start can try again.
                if (udpReceiveWorkerUnitList.Count > 0)
                {
                    return true;
                }
                else
                {
                    isStartReceive = false; // 复位状态
                    return false;
                }
            }
        }

        /// <summary>
        /// 停止接收
        /// </summary>
        public void Stop()
        {
            lock (this.innerRootSynlock)
            {
                // 取消已启动的线程
                if (!isStartReceive)
                {
                    return;
                }
                // Clearing the flag first makes each thread leave its loop after its current
                // Receive returns or fails.
                isStartReceive = false;

                // 停止接收和关闭套接字
                foreach (MulticastRecvWorkerUnit unit in udpReceiveWorkerUnitList)
                {
                    UdpClient client = unit.RecvClient;
                    try
                    {
                        // Leaving the group and closing are tried separately, so a failure in one
                        // step still lets Close run. Close makes a blocked Receive fail, and the
                        // thread then exits through the cleared flag or the
                        // ObjectDisposedException branch.
                        client.DropMulticastGroup(IPAddress.Parse(this.multicastIp));
                    }
                    catch { }
                    try
                    {
                        client.Close();
                    }
                    catch { }
                }
                // The list is emptied so the next Start begins with no units.
                udpReceiveWorkerUnitList.Clear();
            }
        }

        public event Action<byte[], IPEndPoint> MulticastDataReceived;

        private void OnMulticastDataReceived(byte[] data, IPEndPoint senderPoint)
        {
            // Empty datagrams are not delivered.
            if (data != null && data.Length > 0)
            {
                // The delegate is copied once, so the queued work item calls the handlers that are
                // attached at this moment.
                var sendAction = this.MulticastDataReceived;
                if (sendAction != null)
                {
                    ThreadPool.QueueUserWorkItem(state =>
                    {
                        // Handler exceptions are caught so they cannot bring down the process from
                        // a thread-pool thread.
                        try
                        {
                            sendAction(data, senderPoint);
                        }
                        catch
                        { }
                    });
                }
            }
        }

        #endregion	公共方法
    }
}
