using System;
using System.Management;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterAdapters;
using LorreTro.WMI;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A node of the cluster (MSCluster_Node). Its id is made from the node's number, as the
    /// cluster's events name nodes (Nodes\&lt;number&gt;).
    /// </summary>
    internal class ClusterNode : ClusterObject
    {
        public ClusterNode(Cluster cluster, ManagementBaseObject node) : base(cluster, node)
        {
            Id = NodeAdapter.ToNodeId(node.TryGetPropertyValue<string>("Id"));
            var state = node.TryGetPropertyValue<object>("State", true);
            State = state == null ? (NodeState?)null : (NodeState)unchecked((int)Convert.ToUInt32(state));
        }

        public string Fqdn => string.IsNullOrEmpty(Cluster.DomainName) ? Name : Name + "." + Cluster.DomainName;

        public NodeState? State { get; }
    }
}
