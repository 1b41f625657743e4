using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Virtual switches, switch extensions, management-OS network connections, MAC range,
    /// external network adapters.
    /// </summary>
    public partial class HyperVManager
    {
        public Task<IList<NetworkSwitchId>> GetVirtualNetworkSwitchesAsync(Host host)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public NetworkExtension[] GetSwitchExtensions(Host host, NetworkSwitchId switchId)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task AddNetworkConnectionAsync(Host host, string connectionName, string switchName, int bandwidthMinimumWeight, int bandwidthMaximum)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task RemoveNetworkConnectionAsync(Host host, string connectionName)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task<NetworkSwitchId> CreatePrivateSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task<NetworkSwitchId> CreateInternalSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task<NetworkSwitchId> CreateExternalSwitchAsync(Host host, string switchName, string name, ExternalAdapter externalEthernet, LorreTro.Virtualization.Enums.VmSwitchBandwidthMode bandwidthMode, bool enableSrIov, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: network");
        }

        public SwitchInfo GetSwitchInfo(VirtualSwitchManagementService vswms, NetworkSwitchId switchId, LorreTro.Virtualization.Enums.SwitchConnectionType type = LorreTro.Virtualization.Enums.SwitchConnectionType.None)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task UpdateSwitchAsync(Host host, SwitchInfo switchInfo)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task DeleteSwitchAsync(Host host, SwitchInfo switchInfo, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task<IList<ExternalAdapter>> GetExternalEthernetsAsync(Host host, bool? bound, bool showDisabled = false)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task<Tuple<string, string>> GetDynamicMacAddressRangeAsync(Host host)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task SetDynamicMacAddressRangeAsync(Host host, string minimumMacAddress, string maximumMacAddress)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public bool IsNotConnected(NetworkSwitchId switchId)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public NetworkSwitchId GetNotConnectedSwitchId()
        {
            throw new NotImplementedException("phase 2: network");
        }

        public string GetSwitchName(NetworkSwitchId switchId)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task ModifyNetworkExtensionsAsync(Host host, NetworkExtension[] extensions)
        {
            throw new NotImplementedException("phase 2: network");
        }

        public Task ReorderNetworkExtensionsAsync(Host host, NetworkSwitchId switchId, NetworkExtension[] currentExtensionsOrder)
        {
            throw new NotImplementedException("phase 2: network");
        }
    }
}
