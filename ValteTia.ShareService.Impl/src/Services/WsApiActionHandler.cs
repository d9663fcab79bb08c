/*
 * Per-session WebSocket behaviour. It parses each text message as a WsRequest, finds the named
 * controller and hands it this session's id, sender and session manager.
 */
using Lemon.Core.Client.Http;
using ValteTia.Updater;
using Newtonsoft.Json;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace ValteTia.ShareService.Impl.Services
{
    public class WsApiActionHandler:WebSocketBehavior
    {
        protected override void OnMessage(MessageEventArgs e)
        {
            var request = JsonConvert.DeserializeObject<WsRequest>(e.Data);
            // A message naming an unknown controller is dropped without a reply.
            if (RouteTable.TryGetController(request.Controller, out WsApiController controller))
            {
                var context = new WsContext { SessionManager=Sessions,Id= ID, Request = request, Send = Send };
                controller.Handle(context);
            }
            base.OnMessage(e);
        }

        protected override void OnOpen()
        {
            base.OnOpen();
        }
    }

}
