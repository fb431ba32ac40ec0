/*
 * Creates UDP clients, TCP listeners and sockets bound to port 0, so the operating system picks a
 * free port. The chosen port is read from the local endpoint after binding or, for the listener,
 * after Start.
 */
using System.Net;
using System.Net.Sockets;

namespace TELNERIO.Toolkit.Net
{
    /// <summary>
    /// 创建绑定在系统分配的可用端口上的网络客户端
    /// </summary>
    public static class NetClientHelper
    {
        public static UdpClient CreateUdpClient(string localIp)
        {
            // IPAddress.Parse throws FormatException when localIp is not a valid address.
            return new UdpClient(new IPEndPoint(IPAddress.Parse(localIp), 0));
        }

        /// <summary>
        /// 创建未启动的TCP监听器，端口在Start时由系统分配
        /// </summary>
        public static TcpListener CreateTcpListener(IPAddress localAddress)
        {
            return new TcpListener(localAddress, 0);
        }

        public static Socket CreateSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType, IPAddress localAddress)
        {
            Socket socket = new Socket(addressFamily, socketType, protocolType);
            socket.Bind(new IPEndPoint(localAddress, 0));
            return socket;
        }
    }
}
