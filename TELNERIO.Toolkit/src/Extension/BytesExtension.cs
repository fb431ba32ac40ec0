/*
 * Byte-array helpers for joining two arrays, cloning one, and comparing contents element by
 * element, each with explicit null handling.
 */
using System;

namespace TELNERIO.Toolkit.Extension
{
    public static class BytesExtension
    {
        /// <summary>
        /// 依次连接两段数据，null视为空
        /// </summary>
        public static byte[] Combine(byte[] first, byte[] second)
        {
            int firstLength = first == null ? 0 : first.Length;
            int secondLength = second == null ? 0 : second.Length;
            byte[] result = new byte[firstLength + secondLength];
            // Skipping zero-length copies also skips null arrays, so Combine(null, null) returns a
            // new empty array.
            if (firstLength > 0)
                Buffer.BlockCopy(first, 0, result, 0, firstLength);
            if (secondLength > 0)
                Buffer.BlockCopy(second, 0, result, firstLength, secondLength);
            return result;
        }

        public static byte[] Copy(byte[] data)
        {
            // Clone gives a new array with the same bytes, so later writes to one array do not
            // affect the other.
            return data == null ? null : (byte[])data.Clone();
        }

        /// <summary>
        /// 两段数据内容是否相同；任一为null时仅当两者都为null才相同
        /// </summary>
        public static bool CompareBytes(this byte[] data, byte[] other)
        {
            // When either side is null, the result is true only if both are null.
            if (data == null || other == null)
                return data == other;
            // Arrays of different lengths differ without checking any bytes.
            if (data.Length != other.Length)
                return false;
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != other[i])
                    return false;
            }
            return true;
        }
    }
}
