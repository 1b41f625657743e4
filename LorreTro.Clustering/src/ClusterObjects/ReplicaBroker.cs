using System;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Clustering.ClusterObjects
{
    /// <summary>
    /// The Hyper-V Replica Broker role of a failover cluster: its group (MSCluster_ResourceGroup),
    /// the network name resource of the group (its client access point) and the broker resource
    /// ("Virtual Machine Replication Broker"). Disposing it releases the three WMI objects.
    /// </summary>
    public class ReplicaBroker : IDisposable
    {
        private readonly ManagementObject _group;
        private readonly ManagementObject _networkName;
        private readonly ManagementObject _broker;

        public ReplicaBroker(ManagementObject group, ManagementObject networkName, ManagementObject broker)
        {
            _group = group;
            _networkName = networkName;
            _broker = broker;
        }

        /// <summary>
        /// The name of the role.
        /// </summary>
        public string Name => _group.TryGetPropertyValue<string>("Name");

        /// <summary>
        /// The DNS name of the role's client access point (the network name resource's DnsName
        /// in the cluster's domain); the role's name when the resource gives none.
        /// </summary>
        public string FqdnName
        {
            get
            {
                var dnsName = GetPrivateProperty(_networkName, "DnsName") ?? Name;
                var domain = GetClusterDomain();
                return string.IsNullOrEmpty(domain) || dnsName.Contains(".") ? dnsName : $"{dnsName}.{domain}";
            }
        }

        private static string GetPrivateProperty(ManagementBaseObject resource, string name)
        {
            var privateProperties = resource?.TryGetPropertyValue<ManagementBaseObject>("PrivateProperties");
            return privateProperties != null && privateProperties.ContainProperty(name)
                ? privateProperties.TryGetPropertyValue<string>(name)
                : null;
        }

        /// <summary>
        /// The domain part of the cluster's FQDN (MSCluster_Cluster.Fqdn).
        /// </summary>
        private string GetClusterDomain()
        {
            using (var cluster = _group.Scope.GetFirstOrDefaultWmiObject("MSCluster_Cluster"))
            {
                var fqdn = cluster?.TryGetPropertyValue<string>("Fqdn");
                var dot = fqdn?.IndexOf('.') ?? -1;
                return dot > 0 ? fqdn.Substring(dot + 1) : null;
            }
        }

        public void Dispose()
        {
            _group?.Dispose();
            _networkName?.Dispose();
            _broker?.Dispose();
        }
    }
}
