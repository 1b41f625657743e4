using System;
using System.Linq;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// One network live migrations may use (Msvm_VirtualSystemMigrationNetworkSettingData): a
    /// subnet, its priority (Metric, lower first) and tags; a failover cluster manages those
    /// tagged "Microsoft:ClusterManaged".
    /// </summary>
    public class MigrationNetwork
    {
        private const string ClusterManagedTag = "Microsoft:ClusterManaged";

        public MigrationNetwork(ManagementBaseObject network)
        {
            SubnetNumber = network.TryGetPropertyValue<string>("SubnetNumber");
            PrefixLength = network.TryGetPropertyValue<byte>("PrefixLength");
            Metric = network.TryGetPropertyValue<uint>("Metric");
            Tags = network.TryGetPropertyValue<string[]>("Tags") ?? new string[0];
            ManagementObjectString = (network as ManagementObject)?.Path?.Path;
        }

        public string SubnetNumber { get; set; }

        public byte PrefixLength { get; set; }

        public uint Metric { get; set; }

        public string[] Tags { get; }

        public bool IsClusterManaged => Tags.Contains(ClusterManagedTag, StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The object path of the entry on the host, as RemoveNetworkSettings takes it.
        /// </summary>
        public string ManagementObjectString { get; }

        /// <summary>
        /// The subnet with its prefix, the part of the entry's InstanceID after
        /// "Microsoft:MigrationNetwork\".
        /// </summary>
        public override string ToString()
        {
            return $"{SubnetNumber}/{PrefixLength}";
        }
    }
}
