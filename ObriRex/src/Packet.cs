using System;

namespace ObriRex
{
    /// <summary>
    /// One frame from the pen: its code and payload. Numbers in the payload are low byte first.
    /// </summary>
    public class Packet
    {
        public byte Cmd;
        public byte[] Data;

        public Packet(byte cmd, byte[] data)
        {
            Cmd = cmd;
            Data = data;
        }

        public Int16 GetShort(int index)
        {
            return (Int16)(Data[index] + (Data[index + 1] << 8));
        }

        public int GetInt(int index)
        {
            return GetShort(index) & 0xffff | GetShort(index + 2) << 16;
        }

        /// <summary>
        /// The payload as a number of up to eight bytes.
        /// </summary>
        public long GetLong()
        {
            long value = 0;
            for (int i = Math.Min(Data.Length, 8) - 1; i >= 0; i--)
            {
                value = (value << 8) + Data[i];
            }
            return value;
        }

        /// <summary>
        /// The payload as text in the code page SetPenLocalName writes, up to the first zero byte.
        /// </summary>
        public string GetString()
        {
            int length = Array.IndexOf(Data, (byte)0);
            return System.Text.Encoding.Default.GetString(Data, 0, length < 0 ? Data.Length : length);
        }
    }
}
