using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Foundation.Tests
{
    /// <summary>
    /// Loopback helpers shared by the tests: free ports, bounded waits and raw length-prefixed frames.
    /// </summary>
    internal static class Loopback
    {
        public const int Timeout = 10000;

        public static ushort FreeUdpPort()
        {
            using (UdpClient probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                return (ushort)((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public static IPEndPoint To(IPEndPoint listening)
        {
            return new IPEndPoint(IPAddress.Loopback, listening.Port);
        }

        /// <summary>
        /// Connects to a listener's port on 127.0.0.1; reads on the stream time out.
        /// </summary>
        public static TcpClient Connect(IPEndPoint listening, out NetworkStream stream)
        {
            TcpClient client = new TcpClient();
            client.Connect(To(listening));
            stream = client.GetStream();
            stream.ReadTimeout = Timeout;
            return client;
        }

        public static byte[] Bytes(int length, int seed)
        {
            byte[] data = new byte[length];
            new Random(seed).NextBytes(data);
            return data;
        }

        /// <summary>
        /// Reads exactly count bytes, or returns null when the peer closes first or the read times out.
        /// </summary>
        public static byte[] ReadExactly(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            try
            {
                while (offset < count)
                {
                    int read = stream.Read(buffer, offset, count - offset);
                    if (read <= 0)
                        return null;
                    offset += read;
                }
            }
            catch (IOException)
            {
                return null;
            }
            return buffer;
        }

        /// <summary>
        /// Frame as TcpReceiver reads it: prefix, 4-byte little-endian length, data.
        /// </summary>
        public static void WriteFrame(NetworkStream stream, byte[] prefix, byte[] data)
        {
            stream.Write(prefix, 0, prefix.Length);
            stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
            stream.Write(data, 0, data.Length);
        }

        public static bool Wait(Func<bool> condition, int timeout = Timeout)
        {
            int start = Environment.TickCount;
            while (!condition())
            {
                if (Environment.TickCount - start > timeout)
                    return false;
                Thread.Sleep(20);
            }
            return true;
        }
    }
}
