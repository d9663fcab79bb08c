using Lemon.Core.Client.Http;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ValteTia.ShareService.Impl;
using ValteTia.Updater;
using WebSocketSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The hub of the local service, started once for the test run (its route table is static).
    /// </summary>
    public static class Hub
    {
        private static readonly Lazy<LMWebSocketServer> _server = new Lazy<LMWebSocketServer>(() =>
        {
            var server = new LMWebSocketServer();
            server.Start();
            return server;
        });

        /// <summary>
        /// Reading Value starts the server on first use only; later calls get the same running
        /// server.
        /// </summary>
        public static void EnsureStarted() => _ = _server.Value;
    }

    public class HubClient : IDisposable
    {
        private readonly WebSocket _socket = new WebSocket("ws://localhost:8888/chl");
        public BlockingCollection<WsResponse> Received { get; } = new BlockingCollection<WsResponse>();

        public HubClient()
        {
            // Messages that do not parse as a WsResponse are dropped and never reach Next or
            // Silent.
            _socket.OnMessage += (s, e) => { if (WsResponse.TryParse(e.Data, out var r)) Received.Add(r); };
            _socket.Connect();
        }

        public void Send(string action, object data, string callbackId = "cb")
        {
            // Wraps the action, data and callback id in an AppState request and sends its text
            // form; the callback id defaults to cb.
            SendRaw(new WsRequest("AppState") { Action = action, Data = data, CallbackId = callbackId }.ToString());
        }

        public void SendRaw(string text) => _socket.Send(text);

        public string Next()
        {
            // Returns null if nothing arrives within 3000 ms, which makes the Equal asserts fail
            // with a visible null.
            return Received.TryTake(out var r, 3000) ? r.Data : null;
        }

        /// <summary>
        /// True when nothing arrives within 500 ms; if a message does arrive, it is taken off the
        /// queue.
        /// </summary>
        public bool Silent() => !Received.TryTake(out _, 500);

        public void Dispose() => _socket.Close();
    }

    public class LocalServiceTests
    {
        public LocalServiceTests()
        {
            Hub.EnsureStarted();
        }

        [Fact]
        public void HubAppStateRules()
        {
            using (var first = new HubClient())
            using (var second = new HubClient())
            using (var news = new HubClient())
            using (var other = new HubClient())
            {
                first.Send("lineOn", "PcClient@start://acc");
                Assert.Equal("start://acc", first.Next());

                // The same start URI again: the newcomer closes, the first shows itself. Its reply
                // carries the newcomer's callback id, though another client lines on meanwhile.
                second.Send("lineOn", "PcClient@Start://Acc", "second");
                Assert.Equal("Close://App", second.Next());
                other.Send("lineOn", "Helper@start://acc");
                Assert.True(first.Received.TryTake(out var show, 3000));
                Assert.Equal(("Show://acc", "second"), (show.Data, show.CallbackId));
                Assert.Equal("start://acc", other.Next());

                // Another start URI is handed to the running client.
                news.Send("lineOn", "PcClient@start://news");
                Assert.Equal("start://news", first.Next());
                // A newcomer whose start URI differs from the running client's gets no reply of
                // its own.
                Assert.True(news.Silent());

                first.Send("broadcast", "hello://all");
                Assert.Equal("hello://all", first.Next());
                Assert.Equal("hello://all", other.Next());

                // The lower-case target helper reaches the client that lined on as Helper, and the
                // sender hears nothing back.
                first.Send("sendOne", new[] { "helper", "ping://one" });
                Assert.Equal("ping://one", other.Next());
                Assert.True(first.Silent());

                // Unknown controllers and actions are dropped; the connection keeps working.
                first.Send("nothing", "x");
                first.SendRaw(new WsRequest("Nope") { Action = "x", Data = "" }.ToString());
                first.Send("broadcast", "still://alive");
                Assert.Equal("still://alive", first.Next());

                first.Send("lineOff", "PcClient@start://acc");
                other.Send("lineOff", "Helper@start://acc");
                Thread.Sleep(300);
                second.Send("lineOn", "PcClient@start://acc");
                Assert.Equal("start://acc", second.Next());
                second.Send("lineOff", "PcClient@start://acc");
            }
        }
    }

}
