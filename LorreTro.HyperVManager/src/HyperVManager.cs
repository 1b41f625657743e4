/*
 * Applies a batch of edited resource descriptions to a Hyper-V virtual machine through WMI
 * management services, inside a tracked task. The method first sorts the resource list into
 * deletions, modified network adapters, drives, Fibre Channel adapters and SCSI controllers, then
 * saves the processor, memory, boot and management settings. It removes every obsolete resource in
 * one call, then reconnects or adds network adapters, applies replication settings, creates or
 * modifies Fibre Channel adapters, adds SCSI controllers, re-creates moved drives and finally
 * attaches or updates their media. Removals come before additions, so a drive moved to a new
 * address or controller is removed before it is re-added. New controllers are added before drives,
 * since each drive reads its Parent path at that point. When the task finishes, a
 * configuration-changed notification is sent for the VM.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using static System.String;

namespace LorreTro.HyperVManager
{
    public partial class HyperVManager : IHyperVManager, ITaskList, IDisposable
    {
        /// <summary>
        /// vmResources must hold exactly one ProcessorSettings, MemorySettings, BootSettings and
        /// ManagementSettings entry, because Single throws on zero or several, and at most one
        /// ReplicationSettings entry. Entries are classified by their Deleted and Modified flags
        /// and their InitialSettings snapshot. New WMI paths are written back onto the entries
        /// through SetWmiPath.
        /// </summary>
        private async Task ModifyVmResourcesAsync(ManagementObject settings, Host host,
           List<VmResources> vmResources, ManagementObject vm, ReplicationSettingsMode replicationMode, Guid vmId)
        {
            // The namespace version decides which object is the settings target for adds and
            // modifies and which address property a drive uses.
            var isV2 = settings.IsVirtualizationV2NamespaceObject();
            var vmName = vm.TryGetPropertyValue<string>("ElementName", false);
            // ProcessTask runs the work as a task for this VM and host, with one TaskDetail for
            // each deleted or modified resource. Each detail reads "was deleted", "was added" (no
            // InitialSettings) or "settings were modified".
            await ProcessTask(async () =>
            {
                var modifiedFcAdapters =
                   vmResources.Where(p => p.Resource == ResourceType.FcAdapter && !p.Deleted && p.Modified)
                       .ToArray();
                // Unlike the other queries, this one filters only on Modified and is enumerated
                // lazily, when controllers are added further down.
                var newScsiControllers =
                   vmResources.Where(p => p.Resource == ResourceType.ScsiController && p.Modified);

                // Materialized because it is read several times: for the removal list, for adapter
                // disconnection and indirectly by the task details.
                var resourcesToDelete = vmResources.Where(p => p.Deleted).ToArray();

                var modifiedAdapters =
                  vmResources.Where(
                     p => !p.Deleted && p.Modified &&
                          (p.Resource == ResourceType.ExternalAdapter || p.Resource == ResourceType.InternalAdapter));

                // Disks, DVD drives and floppies that changed and were not deleted. The later
                // steps each pick a subset of these.
                var modifiedDrives = vmResources.Where(p =>
                                                     !p.Deleted && p.Modified &&
                                                     (p.Resource == ResourceType.VirtualDisk ||
                                                      p.Resource == ResourceType.DvdDrive ||
                                                      p.Resource == ResourceType.VirtualFloppy))
                                                  .ToArray();

                using (var vsms = new VirtualSystemManagementService(settings.Scope))
                {
                    // The four settings entries are applied only when their Modified flag is set,
                    // and in this order.
                    var processorSettings =
                       vmResources.Single(p => p.Resource == ResourceType.ProcessorSettings);
                    var memorySettings = vmResources.Single(p => p.Resource == ResourceType.MemorySettings);
                    var bootSettings = vmResources.Single(p => p.Resource == ResourceType.BootSettings);
                    var managementSettings = vmResources.Single(p => p.Resource == ResourceType.ManagementSettings);

                    if (processorSettings.Modified)
                    {
                        await ((ProcessorSettings)processorSettings.AdditionalInfo).SaveSettingsAsync(vsms, vm.ToString(), settings).ConfigureAwait(false);
                    }

                    if (memorySettings.Modified)
                    {

                        await ((MemorySettings)memorySettings.AdditionalInfo).SaveSettingsAsync(vsms, vm.ToString(), settings).ConfigureAwait(false);
                    }

                    if (bootSettings.Modified)
                    {
                        await vsms.ModifyBootOrderAsync(vm, settings, (VmBootOrder)bootSettings.AdditionalInfo).ConfigureAwait(false);
                    }

                    if (managementSettings.Modified)
                    {
                        var managementOptions = (VmManagementOptions)managementSettings.AdditionalInfo;

                        await ModifyIntegrationServicesAsync(vm, vsms, settings, managementOptions.IntegrationServices).ConfigureAwait(false);

                        // On the V2 namespace the options are saved against the settings object.
                        // Otherwise a global settings object is loaded from VmGlobalSettingsPath
                        // and disposed once it has been used.
                        if (settings.IsVirtualizationV2NamespaceObject())
                        {
                            await managementOptions.ModifyVmManagementOptionsAsync(vm, settings, vsms).ConfigureAwait(false);
                        }
                        else
                        {
                            using (var globalSettingData = WmiHelper.CreateManagementObject(
                                                     vsms.Scope,
                                                     managementOptions.VmGlobalSettingsPath))
                            {
                                await managementOptions.ModifyVmManagementOptionsAsync(vm, globalSettingData, vsms).ConfigureAwait(false);
                            }
                        }
                    }

                    // Adds and modifies below target this path: the settings object on V2, the VM
                    // itself otherwise.
                    var vmSettingsPath = isV2 ? settings.Path.Path : vm.Path.Path;
                    // Collects every WMI path to remove so they go out in a single
                    // RemoveVirtualSystemResourcesAsync call. Fibre Channel adapters come first,
                    // then the media of deleted disks and DVD drives, then the drives themselves,
                    // then SCSI controllers, so media precede their drives and drives precede
                    // their controllers.
                    var removeResourceList = new List<string>();
                    removeResourceList.AddRange(resourcesToDelete.Where(p => p.Resource == ResourceType.FcAdapter).Select(p => p.FullPath));
                    // A deleted disk or DVD drive that had media connected also has that media
                    // object, at AdditionalWmiPath, removed.
                    removeResourceList.AddRange(resourcesToDelete.Where(p => (p.Resource == ResourceType.VirtualDisk || p.Resource == ResourceType.DvdDrive) && p.InitialSettings.Connection != null).Select(p => p.AdditionalWmiPath));
                    removeResourceList.AddRange(resourcesToDelete.Where(p => p.Resource == ResourceType.VirtualDisk || p.Resource == ResourceType.DvdDrive).Select(p => p.FullPath));
                    removeResourceList.AddRange(resourcesToDelete.Where(p => p.Resource == ResourceType.ScsiController).Select(p => p.FullPath));
                    // True when a virtual disk switches between a physical DiskDrive passthrough
                    // and ordinary media, in either direction. For example,
                    // InitialSettings.AdditionalInfo as IOPSSettings and AdditionalInfo as
                    // DiskDrive gives true. Such a disk has to be re-created from a different
                    // default template.
                    Func<VmResources, bool> isPhysVirtTransition = resource =>
                       resource.Resource == ResourceType.VirtualDisk &&
                       resource.InitialSettings != null &&
                       (resource.AdditionalInfo is DiskDrive && !(resource.InitialSettings.AdditionalInfo is DiskDrive) ||
                        resource.InitialSettings.AdditionalInfo is DiskDrive &&
                        !(resource.AdditionalInfo is DiskDrive));
                    // Media to detach from modified drives. A floppy goes when its connection was
                    // cleared. Another drive goes when it already exists and had media, and either
                    // more than its additional info changed or it switches disk type. Replacement
                    // media are attached in the media loop further down.
                    removeResourceList.AddRange(modifiedDrives.Where(p =>
                       p.Resource == ResourceType.VirtualFloppy &&
                           !IsNullOrEmpty(p.InitialSettings.Connection) && IsNullOrEmpty(p.Connection)
                        ||
                       p.Resource != ResourceType.VirtualFloppy &&
                        p.FullPath != null &&
                       (!p.OnlyAdditionalInfoModified || isPhysVirtTransition(p)) &&
                        p.InitialSettings.Connection != null)
                    .Select(p => p.AdditionalWmiPath));
                    // The drive object itself is removed when it moves to another address or
                    // controller, or switches disk type. The loop that re-creates drives adds it
                    // back.
                    removeResourceList.AddRange(modifiedDrives.Where(p =>
                       p.Resource != ResourceType.VirtualFloppy &&
                       p.FullPath != null &&
                        (p.Address != p.InitialSettings.Address ||
                        p.Parent != p.InitialSettings.Parent || isPhysVirtTransition(p)))
                       .Select(p => p.FullPath));

                    // The replication service exists only when replication is implemented for this
                    // VM. Otherwise null is passed to the adapter calls and the replication
                    // settings step is skipped.
                    using (var switchManagement = new VirtualSwitchManagementService(vsms.Scope))
                    using (var replication = replicationMode == ReplicationSettingsMode.NotImplemented
                                                 ? null
                                                 : new ReplicationService(settings.Scope))
                    {
                        // Read once, and passed to every disconnect, connect and modify call
                        // below.
                        var vmIsDisabled = (EnabledState)vm["EnabledState"] == EnabledState.Disabled;
                        // Deleted adapters are first disconnected from their switch, and only then
                        // queued for removal.
                        foreach (var adapterToRemove in resourcesToDelete.Where(
                           p => p.Resource == ResourceType.ExternalAdapter || p.Resource == ResourceType.InternalAdapter))
                        {
                            await vsms.DisconnectAdapterAsync(switchManagement, vm.ToString(), adapterToRemove.FullPath,
                                                      vmIsDisabled).ConfigureAwait(false);
                            removeResourceList.Add(adapterToRemove.FullPath);
                        }

                        // Every queued removal is done here, before anything is added or
                        // reconnected.
                        await vsms.RemoveVirtualSystemResourcesAsync(vm.Path.Path, removeResourceList.ToArray()).ConfigureAwait(false);

                        foreach (var adapter in modifiedAdapters)
                        {
                            // An empty FullPath marks a new adapter. It is created, connected to
                            // adapter.Connection, and its returned path is stored on the entry.
                            if (IsNullOrEmpty(adapter.FullPath))
                            {
                                adapter.SetWmiPath(await
                                               vsms.AddAdapterAsync(switchManagement, vm.ToString(), settings.ToString(),
                                                                (NetworkAdapterSetting)
                                                                adapter.AdditionalInfo, adapter.Connection, replication).ConfigureAwait(false));
                            }
                            else
                            {
                                // A blank or changed connection triggers a disconnect, even one
                                // that was already blank; the comparison is ordinal and
                                // case-sensitive. For example, "A" to "B" disconnects and connects
                                // to "B", and "A" to "" only disconnects.
                                if (IsNullOrWhiteSpace(adapter.Connection) ||
                                    !adapter.Connection.Equals(adapter.InitialSettings.Connection))
                                {
                                    await vsms.DisconnectAdapterAsync(switchManagement, vm.ToString(), adapter.FullPath,
                                                              vmIsDisabled).ConfigureAwait(false);
                                    if (!IsNullOrWhiteSpace(adapter.Connection))
                                    {
                                        // The new switch port is named after the VM's ElementName
                                        // with " Switch Port" appended.
                                        await vsms.ConnectAdapterToSwitchAsync(switchManagement, vmSettingsPath, adapter.FullPath,
                                                                       adapter.Connection,
                                                                       (string)vm["ElementName"] + " Switch Port", vmIsDisabled, true).ConfigureAwait(false);
                                    }
                                }
                                // Adapter settings are rewritten only when the
                                // NetworkAdapterSetting differs from the snapshot by Equals. The
                                // flag passed is true when the VM is not disabled.
                                if (!adapter.AdditionalInfo.Equals(adapter.InitialSettings.AdditionalInfo))
                                {
                                    await vsms.ModifyAdapterSettingsAsync(vm.ToString(), adapter.FullPath,
                                                                  (NetworkAdapterSetting)adapter.AdditionalInfo,
                                                                  !vmIsDisabled, replication).ConfigureAwait(false);
                                }
                            }
                        }
                        // A missing replication entry is allowed, but more than one throws.
                        var replicaSettings =
                          vmResources.SingleOrDefault(p => p.Resource == ResourceType.ReplicationSettings);

                        if (replicaSettings != null && replication != null &&
                            replicaSettings.Modified)
                        {
                            await replication.ModifyReplicationSettingsAsync(vm.Path.Path,
                                                            (ReplicationSettingData)
                                                            replicaSettings.AdditionalInfo).ConfigureAwait(false);
                        }
                    }

                    // Fibre Channel adapters run after the shared removal. An entry without
                    // InitialSettings is created and its new path stored. Otherwise the adapter is
                    // modified, and the flag is true when its SanName changed.
                    foreach (var fcAdapterResource in modifiedFcAdapters)
                    {
                        var fcAdapter = (VirtualFcAdapter)fcAdapterResource.AdditionalInfo;
                        if (fcAdapterResource.InitialSettings == null)
                        {
                            fcAdapterResource.SetWmiPath(await fcAdapter.CreateAdapterAsync(vsms, settings.ToString()).ConfigureAwait(false));
                        }
                        else
                        {
                            await fcAdapter.ModifyAdapterAsync(vsms,
                                                   !((VirtualFcAdapter)fcAdapterResource.InitialSettings.AdditionalInfo)
                                                        .SanName
                                                        .Equals(fcAdapter.SanName)).ConfigureAwait(false);
                        }
                    }

                    // Each new controller is built from the default SCSI template and added. The
                    // first returned path becomes the entry's WMI path.
                    foreach (var newScsi in newScsiControllers)
                    {
                        string newScsiSettings;
                        using (var defaultScsi = vsms.GetDefaultScsiController())
                        {
                            newScsiSettings =
                                (await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, defaultScsi.GetText(TextFormat.CimDtd20)).ConfigureAwait(false)).First();
                        }

                        newScsi.SetWmiPath(newScsiSettings);
                    }

                    // Drives that need a drive object: new ones (FullPath null), disk-type
                    // switches, and those moved to another address or controller. Moved and
                    // switched drives were removed above.
                    foreach (var drive in
                       modifiedDrives.Where(p =>
                       p.FullPath == null || isPhysVirtTransition(p) ||
                        p.Address != p.InitialSettings.Address ||
                        p.Parent != p.InitialSettings.Parent))
                    {
                        // Virtual disks use the synthetic disk template, in passthrough form when
                        // AdditionalInfo is a DiskDrive. DVD drives use the DVD drive template.
                        using (
                           var defaultDrive = drive.Resource == ResourceType.VirtualDisk
                                                  ? vsms.GetDefaultSyntheticDisk(drive.AdditionalInfo is DiskDrive)
                                                  : vsms.GetDefaultDvdDrive(true))
                        {
                            defaultDrive["Parent"] = drive.Parent.FullPath;
                            // The address property name differs between namespace versions, so it
                            // is looked up from isV2.
                            defaultDrive[VirtCommonHelper.GetAddressProperty(isV2)] = drive.Address;
                            var diskDrive = drive.AdditionalInfo as DiskDrive;
                            // A passthrough disk is bound to its physical disk through
                            // HostResource instead of through media.
                            if (diskDrive!=null)
                            
                                defaultDrive["HostResource"] = new[]{diskDrive.WmiPath};
                            var newDriveSettings =
                                (await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, defaultDrive.GetText(
                                    TextFormat.CimDtd20)).ConfigureAwait(false)).First();

                            drive.SetWmiPath(newDriveSettings);
                        }
                    }
                    // Attaches or updates media for every modified drive with a non-null
                    // connection, except passthrough disks, whose HostResource was handled above.
                    foreach (var drive in modifiedDrives.Where(p => p.Connection!=null && !(p.AdditionalInfo is DiskDrive)))
                    {
                        if (drive.Resource == ResourceType.VirtualFloppy)
                        {
                            // Skip a floppy whose media was just detached; this compares the
                            // floppy's AdditionalWmiPath against the list, which holds
                            // AdditionalWmiPath values for floppies.
                            if (removeResourceList.Contains(drive.AdditionalWmiPath))
                            {
                                continue;
                            }
                            // A floppy with no media object gets a new one from the default floppy
                            // template under the drive. An existing media object is loaded and
                            // modified in place.
                            if (IsNullOrEmpty(drive.AdditionalWmiPath))
                            {
                                using (var createdConnection = vsms.GetDefaultVfd())
                                {
                                    createdConnection["Parent"] = drive.FullPath;
                                    if (!IsNullOrEmpty(drive.Connection))
                                        createdConnection.SetConnection(drive.Connection);
                                    await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, createdConnection.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                                }
                            }
                            else
                            {
                                using (var connection = WmiHelper.CreateManagementObject(vsms.Scope, drive.AdditionalWmiPath))
                                {
                                    if (!IsNullOrEmpty(drive.Connection))
                                        connection.SetConnection(drive.Connection);
                                    await vsms.ModifyVirtualSystemResourcesAsync(vmSettingsPath,
                                                                     connection.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                                }
                            }
                        }
                        else if (drive.Resource == ResourceType.VirtualDisk && drive.OnlyAdditionalInfoModified)
                        {
                            // A virtual disk whose only change is its additional info keeps its
                            // media object, which is loaded and rewritten with the new IOPS
                            // values. Info that is not IOPSSettings leaves the drive unchanged.
                            using (var connection = WmiHelper.CreateManagementObject(vsms.Scope, drive.AdditionalWmiPath))
                            {
                                var additionalInfo = drive.AdditionalInfo as IOPSSettings;
                                if (additionalInfo == null)
                                {
                                    continue;
                                }
                                additionalInfo.SetIOPS(connection);
                                await vsms.ModifyVirtualSystemResourcesAsync(vmSettingsPath,connection.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // Any other drive gets a new media object from the default VHD or DVD
                            // template, parented to the drive and pointed at the connection. IOPS
                            // values are copied only when they are not empty.
                            using (var createdConnection = drive.Resource == ResourceType.VirtualDisk ? vsms.GetDefaultVhd() : vsms.GetDefaultDvd())
                            {
                                createdConnection["Parent"] = drive.FullPath;
                 
                               createdConnection.SetConnection(drive.Connection);
                                if (drive.Resource == ResourceType.VirtualDisk && drive.AdditionalInfo!=null)
                                {
                                    var iops = (IOPSSettings)drive.AdditionalInfo;
                                    if(!iops.IsIOPSEmpty())
                                        iops.SetIOPS(createdConnection);
                                }
                                await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, createdConnection.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                            }
                        }
                    }
                    // A disk that was and still is a passthrough keeps its drive object, and only
                    // its HostResource is rewritten to the newly chosen physical disk. The
                    // null-conditional operator excludes disks with no InitialSettings.
                    foreach (var drive in modifiedDrives.Where(p => p.Resource == ResourceType.VirtualDisk && p.AdditionalInfo is DiskDrive && p.InitialSettings?.AdditionalInfo is DiskDrive))
                    {
                        using (var driveObject = WmiHelper.CreateManagementObject(vsms.Scope, drive.FullPath))
                        {
                            driveObject["HostResource"] = new[] {((DiskDrive)drive.AdditionalInfo).WmiPath};
                             await
                                    vsms.ModifyVirtualSystemResourcesAsync(vmSettingsPath,
                                                                    driveObject.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                        }
                    }
                }
            }, vmId, vmName, host.FqdnName, $"VM '{vmName}' settings were modified",
                 null, vmResources.Where(p => p.Deleted || p.Modified)
                        .Select(
                           p =>
                           new TaskDetail(p.Resource.AsString() + (p.Deleted
                                                                      ? " was deleted"
                                                                      : p.InitialSettings == null
                                                                            ? " was added"
                                                                            : " settings were modified"), p.FullPath)).ToList()).ConfigureAwait(false);

            // Sent only after ProcessTask has been awaited, describing the VM through a fresh
            // ComputerSystem wrapper.
            await _notifier.Notify(new VmStateChangedNotification()
            {
                Type = NotificationType.VmConfigurationChanged,
                ActionDescription = "configuration changed",
                VM = new VMInfo(host, new ComputerSystem(vm))
            }).ConfigureAwait(false);
        }
    }
}
