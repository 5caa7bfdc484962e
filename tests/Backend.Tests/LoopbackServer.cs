using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Backend.Tests
{
    /// <summary>
    /// An HttpListener on a free loopback port that answers each request with the given handler.
    /// </summary>
    public sealed class LoopbackServer : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();

        public LoopbackServer(Action<HttpListenerContext> handler)
        {
            // Port 0 lets the OS choose a free port. The probe is stopped so that HttpListener can
            // bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add($"http://127.0.0.1:{Port}/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    // Once Dispose closes the listener, this call throws, which ends the loop.
                    try { context = await listener.GetContextAsync(); }
                    catch (Exception) { return; }
                    // Each request runs on its own task, so a slow handler does not hold up other
                    // requests. The concurrency tests rely on this.
                    _ = Task.Run(() =>
                    {
                        // A throwing handler turns into a 500 reply.
                        try { handler(context); }
                        catch (Exception) { context.Response.StatusCode = 500; }
                        // Close can throw if the client has already gone away; it is ignored so
                        // the task does not fault.
                        try { context.Response.Close(); } catch (Exception) { }
                    });
                }
            });
        }

        public int Port { get; }

        public Uri Uri => new Uri($"http://127.0.0.1:{Port}/");

        public void Dispose() => listener.Close();
    }
}
