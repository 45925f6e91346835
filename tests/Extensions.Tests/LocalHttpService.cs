/*
 * Serves HTTP on a free loopback port for tests. The constructor picks the port, starts the
 * listener and then a background thread; Serve records each request's decoded path and query and
 * its Authorization header, then replies with the status and JSON body the test's function
 * returns. Dispose closes the listener, which ends the serving loop.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Extensions.Tests
{
    /// <summary>
    /// The outside service an extension talks to, answered on this machine: each request is
    /// recorded and answered by the test's function (status and JSON body).
    /// </summary>
    internal sealed class LocalHttpService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerRequest, (int status, string body)> answer;
        private readonly Thread thread;
        public readonly List<string> RequestUrls = new List<string>();
        public readonly List<string> Authorizations = new List<string>();
        public readonly string BaseUrl;

        public LocalHttpService(Func<HttpListenerRequest, (int status, string body)> anAnswer)
        {
            answer = anAnswer;
            // Binding port 0 makes the OS pick a free port, read back here; the probe is stopped
            // at once so that the HttpListener can take that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = "http://localhost:" + port + "/";
            listener.Prefixes.Add(BaseUrl);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext blocks until a request arrives; once Dispose closes the listener, it
                // throws and the thread returns.
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                // Both lists are filled under one lock and one request at a time, so a URL and its
                // Authorization value share an index.
                lock (RequestUrls)
                {
                    RequestUrls.Add(WebUtility.UrlDecode(ctx.Request.Url.PathAndQuery));
                    Authorizations.Add(ctx.Request.Headers["Authorization"]);
                }
                var (status, body) = answer(ctx.Request);
                byte[] bytes = Encoding.UTF8.GetBytes(body ?? "");
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
