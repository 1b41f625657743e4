/*
 * Callback signature receiving a node name and its NodeState.
 */
using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    internal delegate void NodeStateChanged(string nodeName, NodeState nodeState);
}
