using System;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A node, group or resource of a cluster, as read when it was made.
    /// </summary>
    internal abstract class ClusterObject
    {
        protected ClusterObject(Cluster cluster, ManagementBaseObject wmiObject)
        {
            Cluster = cluster;
            Name = wmiObject.TryGetPropertyValue<string>("Name");
        }

        public Cluster Cluster { get; }
        public Guid Id { get; protected set; }
        public string Name { get; }

        protected static Guid ParseId(ManagementBaseObject wmiObject)
        {
            Guid id;
            return Guid.TryParse(wmiObject.TryGetPropertyValue<string>("Id", true), out id) ? id : Guid.Empty;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
