/*
 * Handles the "AppState" actions: going online, going offline, broadcast and direct messages.
 * LineOn decides whether a connecting client is added, whether it replaces a dead entry, or
 * whether it defers to a live client with the same instance name.
 */
using Lemon.Core.Client.Http;
using ValteTia.ShareService.Impl;
using ValteTia.Updater;
using System;
using System.Linq;

namespace ValteTia.ShareService.Impl.Services
{
    public class AppStateController : WsApiController
    {
        private IClientManager _clientManager;

        public AppStateController()
        {
            // The route table holds a single instance of this controller, so every session shares
            // this manager.
            _clientManager = new ClientManager();
        }

        public void LineOn(string name)
        {
            try
            {
                LogManager.Instance.Debug($"client lineon :{name}-{DateTime.Now}");
                var client = new Client { Id = Context.Id, OrginalName = name,Send = Context.Send};
                Client existingClient;
                if (_clientManager.TryGet(client.AppInstanceName, out existingClient))
                {
                    // The existing client is dropped if its session is inactive or fails a ping.
                    // The newcomer then continues on to be added below.
                    if (Context.SessionManager.InactiveIDs.Contains(existingClient.Id) || !Context.SessionManager.PingTo(existingClient.Id))
                    {
                        _clientManager.RemoveClient(existingClient.OrginalName);
                    }
                    else
                    {
                        // For the same instance and the same start URI, the newcomer is told to
                        // close and the live client is told to show the new URI's host. The two
                        // sends are 200 ms apart.
                        if (client.StartUri == existingClient.StartUri)
                        {
                            Context.Send(this.Ok("Close://App"));
                            System.Threading.Thread.Sleep(200);
                            existingClient.Send(this.Ok("Show://" + client.Uri.Host));
                        }
                        else
                        {
                            // For the same instance with a different start URI, the live client
                            // receives the new URI and the newcomer gets no reply.
                            existingClient.Send(this.Ok(client.StartUri ?? ""));
                        }
                        return;
                    }
                }

                if (_clientManager.TryAddClient(client))
                {
                    Context.Send(this.Ok(client.StartUri ?? ""));
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a name without "@" failing in AppInstanceName, clears
                // every client and tells the caller to close.
                _clientManager.Clear();
                Context.Send(this.Ok("Close://App"));
            }
        }

        public void Broadcast(string msg)
        {
            // GetAll returns a copy, so these sends run outside the manager's lock.
            _clientManager.GetAll().ToList().ForEach(c => c.Send(Ok(msg)));
        }

        public void SendOne(string name, string msg)
        {
            Client aClient;
            if(_clientManager.TryGet(name,out aClient))
            {
                aClient.Send(Ok(msg));
                return;
            }
            LogManager.Instance.Debug($"not found client:{name}");
        }

        public void LineOff(string name)
        {
            LogManager.Instance.Debug($"client lineoff :{name}");
            // Removal matches the full "instance@uri" name, ignoring case, so an instance name
            // alone removes nothing.
            _clientManager.RemoveClient(name);
        }
    }
}
