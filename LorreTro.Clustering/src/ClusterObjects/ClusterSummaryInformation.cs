using System.Linq;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Clustering.ClusterObjects
{
    /// <summary>
    /// The general information of a failover cluster, read once from its root\MSCluster when
    /// made: its name, how many roles (groups that are not core groups) and nodes it has, the node
    /// that owns the core cluster group (the current host server), its networks and how many
    /// IPv4 and IPv6 subnets they have.
    /// </summary>
    public class ClusterSummaryInformation
    {
        /// <summary>
        /// MSCluster_ResourceGroup.GroupType of the core group holding the cluster's name.
        /// </summary>
        private const uint ClusterGroupType = 1;

        public ClusterSummaryInformation(ManagementScope scope)
        {
            var clusterScope = scope.GetScope(WmiConnectionType.Cluster);
            using (var cluster = clusterScope.GetFirstOrDefaultWmiObject("MSCluster_Cluster"))
                Name = cluster?.TryGetPropertyValue<string>("Name");

            using (var nodes = clusterScope.GetWmiObjects("MSCluster_Node"))
                NodeCount = nodes.Count;

            using (var groups = clusterScope.GetWmiObjects("MSCluster_ResourceGroup"))
            {
                foreach (var group in groups.Cast<ManagementObject>())
                {
                    using (group)
                    {
                        if (!group.TryGetPropertyValue<bool>("IsCore"))
                            RoleCount++;
                        else if (group.TryGetPropertyValue<uint>("GroupType") == ClusterGroupType)
                            CurrentHostServer = group.TryGetPropertyValue<string>("OwnerNode");
                    }
                }
            }

            using (var networks = clusterScope.GetWmiObjects("MSCluster_Network"))
            {
                var names = networks.Cast<ManagementObject>().Select(network =>
                {
                    using (network)
                    {
                        Ipv4SubnetCount += network.TryGetPropertyValue<string[]>("IPv4Addresses")?.Length ?? 0;
                        Ipv6SubnetCount += network.TryGetPropertyValue<string[]>("IPv6Addresses")?.Length ?? 0;
                        return network.TryGetPropertyValue<string>("Name");
                    }
                }).ToArray();
                ClusterNetworks = string.Join(", ", names);
            }
        }

        public string Name { get; }

        public int RoleCount { get; }

        public int NodeCount { get; }

        public string CurrentHostServer { get; }

        /// <summary>
        /// The names of the cluster's networks, separated by commas.
        /// </summary>
        public string ClusterNetworks { get; }

        public int Ipv4SubnetCount { get; private set; }

        public int Ipv6SubnetCount { get; private set; }
    }
}
