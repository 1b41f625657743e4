using LorreTro.Clustering.Enums;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// A kind of cluster resource: its name (MSCluster_Resource.Type) and what it is.
    /// </summary>
    internal class ClusterResourceType
    {
        public ClusterResourceType(string name, ResourceKind resourceKind)
        {
            Name = name;
            ResourceKind = resourceKind;
        }

        public string Name { get; }
        public ResourceKind ResourceKind { get; }
    }
}
