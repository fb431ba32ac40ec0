using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace App.Tests
{
    /// <summary>
    /// An HTTP listener on 127.0.0.1 at a free port; each request is handed to the given handler.
    /// </summary>
    internal sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackServer(Func<HttpListenerContext, Task> handler)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    var _ = Task.Run(async () =>
                    {
                        try
                        {
                            await handler(context);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            try { context.Response.Close(); } catch (Exception) { }
                        }
                    });
                }
            });
        }

        public string Url { get; }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
