using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using LorreTro.FailoverClustering.ClusterHelpers;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.FailoverClustering.QueryHelpers;
using LorreTro.FailoverClustering.SafeHelpers;
using LorreTro.Helpers;
using LorreTro.WMI;
using LorreTro.WMI.Cluster;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A failover cluster as its cluster name shows it through the failover cluster provider
    /// (root\MSCluster): its name, id and level, and its nodes, groups and resources, read as
    /// they are at each call. Server is the connection the cluster is worked through.
    /// </summary>
    internal class Cluster : IDisposable
    {
        private readonly ClusterAccessRights _desiredAccess;
        private readonly ManagementScope _scope;
        private SafeHCluster _clusterHandle;

        /// <exception cref="ClusterObjectNotFoundException">The host answers but is no node of a cluster.</exception>
        public Cluster(Manager.Interfaces.Cluster clusterObj, ClusterAccessRights desiredAccess)
        {
            ClusterObj = clusterObj;
            _desiredAccess = desiredAccess;
            _scope = clusterObj.GetClusterScope();
            using (var cluster = _scope.GetFirstOrDefaultWmiObject(ClusterClasses.MSCluster_Cluster.Name))
            {
                if (cluster == null)
                    throw new ClusterObjectNotFoundException("'{0}' is not a node of a failover cluster".FormatString(clusterObj.Address));
                Name = cluster.TryGetPropertyValue<string>("Name");
                Id = new Guid(cluster.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Cluster.Id));
                FqdnName = cluster.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Cluster.Fqdn, true);
                DomainName = cluster.TryGetPropertyValue<string>(ClusterClasses.MSCluster_Cluster.Domain, true);
            }
            var dot = FqdnName?.IndexOf('.') ?? -1;
            if (string.IsNullOrEmpty(DomainName) && dot > 0)
                DomainName = FqdnName.Substring(dot + 1);
            if (string.IsNullOrEmpty(FqdnName))
                FqdnName = string.IsNullOrEmpty(DomainName) ? Name : Name + "." + DomainName;

            var version = ClusterHelper.GetClusterVersion(_scope);
            clusterObj.SetVersion(version);
            IsAtLeastWindows2012 = version >= ClusterVersion.V2012;
            CacheManager = new ClusterCacheManager();
        }

        /// <summary>
        /// The cluster as the inventory holds it.
        /// </summary>
        public Manager.Interfaces.Cluster ClusterObj { get; }

        public Guid Id { get; }
        public string Name { get; }
        public string FqdnName { get; }
        public string DomainName { get; }
        public bool IsAtLeastWindows2012 { get; }

        public ClusterCacheManager CacheManager { get; }

        public IConnectionAdapter Server { get; set; }

        public VmListChanged VmListChanged { get; set; }
        public NodeStateChanged NodeStateChanged { get; set; }

        /// <summary>
        /// The cluster opened through the native cluster API, on first use (clusters older than
        /// Windows Server 2012 only).
        /// </summary>
        public SafeHCluster ClusterHandle
        {
            get
            {
                if (_clusterHandle == null || _clusterHandle.IsInvalid)
                {
                    uint granted;
                    _clusterHandle = SafeNativeMethods.OpenClusterEx(Name, (uint)_desiredAccess, out granted);
                    if (_clusterHandle.IsInvalid)
                        throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenClusterEx failed");
                }
                return _clusterHandle;
            }
        }

        public ManagementScope GetClusterScope()
        {
            return _scope;
        }

        public IEnumerable<ClusterNode> GetNodes()
        {
            return Query(ClusterClasses.MSCluster_Node.Name, null, mo => new ClusterNode(this, mo));
        }

        public ClusterNode FindNode(string name)
        {
            return Query(ClusterClasses.MSCluster_Node.Name, name, mo => new ClusterNode(this, mo)).FirstOrDefault();
        }

        public IEnumerable<ClusterGroup> GetGroups()
        {
            return Query(ClusterClasses.MSCluster_ResourceGroup.Name, null, mo => new ClusterGroup(this, mo));
        }

        public ClusterGroup FindGroup(string name)
        {
            return Query(ClusterClasses.MSCluster_ResourceGroup.Name, name, mo => new ClusterGroup(this, mo)).FirstOrDefault();
        }

        public IEnumerable<ClusterResource> GetResources()
        {
            return Query(ClusterClasses.MSCluster_Resource.Name, null, mo => new ClusterResource(this, mo));
        }

        /// <summary>
        /// The nodes, groups and resources that meet the query.
        /// </summary>
        public IEnumerable<dynamic> Select(QueryInfo queryInfo)
        {
            return Select<ClusterObject>(queryInfo);
        }

        /// <summary>
        /// The objects of the kind asked for (all kinds for ClusterObject) that meet the query.
        /// </summary>
        public IEnumerable<T> Select<T>(QueryInfo queryInfo) where T : ClusterObject
        {
            IEnumerable<ClusterObject> objects;
            if (typeof(T) == typeof(ClusterNode))
                objects = GetNodes();
            else if (typeof(T) == typeof(ClusterGroup))
                objects = GetGroups();
            else if (typeof(T) == typeof(ClusterResource))
                objects = GetResources();
            else
                objects = GetNodes().Concat<ClusterObject>(GetGroups()).Concat(GetResources());
            return objects.Where(queryInfo.Matches).Cast<T>().ToList();
        }

        private List<T> Query<T>(string className, string name, Func<ManagementObject, T> create)
        {
            using (var objects = _scope.GetWmiObjects(className, name == null ? null : "Name = '{0}'".FormatString(name.EscapePath())))
            {
                var result = new List<T>();
                foreach (ManagementObject mo in objects)
                    using (mo)
                        result.Add(create(mo));
                return result;
            }
        }

        public void Close()
        {
            _clusterHandle?.Dispose();
            _clusterHandle = null;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
