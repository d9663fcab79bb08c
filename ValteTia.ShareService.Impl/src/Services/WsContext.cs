/*
 * Carries one incoming message to a controller: the sender's session id and send delegate, the
 * parsed request, and the session manager used to check other sessions.
 */
using Lemon.Core.Client.Http;
using System;
using WebSocketSharp.Server;

namespace ValteTia.ShareService.Impl.Services
{
    public class WsContext
    {
        public string Id { get; set; }

        public WsRequest Request { get; set; }

        public Action<string> Send { get; set; }

        public WebSocketSessionManager SessionManager { get; set; }

        public override string ToString() => $"clientId:{Id},action:{Request.Action},data:{Request.Data}";
    }
}
