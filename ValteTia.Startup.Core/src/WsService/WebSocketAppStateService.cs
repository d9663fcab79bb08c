/*
 * Wraps a websocket-sharp WebSocket in Rx streams for the app-state channel. CreateChannel must
 * run before Connect and before any send. It creates the socket, routes OnMessage into a shared
 * subject, and returns (success, message) pairs built from the open, error and ping-failure
 * events, which the ReativeExtension helpers split into success and failure callbacks. Replies
 * that parse and report success reach every SubscribeDown listener, and each Send call filters out
 * its own by callback id.
 */
using System;
using WebSocketSharp;
using Lemon.Core.Client.Http;
using System.Reactive.Subjects;
using System.Reactive.Linq;
using Lemon.Core.Client.Logger;

namespace ValteTia.Startup.Core.WsService
{
    public static class ReativeExtension
    {
        /// <summary>
        /// Done passes only pairs flagged true and Error only pairs flagged false. Each call adds
        /// its own subscription and returns it for disposal.
        /// </summary>
        public static IDisposable Done(this IObservable<(bool flag, string message)> observable, Action<string> action)
        {
            return observable
                .Where(a => a.flag)
                .Select(a => a.message)
                .Subscribe(action);
        }
        public static IDisposable Error(this IObservable<(bool flag, string message)> observable, Action<string> action)
        {
            return observable
               .Where(a => !a.flag)
               .Select(a => a.message)
               .Subscribe(action);
        }
    }
    public class WebSocketAppStateService
    {
        WebSocket _webSocket;
        ILogger _logger;
        private Subject<WsResponse> _callbacks = new Subject<WsResponse>();
        public WebSocketAppStateService(ILogger logger)
        {
            this._logger = logger;
        }
        public IObservable<(bool flag, string message)> CreateChannel(string url)
        {
            _webSocket = new WebSocket(url);
            RegisterMessageHandler();
            // Binding by event name uses reflection on public events. OnPingError is this class's
            // own event, raised by Connect.
            var onError = Observable.FromEventPattern<EventArgs>(_webSocket, "OnError").Select(e => e.EventArgs);
            var onOpen = Observable.FromEventPattern<EventArgs>(_webSocket, "OnOpen").Select(e => e.EventArgs);
            var onPingError = Observable.FromEventPattern<EventArgs>(this, "OnPingError").Select(e => e.EventArgs);
            var ready = new[] { onError, onPingError, onOpen }.Merge();
            return ready.Select(e =>
             {
                 if (e is PingEventArgs pingErr)
                 {
                     return (false, pingErr.Message);
                 }
                 if (e is ErrorEventArgs error)
                 {
                     return (false, error.Message);
                 }

                 // Any other event args come from OnOpen and count as success.
                 return (true, "ok");
             });

        }
        public void Connect()
        {
            _webSocket.Connect();

            // websocket-sharp's Connect blocks until the handshake ends, so ReadyState shows the
            // outcome right away. A failure is reported through OnPingError, which CreateChannel
            // turns into a false pair.
            if (_webSocket.ReadyState != WebSocketState.Open)
            {
                OnPingError?.Invoke(this, new PingEventArgs("error"));
                return;
            }
        }
        public class PingEventArgs : EventArgs
        {
            public string Message { get; private set; }
            public PingEventArgs(string message)
            {
                Message = message;
            }
        }
        public event EventHandler<PingEventArgs> OnPingError;
        private void RegisterMessageHandler()
        {
            Observable.FromEventPattern<MessageEventArgs>(_webSocket, "OnMessage")
            .Select(e =>
            {
                // Frames that fail to parse become null, and the Where below drops them together
                // with unsuccessful responses.
                if (WsResponse.TryParse(e.EventArgs.Data, out var t))
                {
                    return t;
                }
                return null;
            })
            .Where(t => t != null && t.Success)
            .Subscribe(r =>
            {
                _callbacks.OnNext(r);
            });
        }


        public void SubscribeDown(Action<WsResponse> action)
        {
            // The subscription is never disposed, so each call adds a listener for the life of the
            // service.
            _callbacks.Subscribe(action);
        }
        public IObservable<string> Online(string startUri)
        {
            return Send(id =>
           {
               var request = new WsRequest("AppState")
               {
                   Action = "lineOn",
                   Data = "PcClient@" + startUri,
                   CallbackId = id
               };

               _webSocket.Send(request.ToString());
           });
        }
        public void OffLine(string startUri)
        {

            // lineOff carries no callback id, so no reply is awaited. When the socket is not open,
            // nothing is sent and it is not closed.
            if (_webSocket.ReadyState == WebSocketState.Open)
            {
                var request = new WsRequest("AppState")
                {
                    Action = "lineOff",
                    Data = "PcClient@" + startUri
                };
                _webSocket.Send(request.ToString());
                _webSocket.Close();

            }
        }
        public void Close()
        {
            _webSocket?.Close();
        }
        internal IObservable<string> SendOne(string msg)
        {
            return Send(id =>
           {
               var request = new WsRequest("AppState")
               {
                   Action = "sendOne",
                   Data = new[] { "PcClient", "start:" + msg },
                   CallbackId = id
               };

               _webSocket.Send(request.ToString());
           });
        }
        private IObservable<string> Send(Action<string> execute)
        {
            // Format "n" gives 32 hex digits without dashes. Replies are matched on CallbackId and
            // their data lowercased. They are kept from before the request is sent, so a caller
            // that subscribes after a quick reply still gets it. The stream never completes by
            // itself.
            var id = Guid.NewGuid().ToString("n");
            // Replay has no size limit, so every matching reply is buffered for as long as the
            // returned stream is referenced.
            var replies = _callbacks.Where(r => r.CallbackId == id).Select(r => r.Data.ToLower()).Replay();
            replies.Connect();
            execute(id);
            return replies;
        }

    }
}
