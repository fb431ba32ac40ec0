/*
 * Holds the receive state for one remote endpoint: blocks still being assembled, keyed by block
 * id, and the ids of blocks already delivered. ReliableUnicastReceiver creates one of these per
 * source, adds subpackages through ReceiveBuffer, and moves finished ids into
 * HasReceivedBlockIdList. Later resends of a delivered block are still acknowledged but are not
 * assembled again.
 */
using System.Net;
using System.Net.Sockets;

using TELNERIO.Toolkit.Synchronization;

namespace TELNERIO.Communication.Foundation.UDP
{
    internal class ClientReceiveBlockDataBuffer
    {
        #region	属性

        /// <summary>
        /// 接收块数据缓冲区
        /// key是块数据Id
        /// </summary>
        private MultiSortedList<ulong, DatagramPackageInfo> receiveBuffer;
        public MultiSortedList<ulong, DatagramPackageInfo> ReceiveBuffer { get { return this.receiveBuffer; } }

        /// <summary>
        /// 已经接收过的块数据Id
        /// </summary>
        private MultiSortedList<ulong, ulong> hasReceivedBlockIdList;

        public MultiSortedList<ulong, ulong> HasReceivedBlockIdList { get { return this.hasReceivedBlockIdList; } }

        /// <summary>
        /// 数据来源地址
        /// </summary>
        private IPEndPoint sourceIPEndPoint;

        public IPEndPoint SourceIPEndPoint { get { return this.sourceIPEndPoint; } }

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="recvBufferCapacityOfBlockData" type="uint">
        ///     <para>接收数据的缓冲池容量-块数据个数</para>
        /// </param>
        /// <param name="srcIPEndPoint" type="System.Net.IPEndPoint">
        ///     <para>来源Ip地址</para>
        /// </param>
        public ClientReceiveBlockDataBuffer(uint recvBufferCapacityOfBlockData, IPEndPoint srcIPEndPoint)
        {
            receiveBuffer = new MultiSortedList<ulong, DatagramPackageInfo>(recvBufferCapacityOfBlockData);
            // Both lists get the same capacity value. In this list the block id is both key and
            // value, and the code only looks up keys.
            hasReceivedBlockIdList = new MultiSortedList<ulong, ulong>(recvBufferCapacityOfBlockData);
            sourceIPEndPoint = srcIPEndPoint;
        }

        #endregion	构造FUN

    }
}
