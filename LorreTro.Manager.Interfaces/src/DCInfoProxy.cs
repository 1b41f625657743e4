/*
 * Implements IDCInfo by sending each call over WCF through WcfServiceHelper.Use, with a binding
 * and endpoint read from the manager configuration. It also keeps a static HostsCache, shared by
 * every proxy instance, so that callers get the same Host objects from one call to the next.
 * ListDatacenter restores parent links on the received graph, then swaps received hosts for their
 * cached instances or adds new ones to the cache. GetHost, GetHosts and GetAllHosts pass their
 * results through the cache. UpdateHost and DeleteHost change the cache before the remote call,
 * and Reload empties it first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using System.ServiceModel.Channels;
using LorreTro.Clustering.Enums;

namespace LorreTro.Manager.Interfaces
{
    internal class DCInfoProxy : IDCInfo
    {
        /// <summary>
        /// Static, so every proxy instance in the process reads and merges into one cache.
        /// </summary>
        private static readonly HostsCache Cache = new HostsCache();

        /// <summary>
        /// Stays null until SetWcfErrorHandler is called, and is passed to every remote call.
        /// </summary>
        private Action<Exception> _errorHandler;
        private readonly Binding _binding;
        private readonly System.ServiceModel.EndpointAddress _endpoint;

        public DCInfoProxy()
        {
            // The binding and endpoint are resolved once per instance from the configuration
            // entries named here.
            WcfServiceHelper<IDCInfo>.GetExternalSettings(ProductInfo.ManagerConfigurationPath,
                "NetTcpBinding_IManagement", "NetTcpBinding_IDCInfo", out _binding, out _endpoint);
        }

        public int GetTotalHostCount()
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.GetTotalHostCount(), _binding, _endpoint, _errorHandler);
        }

        public void Save()
        {
            WcfServiceHelper<IDCInfo>.Use(client => client.Save(), _binding, _endpoint, _errorHandler);
        }

        public ICollection<Datacenter> ListDatacenter()
        {
            // The lock covers both the remote call and the merge, so two concurrent listings
            // cannot both fill or change the cache at once.
            lock (Cache.SyncCache)
            {
                var getListResult = WcfServiceHelper<IDCInfo>.Use(client => client.ListDatacenter(),
                    _binding, _endpoint, _errorHandler);
                var dcs = getListResult;

                foreach (Datacenter dc in dcs)
                {
                    // Each datacenter gets its own list holding all received datacenters.
                    dc.Root = dcs.ToList();
                    // Host and cluster back-references and ids are set from their containing
                    // objects; the merge below compares these ids against the cached hosts.
                    foreach (Host host in dc.Hosts)
                    {
                        host.Datacenter = dc;
                        host.DatacenterId = dc.Id;
                    }
                    foreach (Cluster cluster in dc.Clusters)
                    {
                        cluster.Datacenter = dc;
                        cluster.DatacenterId = dc.Id;
                        foreach (Host host in cluster.Hosts)
                        {
                            host.Cluster = cluster;
                            host.ClusterId = cluster.Id;
                        }
                    }
                }
                // On the first listing, the cache is filled with every host, both those in
                // clusters and those attached directly to datacenters.
                if (Cache.Count == 0)
                    Cache.FillFrom(dcs.SelectMany(dc => dc.Clusters.SelectMany(cluster => cluster.Hosts.ToArray()).Concat(dc.Hosts.ToArray())));
                else
                {
                    // On later listings, a received host is replaced by its cached instance when
                    // the datacenter id matches; otherwise it is added to the cache. Replacements
                    // are collected first because changing dc.Hosts inside its own foreach would
                    // throw.
                    foreach (var dc in dcs)
                    {
                        var hostsToAdd = new List<Host>();
                        var hostsToRemove = new List<Host>();
                        foreach (var host in dc.Hosts)
                        {
                            var hostFromCache = Cache.GetHost(host.Id);
                            if (hostFromCache != null && hostFromCache.DatacenterId == host.DatacenterId)
                            {
                                hostsToRemove.Add(host);
                                hostFromCache.Datacenter = dc;
                                hostsToAdd.Add(hostFromCache);
                            }
                            else
                                Cache.AddHost(host);
                        }
                        // Removing then re-adding moves the replaced hosts to the end of the
                        // collection.
                        hostsToRemove.ForEach(h => dc.Hosts.Remove(h));
                        hostsToRemove.Clear();
                        hostsToAdd.ForEach(h => dc.Hosts.Add(h));
                        hostsToAdd.Clear();

                        foreach (var cluster in dc.Clusters)
                        {
                            hostsToAdd = new List<Host>();
                            List<Host> hostsToRemoveFromCluster = new List<Host>();
                            foreach (var host in cluster.Hosts)
                            {
                                var hostFromCache = Cache.GetHost(host.Id);
                                // Cluster hosts must match on both datacenter and cluster id. The
                                // cached instance takes the new links, and takes the received
                                // state only while its own state is Unknown.
                                if (hostFromCache != null && hostFromCache.DatacenterId == host.DatacenterId && hostFromCache.ClusterId == host.ClusterId)
                                {
                                    hostsToRemoveFromCluster.Add(host);
                                    hostFromCache.Cluster = cluster;
                                    hostFromCache.ClusterId = host.ClusterId;
                                    hostFromCache.Datacenter = host.Datacenter;
                                    hostFromCache.DatacenterId = host.DatacenterId;
                                    if (hostFromCache.State == NodeState.Unknown)
                                        hostFromCache.State = host.State;
                                    hostsToAdd.Add(hostFromCache);
                                }
                                else
                                    Cache.AddHost(host);
                            }
                            hostsToRemoveFromCluster.ForEach(h => cluster.Hosts.Remove(h));
                            hostsToRemoveFromCluster.Clear();
                            hostsToAdd.ForEach(h => cluster.Hosts.Add(h));
                            hostsToAdd.Clear();
                        }
                    }
                }
                return dcs;
            }
        }

        public Host GetHost(Guid? hostId)
        {
            var host = WcfServiceHelper<IDCInfo>.Use(client => client.GetHost(hostId), _binding, _endpoint, _errorHandler);
            return Cache.GetHostOrCurrent(host);
        }

        public ICollection<Host> GetHosts()
        {
            var hosts = WcfServiceHelper<IDCInfo>.Use(client => client.GetAllHosts(), _binding, _endpoint, _errorHandler);
            // Unlike GetAllHosts, this drops hosts with an empty Uuid and keeps one host per Uuid.
            return hosts.Select(Cache.GetHostOrCurrent).Where(h => h.Uuid != Guid.Empty).Distinct(Host.UuidEqualityComparer).ToList();
        }

        public ICollection<Host> GetAllHosts()
        {
            var hosts = WcfServiceHelper<IDCInfo>.Use(client => client.GetAllHosts(), _binding, _endpoint, _errorHandler);
            return hosts.Select(Cache.GetHostOrCurrent).ToList();
        }

        public void SetClusterNodes(Guid clusterId, ICollection<Host> nodes)
        {
            try
            {
                WcfServiceHelper<IDCInfo>.Use(client => client.SetClusterNodes(clusterId, nodes), _binding, _endpoint, _errorHandler);
            }
            catch (Exception e)
            {
                // Any failure, including one already passed to the error handler, is rethrown
                // wrapped with this message.
                throw new InvalidOperationException("SetClusterNodes failed", e);
            }
        }

        public void SetWcfErrorHandler(Action<Exception> errorHandler)
        {
            _errorHandler = errorHandler;
        }

        public bool AddHost(Host host)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.AddHost(host), _binding, _endpoint, _errorHandler);
        }

        public bool AddCluster(Cluster cluster)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.AddCluster(cluster), _binding, _endpoint, _errorHandler);
        }

        public bool AddDatacenter(Datacenter dc)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.AddDatacenter(dc), _binding, _endpoint, _errorHandler);
        }

        public bool UpdateHost(Host host)
        {
            // The cache is updated before the remote call, so it holds the new values even if the
            // call fails or returns false.
            Cache.UpdateHost(host);
            return WcfServiceHelper<IDCInfo>.Use(client => client.UpdateHost(host), _binding, _endpoint, _errorHandler);
        }

        public bool UpdateCluster(Cluster cluster)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.UpdateCluster(cluster), _binding, _endpoint, _errorHandler);
        }

        public bool UpdateDatacenter(Datacenter datacenter)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.UpdateDatacenter(datacenter), _binding, _endpoint, _errorHandler);
        }

        public bool DeleteHost(Guid id)
        {
            // The host leaves the cache before the remote delete, whatever that delete returns.
            Cache.RemoveHost(id);
            return WcfServiceHelper<IDCInfo>.Use(client => client.DeleteHost(id), _binding, _endpoint, _errorHandler);
        }

        public bool DeleteCluster(Guid id)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.DeleteCluster(id), _binding, _endpoint, _errorHandler);
        }

        public bool DeleteDatacenter(Guid id)
        {
            return WcfServiceHelper<IDCInfo>.Use(client => client.DeleteDatacenter(id), _binding, _endpoint, _errorHandler);
        }

        public void Clear()
        {
            Cache.Clear();
        }

        public void Reload()
        {
            // Emptying the cache first makes the next ListDatacenter refill it from scratch.
            Clear();
            WcfServiceHelper<IDCInfo>.Use(client => client.Reload(), _binding, _endpoint, _errorHandler);
        }
    }
}
