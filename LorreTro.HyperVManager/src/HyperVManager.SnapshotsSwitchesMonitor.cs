/*
 * Runs Hyper-V snapshot operations, changes to virtual switches and VM power states, and starts
 * host monitoring. The four snapshot methods each look up the VM with FindVmByUuid, get a
 * management service from that VM object, and hand the service the VM's WMI path or the VM itself.
 * The switch methods load the host from the repository and build a VirtualSwitchManagementService
 * from the host's scope and credential. StartMonitor passes a set of delegates to another
 * StartMonitor overload, then saves the redundant storage info read from the host's monitor
 * config.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Management;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering;
using LorreTro.FailoverClustering;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Config;
using LorreTro.Manager.Interfaces.DTO;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Interfaces.Optimizer.Config;
using LorreTro.Manager.Interfaces.Optimizer.DTO;
using LorreTro.Manager.Interfaces.Optimizer.History;
using LorreTro.Manager.Interfaces.Optimizer.WMI_Client;
using LorreTro.Manager.Tools;
using LorreTro.SysPrepUtils;
using LorreTro.Utils;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Capability;
using LorreTro.Virtualization.Configuration;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replica;
using LorreTro.Virtualization.Storage;
using LorreTro.Virtualization.Storage.VHD;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    public partial class HyperVManager : IHyperVManager
    {
        #region virtual machine snapshot
        /// <summary>
        /// Creates virtual machine snapshot
        /// </summary>
        /// <param name="vmUuid">Uuid of virtual machine</param>
        /// <param name="name">name of snapshot</param>
        /// <param name="comment">comment</param>
        public async Task<Guid> CreateVmSnapshotAsync(Guid vmUuid, string name, string comment)
        {
            // The management service comes from the VM object, and the returned Guid is whatever
            // the service's snapshot call produces.
            ManagementObject vm = FindVmByUuid(vmUuid);

            VirtualSystemManagementService vsms =
                VirtualSystemManagementServiceHelpers.GetVirtualSystemManagementService(vm);

            return await vsms.CreateVirtualSystemSnapshotAsync(vm.Path.Path).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the service's bool result for applying the snapshot identified by snapshotId to
        /// the VM's WMI path.
        /// </summary>
        public async Task<bool> ApplyVmSnapshotAsync(Guid vmUuid, Guid snapshotId)
        {
            ManagementObject vm = FindVmByUuid(vmUuid);

            VirtualSystemManagementService vsms =
                VirtualSystemManagementServiceHelpers.GetVirtualSystemManagementService(vm);

            return await
                vsms.ApplyVirtualSystemSnapshotAsync(vm.Path.Path, snapshotId).ConfigureAwait(false);
        }

        /// <summary>
        /// Removes virtual machine snapshot
        /// </summary>
        /// <param name="vmUuid">Uuid of virtual machine</param>
        /// <param name="snapshotId">Id of snapshot</param>
        /// <returns>true</returns>
        public async Task<bool> RemoveVmSnapshotAsync(Guid vmUuid, Guid snapshotId)
        {
            ManagementObject vm = FindVmByUuid(vmUuid);
            VirtualSystemManagementService vsms =
                VirtualSystemManagementServiceHelpers.GetVirtualSystemManagementService(vm);

            // The service's result is discarded, so this method returns true whenever the call
            // completes without throwing.
            await vsms.RemoveVirtualSystemSnapshotAsync(vm.Path.Path, snapshotId, false).ConfigureAwait(false);
            return true;
        }

        /// <summary>
        /// Updates virtual machine from snapshot
        /// </summary>
        public async Task<InvokeResult> UpdateVmSnapshotAsync(Guid vmUuid, Guid snapshotUuid)
        {
            ManagementObject vm = FindVmByUuid(vmUuid);
            VirtualSystemManagementService vsms =
                VirtualSystemManagementServiceHelpers.GetVirtualSystemManagementService(vm);

            // The snapshot is found in the VM's own scope by InstanceId, with the Guid formatted
            // in "B" form (braces and hyphens) and upper-cased, so any lowercase hex digits become
            // capitals before the key match.
            ManagementObject moSnapshot =
                WmiUtils.GetWmiObject(vm.Scope, "Msvm_VirtualSystemSnapshot").WithKey("InstanceId", snapshotUuid.ToString("B").ToUpperInvariant());

            // Passes the VM and the snapshot object to ModifyVirtualSystemAsync and returns its
            // InvokeResult unchanged.
            return await vsms.ModifyVirtualSystemAsync(vm, moSnapshot).ConfigureAwait(false);
        }

        #endregion

        #region switch operations

        public async Task<bool> RemoveSwitchAsync(Guid hostUuid, SwitchInfo switchInfo, CancellationToken ct)
        {
            Host host = repository.GetHost(hostUuid);
            VirtualSwitchManagementService vsms = new VirtualSwitchManagementService(host.GetScope(true), host.GetCredential());

            // new Guid parses SwitchId.Id and throws FormatException if the string is not a valid
            // GUID, before any removal is attempted.
            using (ManagementObject sw = vsms.GetNetworkSwitch(VirtualSwitchManagementService.SwitchType.Private, new Guid(switchInfo.SwitchId.Id)))
            {
                // On Windows Server 2016 and later, removal goes through a PowerShell connector
                // using the raw switch id string; older hosts fall through to the WMI delete
                // below.
                if (host.IsAtLeastWin2016)
                {
                    Credential credential = host.GetCredential();
                    // The connector is dynamic, so RemoveVmSwitchAsync is bound at run time; the
                    // cast lets the using block dispose it.
                    dynamic connector = host.CreatePowerShellConnector(true);
                    using ((IDisposable)connector)
                    {
                        await connector.RemoveVmSwitchAsync(credential, switchInfo.SwitchId.Id, ct).ConfigureAwait(false);
                        return true;
                    }
                }

                // Deletes the switch through WMI, passing the switch object and the type given by
                // the caller.
                await vsms.DeleteEthernetSwitchAsync(sw, switchInfo.Type).ConfigureAwait(false);
                return true;
            }
        }

        public async Task<bool> ConfigSwitchAsync(Guid hostUuid, Guid swUuid, SwitchInfo switchInfo)
        {
            Host host = repository.GetHost(hostUuid);
            // isV2 decides which field holds the current notes: Settings.Notes on 2016+ hosts,
            // Description otherwise.
            bool isV2 = Extensions.IsAtLeastWin2016(host.GetScope(false));
            VirtualSwitchManagementService vsms = new VirtualSwitchManagementService(host.GetScope(true), host.GetCredential());

            using (ManagementObject sw = vsms.GetNetworkSwitch(VirtualSwitchManagementService.SwitchType.Private, swUuid))
            {
                string switchName = switchInfo.Name;
                string notes = switchInfo.Notes;
                var curSwitchInfo = vsms.GetSwitchInfo(sw);

                ManagementObject renamedSwitch;
                // A rename call is made when either the name or the notes differ, and it sends
                // both values. For example, the same name with notes "a" changed to "b" still
                // calls RenameSwitchAsync with the unchanged name and "b".
                if (GetSwitchName(curSwitchInfo.SwitchId) != GetSwitchName(switchInfo.SwitchId) ||
                    (isV2 ? curSwitchInfo.Settings.Notes : curSwitchInfo.Description) != notes)
                {
                    renamedSwitch = await vsms.RenameSwitchAsync(sw, switchName, notes).ConfigureAwait(false);
                }
                else
                {
                    // When nothing was renamed, a clone stands in, so the using block below can
                    // always dispose renamedSwitch separately from sw.
                    renamedSwitch = (ManagementObject)sw.Clone();
                }
                using (renamedSwitch)
                {
                    //if switch connection is changed
                    if (curSwitchInfo.Type != switchInfo.Type)
                    {
                        // Connection changes are applied to the original sw object and receive the
                        // current type as the starting point; a type value not listed here changes
                        // nothing.
                        switch (switchInfo.Type)
                        {
                            case SwitchConnectionType.External:
                                // External and ExternalSwitchReserved both look up the adapter
                                // named by ExternalAdapter and call MakeExternalAsync; they differ
                                // only in the bool argument, true here and false below.
                                using (ManagementObject adapter = vsms.GetExternalEthernetAdapter(switchInfo.ExternalAdapter))
                                {
                                    await vsms.MakeExternalAsync(sw, adapter, true, curSwitchInfo.Type)
                                        .ConfigureAwait(false);
                                }
                                break;
                            case SwitchConnectionType.ExternalSwitchReserved:
                                using (ManagementObject adapterWithExternalSwitchReserved =
                                    vsms.GetExternalEthernetAdapter(switchInfo.ExternalAdapter))
                                {
                                    await vsms.MakeExternalAsync(sw, adapterWithExternalSwitchReserved, false, curSwitchInfo.Type)
                                        .ConfigureAwait(false);
                                }
                                break;
                            case SwitchConnectionType.Internal:
                                await vsms.MakeInternalAsync(sw, curSwitchInfo.Type).ConfigureAwait(false);
                                break;
                            case SwitchConnectionType.Private:
                                await vsms.MakePrivateAsync(sw, curSwitchInfo.Type).ConfigureAwait(false);
                                break;
                        }
                    }

                    //if vlan is changed
                    if ((switchInfo.Type == SwitchConnectionType.External || switchInfo.Type == SwitchConnectionType.Internal) &&
                       curSwitchInfo.VlanId != switchInfo.VlanId)
                    {
                        // The VLAN is applied only when the target type is External or Internal
                        // and the id differs, and it is set on renamedSwitch. The cast requires
                        // the id to fit in 0–65535.
                        await vsms.SetSwitchVlanAsync(renamedSwitch, (ushort)switchInfo.VlanId).ConfigureAwait(false);
                    }

                    // Returns true once every step has finished; failures surface as exceptions
                    // rather than false.
                    return true;
                }
            }
        }
        #endregion

        #region virtual machine changes

        /// <summary>
        /// The VM object is disposed when this method ends, so callers hand over ownership and must
        /// not use it afterwards.
        /// </summary>
        internal async Task<bool> ChangeVmStateAsync(ManagementObject vm, EnabledState state)
        {
            using (vm)
            {
                // For objects in the virtualization v2 namespace, three requested states are
                // mapped to their v2 equivalents: Paused to PausedV2, Saved to Offline and Reboot
                // to Reset. For example, Saved on a v2 VM sends Offline. Any other state is passed
                // unchanged.
                if (vm.IsVirtualizationV2NamespaceObject())
                {
                    switch (state)
                    {
                        case EnabledState.Paused:
                            state = EnabledState.PausedV2;
                            break;
                        case EnabledState.Saved:
                            state = EnabledState.Offline;
                            break;
                        case EnabledState.Reboot:
                            state = EnabledState.Reset;
                            break;
                    }
                }

                return await VirtualSystemManagementService.RequestStateChangeAsync(vm, state).ConfigureAwait(false);
            }
        }
        #endregion

        #region performance

        /// <summary>
        /// Start host monitoring thread
        /// </summary>
        public void StartMonitor(HostAgent hostAgent, StateObjectInfo stateObjectInfo, Action<MonitorData> action)
        {
            // HostId is parsed into a Guid, which throws if it is not in GUID format.
            Guid hostId = new Guid(hostAgent.HostId);
            // Builds four values in a fixed order: GPU active, dedicated and shared usage from the
            // VM data, then total guest memory in MB from the host data.
            Func<MonitorData, VmMonitorData, double[]> getPerfData = (md, mvd) =>
                new[]
                {
                    (double) mvd.PerfGpuActiveUsage,
                    (double) mvd.PerfGpuDedicatedUsage,
                    (double) mvd.PerfGpuSharedUsage,
                    (double) md.Memory.MemoryTotalGuestMb,
                };

            // Returns the share of disks at the given path, but with inverted edge cases. With 4
            // disks and 1 match the result is 25; with no match it is 100; when all 4 match it is
            // 0.
            Func<IList<DiskInfo>, String, Double> getAllocatedDiskPercent = (diskList, path) =>
            {
                var count = diskList.Count(i => i.FilePath == path);
                if (count == 0) return 100;
                if (count == diskList.Count) return 0;
                return 100.0 * count / diskList.Count;
            };

            // The host is loaded once, and the name delegate below captures it, so every call
            // returns host.Name from this same object.
            var host = repository.GetHost(hostId);

            // The disk, volume and network readers each get null as their last argument, and the
            // delegate that receives mi does nothing.
            StartMonitor(
                action,
                mdsrc => host.Name,
                (container, md, mvd) => ReadHyperVSpecificSettings(container, md, mvd),
                getPerfData,
                md => GetDiskPerformance(md,null),
                (mi) => { },
                md => md.Volumes,
                (container, volumes) => ReadVolumesInterests(container, volumes, null),
                md => md.Network,
                (container, md, mvd) => ReadNetworkInterests(container, md.Network, null)
            );

            // Runs only after the monitor overload returns, so an exception there means no
            // redundant storage info is saved; the config is disposed after saving.
            using (HostMonitorConfig config = host.GetHostMonitorConfig(stateObjectInfo))
            {
                RedundantStorageInfo redundantStorageInfo = config.GetRedundantStorageInfo();

                repository.SaveRedundantStorageInfo(redundantStorageInfo);
            }
                       
        }

        #endregion
    }
}
