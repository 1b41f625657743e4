using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Create, delete and rename VMs, notes, VM settings (the public ModifyVmResourcesAsync over
    /// the core in HyperVManager.cs), DVD and the integration services disc, VM templates.
    /// May implement the InitializeTemplates hook (HyperVManager.Core.cs).
    /// </summary>
    public partial class HyperVManager
    {
        private const string VmRealizedSettingsType = "Microsoft:Hyper-V:System:Realized";
        private const string IntegrationServicesDiscName = "vmguest.iso";
        /// <summary>
        /// The file the wizard's VM templates (VmTemplateSettings) are kept in, in the program's
        /// data folder beside the inventory.
        /// </summary>
        private const string VmTemplatesFileName = "VmTemplates.dat";

        private readonly object _syncVmTemplates = new object();
        private readonly List<VmTemplateSettings> _vmTemplates = new List<VmTemplateSettings>();

        #region Templates of the new VM wizard

        private static string VmTemplatesFile => Path.Combine(ProductInfo.ProgramDataPath, VmTemplatesFileName);

        /// <summary>
        /// Reads the saved wizard templates; a missing or unreadable file leaves the list empty.
        /// </summary>
        partial void InitializeTemplates()
        {
            try
            {
                using (var fs = new FileStream(VmTemplatesFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var templates = (List<VmTemplateSettings>)new BinaryFormatter().Deserialize(fs);
                    lock (_syncVmTemplates)
                    {
                        _vmTemplates.Clear();
                        _vmTemplates.AddRange(templates);
                    }
                }
            }
            catch (FileNotFoundException)
            {
            }
            catch (DirectoryNotFoundException)
            {
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to load VM templates from '{VmTemplatesFile}'. Reason: {ex.Message}");
            }
        }

        public IEnumerable<VmTemplateSettings> VmTemplates
        {
            get
            {
                lock (_syncVmTemplates)
                    return _vmTemplates.ToArray();
            }
        }

        /// <summary>
        /// Keeps the template (replacing one of the same name) and saves the list.
        /// </summary>
        public void AddTemplateToDb(VmTemplateSettings template)
        {
            lock (_syncVmTemplates)
            {
                _vmTemplates.RemoveAll(t => string.Equals(t.TemplateName, template.TemplateName, StringComparison.OrdinalIgnoreCase));
                _vmTemplates.Add(template);
                using (var fs = new FileStream(VmTemplatesFile, FileMode.Create, FileAccess.Write, FileShare.None))
                    new BinaryFormatter().Serialize(fs, _vmTemplates);
            }
        }

        #endregion

        #region Create, delete, rename, notes

        /// <summary>
        /// Defines the VM, makes the disks it is to have anew, then gives it the processor, memory,
        /// boot order, integration services, disks, DVD drives and network adapters of
        /// <paramref name="newVmSettings"/> through the settings core and its notes; a clustered VM
        /// becomes a role of its host's cluster.
        /// </summary>
        public async Task<Guid> CreateVmAsync(Host host, NewVmSettings newVmSettings, CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
        {
            var vmName = newVmSettings.DisplayName;
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            using (var vm = await ProcessTask(async () =>
                   {
                       using (var vsms = new VirtualSystemManagementService(scope))
                           return await vsms.DefineVirtualSystemAsync(new VirtualSystemSettings(vmName, newVmSettings.VmPath, newVmSettings.Generation)).ConfigureAwait(false);
                   }, Guid.Empty, vmName, host.FqdnName, $"Create VM '{vmName}'").ConfigureAwait(false))
            {
                var vmInfo = new VMInfo(host, new ComputerSystem(vm));
                progress?.Report(10);

                foreach (var disk in newVmSettings.Disks.Where(d => d.IsCreateNewVhd))
                {
                    ct.ThrowIfCancellationRequested();
                    await CreateVirtualDiskAsync(host, disk.DiskInfo, disk.VerifyFileName, null, ct).ConfigureAwait(false);
                }
                progress?.Report(50);

                using (var settings = vm.GetVirtualSystemSettingData(VmRealizedSettingsType))
                {
                    var resources = GetEditVmData(settings, null, null).Resources;
                    AddNewVmResources(resources, newVmSettings);
                    ct.ThrowIfCancellationRequested();
                    await ModifyVmResourcesAsync(settings, host, resources, vm, ReplicationSettingsMode.NotImplemented, vmInfo.VmId).ConfigureAwait(false);

                    if (!string.IsNullOrEmpty(newVmSettings.Notes))
                    {
                        settings.RetryGet();
                        VirtualSystemManagementService.SetNotes(settings, newVmSettings.Notes, settings.IsVirtualizationV2NamespaceObject());
                        using (var vsms = new VirtualSystemManagementService(scope))
                            await vsms.ModifyVirtualSystemAsync(vm, settings).ConfigureAwait(false);
                    }
                }

                if (newVmSettings.IsClustered)
                    await AddVmToClusterAsync(vmInfo.VmId, host).ConfigureAwait(false);
                progress?.Report(100);

                await _notifier.Notify(new VmStateChangedNotification
                {
                    Type = NotificationType.CreateVM,
                    ActionDescription = "created",
                    VM = vmInfo
                }).ConfigureAwait(false);
                return vmInfo.VmId;
            }
        }

        /// <summary>
        /// Deletes the VM from its host (a clustered VM's role first); its disks stay.
        /// </summary>
        public async Task DeleteVmAsync(Host host, Guid id, string vmName, bool isClustered)
        {
            var vmInfo = await ProcessTask(async () =>
            {
                if (isClustered)
                    await _clusterManager.DeleteVmAsync(host.ToString(), host.ClusterId ?? Guid.Empty, id).ConfigureAwait(false);

                var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
                using (var vm = host.GetVmById(scope, id))
                using (var vsms = new VirtualSystemManagementService(scope))
                {
                    var deleted = new VMInfo(host, new ComputerSystem(vm));
                    await vsms.DestroyVirtualSystemAsync(vm.Path.Path).ConfigureAwait(false);
                    return deleted;
                }
            }, id, vmName, host.FqdnName, $"Delete VM '{vmName}'").ConfigureAwait(false);

            await _notifier.Notify(new VmStateChangedNotification
            {
                Type = NotificationType.RemoveVM,
                ActionDescription = "deleted",
                VM = vmInfo
            }).ConfigureAwait(false);
        }

        public Task ChangeNotesAsync(VMInfo vmInfo, string newNotes, string oldNotes)
        {
            return RenameVmAsync(vmInfo, null, newNotes, oldNotes);
        }

        /// <summary>
        /// Gives the VM a new name (none: keeps it) and, when they differ from the old ones, new
        /// notes; a clustered VM's role takes the new name too.
        /// </summary>
        public Task RenameVmAsync(VMInfo vmInfo, string newName, string newNotes, string oldNotes)
        {
            var rename = !string.IsNullOrEmpty(newName) && newName != vmInfo.VmName;
            var changeNotes = (newNotes ?? string.Empty) != (oldNotes ?? string.Empty);
            if (!rename && !changeNotes)
                return Task.CompletedTask;

            return ProcessTask(async () =>
            {
                using (var vm = vmInfo.GetVm())
                using (var settings = vm.GetVirtualSystemSettingData(VmRealizedSettingsType))
                using (var vsms = new VirtualSystemManagementService(vm.Scope))
                {
                    if (rename)
                        settings["ElementName"] = newName;
                    if (changeNotes)
                        VirtualSystemManagementService.SetNotes(settings, newNotes, settings.IsVirtualizationV2NamespaceObject());
                    await vsms.ModifyVirtualSystemAsync(vm, settings).ConfigureAwait(false);
                }

                if (rename && vmInfo.IsClustered)
                    await _clusterManager.RenameVmAsync(vmInfo.VmId, newName, vmInfo.Host).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                rename ? $"Rename VM '{vmInfo.VmName}' to '{newName}'" : $"Change notes of VM '{vmInfo.VmName}'");
        }

        public string GetVmNotes(VMInfo vm)
        {
            using (var settings = vm.GetSettings())
            {
                return VirtualSystemManagementService.GetNotes(settings, settings.IsVirtualizationV2NamespaceObject());
            }
        }

        #endregion

        #region Default paths

        /// <summary>
        /// The host's default folders: Item1 of virtual hard disks, Item2 of VMs.
        /// </summary>
        public Tuple<string, string> GetHyperVDefaultPath(Host host)
        {
            var vmmsSettings = new VmmsSettings(host.GetScope(WmiConnectionType.RootVirtualDefault));
            return Tuple.Create(vmmsSettings.DefaultVirtualHardDiskPath, vmmsSettings.DefaultExternalDataRoot);
        }

        /// <summary>
        /// The folders new VMs and disks go to: on a cluster node the first cluster shared volume
        /// (unless the option says to keep the node's default), else the host's defaults.
        /// </summary>
        public Tuple<string, string> GetOurDefaultPath(Host host)
        {
            if (!host.IsCluster() || IgnoreDefaultPathOnClusterNode)
                return GetHyperVDefaultPath(host);

            var csvPath = _clusterManager.GetDefaultCsvPathAsync(host).GetResult();
            return Tuple.Create(csvPath, csvPath);
        }

        #endregion

        #region DVD and the integration services disc

        private static async Task<string> GetDvdVmPathAsync(Host host, Guid vmId)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            using (var vm = host.GetVmById(scope, vmId))
                return vm.Path.Path;
        }

        /// <summary>
        /// Puts the image (or host drive) of <paramref name="dvdDriveInfo"/>'s Connection into the
        /// VM's DVD drive it names (any drive of the controller type of the VM's generation when
        /// it names none); false when the VM has no such drive.
        /// </summary>
        public async Task<bool> ConnectDvdDiskAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo)
        {
            var vmPath = await GetDvdVmPathAsync(host, id).ConfigureAwait(false);
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            return await vsms.ConnectDvdDiskAsync(vmPath, dvdDriveInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes the disc (the one of Connection, when given) out of the DVD drive named.
        /// </summary>
        public async Task<bool> EjectDvdAsync(Host host, Guid id, DvdDriveInfo dvdDriveInfo)
        {
            var vmPath = await GetDvdVmPathAsync(host, id).ConfigureAwait(false);
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            return await vsms.EjectDvdAsync(vmPath, dvdDriveInfo).ConfigureAwait(false);
        }

        /// <summary>
        /// The host's optical drives, by drive letter (e.g. "E:"), each with the connection a VM's
        /// DVD drive takes to capture it.
        /// </summary>
        public Task<IDictionary<string, string>> GetHostDvdRomDrivesAsync(Host host)
        {
            return Task.Run<IDictionary<string, string>>(async () =>
            {
                var scope = await host.GetScopeAsync().ConfigureAwait(false);
                var drives = new SortedDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                using (var cdRomDrives = scope.GetWmiObjects("Win32_CDROMDrive"))
                {
                    foreach (ManagementObject drive in cdRomDrives)
                    {
                        using (drive)
                        {
                            var letter = drive.TryGetPropertyValue<string>("Drive");
                            if (!string.IsNullOrEmpty(letter))
                                drives[letter] = letter;
                        }
                    }
                }
                return drives;
            });
        }

        public async Task<IList<DvdDriveInfo>> GetVmDvdDrivesAsync(Host host, Guid id)
        {
            var vmPath = await GetDvdVmPathAsync(host, id).ConfigureAwait(false);
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            return vsms.GetVmDvdDrives(vmPath);
        }

        /// <summary>
        /// Puts the host's integration services setup disc (vmguest.iso in its system folder) into
        /// a DVD drive of the VM.
        /// </summary>
        /// <exception cref="InvalidOperationException">The VM has no DVD drive.</exception>
        public async Task InsertIntegrationServicesDiscAsync(Host host, Guid vmId, string vmInformation = null)
        {
            var scope = await host.GetScopeAsync().ConfigureAwait(false);
            var discPath = IntegrationServicesDiscName.PathRootCombine(SystemHelpers.GetSystemDirectory(scope), false);
            if (!await ConnectDvdDiskAsync(host, vmId, new DvdDriveInfo(discPath)).ConfigureAwait(false))
                throw new InvalidOperationException($"{vmInformation ?? $"VM '{vmId}'"} has no DVD drive for the integration services setup disc");
        }

        #endregion

        #region VM settings

        public EditVmData GetEditVmData(VMInfo vmInfo)
        {
            using (var settings = vmInfo.GetSettings())
            {
                var replicationInfo = GetVmReplicationInfoAsync(vmInfo).GetResult();
                return GetEditVmData(settings, replicationInfo, vmInfo.Summary);
            }
        }

        public EditVmData GetEditVmData(ManagementObject vmSettings)
        {
            return GetEditVmData(vmSettings, null, null);
        }

        /// <summary>
        /// The VM's settings as the settings core takes them: boot order, memory, processor, the
        /// controllers each with its drives (their media in Connection), the floppy drive, the
        /// network adapters (their switch in Connection), Fibre Channel adapters and the
        /// management options with the integration services.
        /// </summary>
        private EditVmData GetEditVmData(ManagementObject settings, VmReplicationInfo replicationInfo, VmSummaryInformation summary)
        {
            var generation = VirtualSystemManagementService.GetGeneration(settings);
            var resources = new List<VmResources>
            {
                new VmResources(ResourceType.BootSettings, generation == VirtualSystemSubType.Generation2 ? "Firmware" : "BIOS", null, new VmBootOrder(settings)),
                new VmResources(ResourceType.MemorySettings, "Memory", null, new MemorySettings(settings)),
                new VmResources(ResourceType.ProcessorSettings, "Processor", null, new ProcessorSettings(settings))
            };
            using (var general = VirtualSystemManagementResources.GetGeneralResources(settings))
                resources.AddRange(VmResources.GetVmResources(general));
            resources.AddRange(GetNetworkAdaptersAsync(settings, replicationInfo).GetResult());
            resources.AddRange(VmResources.CreateFcAdapterResource(settings));
            using (var vm = settings.RetryGetFirstRelated("Msvm_ComputerSystem", "Msvm_SettingsDefineState"))
                resources.Add(new VmResources(ResourceType.ManagementSettings, "Management", null, new VmManagementOptions(vm, settings)));

            return new EditVmData(VirtualSystemManagementService.GetVmVersion(settings), generation, resources, replicationInfo, summary);
        }

        /// <summary>
        /// The template's VM as the settings core would make it: the controllers a new VM of its
        /// generation has, with the template's processor, memory, boot order, integration
        /// services, disks, DVD drives and network adapters.
        /// </summary>
        public EditVmData GetEditVmData(VmTemplateImageSettings template)
        {
            var newVmSettings = template.NewVmSettings;
            var generation = newVmSettings.Generation;
            var resources = new List<VmResources>
            {
                new VmResources(ResourceType.BootSettings, generation == VirtualSystemSubType.Generation2 ? "Firmware" : "BIOS", null,
                    newVmSettings.BootOrder ?? new VmBootOrder(null, null, null, false)),
                new VmResources(ResourceType.MemorySettings, "Memory", null, newVmSettings.Settings?.MemorySettings),
                new VmResources(ResourceType.ProcessorSettings, "Processor", null, newVmSettings.Settings?.ProcessorSettings ?? new ProcessorSettings())
            };
            if (generation == VirtualSystemSubType.Generation2)
                resources.Add(new VmResources(ResourceType.ScsiController, "SCSI Controller", (VmResources)null));
            else
                resources.AddRange(Enumerable.Range(0, 2).Select(i => new VmResources(ResourceType.IDEController, $"IDE Controller {i}", (VmResources)null) { Address = i }));
            resources.Add(new VmResources(ResourceType.ManagementSettings, "Management", null,
                new VmManagementOptions { VmName = newVmSettings.DisplayName, ConfigurationDataRoot = newVmSettings.VmPath, CheckpointPath = newVmSettings.VmPath,
                    IntegrationServices = newVmSettings.Settings?.IntegrationServices }));
            AddNewVmResources(resources, newVmSettings, false);

            return new EditVmData(newVmSettings.Settings?.VmVersion, generation, resources);
        }

        /// <summary>
        /// Adds to <paramref name="resources"/> (those of a VM just defined, or of a template's VM)
        /// what <paramref name="newVmSettings"/> gives: its processor, memory, boot order and
        /// integration services over the VM's (with <paramref name="overSettings"/>), and its
        /// disks, DVD drives and network adapters, SCSI controllers where the VM lacks them.
        /// </summary>
        private static void AddNewVmResources(List<VmResources> resources, NewVmSettings newVmSettings, bool overSettings = true)
        {
            var settings = newVmSettings.Settings;
            if (overSettings)
            {
                if (settings?.ProcessorSettings != null)
                    resources.Single(p => p.Resource == ResourceType.ProcessorSettings).AdditionalInfo = settings.ProcessorSettings.Clone();
                if (settings?.MemorySettings != null)
                    resources.Single(p => p.Resource == ResourceType.MemorySettings).AdditionalInfo = settings.MemorySettings.Clone();
                var boot = resources.Single(p => p.Resource == ResourceType.BootSettings);
                if (newVmSettings.BootOrder != null)
                {
                    // The UEFI entries name devices of the VM the settings came from; the new VM
                    // keeps its own.
                    boot.AdditionalInfo = new VmBootOrder(newVmSettings.BootOrder.Order, ((VmBootOrder)boot.AdditionalInfo).UefiOrder,
                        newVmSettings.BootOrder.SecureBoot ?? ((VmBootOrder)boot.AdditionalInfo).SecureBoot, newVmSettings.BootOrder.BiosNumLock);
                }
                if (settings?.IntegrationServices != null)
                    ((VmManagementOptions)resources.Single(p => p.Resource == ResourceType.ManagementSettings).AdditionalInfo).IntegrationServices =
                        (IntegrationServices)settings.IntegrationServices.Clone();
            }

            foreach (var disk in newVmSettings.Disks)
            {
                var controller = GetNewVmController(resources, disk.ControllerType, disk.ControllerIndex);
                resources.Add(new VmResources(ResourceType.VirtualDisk, "Hard Drive", controller)
                {
                    Address = disk.ControllerAddress,
                    Connection = disk.DiskInfo.DiskFullPath,
                    AdditionalInfo = disk.DiskInfo.IopsSettings
                });
            }

            foreach (var dvd in newVmSettings.Dvds)
            {
                var controllerType = dvd.ControllerType != ControllerType.Unknown ? dvd.ControllerType
                    : newVmSettings.Generation == VirtualSystemSubType.Generation2 ? ControllerType.SCSI : ControllerType.IDE;
                var controller = GetNewVmController(resources, controllerType, Math.Max(dvd.ControllerAddress, 0));
                resources.Add(new VmResources(ResourceType.DvdDrive, "DVD Drive", controller)
                {
                    Address = dvd.DriveAddress >= 0 ? dvd.DriveAddress : (int?)null,
                    Connection = string.IsNullOrEmpty(dvd.Connection) ? null : dvd.Connection
                });
            }

            for (var i = 0; i < newVmSettings.Switches.Count; i++)
            {
                var adapter = i < newVmSettings.NetworkAdapters.Count ? newVmSettings.NetworkAdapters[i] : new NetworkAdapterSetting(false, false);
                var switchPath = newVmSettings.Switches[i]?.WmiPath;
                resources.Add(new VmResources(adapter.IsLegacy ? ResourceType.InternalAdapter : ResourceType.ExternalAdapter,
                    adapter.IsLegacy ? "Legacy Network Adapter" : "Network Adapter", (VmResources)null)
                {
                    Connection = string.IsNullOrEmpty(switchPath) ? null : switchPath,
                    AdditionalInfo = adapter
                });
            }
        }

        /// <summary>
        /// The controller of the type with this number among the VM's controllers of the type in
        /// their order; SCSI controllers the VM lacks up to it are added.
        /// </summary>
        private static VmResources GetNewVmController(List<VmResources> resources, ControllerType controllerType, int index)
        {
            var resourceType = controllerType.GetResourceType();
            var controllers = resources.Where(p => p.Resource == resourceType && !p.Deleted).ToList();
            while (resourceType == ResourceType.ScsiController && controllers.Count <= index)
            {
                var scsi = new VmResources(ResourceType.ScsiController, "SCSI Controller", (VmResources)null);
                scsi.InsertScsi(resources);
                controllers.Add(scsi);
            }

            if (index < 0 || index >= controllers.Count)
                throw new InvalidOperationException($"{controllerType} controller {index} not found");
            return controllers[index];
        }

        /// <summary>
        /// The VM's network adapters, synthetic and legacy, each with the switch it is connected
        /// to in Connection (its object path; empty when not connected).
        /// </summary>
        public Task<List<VmResources>> GetNetworkAdaptersAsync(ManagementObject settings, VmReplicationInfo replicationInfo = null)
        {
            return Task.Run(() =>
            {
                var isReplica = replicationInfo?.Mode == ReplicationSettingsMode.Replica;
                var adapters = new List<VmResources>();
                using (var switchManagement = new VirtualSwitchManagementService(settings.Scope))
                {
                    using (var synthetic = VirtualSystemManagementResources.GetSyntheticEthernetResources(settings))
                        foreach (var adapter in synthetic.GetResources(ResourceType.EthernetAdapter))
                            adapters.Add(VmResources.CreateSwitchResource(synthetic, ResourceType.ExternalAdapter, adapter, switchManagement, isReplica));
                    using (var emulated = VirtualSystemManagementResources.GetEmulatedEthernetResources(settings))
                        foreach (var adapter in emulated.GetResources(ResourceType.EthernetAdapter))
                            adapters.Add(VmResources.CreateSwitchResource(emulated, ResourceType.InternalAdapter, adapter, switchManagement, isReplica));
                }
                return adapters;
            });
        }

        public async Task ModifyVmResourcesAsync(VMInfo vmInfo, List<VmResources> vmResources, ReplicationSettingsMode replicationMode)
        {
            using (var vm = vmInfo.GetVm())
            using (var settings = vm.GetVirtualSystemSettingData(VmRealizedSettingsType))
                await ModifyVmResourcesAsync(settings, vmInfo.Host, vmResources, vm, replicationMode, vmInfo.VmId).ConfigureAwait(false);
        }

        public async Task ModifyVmResourcesAsync(ManagementObject vmSettings, Host host, List<VmResources> vmResources)
        {
            using (var vm = vmSettings.RetryGetFirstRelated("Msvm_ComputerSystem", "Msvm_SettingsDefineState"))
                await ModifyVmResourcesAsync(vmSettings, host, vmResources, vm, ReplicationSettingsMode.NotImplemented,
                    new ComputerSystem(vm).VmId).ConfigureAwait(false);
        }

        /// <summary>
        /// Turns each integration service on or off as <paramref name="integrationServices"/> says
        /// (a null flag leaves it), in one change of the services' settings.
        /// </summary>
        private async Task ModifyIntegrationServicesAsync(ManagementObject vm, VirtualSystemManagementService vsms,
            ManagementObject settings, IntegrationServices integrationServices)
        {
            if (integrationServices == null)
                return;

            var services = new[]
            {
                Tuple.Create("Msvm_ShutdownComponentSettingData", integrationServices.IsOperationSystemShutdown),
                Tuple.Create("Msvm_TimeSyncComponentSettingData", integrationServices.IsTimeSynchronization),
                Tuple.Create("Msvm_KvpExchangeComponentSettingData", integrationServices.IsDataExchange),
                Tuple.Create("Msvm_HeartbeatComponentSettingData", integrationServices.IsHeartbeat),
                Tuple.Create("Msvm_VssComponentSettingData", integrationServices.IsBackup),
                Tuple.Create("Msvm_GuestServiceInterfaceComponentSettingData", integrationServices.IsGuestServices)
            };
            var changed = new List<string>();
            foreach (var service in services.Where(s => s.Item2.HasValue))
            {
                using (var component = settings.GetComponent(service.Item1))
                {
                    var state = service.Item2.Value ? EnabledState.Enabled : EnabledState.Disabled;
                    if ((EnabledState)component.TryGetPropertyValue<ushort>("EnabledState") == state)
                        continue;
                    component["EnabledState"] = (ushort)state;
                    changed.Add(component.GetCimText());
                }
            }

            if (changed.Count > 0)
                await vsms.ModifyVirtualSystemResourcesAsync(vm.ToString(), changed.ToArray()).ConfigureAwait(false);
        }

        #endregion

        #region VM templates

        /// <summary>
        /// What a VM is made of, as a new VM would be made like it: its name, folder, settings,
        /// boot order, notes, disks (each with its file's size, format and type and a disk id of
        /// its own), DVD drives and network adapters with their switches.
        /// </summary>
        public Task<NewVmSettings> GetNewVmSettingsFromVmAsync(VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(async () =>
            {
                using (var vm = vmInfo.GetVm())
                using (var settings = vm.GetVirtualSystemSettingData(VmRealizedSettingsType))
                using (var ims = new ImageManagementService(vm.Scope))
                using (var switchManagement = new VirtualSwitchManagementService(vm.Scope))
                {
                    var resources = GetEditVmData(settings).Resources;
                    var switches = switchManagement.GetVirtualSwitches();
                    var newVmSettings = new NewVmSettings(vmInfo.VmName,
                        ((VmManagementOptions)resources.Single(p => p.Resource == ResourceType.ManagementSettings).AdditionalInfo).ConfigurationDataRoot,
                        new VMSettings(settings),
                        (VmBootOrder)resources.Single(p => p.Resource == ResourceType.BootSettings).AdditionalInfo,
                        VirtualSystemManagementService.GetNotes(settings, settings.IsVirtualizationV2NamespaceObject()),
                        vmInfo.IsClustered);

                    foreach (var drive in resources.Where(p => p.Resource == ResourceType.VirtualDisk && !string.IsNullOrEmpty(p.Connection)))
                    {
                        ct.ThrowIfCancellationRequested();
                        var vhd = await ims.GetVirtualHardDiskInfoAsync(drive.Connection).ConfigureAwait(false);
                        newVmSettings.AddDisk(new AddDiskSettings
                        {
                            ControllerType = GetNewVmControllerType(drive.Parent),
                            ControllerIndex = GetNewVmControllerIndex(resources, drive.Parent),
                            ControllerAddress = drive.Address ?? 0,
                            DiskInfo = new DiskResourceDescriptor(Guid.NewGuid(), drive.Connection, (int)(vhd.MaxInternalSize >> 30), vhd.Format, vhd.DiskType, vhd.ParentPath)
                            {
                                IopsSettings = drive.AdditionalInfo as IOPSSettings
                            }
                        });
                    }

                    foreach (var dvd in resources.Where(p => p.Resource == ResourceType.DvdDrive))
                    {
                        var dvdDrive = new DvdDriveInfo(GetNewVmControllerType(dvd.Parent), GetNewVmControllerIndex(resources, dvd.Parent), dvd.Address ?? -1);
                        dvdDrive.SetConnection(dvd.Connection);
                        newVmSettings.AddDvd(dvdDrive);
                    }

                    foreach (var adapter in resources.Where(p => p.Resource == ResourceType.ExternalAdapter || p.Resource == ResourceType.InternalAdapter))
                        newVmSettings.AddSwitch(switches.FirstOrDefault(s => string.Equals(s.WmiPath, adapter.Connection, StringComparison.OrdinalIgnoreCase))
                                                ?? NetworkSwitchId.NotConnectedSwitchId,
                            (NetworkAdapterSetting)adapter.AdditionalInfo);

                    return newVmSettings;
                }
            }, ct);
        }

        /// <summary>
        /// The number of a controller among the VM's controllers of its type.
        /// </summary>
        private static int GetNewVmControllerIndex(IEnumerable<VmResources> resources, VmResources controller)
        {
            return resources.Where(p => p.Resource == controller.Resource).ToList().IndexOf(controller);
        }

        private static ControllerType GetNewVmControllerType(VmResources controller)
        {
            return controller.Resource == ResourceType.IDEController ? ControllerType.IDE : ControllerType.SCSI;
        }

        private static VmTemplateImageSettings CreateVmTemplate(string templateName, string notes, NewVmSettings newVmSettings)
        {
            return new VmTemplateImageSettings(templateName, notes, newVmSettings.VmPath, newVmSettings.BootOrder, newVmSettings.Settings,
                newVmSettings.Disks, newVmSettings.Dvds,
                newVmSettings.Switches.Select((s, i) => Tuple.Create(new NetworkAdapterId(null, null, null, s),
                    i < newVmSettings.NetworkAdapters.Count ? newVmSettings.NetworkAdapters[i] : new NetworkAdapterSetting(false, false), (string)null)),
                newVmSettings.IsClustered);
        }

        /// <summary>
        /// Saves the VM as a template of the library: its settings in VmTemplate.xml of a folder
        /// named after the template, and a copy of each of its disks beside it. Returns the XML
        /// file.
        /// </summary>
        public Task<string> CreateVmTemplateXmlAsync(VMInfo vmInfo, string templateName, string templateNotes, string guestOs, CancellationToken ct)
        {
            // Not disposed: the task list may still cancel it after the task has ended.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            return ProcessTask(async () =>
            {
                var template = CreateVmTemplate(templateName, templateNotes,
                    await GetNewVmSettingsFromVmAsync(vmInfo, cts.Token).ConfigureAwait(false));
                template.OsVersion = guestOs;

                var templateDir = VmTemplateImageSettings.GetTemplateDir(templateName);
                Directory.CreateDirectory(templateDir);
                foreach (var disk in template.NewVmSettings.Disks)
                {
                    var diskId = ((DiskResourceDescriptor)disk.DiskInfo).DiskId;
                    await CopyDiskFileAsync(vmInfo.Host, disk.DiskInfo.DiskFullPath,
                        VmTemplateImageSettings.LocateTemplateDiskPath(disk.DiskInfo.DiskFullPath, diskId, templateDir), cts, null).ConfigureAwait(false);
                }

                return template.CreateXmlFile(templateName);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"Create template '{templateName}' from VM '{vmInfo.VmName}'", cts);
        }

        /// <summary>
        /// The VM as the XML of a template of it (named after it, with its notes).
        /// </summary>
        public string VmToXml(VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            var newVmSettings = GetNewVmSettingsFromVmAsync(vmInfo, ct).GetResult();
            return CreateVmTemplate(vmInfo.VmName, newVmSettings.Notes, newVmSettings).ToXml();
        }

        /// <summary>
        /// Takes the settings edited on the template's VM (GetEditVmData(template)) into the
        /// template and saves its XML file.
        /// </summary>
        public void ModifyVmTemplateResources(VmTemplateImageSettings vmTemplate, IReadOnlyList<VmResources> resources)
        {
            var old = vmTemplate.NewVmSettings;
            var live = resources.Where(p => !p.Deleted).ToList();
            var options = (VmManagementOptions)live.Single(p => p.Resource == ResourceType.ManagementSettings).AdditionalInfo;
            var newVmSettings = new NewVmSettings(old.DisplayName, old.VmPath,
                new VMSettings(old.Settings?.VmVersion, old.Generation,
                    (ProcessorSettings)live.Single(p => p.Resource == ResourceType.ProcessorSettings).AdditionalInfo,
                    (MemorySettings)live.Single(p => p.Resource == ResourceType.MemorySettings).AdditionalInfo,
                    options.IntegrationServices),
                (VmBootOrder)live.Single(p => p.Resource == ResourceType.BootSettings).AdditionalInfo,
                old.Notes, old.IsClustered);

            foreach (var drive in live.Where(p => p.Resource == ResourceType.VirtualDisk && !string.IsNullOrEmpty(p.Connection)))
            {
                // A disk the template had keeps its file description and id.
                var diskInfo = old.Disks.FirstOrDefault(d => string.Equals(d.DiskInfo.DiskFullPath, drive.Connection, StringComparison.OrdinalIgnoreCase))?.DiskInfo
                               ?? new DiskResourceDescriptor(Guid.NewGuid(), drive.Connection, 0, VirtualHardDiskFormat.Unknown, VirtualHardDiskType.Unknown);
                diskInfo.IopsSettings = drive.AdditionalInfo as IOPSSettings;
                newVmSettings.AddDisk(new AddDiskSettings
                {
                    ControllerType = GetNewVmControllerType(drive.Parent),
                    ControllerIndex = GetNewVmControllerIndex(live, drive.Parent),
                    ControllerAddress = drive.Address ?? 0,
                    DiskInfo = diskInfo
                });
            }

            foreach (var dvd in live.Where(p => p.Resource == ResourceType.DvdDrive))
            {
                var dvdDrive = new DvdDriveInfo(GetNewVmControllerType(dvd.Parent), GetNewVmControllerIndex(live, dvd.Parent), dvd.Address ?? -1);
                dvdDrive.SetConnection(dvd.Connection);
                newVmSettings.AddDvd(dvdDrive);
            }

            foreach (var adapter in live.Where(p => p.Resource == ResourceType.ExternalAdapter || p.Resource == ResourceType.InternalAdapter))
                newVmSettings.AddSwitch(old.Switches.FirstOrDefault(s => !string.IsNullOrEmpty(adapter.Connection) && string.Equals(s.WmiPath, adapter.Connection, StringComparison.OrdinalIgnoreCase))
                                        ?? NetworkSwitchId.NotConnectedSwitchId,
                    (NetworkAdapterSetting)adapter.AdditionalInfo);

            vmTemplate.NewVmSettings = newVmSettings;
            vmTemplate.CreateXmlFile(vmTemplate.TemplateName, vmTemplate.TemplateDirectory);
        }

        #endregion
    }
}
