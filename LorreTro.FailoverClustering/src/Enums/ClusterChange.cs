using System;
using System.Security.AccessControl;

namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// Notifications are chosen as a bit mask, so each member must stay one distinct bit for masks
    /// to combine and test with &amp;.
    /// </summary>
    [Flags]
    internal enum ClusterChange : uint
    {
        /// <summary>
        /// Node, resource, group, network and network interface each use four consecutive bits, in
        /// the order state, deleted, added, property.
        /// </summary>
        CLUSTER_CHANGE_NODE_STATE = 0x00000001, // Node state, up or down.
        CLUSTER_CHANGE_NODE_DELETED = 0x00000002, // Node deleted.
        CLUSTER_CHANGE_NODE_ADDED = 0x00000004, // Node added.
        CLUSTER_CHANGE_NODE_PROPERTY = 0x00000008, // Node property changed.
        CLUSTER_CHANGE_REGISTRY_NAME = 0x00000010, // Registry key added or deleted.
        CLUSTER_CHANGE_REGISTRY_ATTRIBUTES = 0x00000020, // Registry key attributes changed.
        CLUSTER_CHANGE_REGISTRY_VALUE = 0x00000040, // Registry value added, changed or deleted.
        CLUSTER_CHANGE_REGISTRY_SUBTREE = 0x00000080, // Registry subtree changed.
        CLUSTER_CHANGE_RESOURCE_STATE = 0x00000100, // Resource state changed.
        CLUSTER_CHANGE_RESOURCE_DELETED = 0x00000200, // Resource deleted.
        CLUSTER_CHANGE_RESOURCE_ADDED = 0x00000400, // Resource added.
        CLUSTER_CHANGE_RESOURCE_PROPERTY = 0x00000800, // Resource property changed.
        CLUSTER_CHANGE_GROUP_STATE = 0x00001000, // Group state changed.
        CLUSTER_CHANGE_GROUP_DELETED = 0x00002000, // Group deleted.
        CLUSTER_CHANGE_GROUP_ADDED = 0x00004000, // Group added.
        CLUSTER_CHANGE_GROUP_PROPERTY = 0x00008000, // Group property changed.
        /// <summary>
        /// Resource type has no state bit; its three bits are followed by the reconnect bit
        /// 0x00080000.
        /// </summary>
        CLUSTER_CHANGE_RESOURCE_TYPE_DELETED = 0x00010000, // Resource type deleted.
        CLUSTER_CHANGE_RESOURCE_TYPE_ADDED = 0x00020000, // Resource type added.
        CLUSTER_CHANGE_RESOURCE_TYPE_PROPERTY = 0x00040000, // Resource type property changed.
        CLUSTER_CHANGE_CLUSTER_RECONNECT = 0x00080000, // The cluster service reconnected to the cluster.
        CLUSTER_CHANGE_NETWORK_STATE = 0x00100000, // Network state changed.
        CLUSTER_CHANGE_NETWORK_DELETED = 0x00200000, // Network Deleted.
        CLUSTER_CHANGE_NETWORK_ADDED = 0x00400000, // Network Added.
        CLUSTER_CHANGE_NETWORK_PROPERTY = 0x00800000, // Network property changed.
        CLUSTER_CHANGE_NETINTERFACE_STATE = 0x01000000, // Network interface state changed.
        CLUSTER_CHANGE_NETINTERFACE_DELETED = 0x02000000, // Network interface deleted.
        CLUSTER_CHANGE_NETINTERFACE_ADDED = 0x04000000, // Network interface added.
        CLUSTER_CHANGE_NETINTERFACE_PROPERTY = 0x08000000, // Network interface property changed.
        CLUSTER_CHANGE_QUORUM_STATE = 0x10000000, // Quorum state changed.
        CLUSTER_CHANGE_CLUSTER_STATE = 0x20000000, // Cluster state changed.
        CLUSTER_CHANGE_CLUSTER_PROPERTY = 0x40000000, // Cluster property changed.
        /// <summary>
        /// 0x80000000 is the top bit and is out of int range, which the uint base type allows.
        /// </summary>
        CLUSTER_CHANGE_HANDLE_CLOSE = 0x80000000, // The cluster service is shutting down.
    }
}
