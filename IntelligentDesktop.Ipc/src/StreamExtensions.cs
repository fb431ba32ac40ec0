/*
 * Writes and reads the IPC message fields on any stream, in pairs: each Read* method takes exactly
 * what its Write* method wrote. A message must therefore be read back with the same field sequence
 * it was written with. Every read goes through ReadExactly, which keeps reading until the full
 * count has arrived, so a field split across several partial reads is put back together. The file
 * also has a WaitOne wrapper for mutexes.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;

namespace IntelligentDesktop.Ipc
{
    /// <summary>
    /// Length-prefixed fields of the IPC message: a UTF-8 string after a 1- or 2-byte length,
    /// bytes after a 4-byte length (-1 for null). Lengths are little-endian.
    /// </summary>
    public static class StreamExtensions
    {
        public static void WriteString1(this Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            // checked throws OverflowException past 255 UTF-8 bytes, before anything is written. A
            // character can take several bytes, so 100 Chinese characters (300 bytes) already
            // throw.
            stream.WriteByte(checked((byte)bytes.Length));
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteString2(this Stream stream, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value);
            // checked caps the field at 65535 UTF-8 bytes; a longer string throws before any byte
            // is written.
            stream.Write(BitConverter.GetBytes(checked((ushort)bytes.Length)), 0, 2);
            stream.Write(bytes, 0, bytes.Length);
        }

        public static void WriteBytes4(this Stream stream, byte[] bytes)
        {
            // A null array goes out as length -1 with no body, and an empty array as length 0, so
            // ReadBytes4 can tell the two apart.
            stream.Write(BitConverter.GetBytes(bytes?.Length ?? -1), 0, 4);
            if (bytes != null)
            {
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        public static string ReadString1(this Stream stream)
        {
            // The inner call takes the single length byte, 0 to 255, and the outer call reads that
            // many bytes. A zero length gives an empty string.
            return Encoding.UTF8.GetString(stream.ReadExactly(stream.ReadExactly(1)[0]));
        }

        public static string ReadString2(this Stream stream)
        {
            return Encoding.UTF8.GetString(stream.ReadExactly(BitConverter.ToUInt16(stream.ReadExactly(2), 0)));
        }

        public static byte[] ReadBytes4(this Stream stream)
        {
            var length = BitConverter.ToInt32(stream.ReadExactly(4), 0);
            // Any negative length reads back as null, not only -1.
            return length < 0 ? null : stream.ReadExactly(length);
        }

        private static byte[] ReadExactly(this Stream stream, int count)
        {
            var bytes = new byte[count];
            var offset = 0;
            // When count is 0 the loop never runs and an empty array comes back.
            while (offset < count)
            {
                // Stream.Read may return fewer bytes than asked for, so the loop reads again from
                // the advanced offset. A return of 0 means the stream ended partway through a
                // field.
                var read = stream.Read(bytes, offset, count - offset);
                if (read == 0)
                {
                    throw new EndOfStreamException();
                }
                offset += read;
            }
            return bytes;
        }

        /// <summary>
        /// WaitOne that counts a mutex abandoned by a dead process as acquired.
        /// </summary>
        public static bool WaitOneNotCareAbandoned(this WaitHandle waitHandle, int millisecondsTimeout = Timeout.Infinite)
        {
            try
            {
                // An AbandonedMutexException still gives the mutex to this thread. Returning true
                // therefore means the caller owns it and must release it as usual.
                return waitHandle.WaitOne(millisecondsTimeout);
            }
            catch (AbandonedMutexException)
            {
                return true;
            }
        }
    }
}
