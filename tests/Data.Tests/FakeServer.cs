/*
 * Starts an HttpListener on a loopback port found by briefly binding a TcpListener to port 0, then
 * accepts requests on a background loop. Each request's path is queued, and then its handler runs
 * on a separate task, so a delayed route does not hold up the others. Handler errors are swallowed
 * and the response is always closed. Dispose closes the listener, which makes the pending
 * GetContextAsync throw and the loop return.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Data.Tests
{
    /// <summary>
    /// Loopback HTTP server for the tests: records the paths it was asked for and answers each request
    /// path from Routes (missing path: 404, null body: 500), after Delays[path] ms if set, or hands each
    /// request to the given handler.
    /// </summary>
    public sealed class FakeServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerContext, Task> handler;

        public ConcurrentDictionary<string, string> Routes { get; } = new ConcurrentDictionary<string, string>();

        public ConcurrentDictionary<string, int> Delays { get; } = new ConcurrentDictionary<string, int>();

        public ConcurrentQueue<string> Requests { get; } = new ConcurrentQueue<string>();

        public string Url { get; }

        public FakeServer() : this(null)
        {
        }

        internal FakeServer(Func<HttpListenerContext, Task> handler)
        {
            // Without a handler, requests are answered from Routes and Delays by AnswerAsync.
            this.handler = handler ?? AnswerAsync;
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(LoopAsync);
        }

        private async Task LoopAsync()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                // Recorded before the handler runs, so requests that fail or are still delayed are
                // counted too.
                Requests.Enqueue(ctx.Request.Url.AbsolutePath);
                _ = Task.Run(async () =>
                {
                    try { await handler(ctx); }
                    catch (Exception) { }
                    finally { try { ctx.Response.Close(); } catch (Exception) { } }
                });
            }
        }

        private async Task AnswerAsync(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            if (Delays.TryGetValue(path, out var delay)) await Task.Delay(delay);
            var found = Routes.TryGetValue(path, out var body);
            // Path absent gives 404; path present with a null body gives 500 with an empty body;
            // otherwise 200 with the body.
            ctx.Response.StatusCode = !found ? 404 : body == null ? 500 : 200;
            var bytes = Encoding.UTF8.GetBytes(body ?? "");
            ctx.Response.ContentType = "application/json";
            // HttpListener needs the length set before anything is written to the output stream.
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
