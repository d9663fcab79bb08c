/*
 * Keeps the connected clients in one set behind a single lock, so socket threads can add, look up,
 * remove and clear them concurrently. Adding checks the pair of instance name and start URI.
 * Lookup goes by instance name alone, and removal by the full lowered name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ValteTia.ShareService.Impl
{
    public interface IClientManager
    {
        bool TryAddClient(Client client);

        void RemoveClient(string clientId);

        void Clear();
        bool TryGet(string name, out Client client);
        ICollection<Client> GetAll();
    }

    public class ClientManager : IClientManager
    {
        readonly object _sync = new object();
        HashSet<Client> _clients = new HashSet<Client>();

        public bool TryAddClient(Client client)
        {
            lock (_sync)
            {
                // Client does not override equality, so the set alone would accept a second object
                // with the same name. Duplicates are therefore caught by comparing both name
                // parts.
                if(_clients.Any(c => c.AppInstanceName == client.AppInstanceName && c.StartUri == client.StartUri))
                {
                    return false;
                }
                _clients.Add(client);
                return true;
            }
        }

        public bool TryGet(string appname, out Client client)
        {
            Client c;
            lock (_sync)
            {
                // Case is ignored here. If several clients share an instance name under different
                // start URIs, whichever the set yields first is returned.
                c = _clients.FirstOrDefault(t => t.AppInstanceName.Equals(appname, System.StringComparison.OrdinalIgnoreCase));
            }
            if(c == null)
            {
                client = null;
                return false;
            }
            client = c;
            return true;
        }

        public void RemoveClient(string clientid)
        {
            lock (_sync)
            {
                // Removes every client whose full name matches, ignoring case. A name matching
                // none leaves the set unchanged.
                _clients.RemoveWhere(c => c.OrginalName.Equals(clientid, System.StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// A copy taken under the lock, so callers may enumerate it while clients come and go.
        /// </summary>
        public ICollection<Client> GetAll()
        {
            lock (_sync)
            {
                return _clients.ToList();
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _clients.Clear();
            }
        }
    }
}
