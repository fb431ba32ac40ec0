/*
 * Sends a payload to a fixed target end point over the transport chosen at construction. A
 * reliable UDP sender or a long-connection TCP sender is created once and reused, while plain TCP
 * keeps no object and calls the static TcpHelper.SendSyn on each message. Send reports success as
 * a bool, and Dispose releases whichever sender was created.
 */
using System.Net;
using System;
using TELNERIO.Communication.Foundation.TCP;
using TELNERIO.Communication.Foundation.UDP;

namespace TELNERIO.Communication.Foundation.Common
{
    /// <summary>
    /// 通讯协议类型
    /// </summary>
    public enum CommunicationProtocolType
    {
        /// <summary>
        /// TCP协议
        /// </summary>
        TCP = 1,

        /// <summary>
        /// UDP协议
        /// </summary>
        UDP = 2,

        /// <summary>
        /// 长连接TCP协议
        /// </summary>
        LongTCP = 3
    }

    /// <summary>
    /// 可靠的数据发送者
    /// </summary>
    public class DataSender : IDisposable
    {
        #region 字段

        private LongTcpSender longTcpSender = null;
        private ReliableUnicastSender reliableUnicastSender = null;

        /// <summary>
        /// The constructor always overwrites this default; Send switches on it.
        /// </summary>
        CommunicationProtocolType dataCommunicationType = CommunicationProtocolType.TCP;
        IPEndPoint targetEp = null;

        #endregion

        #region 创建和析构

        /// <summary>
        /// 构造函数
        /// </summary>
        public DataSender(CommunicationProtocolType dataCommunicationType, IPEndPoint targetEp)
        {
            this.dataCommunicationType = dataCommunicationType;
            this.targetEp = targetEp;

            switch (dataCommunicationType)
            {
                case CommunicationProtocolType.TCP:
                    // No sender object is kept for short TCP; each Send passes the stored targetEp
                    // to TcpHelper.SendSyn.
                    break;
                case CommunicationProtocolType.UDP:
                    reliableUnicastSender = new ReliableUnicastSender(100);
                    break;
                case CommunicationProtocolType.LongTCP:
                    // The long TCP sender is bound to targetEp here, whereas the UDP sender is
                    // handed targetEp on every Send call.
                    longTcpSender = new LongTcpSender(targetEp);
                    break;
            }
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public bool Send(byte[] data, uint timeout = 30000)
        {
            // Null or empty data returns false without touching any transport.
            if (null == data || data.Length == 0)
            {
                return false;
            }
            switch (dataCommunicationType)
            {
                case CommunicationProtocolType.LongTCP:
                    // The uint timeout is cast to int for both TCP paths and passed unchanged to
                    // the UDP sender.
                    return longTcpSender.Send(data, (int)timeout);
                case CommunicationProtocolType.UDP:
                    return reliableUnicastSender.Send(data, targetEp, timeout);
                case CommunicationProtocolType.TCP:
                    return TcpHelper.SendSyn(data, targetEp, (int)timeout);
            }
            // Reached only for a protocol value outside the three enum members.
            return false;
        }

        /// <summary>
        /// 析构
        /// </summary>
        public void Dispose()
        {
            // For TCP both fields are null, so Dispose does nothing.
            if (null != longTcpSender)
            {
                longTcpSender.Dispose();
                longTcpSender = null;
            }
            if (null != reliableUnicastSender)
            {
                reliableUnicastSender.Dispose();
                reliableUnicastSender = null;
            }
        }

        #endregion
    }
}
