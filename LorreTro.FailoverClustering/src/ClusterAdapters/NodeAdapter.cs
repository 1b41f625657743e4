using System;
using System.Globalization;
using System.Management;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// The nodes of the cluster (MSCluster_Node): their names and ids, states, pause and resume,
    /// and the events that tell of their state.
    /// </summary>
    internal class NodeAdapter : AdapterBase, IConnectionAdapterNode
    {
        public NodeAdapter(WmiAdapter wmiAdapter) : base(wmiAdapter)
        {
        }

        /// <summary>
        /// The id of the node with that number (MSCluster_Node.Id): a Guid whose last eight bytes
        /// hold the number, big-endian, as the events' Nodes\&lt;number&gt; are matched.
        /// </summary>
        public static Guid ToNodeId(string nodeNumber)
        {
            long number;
            if (!long.TryParse(nodeNumber, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                return Guid.Empty;
            var bytes = new byte[16];
            for (var i = 0; i < 8; i++)
                bytes[15 - i] = (byte)(number >> (8 * i));
            return new Guid(bytes);
        }

        public void Load()
        {
            WmiAdapter.MappingIdNameNode.Clear();
            WmiAdapter.MappingNameIdNode.Clear();
            foreach (var node in WmiAdapter.Clusters.Cluster.GetNodes())
                Map(node);
        }

        private void Map(ClusterNode node)
        {
            WmiAdapter.MappingIdNameNode[node.Id] = node.Name;
            WmiAdapter.MappingNameIdNode[node.Name] = node.Id;
        }

        /// <summary>
        /// The id of the node with that name; Guid.Empty for a name the cluster does not have.
        /// </summary>
        public Guid GetNodeIdFromName(string nodeName)
        {
            Guid id;
            if (nodeName == null)
                return Guid.Empty;
            if (WmiAdapter.MappingNameIdNode.TryGetValue(nodeName, out id))
                return id;
            var node = WmiAdapter.Clusters.Cluster.FindNode(nodeName);
            if (node == null)
                return Guid.Empty;
            Map(node);
            return node.Id;
        }

        /// <exception cref="ExceptionsHelpers.ClusterObjectNotFoundException">The cluster has no node of that name.</exception>
        public NodeState GetNodeState(string nodeName)
        {
            using (var node = GetObject(ClusterClasses.MSCluster_Node.Name, nodeName))
                return (NodeState)unchecked((int)node.TryGetPropertyValue<uint>(ClusterClasses.MSCluster_Node.State));
        }

        public void Pause(string nodeName, bool drain, string targetNode)
        {
            using (var node = GetObject(ClusterClasses.MSCluster_Node.Name, nodeName))
                Invoke(node, ClusterClasses.MSCluster_Node.Pause, nodeName,
                    ClusterClasses.MSCluster_Node.DrainType, drain ? 1u : 0u,
                    ClusterClasses.MSCluster_Node.TargetNode, targetNode ?? string.Empty);
        }

        public void Resume(string nodeName, ClusterNodeResumeFailbackType failbackType)
        {
            using (var node = GetObject(ClusterClasses.MSCluster_Node.Name, nodeName))
                Invoke(node, ClusterClasses.MSCluster_Node.Resume, nodeName,
                    ClusterClasses.MSCluster_Node.FailbackType, (uint)failbackType);
        }

        /// <summary>
        /// A state change of a node is passed on with its new state (EventNewState); a node
        /// that left the cluster is forgotten.
        /// </summary>
        public override bool ProcessEvent(EventObjectParameters eventObject, ManagementBaseObject newEvent)
        {
            if (eventObject.ObjectType != ClusterObjectType.Node)
                return false;
            if (eventObject.IsObjectRemove)
            {
                string name;
                Guid id;
                WmiAdapter.MappingIdNameNode.TryRemove(eventObject.ObjectId, out name);
                WmiAdapter.MappingNameIdNode.TryRemove(eventObject.ObjectName, out id);
                return true;
            }
            if (!eventObject.IsStateChange)
                return false;
            var state = (NodeState)unchecked((int)newEvent.TryGetPropertyValue<uint>("EventNewState"));
            WmiAdapter.EnqueueNotification(new Notification(NotificationType.NodeStateChanged, eventObject.ObjectName, state));
            return true;
        }
    }
}
