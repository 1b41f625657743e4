using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using LorreTro.Helpers;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// A datacenter of the inventory: its standalone hosts and its clusters, and the login its
    /// hosts and clusters fall back to. Password holds the stored (Secrets.Encrypt) form. Root is
    /// the list of all datacenters it was loaded with; it is not stored.
    /// </summary>
    [Serializable]
    public class Datacenter
    {
        private ICollection<Host> _hosts;
        private ICollection<Cluster> _clusters;
        [NonSerialized] private object _syncItems;
        [NonSerialized] private ICollection<Datacenter> _root;

        public Datacenter()
        {
            _hosts = new List<Host>();
            _clusters = new List<Cluster>();
            _syncItems = new object();
        }

        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            _hosts = _hosts?.ToList() ?? new List<Host>();
            _clusters = _clusters?.ToList() ?? new List<Cluster>();
            _syncItems = new object();
        }

        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Login { get; set; }
        public string Password { get; set; }

        public ICollection<Host> Hosts
        {
            get { return _hosts; }
            set { _hosts = value; }
        }

        public ICollection<Cluster> Clusters
        {
            get { return _clusters; }
            set { _clusters = value; }
        }

        public ICollection<Datacenter> Root
        {
            get { return _root; }
            set { _root = value; }
        }

        /// <summary>
        /// Takes the host into this datacenter (a new id when it has none); a host with the same
        /// address is not added twice.
        /// </summary>
        public void AddHost(Host host)
        {
            lock (_syncItems)
            {
                host.Datacenter = this;
                host.DatacenterId = Id;
                host.Id = host.Id == Guid.Empty ? Guid.NewGuid() : host.Id;
                if (Hosts.FirstOrDefault(h => h.Address == host.Address) == null)
                    Hosts.Add(host);
            }
        }

        /// <summary>
        /// Takes the cluster into this datacenter (a new id when it has none); a cluster with the
        /// same id is not added twice.
        /// </summary>
        public void AddCluster(Cluster cluster)
        {
            lock (_syncItems)
            {
                cluster.Datacenter = this;
                cluster.DatacenterId = Id;
                cluster.Id = cluster.Id == Guid.Empty ? Guid.NewGuid() : cluster.Id;
                if (Clusters.FirstOrDefault(c => c.Id == cluster.Id) == null)
                    Clusters.Add(cluster);
            }
        }

        public bool HasHost(Guid hostId)
        {
            return Hosts.Any(h => h.Id == hostId);
        }

        public bool HasCluster(Guid clusterId)
        {
            return Clusters.Any(c => c.Id == clusterId);
        }

        /// <summary>
        /// The datacenter's login with its password, or null when it has no login.
        /// </summary>
        public Credential GetCredential()
        {
            if (string.IsNullOrEmpty(Login))
                return null;

            var password = Password.Decrypt();
            return new Credential(Login, string.IsNullOrEmpty(password) ? new System.Security.SecureString() : password.ToSecureString(), CredentialType.ActiveDirectory);
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
