/*
 * Connects two loopback TCP sockets, giving one to a PenCommRaw subclass as the app side and
 * keeping the other as the pen. The test checks that UnBind on a live connection raises
 * onDisconnect and closes the app socket, which the pen end sees as end of stream. Dispose cleans
 * up the connection and closes the pen socket after each test.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using ObriRex;
using Xunit;

namespace ObriRex.Tests
{
    public class PenCommRawTests : IDisposable, RawWorkResponseHandler
    {
        class Raw : PenCommRaw
        {
            public override void onCreatePacket(Packet packet) { }
        }

        readonly Raw raw = new Raw();
        readonly Socket pen;
        readonly ManualResetEventSlim disconnected = new ManualResetEventSlim();

        public PenCommRawTests()
        {
            // Port 0 lets the system choose a free port, and the listener is stopped once its
            // single connection is accepted.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Socket app = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            app.Connect((IPEndPoint)listener.LocalEndpoint);
            pen = listener.AcceptSocket();
            listener.Stop();
            // Bounds the final Receive, so a connection left open fails the test after five
            // seconds instead of hanging.
            pen.ReceiveTimeout = 5000;
            raw.Init(app, this);
        }

        public void Dispose()
        {
            raw.Clean();
            pen.Close();
        }

        [Fact]
        public void UnBind_EndsTheConnection()
        {
            Assert.True(raw.Bind());
            // The stop is for a connection whose read thread is already reading.
            Assert.True(SpinWait.SpinUntil(() => raw.isAlive, 5000));
            Thread.Sleep(200);

            raw.UnBind();

            Assert.True(disconnected.Wait(TimeSpan.FromSeconds(5)));
            // Reading zero bytes means the app side has closed the connection.
            Assert.Equal(0, pen.Receive(new byte[1]));
        }

        PenEvent RawWorkResponseHandler.onGetListener() { return new PenLink(); }
        void RawWorkResponseHandler.onFinishDownload() { }
        void RawWorkResponseHandler.onCreateFile(int sectionId, int ownerId, int noteId, string filepath) { }
        void RawWorkResponseHandler.onDisconnect() { disconnected.Set(); }
    }
}
