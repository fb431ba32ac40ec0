/*
 * Exercises the foundation transports over loopback: the UDP command pipe, reliable unicast UDP,
 * short- and long-connection TCP, request/response polling and UDP multicast. Each test builds
 * both ends, attaches handler delegates, sends, and then polls with Loopback.Wait until the
 * captured state matches. The results of Wait are asserted, so a condition that is never met fails
 * the test rather than hanging it. Interlocked and ConcurrentQueue guard state written from
 * handler threads. Each end is disposed or stopped in a using or finally block so that its port is
 * released for later tests.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using TELNERIO.Communication.Foundation.Common;
using TELNERIO.Communication.Foundation.CustomPipe;
using TELNERIO.Communication.Foundation.RequestResponse;
using TELNERIO.Communication.Foundation.TCP;
using TELNERIO.Communication.Foundation.UDP;
using TELNERIO.Communication.Foundation.UdpMulticast;
using Xunit;

namespace Foundation.Tests
{
    public class TransportTests
    {
        [Fact]
        public void CommandPipe_ClientGetsTheServersResultForItsCommand()
        {
            // The client gets the same two ports in swapped order, which pairs it with the server.
            ushort cmdPort = Loopback.FreeUdpPort(), resultPort = Loopback.FreeUdpPort();
            using (ServerPipe server = new ServerPipe(cmdPort, resultPort))
            using (ClientPipe client = new ClientPipe(resultPort, cmdPort))
            {
                // The handler's return value is the reply; reversing the bytes shows that the
                // result came from the handler and was not echoed back.
                server.CommandReceived += cmd => cmd.Reverse().ToArray();

                byte[] result;
                // The last argument bounds how long SendCmd waits for the result.
                Assert.True(client.SendCmd(new byte[] { 1, 2, 3 }, out result, 10));
                Assert.Equal(new byte[] { 3, 2, 1 }, result);
            }
        }

        [Fact]
        public void CommandPipe_NoReplyWhenTheHandlerReturnsNothing()
        {
            ushort cmdPort = Loopback.FreeUdpPort(), resultPort = Loopback.FreeUdpPort();
            using (ServerPipe server = new ServerPipe(cmdPort, resultPort))
            using (ClientPipe client = new ClientPipe(resultPort, cmdPort))
            {
                int calls = 0;
                // Returning null sends no reply. The client then reports false with a null result,
                // and the count shows the handler still ran exactly once.
                server.CommandReceived += cmd => { Interlocked.Increment(ref calls); return null; };

                byte[] result;
                // A wait bound of 1 is enough here, since no reply is expected.
                Assert.False(client.SendCmd(new byte[] { 9 }, out result, 1));
                Assert.Null(result);
                Assert.Equal(1, calls);
            }
        }

        [Fact]
        public void ReliableUdp_DeliversAPayloadOfManyDatagramsToEachReceiversOwnPort()
        {
            using (DataReceiver first = new DataReceiver(CommunicationProtocolType.UDP))
            using (DataReceiver second = new DataReceiver(CommunicationProtocolType.UDP))
            {
                // Each receiver binds a port of its own, so the sender below reaches only the
                // second one.
                Assert.NotEqual(first.LocalEndPoint.Port, second.LocalEndPoint.Port);

                // 20000 bytes that must arrive unchanged and in order at the second receiver's
                // handler.
                byte[] payload = Loopback.Bytes(20000, 1);
                byte[] received = null;
                second.DataReceived += (s, e) => received = e.Data;

                using (DataSender sender = new DataSender(CommunicationProtocolType.UDP, Loopback.To(second.LocalEndPoint)))
                    Assert.True(sender.Send(payload, 10000));
                Assert.True(Loopback.Wait(() => received != null));
                Assert.Equal(payload, received);
            }
        }

        [Fact]
        public void ReliableUdp_EveryHandlerOfTheReceiverGetsTheData()
        {
            using (ReliableUnicastReceiver receiver = new ReliableUnicastReceiver())
            using (ReliableUnicastSender sender = new ReliableUnicastSender())
            {
                int calls = 0;
                receiver.DataReceived += (data, ep) => Interlocked.Increment(ref calls);
                // Two handlers on the same event: each must run once, which brings calls to 2.
                receiver.DataReceived += (data, ep) => Interlocked.Increment(ref calls);

                Assert.True(sender.Send(new byte[] { 1, 2 }, Loopback.To(receiver.LocalEndPoint), 10000));
                Assert.True(Loopback.Wait(() => calls == 2));
            }
        }

        [Fact]
        public void ReliableUdp_ABlockThatTimedOutIsNotSentAgain()
        {
            // A bare UdpClient bound to loopback never answers, so the send with a 100 bound is
            // expected to return false.
            using (UdpClient silent = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            using (ReliableUnicastSender sender = new ReliableUnicastSender())
            {
                Assert.False(sender.Send(new byte[] { 1 }, (IPEndPoint)silent.Client.LocalEndPoint, 100));
                // First drains whatever arrived during the failed send, then waits another 300 ms.
                // Nothing more may arrive, which shows that the timed-out block is not sent again.
                Thread.Sleep(100);
                while (silent.Available > 0)
                {
                    IPEndPoint from = null;
                    silent.Receive(ref from);
                }
                Thread.Sleep(300);
                Assert.Equal(0, silent.Available);
            }
        }

        [Fact]
        public void ShortTcp_ListenerRaisesEverythingTheHelperSentOnOneConnection()
        {
            TcpClientListener listener = new TcpClientListener();
            byte[] received = null;
            listener.TcpDataReceived += (data, ep) => received = data;
            // ListenerPort is read only after Start.
            listener.Start();
            try
            {
                byte[] payload = Loopback.Bytes(5000, 2);
                // 5000 bytes sent on one short connection are expected to be raised as a single
                // array equal to the payload.
                Assert.True(TcpHelper.SendSyn(payload, new IPEndPoint(IPAddress.Loopback, listener.ListenerPort)));
                Assert.True(Loopback.Wait(() => received != null));
                Assert.Equal(payload, received);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void ShortTcp_ListenerStoppedAndStartedAgainReceives()
        {
            TcpClientListener listener = new TcpClientListener();
            byte[] received = null;
            listener.TcpDataReceived += (data, ep) => received = data;
            listener.Start();
            listener.Stop();
            // Stop and Start on the same instance; the second Start must listen again.
            listener.Start();
            try
            {
                Thread.Sleep(200); // Stop closes its listener on a thread of its own
                Assert.True(TcpHelper.SendSyn(new byte[] { 7 }, new IPEndPoint(IPAddress.Loopback, listener.ListenerPort)));
                Assert.True(Loopback.Wait(() => received != null));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void LongTcp_FramesArriveInOrderAndTheReceiverRepliesOnTheirConnection()
        {
            // The constructor argument matches the prefix length used: 0 here, and 2 in the test
            // that sends a two-byte prefix.
            TcpReceiver receiver = new TcpReceiver(0);
            ConcurrentQueue<Tuple<string, byte[]>> frames = new ConcurrentQueue<Tuple<string, byte[]>>();
            receiver.TcpDataReceived += (token, prefix, data, ep) => frames.Enqueue(Tuple.Create(token, data));
            receiver.StartReceive();
            try
            {
                using (LongTcpSender sender = new LongTcpSender(Loopback.To(receiver.LocalEndPoint)))
                {
                    Assert.True(sender.Send(new byte[] { 1 }));
                    Assert.True(sender.Send(Loopback.Bytes(3000, 3)));
                    Assert.True(Loopback.Wait(() => frames.Count == 2));
                }
                Tuple<string, byte[]>[] got = frames.ToArray();
                Assert.Equal(new byte[] { 1 }, got[0].Item2);
                Assert.Equal(Loopback.Bytes(3000, 3), got[1].Item2);
                // Both frames came over one connection, so they carry the same token.
                Assert.Equal(got[0].Item1, got[1].Item1);
                // An unknown token makes SendData return false.
                Assert.False(receiver.SendData("no such client", null, new byte[] { 1 }));
            }
            finally
            {
                receiver.StopReceive();
            }
        }

        [Fact]
        public void LongTcp_SenderConnectsToAHostGivenByName()
        {
            TcpReceiver receiver = new TcpReceiver(0);
            byte[] received = null;
            receiver.TcpDataReceived += (token, prefix, data, ep) => received = data;
            receiver.StartReceive();
            try
            {
                using (LongTcpSender sender = new LongTcpSender("localhost", receiver.LocalEndPoint.Port))
                    Assert.True(sender.Send(new byte[] { 4, 2 }));
                Assert.True(Loopback.Wait(() => received != null));
                Assert.Equal(new byte[] { 4, 2 }, received);
            }
            finally
            {
                receiver.StopReceive();
            }
        }

        [Fact]
        public void LongTcp_SendDataFramesTheReplyWithPrefixAndLength()
        {
            TcpReceiver receiver = new TcpReceiver(2);
            string token = null;
            byte[] prefixSeen = null;
            receiver.TcpDataReceived += (t, prefix, data, ep) => { prefixSeen = prefix; token = t; };
            receiver.StartReceive();
            try
            {
                NetworkStream stream;
                using (TcpClient client = Loopback.Connect(receiver.LocalEndPoint, out stream))
                {
                    Loopback.WriteFrame(stream, new byte[] { 7, 0 }, new byte[] { 42 });
                    Assert.True(Loopback.Wait(() => token != null));
                    Assert.Equal(new byte[] { 7, 0 }, prefixSeen);

                    Assert.True(receiver.SendData(token, new byte[] { 3, 0 }, new byte[] { 5, 6 }));
                    // The reply frame is the prefix {3, 0}, then the data length 2 as four
                    // little-endian bytes {2, 0, 0, 0}, then the data {5, 6}: 8 bytes in all.
                    Assert.Equal(new byte[] { 3, 0, 2, 0, 0, 0, 5, 6 }, Loopback.ReadExactly(stream, 8));
                }
            }
            finally
            {
                receiver.StopReceive();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LongTcp_ReceiverClosesAndReportsAConnectionThatCannotCompleteAFrame(bool oversized)
        {
            // A 64-byte receive buffer, so a frame announcing more than 64 bytes cannot be
            // completed.
            TcpReceiver receiver = new TcpReceiver(0) { RecvBufferSize = 64 };
            int errors = 0;
            // Two handlers: each of them is told.
            receiver.SocketExceptionOccured += e => Interlocked.Increment(ref errors);
            receiver.SocketExceptionOccured += e => Interlocked.Increment(ref errors);
            receiver.StartReceive();
            try
            {
                NetworkStream stream;
                using (TcpClient client = Loopback.Connect(receiver.LocalEndPoint, out stream))
                {
                    if (oversized)
                    {
                        // Announces 1000 bytes to a 64-byte buffer: the receiver must drop the connection.
                        stream.Write(BitConverter.GetBytes(1000), 0, 4);
                        // ReadExactly returning null shows that the receiver closed the
                        // connection.
                        Assert.Null(Loopback.ReadExactly(stream, 1));
                    }
                    else
                    {
                        // Half a header, then the peer goes away.
                        stream.Write(new byte[] { 10, 0 }, 0, 2);
                        Thread.Sleep(100);
                        client.Client.Shutdown(SocketShutdown.Send);
                    }
                    // Both handlers must be told, which makes 2.
                    Assert.True(Loopback.Wait(() => errors == 2));
                }
            }
            finally
            {
                receiver.StopReceive();
            }
        }

        [Fact]
        public void RequestResponse_RequesterGetsEachNewVersionOfTheResponsorsData()
        {
            byte[] current = { 1, 2, 3 };
            using (DataResponsor responsor = new DataResponsor(20))
            {
                // The handler returns whatever current holds at the time, so replacing the array
                // below gives the requester a new version.
                responsor.DataRequested += () => current;
                ConcurrentQueue<byte[]> updates = new ConcurrentQueue<byte[]>();
                using (DataRequester requester = new DataRequester(Loopback.To(responsor.LocalIPEndPoint), 20))
                {
                    requester.ResponseDataUpdated += data => updates.Enqueue(data);
                    Assert.True(Loopback.Wait(() => updates.Count == 1));
                    current = new byte[] { 4, 5 };
                    Assert.True(Loopback.Wait(() => updates.Count == 2));
                }
                byte[][] got = updates.ToArray();
                // Each update starts with an 8-byte counter followed by the responsor's bytes.
                Assert.Equal(new byte[] { 1, 2, 3 }, got[0].Skip(8).ToArray());
                Assert.Equal(new byte[] { 4, 5 }, got[1].Skip(8).ToArray());
                // Read as UInt64, the counter of the second version must be larger than that of
                // the first.
                Assert.True(BitConverter.ToUInt64(got[1], 0) > BitConverter.ToUInt64(got[0], 0));
            }
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void Multicast_ReceiverGetsGroupDataOnLoopbackUnlessTheSenderIsFiltered(bool blockLoopbackSender, bool expected)
        {
            ushort port = Loopback.FreeUdpPort();
            UdpMulticastReceiver receiver = new UdpMulticastReceiver("239.255.77.1", port);
            if (blockLoopbackSender)
                receiver.MulticastSrcHostIpFilterList.Add("127.0.0.1");
            byte[] received = null;
            receiver.MulticastDataReceived += (data, ep) => received = data;
            Assert.True(receiver.Start());
            try
            {
                using (UdpClient sender = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    // The group is reached over lo without a 224.0.0.0/4 route: the sender picks the
                    // loopback interface and TTL 0 keeps the datagram on this host.
                    sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.Loopback.GetAddressBytes());
                    sender.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastTimeToLive, 0);
                    byte[] payload = { 1, 2, 3, 4 };
                    Assert.Equal(expected, Loopback.Wait(() =>
                    {
                        // Sending again on each poll covers the case where the receiver joins the
                        // group after the first datagram.
                        sender.Send(payload, payload.Length, new IPEndPoint(IPAddress.Parse("239.255.77.1"), port));
                        Thread.Sleep(100);
                        return received != null;
                    }, expected ? Loopback.Timeout : 1500));
                    if (expected)
                        Assert.Equal(payload, received);
                }
            }
            finally
            {
                receiver.Stop();
            }
        }
    }
}
