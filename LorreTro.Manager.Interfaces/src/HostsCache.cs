using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// The Host objects handed out so far, by host id, so that every listing of the inventory
    /// gives the same objects (with their connections and states) for the same hosts. Every
    /// member takes SyncCache, which callers may also hold around several calls.
    /// </summary>
    public class HostsCache
    {
        private readonly Dictionary<Guid, Host> _hosts = new Dictionary<Guid, Host>();

        public object SyncCache { get; } = new object();

        public int Count
        {
            get
            {
                lock (SyncCache)
                    return _hosts.Count;
            }
        }

        /// <summary>
        /// A host already cached under the same id stays; the new object is not taken.
        /// </summary>
        public void AddHost(Host host)
        {
            lock (SyncCache)
            {
                if (!_hosts.ContainsKey(host.Id))
                    _hosts.Add(host.Id, host);
            }
        }

        public void AddHosts(IEnumerable<Host> hosts)
        {
            lock (SyncCache)
            {
                foreach (var host in hosts)
                    AddHost(host);
            }
        }

        /// <summary>
        /// Empties the cache and fills it with the given hosts.
        /// </summary>
        public void FillFrom(IEnumerable<Host> hosts)
        {
            lock (SyncCache)
            {
                _hosts.Clear();
                AddHosts(hosts);
            }
        }

        /// <summary>
        /// Gives the cached host of the same id the address, name and login of the given one; a
        /// host not cached yet is added.
        /// </summary>
        public void UpdateHost(Host host)
        {
            lock (SyncCache)
            {
                if (!_hosts.TryGetValue(host.Id, out var cached))
                    _hosts.Add(host.Id, host);
                else if (!ReferenceEquals(cached, host) && !cached.IsEquals(host))
                    cached.Update(host.Address, host.ObjectName, host.Login, host.Password);
            }
        }

        public void RemoveHost(Guid id)
        {
            lock (SyncCache)
                _hosts.Remove(id);
        }

        public void Clear()
        {
            lock (SyncCache)
                _hosts.Clear();
        }

        /// <summary>
        /// The cached host of the id, or null.
        /// </summary>
        public Host GetHost(Guid id)
        {
            lock (SyncCache)
                return _hosts.TryGetValue(id, out var host) ? host : null;
        }

        /// <summary>
        /// The cached host with the id of the given one, else the given one itself (also null).
        /// </summary>
        public Host GetHostOrCurrent(Host host)
        {
            if (host == null)
                return null;

            return GetHost(host.Id) ?? host;
        }
    }
}
