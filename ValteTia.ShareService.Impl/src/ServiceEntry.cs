/*
 * Exported to MEF as "ServiceEntry". It builds the update server and the WebSocket server on
 * construction, then starts or stops both on request.
 */
using Lemon.Core.Client.Http;
using Lemon.Core.Client.Container;
using ValteTia.Updater;
using ValteTia.ShareService.Impl.Services;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace ValteTia.ShareService.Impl
{
    [Export("ServiceEntry")]
    public class ServiceEntry
    {
        private ICollection<ILMWindowsService> _windowsServices = new HashSet<ILMWindowsService>();
        /// <summary>
        /// This static manager is a different instance from the one AppStateController creates for
        /// itself.
        /// </summary>
        public static IClientManager ClientManager { get; private set; } = new ClientManager();
        public ServiceEntry()
        {         
            RegisterAllService();
        }

        private void RegisterAllService()
        {
            _windowsServices.Add(new LMUpdateServer());
            _windowsServices.Add(new LMWebSocketServer());
        }

        public void Start()
        {
            // The services run in HashSet enumeration order, which is not guaranteed to match
            // insertion order.
            _windowsServices.ToList().ForEach(s => s.Start());
        }

        public void Stop()
        {
            _windowsServices.ToList().ForEach(s => s.Stop());
        }
    }
}
