using System;
using System.Management;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.Enums;
using LorreTro.WMI;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A group (role) of the cluster (MSCluster_ResourceGroup).
    /// </summary>
    internal class ClusterGroup : ClusterObject
    {
        public ClusterGroup(Cluster cluster, ManagementBaseObject group) : base(cluster, group)
        {
            Id = ParseId(group);
            GroupType = (GroupType)Convert.ToInt32(group.TryGetPropertyValue<uint>("GroupType"));
            GroupState = (GroupState)unchecked((int)group.TryGetPropertyValue<uint>("State"));
            OwnerNodeName = group.TryGetPropertyValue<string>("OwnerNode");
        }

        public GroupType GroupType { get; }
        public GroupState GroupState { get; }

        /// <summary>
        /// The name of the node the group is on; null or empty when it is on none.
        /// </summary>
        public string OwnerNodeName { get; }

        /// <summary>
        /// The node the group is on; null when it is on none.
        /// </summary>
        public ClusterNode OwnerNode => string.IsNullOrEmpty(OwnerNodeName) ? null : Cluster.FindNode(OwnerNodeName);
    }
}
