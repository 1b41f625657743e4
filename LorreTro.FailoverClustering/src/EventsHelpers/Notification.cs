using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.EventsHelpers
{
    internal enum NotificationType
    {
        VmListChanged,
        NodeStateChanged
    }

    /// <summary>
    /// What a cluster event means for the manager, queued by the adapters that read the event:
    /// the virtual machines of a node changed, or a node's state did.
    /// </summary>
    internal class Notification
    {
        public Notification(NotificationType type, string nodeName, NodeState nodeState = NodeState.Unknown)
        {
            Type = type;
            NodeName = nodeName;
            NodeState = nodeState;
        }

        public NotificationType Type { get; }
        public string NodeName { get; }
        public NodeState NodeState { get; }
    }
}
