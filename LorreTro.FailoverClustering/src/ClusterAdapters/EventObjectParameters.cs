using System;
using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// What an MSCluster_Event names: the kind and name of the object, the node it tells about,
    /// the object's id and path, and the event class.
    /// </summary>
    internal class EventObjectParameters
    {
        public EventObjectParameters(ClusterObjectType objectType, string objectName, string nodeName, Guid objectId, string objectPath, string eventClass)
        {
            ObjectType = objectType;
            ObjectName = objectName;
            NodeName = nodeName;
            ObjectId = objectId;
            ObjectPath = objectPath;
            EventClass = eventClass;
        }

        public ClusterObjectType ObjectType { get; }
        public string ObjectName { get; }
        public string NodeName { get; }
        public Guid ObjectId { get; }
        public string ObjectPath { get; }
        public string EventClass { get; }

        public bool IsStateChange => EventClass == "MSCluster_EventStateChange";
        public bool IsObjectAdd => EventClass == "MSCluster_EventObjectAdd";
        public bool IsObjectRemove => EventClass == "MSCluster_EventObjectRemove";
    }
}
