using System;
using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.EventsHelpers
{
    /// <summary>
    /// A virtual machine role came to or left a node (added, removed, moved). ClusterId is the id
    /// the inventory knows the cluster by; NodeId is the id of the node's host.
    /// </summary>
    internal class ClusterVmAddedOrRemovedEventArgs : EventArgs
    {
        public ClusterVmAddedOrRemovedEventArgs(Guid clusterId, Guid nodeId, string nodeName)
        {
            ClusterId = clusterId;
            NodeId = nodeId;
            NodeName = nodeName;
        }

        public Guid ClusterId { get; }
        public Guid NodeId { get; }
        public string NodeName { get; }
    }

    /// <summary>
    /// A node of the cluster changed its state (up, down, paused, joining).
    /// </summary>
    internal class ClusterNodeStateChangedEventArgs : EventArgs
    {
        public ClusterNodeStateChangedEventArgs(Guid clusterId, Guid nodeId, string nodeName, NodeState nodeState)
        {
            ClusterId = clusterId;
            NodeId = nodeId;
            NodeName = nodeName;
            NodeState = nodeState;
        }

        public Guid ClusterId { get; }
        public Guid NodeId { get; }
        public string NodeName { get; }
        public NodeState NodeState { get; }
    }
}
