using Lemon.Core.Client.Container;
using Lemon.Core.Client.Impl;
using Lemon.Core.Client.Logger;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ValteTia.Config;
using Xunit;

// The client keeps process-wide state (LMContainer.Instance, ClientEnvironment), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Repo
    {
        /// <summary>
        /// The checkout's folder; the tests run from tests/bin/Debug/net48.
        /// </summary>
        public static string Root { get; } = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    }

    public static class Client
    {
        /// <summary>
        /// Builds LMContainer from the framework's core and config assemblies and the assemblies of
        /// the given parts, as the client composes its Core, config and module folders.
        /// </summary>
        public static void Compose(ILogger logger, params Type[] parts)
        {
            var builder = new LMContainerBuilder();
            builder.UseLogger(logger);
            foreach (var part in new[] { typeof(JsonHttpClient), typeof(ServerConfigure) }.Concat(parts))
            {
                builder.UseCatalog(new AssemblyCatalog(part.Assembly));
            }
            builder.Build();
        }
    }

    public class TestLogger : ILogger
    {
        public List<string> Lines { get; } = new List<string>();
        public void Debug(string message) => Lines.Add(message);
        public void Info(string message) => Lines.Add(message);
        public void Warnning(string message) => Lines.Add(message);
        public void Error(Exception exception) => Lines.Add(exception.Message);
        public void Error(string message, Exception exception) => Lines.Add(message);
    }

    /// <summary>
    /// A local HTTP listener that records each request and answers with the status and body the
    /// test sets for its path.
    /// </summary>
    public class RecordingServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        public string Url { get; }
        public List<(string Method, string PathAndQuery, string Authorization, string ContentType, string Body)> Requests { get; } = new List<(string, string, string, string, string)>();
        public Dictionary<string, (int Status, string Body)> Replies { get; } = new Dictionary<string, (int, string)>();

        public RecordingServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://localhost:{port}/";
            _listener.Prefixes.Add(Url);
            _listener.Start();
            Task.Run(Loop);
        }

        private async Task Loop()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await _listener.GetContextAsync(); } catch { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream)) body = reader.ReadToEnd();
                lock (Requests) Requests.Add((ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, ctx.Request.Headers["Authorization"], ctx.Request.ContentType, body));
                var reply = Replies.TryGetValue(ctx.Request.Url.AbsolutePath, out var r) ? r : (404, "");
                ctx.Response.StatusCode = reply.Item1;
                var bytes = Encoding.UTF8.GetBytes(reply.Item2);
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose() => _listener.Close();
    }
}
