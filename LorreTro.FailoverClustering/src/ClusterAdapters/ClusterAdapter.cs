using System;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.FailoverClustering.QueryHelpers;
using LorreTro.Helpers;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// The cluster as a whole (its members: MSCluster_Cluster.AddNode/EvictNode) and its virtual
    /// machine roles: add, rename, delete, online, offline, refresh, each found by the machine's id.
    /// </summary>
    internal class ClusterAdapter : AdapterBase, IConnectionAdapterCluster
    {
        public ClusterAdapter(WmiAdapter wmiAdapter, Cluster cluster) : base(wmiAdapter)
        {
            Cluster = cluster;
        }

        public Cluster Cluster { get; }

        /// <summary>
        /// Until when the connection counts as alive; each cluster event moves it on.
        /// </summary>
        public DateTime HeartBeat { get; set; }

        /// <summary>
        /// Connects to the cluster, reads its names and ids and starts watching its events.
        /// </summary>
        public Task Open(ManagementScope scope, CancellationToken ct)
        {
            return Task.Run(() =>
            {
                WmiAdapter.Scope = scope;
                Cluster.CacheManager.Fill(WmiAdapter);
                ct.ThrowIfCancellationRequested();
                WmiAdapter.Subscribe();
                HeartBeat = DateTime.Now.AddSeconds(10d);
            }, ct);
        }

        public void Close()
        {
            WmiAdapter.Close();
        }

        #region Nodes

        public void AddNode(string nodeName)
        {
            using (var cluster = Scope.GetFirstWmiObject(ClusterClasses.MSCluster_Cluster.Name))
                Invoke(cluster, ClusterClasses.MSCluster_Cluster.AddNode, Cluster.Name, ClusterClasses.MSCluster_Cluster.NodeName, nodeName);
            WmiAdapter.Nodes.Load();
        }

        public void RemoveNode(string nodeName)
        {
            using (var cluster = Scope.GetFirstWmiObject(ClusterClasses.MSCluster_Cluster.Name))
                Invoke(cluster, ClusterClasses.MSCluster_Cluster.EvictNode, Cluster.Name, ClusterClasses.MSCluster_Cluster.NodeName, nodeName);
            WmiAdapter.Nodes.Load();
        }

        #endregion

        #region Virtual machine roles

        /// <summary>
        /// The "Virtual Machine" resource of the machine; null when the cluster has none.
        /// </summary>
        public ClusterResource GetResourceForVmId(Guid vmId)
        {
            return Cluster.Select<ClusterResource>(new QueryInfo
            {
                WhereLambdaExpression = r => r.ResourceType.ResourceKind == ResourceKind.VirtualMachine && r.VmId == vmId
            }).FirstOrDefault();
        }

        /// <summary>
        /// The role (group) of the machine; null when the cluster has none.
        /// </summary>
        public ClusterGroup GetResourceGroupForVmId(Guid vmId)
        {
            return GetResourceForVmId(vmId)?.OwnerGroup;
        }

        /// <summary>
        /// Makes the machine (on whichever node holds it) a role of the cluster.
        /// </summary>
        public void AddVirtualMachine(Guid vmId, string ownerNodeName)
        {
            using (var groups = new ManagementClass(Scope, new ManagementPath(ClusterClasses.MSCluster_ResourceGroup.Name), null))
                Invoke(groups, ClusterClasses.MSCluster_ResourceGroup.AddVirtualMachine, vmId.ToString(),
                    ClusterClasses.MSCluster_ResourceGroup.VirtualMachine, vmId.ToString());
            WmiAdapter.Groups.Load();
        }

        public void RenameVm(Guid vmId, string newName, string ownerNodeName)
        {
            InvokeOnGroup(vmId, ClusterClasses.MSCluster_ResourceGroup.Rename, ClusterClasses.MSCluster_ResourceGroup.NewName, newName);
            WmiAdapter.Groups.Load();
        }

        /// <summary>
        /// Removes the machine's role (and its resources) from the cluster; the machine stays.
        /// </summary>
        public void DeleteVirtualMachine(Guid vmId)
        {
            InvokeOnGroup(vmId, ClusterClasses.MSCluster_ResourceGroup.DestroyGroup);
            WmiAdapter.Groups.Load();
        }

        public void Online(Guid vmId)
        {
            InvokeOnGroup(vmId, ClusterClasses.MSCluster_ResourceGroup.BringOnline);
        }

        public void Offline(Guid vmId)
        {
            InvokeOnGroup(vmId, ClusterClasses.MSCluster_ResourceGroup.TakeOffline);
        }

        /// <summary>
        /// Has the cluster read the machine's configuration again (its "Virtual Machine
        /// Configuration" resource).
        /// </summary>
        public void UpdateVirtualMachineSettings(Guid vmId)
        {
            var group = GetGroup(vmId);
            var configuration = Cluster.Select<ClusterResource>(new QueryInfo
            {
                WhereLambdaExpression = r => r.ResourceType.ResourceKind == ResourceKind.VirtualMachineConfiguration && r.OwnerGroup.Id == group.Id
            }).FirstOrDefault();
            if (configuration == null)
                throw new ClusterObjectNotFoundException("The configuration resource of role '{0}' is not found".FormatString(group.Name));
            using (var resource = GetObject(ClusterClasses.MSCluster_Resource.Name, configuration.Name))
                Invoke(resource, ClusterClasses.MSCluster_Resource.UpdateVirtualMachine, configuration.Name);
        }

        private ClusterGroup GetGroup(Guid vmId)
        {
            var group = GetResourceGroupForVmId(vmId);
            if (group == null)
                throw new ClusterObjectNotFoundException("The cluster has no role of virtual machine {0}".FormatString(vmId));
            return group;
        }

        private void InvokeOnGroup(Guid vmId, string methodName, params object[] parameters)
        {
            var group = GetGroup(vmId);
            using (var groupObject = GetObject(ClusterClasses.MSCluster_ResourceGroup.Name, group.Name))
                Invoke(groupObject, methodName, group.Name, parameters);
        }

        #endregion
    }
}
