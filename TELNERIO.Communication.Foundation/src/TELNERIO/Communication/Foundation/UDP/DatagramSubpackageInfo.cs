/*
 * Splits a block into UDP-sized subpackages on the sending side, and parses the acknowledgements
 * that come back. The constructor cuts the data into pieces of at most subpackageSize bytes and
 * puts the 16-byte header in front of each one; DatagramPackageInfo.ResolveSubpackage reads that
 * header on the receiver. ReliableUnicastSender keeps the resulting list and resends every entry
 * still in it. It removes an entry once ResolveHeader has read an acknowledgement for that index,
 * so an empty list means the whole block has been acknowledged.
 */
using System;
using System.IO;
using System.Net;

using TELNERIO.Toolkit.Synchronization;

namespace TELNERIO.Communication.Foundation.UDP
{
    /// <summary>
    /// 块数据内容子分包信息
    /// </summary>
    internal class DatagramSubpackageInfo
    {
        #region	属性

        /// <summary>
        /// Each value is the complete datagram to put on the wire, header included.
        /// </summary>
        private MultiSortedList<uint, byte[]> toSendSubpackageList;

        /// <summary>
        /// 待发送的子分包数据列表：key子分包索引，value子分包数据（包括包头和有效数据内容）
        /// </summary>
        public MultiSortedList<uint, byte[]> ToSendSubpackageList { get { return this.toSendSubpackageList; } }

        private IPEndPoint targetAddr;

        /// <summary>
        /// 数据目的地址
        /// </summary>
        public IPEndPoint TargetAddr { get { return this.targetAddr; } }

        /// <summary>
        /// 块数据包头长度
        /// </summary>
        private const ushort headerLength = 8 + 4 + 4;	// blockId + sumOfSubpackage + indexOfSubpackage

        /// <summary>
        /// 块确认数据长度
        /// </summary>
        private const ushort ackHeaderLength = 8 + 4;   // blockId + indexOfSubpackage

        /// <summary>
        /// 解析出数据包头部
        /// </summary>
        /// <param name="data" type="byte[]">
        ///     <para>输入数据内容</para>
        /// </param>
        /// <param name="blockId" type="ulong" refkind="ref">
        ///     <para>输出：块数据Id</para>
        /// </param>
        /// <param name="indexOfSubpackage" type="uint" refkind="ref">
        ///     <para>输出：数据分包索引</para>
        /// </param>
        /// <returns type="bool">
        ///     <para>是否成功</para>
        /// </returns>
        public static bool ResolveHeader(byte[] data, ref ulong blockId, ref uint indexOfSubpackage)
        {
            // Only the first 12 bytes are read, so a longer datagram is accepted and the rest is
            // ignored. A shorter one returns false and leaves the outputs unchanged.
            if (data == null || data.Length < ackHeaderLength)
            {
                return false;
            }

            blockId = BitConverter.ToUInt64(data, 0);
            indexOfSubpackage = BitConverter.ToUInt32(data, 8);
            return true;
        }

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="blockId" type="ulong">
        ///     <para>块数据Id</para>
        /// </param>
        /// <param name="blockData" type="byte[]">
        ///     <para>整段的数据内容</para>
        /// </param>
        /// <param name="subpackageSize" type="uint">
        ///     <para>子分包数据大小</para>
        /// </param>
        /// <param name="targetAddr" type="System.Net.IPEndPoint">
        ///     <para>数据目的地址</para>
        /// </param>
        public DatagramSubpackageInfo(ulong blockId, byte[] blockData, uint subpackageSize, IPEndPoint targetAddr)
        {
            // The list is built once here. After that the sender only removes entries from it as
            // acknowledgements arrive.
            this.toSendSubpackageList = SubPackage(blockData, blockId, subpackageSize);
            this.targetAddr = targetAddr;
        }

        #endregion	构造FUN

        #region	私有方法

        /// <summary>
        /// 将数据进行分包
        /// </summary>
        /// <param name="blockData" type="byte[]">
        ///     <para>块数据内容</para>
        /// </param>
        /// <param name="blockId" type="ulong">
        ///     <para>数据块Id</para>
        /// </param>
        /// <param name="subPackageSize" type="uint">
        ///     <para>子数据包大小</para>
        /// </param>
        /// <returns type="TELNERIO.Toolkit.Synchronization.MultiSortedList{System.UInt32,System.Byte[]}">
        ///     <para>子分包数据列表：key子分包索引，value子分包数据</para>
        /// </returns>
        private MultiSortedList<uint, byte[]> SubPackage(byte[] blockData, ulong blockId, uint subPackageSize)
        {
            MultiSortedList<uint, byte[]> result = new MultiSortedList<uint, byte[]>();
            // An empty block or a size of zero leaves the list empty.
            if (blockData != null && blockData.Length > 0 && subPackageSize > 0)
            {
                using (MemoryStream ms = new MemoryStream(blockData))
                {
                    ms.Seek(0, SeekOrigin.Begin);

                    // 计算共计的子分包数量
                    uint sumOfSubpackage = (uint)(blockData.Length / subPackageSize + (blockData.Length % subPackageSize > 0 ? 1 : 0));
                    // The count above rounds up. 3000 bytes with a size of 1450 gives 2 full
                    // pieces plus 1 for the 100 bytes left over, so 3. 2900 bytes gives exactly 2
                    // and no extra piece.
                    uint indexOfSubpackage = 0;
                    // Every piece before the last is full, 16 + subPackageSize bytes long, so
                    // indexes 0 and 1 in the 3000-byte example are 1466 bytes each.
                    for (; indexOfSubpackage < sumOfSubpackage - 1; indexOfSubpackage++)
                    {
                        byte[] subpackage = new byte[headerLength + subPackageSize];
                        Buffer.BlockCopy(BitConverter.GetBytes(blockId), 0, subpackage, 0, 8);
                        Buffer.BlockCopy(BitConverter.GetBytes(sumOfSubpackage), 0, subpackage, 8, 4);
                        Buffer.BlockCopy(BitConverter.GetBytes(indexOfSubpackage), 0, subpackage, 12, 4);
                        // A MemoryStream read returns the full count while that many bytes remain,
                        // and the loop makes sure of that for every piece before the last.
                        ms.Read(subpackage, headerLength, (int)subPackageSize);

                        result.Add(indexOfSubpackage, subpackage);
                    }

                    // 处理最后一个子分包数据块
                    byte[] lastSubpackage = new byte[headerLength + (ms.Length - ms.Position)];
                    // After the loop, indexOfSubpackage equals the count minus one and the stream
                    // holds only the remainder. The last piece is sized to what is left: 100
                    // payload bytes and 116 in total in the example, or a full piece when the
                    // length divides evenly.
                    Buffer.BlockCopy(BitConverter.GetBytes(blockId), 0, lastSubpackage, 0, 8);
                    Buffer.BlockCopy(BitConverter.GetBytes(sumOfSubpackage), 0, lastSubpackage, 8, 4);
                    Buffer.BlockCopy(BitConverter.GetBytes(indexOfSubpackage), 0, lastSubpackage, 12, 4);
                    ms.Read(lastSubpackage, headerLength, (int)(ms.Length - ms.Position));
                    result.Add(indexOfSubpackage, lastSubpackage);
                }
            }

            return result;
        }

        #endregion	私有方法
    }
}
