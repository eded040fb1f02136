/*
 * Serves canned HTTP answers on a free loopback port for client tests. Each request is keyed by
 * method plus absolute path, so the query string is left out. The key and body are logged into
 * Requests, and the answer comes from Answers, or is a 404 with an empty body when the key is
 * missing. The serving loop runs on a background task until Dispose closes the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CloudServiceClient.Tests
{
    /// <summary>Plays the cloud service's side on 127.0.0.1: fixed answers per "METHOD path", records each request.</summary>
    public sealed class FakeService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public readonly Dictionary<string, (int status, string body)> Answers = new Dictionary<string, (int, string)>();
        public readonly List<string> Requests = new List<string>();
        public string BaseAddress { get; }

        public FakeService()
        {
            // Port 0 lets the OS pick a free port. The TcpListener is stopped at once so
            // HttpListener can register that port instead.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            BaseAddress = $"http://127.0.0.1:{port}/";
            listener.Prefixes.Add(BaseAddress);
            listener.Start();
            Task.Run(Serve);
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // Closing the listener makes GetContextAsync throw, which ends the loop quietly.
                try { context = await listener.GetContextAsync(); } catch { return; }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string key = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath;
                lock (Requests) Requests.Add(key + (body.Length > 0 ? " " + body : ""));
                var answer = Answers.TryGetValue(key, out var a) ? a : (status: 404, body: "");
                context.Response.StatusCode = answer.status;
                byte[] bytes = Encoding.UTF8.GetBytes(answer.body);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        public void Dispose() => listener.Close();
    }
}
