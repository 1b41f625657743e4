using System;
using System.Linq;
using System.Management;

namespace LorreTro.WMI.Cluster
{
    /// <summary>
    /// Failover cluster facts and node changes through the root\MSCluster namespace.
    /// </summary>
    public static class ClusterHelper
    {
        /// <summary>
        /// The release of the cluster's oldest node (the cluster runs at that level).
        /// </summary>
        public static ClusterVersion GetClusterVersion(ManagementScope scope)
        {
            using (var nodes = scope.GetScope(WmiConnectionType.Cluster).GetWmiObjects("MSCluster_Node"))
            {
                var versions = nodes.Cast<ManagementObject>()
                                    .Select(n => ToClusterVersion(n.TryGetPropertyValue<uint>("MajorVersion"), n.TryGetPropertyValue<uint>("MinorVersion")))
                                    .ToList();
                return versions.Any() ? versions.Min() : ClusterVersion.Unknown;
            }
        }

        public static string AsString(this ClusterVersion version)
        {
            switch (version)
            {
                case ClusterVersion.V2008:
                    return "Windows Server 2008 Failover Cluster";
                case ClusterVersion.V2008R2:
                    return "Windows Server 2008 R2 Failover Cluster";
                case ClusterVersion.V2012:
                    return "Windows Server 2012 Failover Cluster";
                case ClusterVersion.V2012R2:
                    return "Windows Server 2012 R2 Failover Cluster";
                case ClusterVersion.V2016:
                    return "Windows Server 2016 Failover Cluster";
                default:
                    return "Unknown Failover Cluster";
            }
        }

        /// <summary>
        /// Adds the node to the cluster this machine belongs to; true when the cluster accepts it.
        /// </summary>
        public static bool AddNode(string nodeName)
        {
            return InvokeOnLocalCluster("AddNode", nodeName);
        }

        /// <summary>
        /// Evicts the node from the cluster this machine belongs to; true when the cluster does.
        /// </summary>
        public static bool RemoveNode(string nodeName)
        {
            return InvokeOnLocalCluster("EvictNode", nodeName);
        }

        private static bool InvokeOnLocalCluster(string methodName, string nodeName)
        {
            var scope = WmiHelper.GetLocalScope(WmiConnectionType.Cluster);
            using (var cluster = scope.GetFirstWmiObject("MSCluster_Cluster"))
            using (var inParams = cluster.RetryGetMethodParameters(methodName))
            {
                inParams["NodeName"] = nodeName;
                using (var outParams = cluster.RetryInvokeMethod(methodName, inParams))
                {
                    return outParams.GetReturnValue() == 0;
                }
            }
        }

        private static ClusterVersion ToClusterVersion(uint major, uint minor)
        {
            if (major >= 10)
                return ClusterVersion.V2016;
            if (major == 6)
            {
                switch (minor)
                {
                    case 0:
                        return ClusterVersion.V2008;
                    case 1:
                        return ClusterVersion.V2008R2;
                    case 2:
                        return ClusterVersion.V2012;
                    default:
                        return ClusterVersion.V2012R2;
                }
            }
            return ClusterVersion.Unknown;
        }
    }
}
