/*
 * Drives a MobileTerminalServer over real loopback TCP sockets, with each test acting as one or
 * more phones. The helpers bind a client to a chosen loopback source address, send a body behind a
 * 4-byte length prefix, and read a reply framed the same way. Server events are passed into
 * BlockingCollections or reset events, so the test thread can wait on them with a five-second
 * limit instead of racing the server's threads. Handlers are attached before Start so that no
 * event is missed, and the port is read from LocalEp only after Start.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WelneVel.App.MobileTerminal;
using Xunit;

namespace App.Tests
{
    /// <summary>
    /// The phone remote-control server. It ignores connections from 127.0.0.1 (this machine's own
    /// requests), so the test phones connect from other loopback addresses (127.0.0.2, 127.0.0.3).
    /// </summary>
    public class MobileTerminalServerTests
    {
        /// <summary>
        /// Binding the local endpoint to `from` with port 0 fixes the source address the server
        /// sees, while letting the OS pick the source port. The 5000 ms ReceiveTimeout makes a
        /// ReadMessage that gets no reply fail instead of hanging.
        /// </summary>
        private static TcpClient Phone(string from, int port)
        {
            var client = new TcpClient(new IPEndPoint(IPAddress.Parse(from), 0)) { ReceiveTimeout = 5000 };
            client.Connect(IPAddress.Loopback, port);
            return client;
        }

        private static void Send(TcpClient client, byte[] body)
        {
            // BitConverter.GetBytes(int) gives 4 bytes in machine byte order, which is
            // little-endian on x86. The 16-byte body "{\"command\":1600}" therefore goes out as 10
            // 00 00 00 followed by the body.
            client.Client.Send(BitConverter.GetBytes(body.Length));
            client.Client.Send(body);
        }

        private static string ReadMessage(TcpClient client)
        {
            // The reader is left undisposed, because disposing a BinaryReader closes its stream,
            // and later reads on the same client need that stream. ReadInt32 takes the same 4-byte
            // prefix that Send writes.
            var reader = new BinaryReader(client.GetStream());
            var length = reader.ReadInt32();
            return Encoding.UTF8.GetString(reader.ReadBytes(length));
        }

        [Fact]
        public void OneControllerIsAcceptedAndItsCommandsAreRelayed()
        {
            using (var server = new MobileTerminalServer())
            {
                // A BlockingCollection keeps the isNew flag of each ControllStarted event in
                // order, so each TryTake sees the next connection's flag.
                var started = new BlockingCollection<bool>();
                var commands = new BlockingCollection<string>();
                var stopped = new ManualResetEventSlim();
                server.ControllStarted += isNew => started.Add(isNew);
                server.ControlCommandReceived += data => commands.Add(Encoding.UTF8.GetString(data));
                server.ControllStopped += () => stopped.Set();
                server.Start();
                var port = server.LocalEp.Port;

                using (var phone = Phone("127.0.0.2", port))
                {
                    // The first phone to connect is expected to raise ControllStarted with isNew
                    // set to true.
                    Assert.True(started.TryTake(out var isNew, 5000));
                    Assert.True(isNew);

                    // ControlCommandReceived is expected to deliver exactly the body bytes,
                    // without the length prefix.
                    Send(phone, Encoding.UTF8.GetBytes("{\"command\":1600}"));
                    Assert.True(commands.TryTake(out var command, 5000));
                    Assert.Equal("{\"command\":1600}", command);

                    // A second phone is refused while the first one is in control.
                    using (var other = Phone("127.0.0.3", port))
                        Assert.Contains("\"commandHeader\":1", ReadMessage(other));

                    // The server answers the controller in the same framing.
                    Assert.True(server.SendData2Controller(Encoding.UTF8.GetBytes("pong")));
                    Assert.Equal("pong", ReadMessage(phone));
                }
                // Disposing the phone closes its socket, and the server is expected to notice this
                // and raise ControllStopped within five seconds.
                Assert.True(stopped.Wait(5000));
            }
        }

        [Fact]
        public void ALengthHeaderSentInTwoPiecesStillFramesTheCommand()
        {
            using (var server = new MobileTerminalServer())
            {
                var started = new ManualResetEventSlim();
                var commands = new BlockingCollection<string>();
                server.ControllStarted += _ => started.Set();
                server.ControlCommandReceived += data => commands.Add(Encoding.UTF8.GetString(data));
                server.Start();

                using (var phone = Phone("127.0.0.2", server.LocalEp.Port))
                {
                    // The test waits for ControllStarted before sending, so the split header goes
                    // to a connection the server has already taken as controller.
                    Assert.True(started.Wait(5000));
                    var body = Encoding.UTF8.GetBytes("{\"command\":1600}");
                    var header = BitConverter.GetBytes(body.Length);
                    // The header goes out as 2 bytes, then a 200 ms pause, then the other 2 bytes,
                    // so the halves are likely to arrive in separate receives. The test passes
                    // only if the server gathers all four header bytes before it takes the length.
                    phone.Client.Send(header, 0, 2, SocketFlags.None);
                    Thread.Sleep(200);
                    phone.Client.Send(header, 2, 2, SocketFlags.None);
                    phone.Client.Send(body);

                    Assert.True(commands.TryTake(out var command, 5000));
                    Assert.Equal("{\"command\":1600}", command);
                }
            }
        }

        [Fact]
        public void AControllerThatReconnectsFromTheSameAddressKeepsControl()
        {
            using (var server = new MobileTerminalServer())
            {
                var started = new BlockingCollection<bool>();
                var commands = new BlockingCollection<string>();
                var stopped = new ManualResetEventSlim();
                server.ControllStarted += isNew => started.Add(isNew);
                server.ControlCommandReceived += data => commands.Add(Encoding.UTF8.GetString(data));
                server.ControllStopped += () => stopped.Set();
                server.Start();
                var port = server.LocalEp.Port;

                using (var first = Phone("127.0.0.2", port))
                {
                    Assert.True(started.TryTake(out var isNew, 5000));
                    Assert.True(isNew);
                    Thread.Sleep(200); // the server is now waiting for the first connection's data

                    using (var second = Phone("127.0.0.2", port))
                    {
                        Assert.True(started.TryTake(out isNew, 5000));
                        Assert.False(isNew);

                        // The command arrives over the second connection, and it must still be
                        // relayed.
                        Send(second, Encoding.UTF8.GetBytes("{\"command\":1600}"));
                        Assert.True(commands.TryTake(out var command, 5000));
                        Assert.Equal("{\"command\":1600}", command);
                        // Handing control to the second connection must not count as a stop. This
                        // is checked while the first connection is still open.
                        Assert.False(stopped.IsSet);
                    }
                }
            }
        }

        [Fact]
        public void AServerThatForbidsEntryRefusesTheController()
        {
            // IsAllowEntry is set in the object initializer, so it is already false when Start
            // runs.
            using (var server = new MobileTerminalServer { IsAllowEntry = false })
            {
                // A plain bool is enough here, because the test only needs to know whether the
                // event ever fired. It is checked after the refusal has been read.
                var started = false;
                server.ControllStarted += _ => started = true;
                server.Start();

                using (var phone = Phone("127.0.0.2", server.LocalEp.Port))
                    Assert.Contains("\"commandHeader\":1", ReadMessage(phone));
                Assert.False(started);
            }
        }
    }
}
