/*
 * Probes ports by starting and then stopping a TcpListener on all interfaces, and reports the
 * first one that starts. The port is released before returning, so another process can take it
 * before the caller binds.
 */
using System.Net;
using System.Net.Sockets;

namespace TELNERIO.Toolkit.Net
{
    public static class PortHelper
    {
        /// <summary>
        /// 从startPort起查找第一个可监听的TCP端口；startPort为0时取系统分配的端口
        /// </summary>
        public static bool TryGetAvailableTcpPort(ref ushort port, ushort startPort = 0)
        {
            // candidate is an int, so the loop can end after 65535 without ushort overflow.
            for (int candidate = startPort; candidate <= ushort.MaxValue; candidate++)
            {
                TcpListener listener = new TcpListener(IPAddress.Any, candidate);
                try
                {
                    listener.Start();
                    port = (ushort)((IPEndPoint)listener.LocalEndpoint).Port;
                    return true;
                }
                catch (SocketException)
                {
                    // A failure when asking the system for a port ends the search at once, instead
                    // of moving on to port 1.
                    if (candidate == 0)
                        return false;
                }
                finally
                {
                    listener.Stop();
                }
            }
            return false;
        }
    }
}
