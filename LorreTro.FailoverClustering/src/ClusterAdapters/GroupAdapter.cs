using System;
using System.Linq;
using System.Management;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.Helpers;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// The groups (roles) of the cluster (MSCluster_ResourceGroup): their names, ids and owner
    /// nodes, their moves, and the events that tell a virtual machine role came, went or moved.
    /// </summary>
    internal class GroupAdapter : AdapterBase, IConnectionAdapterGroup
    {
        public GroupAdapter(WmiAdapter wmiAdapter) : base(wmiAdapter)
        {
        }

        /// <summary>
        /// Held while the group maps are written.
        /// </summary>
        public object LoadingGroupLock { get; } = new object();

        public void Load()
        {
            var groups = WmiAdapter.Clusters.Cluster.GetGroups();
            lock (LoadingGroupLock)
            {
                WmiAdapter.MappingIdNameGroup.Clear();
                WmiAdapter.MappingNameIdGroup.Clear();
                WmiAdapter.MappingGroupNameOwnerNode.Clear();
                foreach (var group in groups)
                    Map(group);
            }
        }

        private void Map(ClusterGroup group)
        {
            WmiAdapter.MappingIdNameGroup[group.Id] = group.Name;
            WmiAdapter.MappingNameIdGroup[group.Name] = group.Id;
            WmiAdapter.MappingGroupNameOwnerNode[group.Name] = group.OwnerNodeName ?? string.Empty;
        }

        public void MoveToNewNodeParams(Guid groupId, GroupMoveFlags flags, string nodeName, byte[] parameters)
        {
            string groupName;
            if (!WmiAdapter.MappingIdNameGroup.TryGetValue(groupId, out groupName))
                groupName = WmiAdapter.Clusters.Cluster.GetGroups().FirstOrDefault(g => g.Id == groupId)?.Name
                    ?? throw new ClusterObjectNotFoundException("The cluster has no group {0}".FormatString(groupId));
            using (var group = GetObject(ClusterClasses.MSCluster_ResourceGroup.Name, groupName))
                Invoke(group, ClusterClasses.MSCluster_ResourceGroup.MoveToNewNodeParams, groupName,
                    ClusterClasses.MSCluster_ResourceGroup.NodeName, nodeName ?? string.Empty,
                    ClusterClasses.MSCluster_ResourceGroup.Flags, (uint)flags,
                    ClusterClasses.MSCluster_ResourceGroup.Parameters, parameters);
        }

        /// <summary>
        /// Keeps the maps up to date; a virtual machine role that came, went, moved or changed
        /// state makes the nodes it left and reached list their machines again.
        /// </summary>
        public override bool ProcessEvent(EventObjectParameters eventObject, ManagementBaseObject newEvent)
        {
            var name = eventObject.ObjectName;
            string oldOwner;
            if (eventObject.IsObjectRemove)
            {
                Guid id;
                lock (LoadingGroupLock)
                {
                    WmiAdapter.MappingNameIdGroup.TryRemove(name, out id);
                    WmiAdapter.MappingIdNameGroup.TryRemove(id, out _);
                    WmiAdapter.MappingGroupNameOwnerNode.TryRemove(name, out oldOwner);
                }
                NotifyVmListChanged(oldOwner);
                return true;
            }

            var group = WmiAdapter.Clusters.Cluster.FindGroup(name);
            if (group == null)
                return true;
            lock (LoadingGroupLock)
            {
                WmiAdapter.MappingGroupNameOwnerNode.TryGetValue(name, out oldOwner);
                Map(group);
            }
            if (group.GroupType != GroupType.VirtualMachine)
                return true;
            NotifyVmListChanged(group.OwnerNodeName);
            if (!string.IsNullOrEmpty(oldOwner) && !string.Equals(oldOwner, group.OwnerNodeName, StringComparison.OrdinalIgnoreCase))
                NotifyVmListChanged(oldOwner);
            return true;
        }

        private void NotifyVmListChanged(string nodeName)
        {
            if (!string.IsNullOrEmpty(nodeName))
                WmiAdapter.EnqueueNotification(new Notification(NotificationType.VmListChanged, nodeName));
        }
    }
}
