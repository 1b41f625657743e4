using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Virtual switches, switch extensions, management-OS network connections, MAC range,
    /// external network adapters.
    /// </summary>
    public partial class HyperVManager
    {
        public async Task<IList<NetworkSwitchId>> GetVirtualNetworkSwitchesAsync(Host host)
        {
            var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
            return vswms.GetVirtualSwitches();
        }

        public NetworkExtension[] GetSwitchExtensions(Host host, NetworkSwitchId switchId)
        {
            return host.GetVirtualSwitchManagementServiceAsync().GetResult().GetSwitchExtensions(switchId);
        }

        /// <summary>
        /// Adds a network adapter of the management operating system on the switch
        /// (Add-VMNetworkAdapter -ManagementOS), with the bandwidth given (0: none set).
        /// </summary>
        public Task AddNetworkConnectionAsync(Host host, string connectionName, string switchName, int bandwidthMinimumWeight, int bandwidthMaximum)
        {
            return ProcessTask(async () =>
            {
                var credential = host.GetCredential();
                dynamic connector = host.CreatePowerShellConnector(true);
                using ((IDisposable)connector)
                {
                    await connector.CreateVmManagementNetworkConnection(credential, connectionName, switchName, CancellationToken.None);
                    await connector.SetVmManagementNetworkConnection(credential, connectionName, bandwidthMinimumWeight, bandwidthMaximum, CancellationToken.None);
                }
            }, Guid.Empty, null, host.FqdnName, $"Network connection '{connectionName}' was added to switch '{switchName}'");
        }

        public Task RemoveNetworkConnectionAsync(Host host, string connectionName)
        {
            return ProcessTask(async () =>
            {
                var credential = host.GetCredential();
                dynamic connector = host.CreatePowerShellConnector(true);
                using ((IDisposable)connector)
                {
                    await connector.RemoveVmManagementNetworkConnection(credential, connectionName, CancellationToken.None);
                }
            }, Guid.Empty, null, host.FqdnName, $"Network connection '{connectionName}' was removed");
        }

        public Task<NetworkSwitchId> CreatePrivateSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken))
        {
            return CreateSwitchAsync(host, switchName, "private", vswms => vswms.CreatePrivateSwitchAsync(switchName, name), ct);
        }

        public Task<NetworkSwitchId> CreateInternalSwitchAsync(Host host, string switchName, string name, CancellationToken ct = default(CancellationToken))
        {
            return CreateSwitchAsync(host, switchName, "internal", vswms => vswms.CreateInternalSwitchAsync(switchName, name), ct);
        }

        public Task<NetworkSwitchId> CreateExternalSwitchAsync(Host host, string switchName, string name, ExternalAdapter externalEthernet, VmSwitchBandwidthMode bandwidthMode, bool enableSrIov, CancellationToken ct = default(CancellationToken))
        {
            return CreateSwitchAsync(host, switchName, "external",
                vswms => vswms.CreateExternalSwitchAsync(switchName, name, externalEthernet, bandwidthMode, enableSrIov), ct);
        }

        private Task<NetworkSwitchId> CreateSwitchAsync(Host host, string switchName, string kind,
            Func<VirtualSwitchManagementService, Task<ManagementObject>> create, CancellationToken ct)
        {
            return ProcessTask(async () =>
            {
                ct.ThrowIfCancellationRequested();
                var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
                using (var sw = await create(vswms).ConfigureAwait(false))
                {
                    if (sw == null)
                        throw new InvalidOperationException($"The {kind} switch '{switchName}' was not created on '{host}'");
                    return VirtualSwitchManagementService.GetSwitchId(sw);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual {kind} switch '{switchName}' was created");
        }

        /// <summary>
        /// What the switch is; a <paramref name="type"/> other than None is the type the caller
        /// already knows and stands over the one read.
        /// </summary>
        public SwitchInfo GetSwitchInfo(VirtualSwitchManagementService vswms, NetworkSwitchId switchId, SwitchConnectionType type = SwitchConnectionType.None)
        {
            using (var sw = vswms.GetSwitch(switchId))
            {
                var info = vswms.GetSwitchInfo(sw, switchId);
                if (type != SwitchConnectionType.None)
                    info.Type = type;
                return info;
            }
        }

        /// <summary>
        /// Gives the switch what <paramref name="switchInfo"/> holds: its name (SwitchId) and
        /// notes (Settings.Notes; Description on a V1 host), its connection type with the
        /// external adapter, and the VLAN of its host port.
        /// </summary>
        public Task UpdateSwitchAsync(Host host, SwitchInfo switchInfo)
        {
            return ProcessTask(async () =>
            {
                var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
                using (var sw = vswms.GetSwitch(switchInfo.SwitchId))
                {
                    var current = vswms.GetSwitchInfo(sw);
                    var notes = vswms.IsV2 ? switchInfo.Settings?.Notes : switchInfo.Description;

                    ManagementObject renamedSwitch;
                    if (GetSwitchName(current.SwitchId) != GetSwitchName(switchInfo.SwitchId) ||
                        (vswms.IsV2 ? current.Settings?.Notes : current.Description) != notes)
                    {
                        renamedSwitch = await vswms.RenameSwitchAsync(sw, GetSwitchName(switchInfo.SwitchId), notes).ConfigureAwait(false);
                    }
                    else
                    {
                        // A clone stands in for the renamed switch, so disposing it leaves sw,
                        // which the connection change below still uses.
                        renamedSwitch = (ManagementObject)sw.Clone();
                    }

                    using (renamedSwitch)
                    {
                        if (current.Type != switchInfo.Type)
                        {
                            switch (switchInfo.Type)
                            {
                                case SwitchConnectionType.External:
                                case SwitchConnectionType.ExternalOnly:
                                    using (var adapter = vswms.GetExternalEthernetAdapter(switchInfo.ExternalAdapter))
                                    {
                                        // External keeps a port for the host, ExternalOnly none.
                                        await vswms.MakeExternalAsync(sw, adapter, switchInfo.Type == SwitchConnectionType.External, current.Type)
                                                   .ConfigureAwait(false);
                                    }
                                    break;
                                case SwitchConnectionType.Internal:
                                    await vswms.MakeInternalAsync(sw, current.Type).ConfigureAwait(false);
                                    break;
                                case SwitchConnectionType.Private:
                                    await vswms.MakePrivateAsync(sw, current.Type).ConfigureAwait(false);
                                    break;
                            }
                        }

                        // Only a switch with a host port has a VLAN.
                        if ((switchInfo.Type == SwitchConnectionType.External || switchInfo.Type == SwitchConnectionType.Internal) &&
                            current.VlanId != switchInfo.VlanId)
                        {
                            await vswms.SetSwitchVlanAsync(renamedSwitch, (ushort)switchInfo.VlanId).ConfigureAwait(false);
                        }
                    }
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual switch '{GetSwitchName(switchInfo.SwitchId)}' was modified");
        }

        /// <summary>
        /// From Windows Server 2016 the switch goes through PowerShell (Remove-VMSwitch, which
        /// takes the management-OS adapters on it along), before through WMI.
        /// </summary>
        public Task DeleteSwitchAsync(Host host, SwitchInfo switchInfo, CancellationToken ct = default(CancellationToken))
        {
            return ProcessTask(async () =>
            {
                // The host's version is known once it is connected.
                await host.GetScopeAsync().ConfigureAwait(false);
                if (host.IsAtLeastWin2016)
                {
                    var credential = host.GetCredential();
                    dynamic connector = host.CreatePowerShellConnector(true);
                    using ((IDisposable)connector)
                    {
                        await connector.RemoveVmSwitchAsync(credential, switchInfo.SwitchId.Id, ct);
                    }
                    return;
                }

                var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
                using (var sw = vswms.GetSwitch(switchInfo.SwitchId))
                {
                    await vswms.DeleteEthernetSwitchAsync(sw, switchInfo.Type).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual switch '{GetSwitchName(switchInfo.SwitchId)}' was deleted");
        }

        public async Task<IList<ExternalAdapter>> GetExternalEthernetsAsync(Host host, bool? bound, bool showDisabled = false)
        {
            var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
            return await Task.Run(() => vswms.GetExternalEthernets(bound, showDisabled)).ConfigureAwait(false);
        }

        /// <summary>
        /// The host's range of dynamic MAC addresses: minimum, maximum.
        /// </summary>
        public async Task<Tuple<string, string>> GetDynamicMacAddressRangeAsync(Host host)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            var settings = new VmmsSettings(scope);
            return Tuple.Create(settings.MinimumMacAddress, settings.MaximumMacAddress);
        }

        public Task SetDynamicMacAddressRangeAsync(Host host, string minimumMacAddress, string maximumMacAddress)
        {
            return ProcessTask(async () =>
            {
                var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
                var settings = new VmmsSettings(vsms.Scope)
                {
                    MinimumMacAddress = minimumMacAddress,
                    MaximumMacAddress = maximumMacAddress
                };
                await settings.ModifyVmmsSettingsAsync(vsms).ConfigureAwait(false);
            }, Guid.Empty, null, host.FqdnName, $"Dynamic MAC address range was set to {minimumMacAddress} - {maximumMacAddress}");
        }

        public bool IsNotConnected(NetworkSwitchId switchId)
        {
            return switchId == null || switchId.Equals(NetworkSwitchId.NotConnectedSwitchId);
        }

        public NetworkSwitchId GetNotConnectedSwitchId()
        {
            return NetworkSwitchId.NotConnectedSwitchId;
        }

        public string GetSwitchName(NetworkSwitchId switchId)
        {
            return (switchId ?? NetworkSwitchId.NotConnectedSwitchId).ElementName;
        }

        /// <summary>
        /// Enables or disables the extensions whose State was changed.
        /// </summary>
        public Task ModifyNetworkExtensionsAsync(Host host, NetworkExtension[] extensions)
        {
            return ProcessTask(async () =>
            {
                var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
                await Task.Run(() =>
                {
                    foreach (var extension in extensions)
                        extension.ChangeState(scope);
                }).ConfigureAwait(false);
            }, Guid.Empty, null, host.FqdnName, "Virtual switch extensions were modified", null,
                extensions.Where(e => e.IsModified).Select(e => new TaskDetail(e.Name, e.State.ToString())).ToList());
        }

        /// <summary>
        /// Gives the switch's extensions the order of <paramref name="currentExtensionsOrder"/>.
        /// </summary>
        public Task ReorderNetworkExtensionsAsync(Host host, NetworkSwitchId switchId, NetworkExtension[] currentExtensionsOrder)
        {
            return ProcessTask(async () =>
            {
                var vswms = await host.GetVirtualSwitchManagementServiceAsync().ConfigureAwait(false);
                using (var sw = vswms.GetSwitch(switchId))
                {
                    await vswms.ReorderSwitchExtensionsAsync(sw, currentExtensionsOrder.Select(e => e.ObjectPath).ToArray()).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Extensions of virtual switch '{GetSwitchName(switchId)}' were reordered");
        }
    }
}
