/*
 * Runs a WebSocket server on localhost port 8888 and serves the "/chl" path with
 * WsApiActionHandler. It fills the route table with controllers found by reflection when
 * constructed.
 */
using ValteTia.Updater;
using ValteTia.ShareService.Impl.Services;
using System;
using System.Linq;
using System.Reflection;
using WebSocketSharp.Server;

namespace ValteTia.ShareService.Impl
{
    public class LMWebSocketServer : ILMWindowsService
    {
        private WebSocketServer _webSocketServer;
        public LMWebSocketServer()
        {
            _webSocketServer = new WebSocketServer("ws://localhost:8888");
            _webSocketServer.KeepClean = true;
            _webSocketServer.AddWebSocketService<WsApiActionHandler>("/chl");
            RouteTable.Map(() =>{
                // Collects concrete classes from loaded assemblies named "ValteTia.ShareService…"
                // whose full name ends in "controller" in any case. One instance of each is made
                // and keyed by its type name with "Controller" removed, so AppStateController
                // becomes "AppState".
                return AppDomain.CurrentDomain.GetAssemblies().Where(i => i.FullName.StartsWith("ValteTia.ShareService")).SelectMany(a => {
                    return a.GetTypes().Where(t => t.IsClass && !t.IsAbstract && t.FullName.EndsWith("controller",System.StringComparison.OrdinalIgnoreCase));
                }).Select(c => Activator.CreateInstance(c) as WsApiController).ToDictionary(c => c.GetType().Name.Replace("Controller", ""));
            });
        }

        public void Start()
        {
            _webSocketServer.Start();
        }

        public void Stop()
        {
            _webSocketServer.Stop();
        }
    }
}
