/*
 * Reassembles one block on the receiving side from UDP subpackages, and builds the acknowledgement
 * sent back for each one. Every subpackage has a 16-byte header (block id, subpackage count,
 * subpackage index, each in the machine's byte order) followed by payload. ResolveSubpackage
 * splits the header from the payload. AddSubpackage keeps a payload only when the header matches
 * this block and the datagram comes from this block's sender. IsCompletePackage checks that every
 * index from zero to the count minus one is present, and PackageContent then joins the payloads in
 * index order and caches the result.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;

using TELNERIO.Toolkit.Extension;
using TELNERIO.Toolkit.Synchronization;

namespace TELNERIO.Communication.Foundation.UDP
{
    /// <summary>
    /// 块数据信息包
    /// </summary>
    internal class DatagramPackageInfo
    {
        #region	属性

        /// <summary>
        /// Keyed by subpackage index. Each value is the payload alone, with the header already
        /// removed.
        /// </summary>
        private MultiSortedList<uint, byte[]> hasReceivedSubpackageList;

        /// <summary>
        /// 已经接收到的子分包数据列表：key子分包索引，value子分包有效数据内容
        /// </summary>
        public MultiSortedList<uint, byte[]> HasReceivedSubpackageList { get { return this.hasReceivedSubpackageList; } }

        /// <summary>
        /// 数据发送方地址
        /// </summary>
        private IPEndPoint sourceAddr;

        /// <summary>
        /// 数据发送方地址
        /// </summary>
        public IPEndPoint SourceAddr { get { return this.sourceAddr; } }

        private ulong blockId;

        /// <summary>
        /// 此分包块Id
        /// </summary>
        public ulong BlockId { get { return this.blockId; } }

        /// <summary>
        /// Set from the count carried by the first datagram of the block. Later datagrams that
        /// carry a different count are dropped by AddSubpackage.
        /// </summary>
        private uint sumOfSubpackage;

        /// <summary>
        /// 共计子分包个数
        /// </summary>
        public uint SumOfSubpackage { get { return this.sumOfSubpackage; } }

        /// <summary>
        /// 是否是完整的分包
        /// </summary>
        public bool IsCompletePackage
        {
            get
            {
                uint[] haskeys = this.hasReceivedSubpackageList.KeyList.ToArray();
                // Fewer keys than the count proves a gap, so the scan of each index is skipped.
                if (haskeys == null || haskeys.Length < this.sumOfSubpackage)
                {
                    return false;
                }

                bool result = true;

                // Every index from zero up to the count must be present. With a count of zero the
                // loop never runs, so the block counts as complete and PackageContent yields an
                // empty array.
                for (uint index = 0; index < this.sumOfSubpackage; index++)
                {
                    if (!this.hasReceivedSubpackageList.IsExsit(index))
                    {
                        result = false;
                        break;
                    }
                }

                return result;
            }
        }

        private byte[] packageContent;

        /// <summary>
        /// 包含的数据内容
        /// </summary>
        public byte[] PackageContent
        {
            get
            {
                // The content is built once, on the first read after the block is complete. Before
                // that the getter returns null; after that it returns the cached array even if the
                // list changes.
                if (this.packageContent == null && IsCompletePackage)
                {
                    byte[] result = null;
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ms.Seek(0, SeekOrigin.Begin);

                        // Index order restores the original sequence. Indexes 0, 1 and 2 holding
                        // 1450, 1450 and 100 bytes give back a 3000-byte block.
                        for (uint index = 0; index < this.sumOfSubpackage; index++)
                        {
                            byte[] subpackageData = this.hasReceivedSubpackageList[index];
                            // Null or empty entries are skipped, although AddSubpackage never
                            // stores one.
                            if (subpackageData != null && subpackageData.Length > 0)
                            {
                                ms.Write(subpackageData, 0, subpackageData.Length);
                            }
                        }

                        result = ms.ToArray();
                    }

                    this.packageContent = result;
                }

                return this.packageContent;
            }
        }

        /// <summary>
        /// 块数据包头长度
        /// </summary>
        private const ushort headerLength = 8 + 4 + 4;	// blockId + sumOfSubpackage + indexOfSubpackage

        /// <summary>
        /// 块确认数据长度
        /// </summary>
        private const ushort ackHeaderLength = 8 + 4;   // blockId + indexOfSubpackage

        /// <summary>
        /// 获取确认数据内容
        /// </summary>
        /// <param name="blockId" type="ulong">
        ///     <para>块数据Id</para>
        /// </param>
        /// <param name="indexOfSubpackage" type="uint">
        ///     <para>分包索引</para>
        /// </param>
        /// <returns>
        ///     <para>确认数据内容数据段</para>
        /// </returns>
        public static byte[] CreateAckData(ulong blockId, uint indexOfSubpackage)
        {
            // The acknowledgement is 12 bytes: the block id in bytes 0 to 7 and the subpackage
            // index in bytes 8 to 11. DatagramSubpackageInfo.ResolveHeader reads the same layout
            // on the sending side.
            byte[] ackdata = new byte[ackHeaderLength];

            Buffer.BlockCopy(BitConverter.GetBytes(blockId), 0, ackdata, 0, 8);
            Buffer.BlockCopy(BitConverter.GetBytes(indexOfSubpackage), 0, ackdata, 8, 4);

            return ackdata;
        }

        #endregion	属性

        #region	构造FUN

        /// <summary>
        /// 构造FUN
        /// </summary>
        /// <param name="blockId" type="ulong">
        ///     <para>块数据Id</para>
        /// </param>
        /// <param name="sumOfSubpackage" type="uint">
        ///     <para>共计子分包个数</para>
        /// </param>
        /// <param name="sourceAddr" type="System.Net.IPEndPoint">
        ///     <para>数据发送方地址</para>
        /// </param>
        public DatagramPackageInfo(ulong blockId, uint sumOfSubpackage, IPEndPoint sourceAddr)
        {
            this.blockId = blockId;
            this.sumOfSubpackage = sumOfSubpackage;
            this.sourceAddr = sourceAddr;
            // The list starts empty and is filled through AddSubpackage.
            this.hasReceivedSubpackageList = new MultiSortedList<uint, byte[]>();
        }

        #endregion	构造FUN

        #region	公共方法

        /// <summary>
        /// 添加子数据内容
        /// </summary>
        /// <param name="subpackageData" type="byte[]">
        ///     <para>子分包数据内容</para>
        /// </param>
        public void AddSubpackage(byte[] subpackageData, IPEndPoint srcAddr)
        {
            // Datagrams from any other endpoint are dropped before parsing, so data from two
            // senders never mixes under one block id.
            if (!IPEndPointExtension.IsSameIpEndPoint(this.sourceAddr, srcAddr))
            {
                return;
            }

            ulong tmp_blockId=0;
            uint tmp_sumOfSubpackage = 0, tmp_indexOfSubpackage = 0;
            byte[] tmp_dataContent = null;
            // 解析出直连包数据内容
            if (ResolveSubpackage(subpackageData, ref tmp_blockId,
                ref tmp_sumOfSubpackage, ref tmp_indexOfSubpackage, ref tmp_dataContent))
            {
                // 经验证可用
                if (this.blockId == tmp_blockId && this.sumOfSubpackage == tmp_sumOfSubpackage && tmp_indexOfSubpackage < tmp_sumOfSubpackage)
                {
                    // The header must match this block's id and count and carry an index below the
                    // count. For a repeated index the first payload stays and the later copy is
                    // ignored, and an empty payload is never stored.
                    if (!this.hasReceivedSubpackageList.IsExsit(tmp_indexOfSubpackage) 
                        && tmp_dataContent != null && tmp_dataContent.Length > 0)
                    {
                        this.hasReceivedSubpackageList.Add(tmp_indexOfSubpackage, tmp_dataContent);   // 将分包数据存储起来
                    }
                }
            }
        }

        /// <summary>
        /// 解析出子分包的数据
        /// </summary>
        /// <param name="subpackageData" type="byte[]">
        ///     <para>子分包数据内容</para>
        /// </param>
        /// <param name="blockId" type="ulong" refkind="ref">
        ///     <para>块数据Id</para>
        /// </param>
        /// <param name="sumOfSubpackage" type="uint" refkind="ref">
        ///     <para>共计多少个子分包</para>
        /// </param>
        /// <param name="indexOfSubpackage" type="uint" refkind="ref">
        ///     <para>此子分包的索引</para>
        /// </param>
        /// <param name="dataContent" type="byte[]" refkind="ref">
        ///     <para>子分包数据内容</para>
        /// </param>
        /// <returns>
        ///     <para>解析是否成功</para>
        /// </returns>
        public static bool ResolveSubpackage(byte[] subpackageData, ref ulong blockId,
            ref uint sumOfSubpackage, ref uint indexOfSubpackage, ref byte[] dataContent)
        {
            // At least one payload byte is required. A datagram of exactly 16 bytes is rejected,
            // while a 20-byte datagram yields a 4-byte payload.
            if (subpackageData == null || subpackageData.Length <= headerLength)
            {
                return false;
            }

            // The fields are read at offsets 0, 8 and 12 in the machine's byte order, which
            // matches how DatagramSubpackageInfo writes them with BitConverter.
            blockId = BitConverter.ToUInt64(subpackageData, 0);
            sumOfSubpackage = BitConverter.ToUInt32(subpackageData, 8);
            indexOfSubpackage = BitConverter.ToUInt32(subpackageData, 12);
            // The payload is copied out, so the stored array does not share the datagram's buffer.
            dataContent = new byte[subpackageData.Length - headerLength];
            Buffer.BlockCopy(subpackageData, headerLength, dataContent, 0, subpackageData.Length - headerLength);

            return true;
        }

        #endregion	公共方法
    }
}
