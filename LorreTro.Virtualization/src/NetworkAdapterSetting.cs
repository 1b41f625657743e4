using System;
using System.Runtime.Serialization;
using System.Management;
using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Settings of a VM network adapter: its MAC address, and in v2 the features of its switch
    /// port (VLAN, security, offload, bandwidth) and, for a replicated VM, its failover IP
    /// configuration. v1 has the VLAN and MAC spoofing of the adapter's switch port.
    /// A VM template keeps these settings (all but the failover ones) in its file.
    /// </summary>
    [DataContract]
    public class NetworkAdapterSetting : ICloneable
    {
        /// <summary>
        /// The Address of an adapter with a dynamic MAC address.
        /// </summary>
        private const string DynamicMacAddress = "000000000000";

        /// <summary>
        /// The offload values Hyper-V applies to a port without offload settings: VMQ on, 512
        /// IPsec security associations, SR-IOV off.
        /// </summary>
        private const uint DefaultIpSecOffloadLimit = 512;

        public NetworkAdapterSetting(bool isLegacy, bool isStatic)
        {
            IsLegacy = isLegacy;
            IsStatic = isStatic;
            Address = DynamicMacAddress;
            VmqEnabled = true;
            OffloadLimit = DefaultIpSecOffloadLimit;
        }

        /// <summary>
        /// Reads the settings of the adapter (Msvm_SyntheticEthernetPortSettingData or
        /// Msvm_EmulatedEthernetPortSettingData, v1 their RASD) and of its switch port.
        /// </summary>
        public NetworkAdapterSetting(ManagementObject adapter, bool isReplica = false)
            : this(IsLegacyAdapter(adapter), adapter.TryGetPropertyValue<bool>("StaticMacAddress"))
        {
            Address = adapter.TryGetPropertyValue<string>("Address") ?? DynamicMacAddress;
            ClusterMonitored = adapter.ContainProperty("ClusterMonitored") && adapter.TryGetPropertyValue<bool>("ClusterMonitored");

            if (!adapter.IsVirtualizationV2NamespaceObject())
            {
                var portPath = VirtualSystemManagementService.GetSwitchPortPathV1(adapter);
                if (string.IsNullOrEmpty(portPath)) return;
                using (var port = adapter.Scope.CreateManagementObject(portPath))
                {
                    VlanId = VirtualSwitchManagementService.GetSwitchPortVlan(port);
                    SpoofingEnabled = port.TryGetPropertyValue<bool>("AllowMacSpoofing");
                }
                return;
            }

            using (var port = adapter.Scope.GetFirstOrDefaultWmiObject(VirtualClassName.EthernetPortAllocationSettingData,
                       $"Parent = '{adapter.Path.Path.EscapePath()}'"))
            {
                if (port != null) ReadPortFeatures(port);
            }

            if (!isReplica) return;
            using (var failover = adapter.RetryGetFirstOrDefaultRelated(VirtualClassName.FailoverNetworkAdapterSettingData))
            {
                if (failover != null) FailoverSettings = new FailoverTcpIpSettings(failover);
            }
        }

        [DataMember]
        public bool IsLegacy { get; set; }

        [DataMember]
        public bool IsStatic { get; set; }

        /// <summary>
        /// The MAC address, 12 hex digits.
        /// </summary>
        [DataMember]
        public string Address { get; set; }

        [DataMember]
        public bool ClusterMonitored { get; set; }

        [DataMember]
        public ushort VlanId { get; set; }

        [DataMember]
        public bool SpoofingEnabled { get; set; }

        [DataMember]
        public bool DhcpGuardEnabled { get; set; }

        [DataMember]
        public bool RouterGuardEnabled { get; set; }

        [DataMember]
        public bool NicTeamingEnabled { get; set; }

        [DataMember]
        public MonitorMode Monitoring { get; set; }

        [DataMember]
        public bool VmqEnabled { get; set; }

        [DataMember]
        public bool IovOffloadingEnabled { get; set; }

        /// <summary>
        /// IPsec task offload: the most security associations offloaded.
        /// </summary>
        [DataMember]
        public uint OffloadLimit { get; set; }

        /// <summary>
        /// Minimum and maximum bandwidth in bits per second; 0 for none.
        /// </summary>
        [DataMember]
        public ulong BandwidthMin { get; set; }

        [DataMember]
        public ulong BandwidthMax { get; set; }

        public bool IsBandwidthEnabled => BandwidthMin != 0 || BandwidthMax != 0;

        /// <summary>
        /// The switch a test failover VM of the replica connects to.
        /// </summary>
        [DataMember]
        public string TestReplicaSwitchName { get; set; }

        public FailoverTcpIpSettings FailoverSettings { get; set; }

        /// <summary>
        /// Writes the security settings into a Msvm_EthernetSwitchPortSecuritySettingData.
        /// </summary>
        public void SetSecurityAdapterSettings(ManagementBaseObject securitySettings)
        {
            securitySettings["AllowMacSpoofing"] = SpoofingEnabled;
            securitySettings["EnableDhcpGuard"] = DhcpGuardEnabled;
            securitySettings["EnableRouterGuard"] = RouterGuardEnabled;
            securitySettings["MonitorMode"] = (byte)Monitoring;
            securitySettings["AllowTeaming"] = NicTeamingEnabled;
        }

        private void ReadPortFeatures(ManagementObject port)
        {
            VlanId = VirtualSwitchManagementService.GetSwitchPortVlan(port);
            if (port.ContainProperty("TestReplicaSwitchName"))
                TestReplicaSwitchName = port.TryGetPropertyValue<string>("TestReplicaSwitchName");

            using (var security = port.RetryGetFirstOrDefaultRelated(VirtualClassName.EthernetSwitchPortSecuritySettingData))
            {
                if (security != null)
                {
                    SpoofingEnabled = security.TryGetPropertyValue<bool>("AllowMacSpoofing");
                    DhcpGuardEnabled = security.TryGetPropertyValue<bool>("EnableDhcpGuard");
                    RouterGuardEnabled = security.TryGetPropertyValue<bool>("EnableRouterGuard");
                    Monitoring = (MonitorMode)security.TryGetPropertyValue<byte>("MonitorMode");
                    NicTeamingEnabled = security.TryGetPropertyValue<bool>("AllowTeaming");
                }
            }

            using (var offload = port.RetryGetFirstOrDefaultRelated(VirtualClassName.EthernetSwitchPortOffloadSettingData))
            {
                if (offload != null)
                {
                    VmqEnabled = offload.TryGetPropertyValue<uint>("VMQOffloadWeight") > 0;
                    IovOffloadingEnabled = offload.TryGetPropertyValue<uint>("IOVOffloadWeight") > 0;
                    OffloadLimit = offload.TryGetPropertyValue<uint>("IPSecOffloadLimit");
                }
            }

            using (var bandwidth = port.RetryGetFirstOrDefaultRelated(VirtualClassName.EthernetSwitchPortBandwidthSettingData))
            {
                if (bandwidth != null)
                {
                    BandwidthMin = bandwidth.TryGetPropertyValue<ulong>("Reservation");
                    BandwidthMax = bandwidth.TryGetPropertyValue<ulong>("Limit");
                }
            }
        }

        private static bool IsLegacyAdapter(ManagementObject adapter)
        {
            return string.Equals(adapter.Path.ClassName, VirtualClassName.EmulatedEthernetPortSettingData, StringComparison.OrdinalIgnoreCase) ||
                   (adapter.TryGetPropertyValue<string>("ResourceSubType") ?? string.Empty).EndsWith(BaseResourceSubType.EthernetEmulated, StringComparison.OrdinalIgnoreCase);
        }

        public object Clone()
        {
            var clone = (NetworkAdapterSetting)MemberwiseClone();
            clone.FailoverSettings = (FailoverTcpIpSettings)FailoverSettings?.Clone();
            return clone;
        }

        public override bool Equals(object obj)
        {
            return obj is NetworkAdapterSetting other &&
                   IsLegacy == other.IsLegacy && IsStatic == other.IsStatic &&
                   string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase) &&
                   ClusterMonitored == other.ClusterMonitored && VlanId == other.VlanId &&
                   SpoofingEnabled == other.SpoofingEnabled && DhcpGuardEnabled == other.DhcpGuardEnabled &&
                   RouterGuardEnabled == other.RouterGuardEnabled && NicTeamingEnabled == other.NicTeamingEnabled &&
                   Monitoring == other.Monitoring && VmqEnabled == other.VmqEnabled &&
                   IovOffloadingEnabled == other.IovOffloadingEnabled && OffloadLimit == other.OffloadLimit &&
                   BandwidthMin == other.BandwidthMin && BandwidthMax == other.BandwidthMax &&
                   string.Equals(TestReplicaSwitchName, other.TestReplicaSwitchName) &&
                   Equals(FailoverSettings, other.FailoverSettings);
        }

        public override int GetHashCode()
        {
            return (Address?.ToUpperInvariant().GetHashCode() ?? 0) ^ VlanId.GetHashCode() ^ IsStatic.GetHashCode() ^ IsLegacy.GetHashCode();
        }
    }
}
