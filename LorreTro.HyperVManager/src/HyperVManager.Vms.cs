using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// VMs: lists and state per host, cluster and datacenter, the update callbacks of
    /// VmUpdateManager, power, the console's VM watcher, report data and thumbnails, guest IP.
    /// The VMs of each host listed are kept: a later listing, a state change or a job status
    /// reported by VmUpdateManager updates the same VMInfo, so its previous states are those
    /// the Manager saw.
    /// </summary>
    public partial class HyperVManager
    {
        private const string RealizedSettingsType = "Microsoft:Hyper-V:System:Realized";

        /// <summary>
        /// GetSummaryInformation's RequestedInformation: what VmSummaryInformation reads (0 Name,
        /// 1 ElementName, 2 CreationTime, 3 Notes, 4 NumberOfProcessors, 8 AllocatedGPU,
        /// 9 VirtualSwitchNames, 100 EnabledState, 101 ProcessorLoad, 102 ProcessorLoadHistory,
        /// 103 MemoryUsage, 104 Heartbeat, 105 UpTime, 106 GuestOperatingSystem, 107 Snapshots,
        /// 108 AsynchronousTasks, 109 HealthState, 110 OperationalStatus, 111 StatusDescriptions,
        /// 112 MemoryAvailable, 113 AvailableMemoryBuffer, 117 ApplicationHealth,
        /// 120 SwapFilesInUse, 121 IntegrationServicesVersionState, 123 MemorySpansPhysicalNumaNodes).
        /// </summary>
        private static readonly uint[] SummaryInformationRequested =
        {
            0, 1, 2, 3, 4, 8, 9, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 117, 120, 121, 123
        };

        private readonly object _syncHostVmLists = new object();
        /// <summary>
        /// The VMs of each host listed, by host id.
        /// </summary>
        private readonly Dictionary<Guid, List<VMInfo>> _hostVmLists = new Dictionary<Guid, List<VMInfo>>();

        private readonly object _syncVmWatchers = new object();
        private readonly Dictionary<Guid, WmiManagementEventWatcher> _vmWatchers = new Dictionary<Guid, WmiManagementEventWatcher>();

        public event EventHandler<VmListChangedEventArgs> VmListChanged;

        public event EventHandler<VmStatusChangedEventArgs> VmStatusChanged;

        public event EventHandler<VmKvpGuestItemsChangedEventArgs> VmKvpGuestItemsChanged;

        public event EventHandler<VmStateChangedEventArgs> VmStateChanged;

        public bool UseVmConsole => ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.UseVmConsole, true);

        partial void RefreshVms()
        {
            lock (_syncHostVmLists)
                _hostVmLists.Clear();
        }

        partial void CloseVms()
        {
            List<WmiManagementEventWatcher> watchers;
            lock (_syncVmWatchers)
            {
                watchers = _vmWatchers.Values.ToList();
                _vmWatchers.Clear();
            }

            foreach (var watcher in watchers)
                watcher.Dispose();
        }

        #region VM lists

        public VmList ListAllVmInfo(Host host, CancellationToken ct = default(CancellationToken))
        {
            return ListAllVmInfoAsync(host, ct).GetResult();
        }

        /// <summary>
        /// The VMs of the host with their states, read from its Hyper-V namespace; on a cluster
        /// node those that are roles of the cluster carry their role's name. A host that cannot be
        /// read gives a list holding the error.
        /// </summary>
        public async Task<VmList> ListAllVmInfoAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            try
            {
                var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();

                var vms = await Task.Run(() => VirtCommonHelper.GetAllVm(scope).Select(cs => new VMInfo(host, cs)).ToList(), ct)
                    .ConfigureAwait(false);

                if (host.IsCluster() && _clusterManager != null)
                {
                    var roles = await _clusterManager.ListAllVmInfoAsync(host).ConfigureAwait(false);
                    foreach (var role in roles)
                    {
                        var vm = vms.FirstOrDefault(p => p.VmId == role.VmId);
                        if (vm == null)
                            continue;
                        vm.ClusterVmName = role.ClusterVmName;
                        if (!host.ClusterVmIdContains(vm.VmId))
                            host.ClusterVmIdAdd(vm.VmId);
                    }
                }

                ct.ThrowIfCancellationRequested();

                List<VMInfo> list;
                lock (_syncHostVmLists)
                {
                    List<VMInfo> known;
                    _hostVmLists.TryGetValue(host.Id, out known);
                    list = vms.Select(vm => TakeReading(known?.FirstOrDefault(p => p.VmId == vm.VmId), vm)).ToList();
                    _hostVmLists[host.Id] = list;
                }

                var vmList = new VmList(host, list.ToList());
                vmList.Sort();
                return vmList;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Warn($"List VMs of host '{host}' failed: {ex.GetDetailedErrorMessage()}");
                return new VmList(host, ex);
            }
        }

        /// <summary>
        /// The VMs of what is selected: the VM itself, the host's VMs, the VMs of every node of the
        /// cluster, or of every host and cluster node of the datacenter (hosts that cannot be read
        /// give none).
        /// </summary>
        public async Task<IReadOnlyList<VMInfo>> GetAllVmListAsync(Datacenter dc, Cluster cluster, Host host, VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            if (vmInfo != null)
                return new List<VMInfo> { vmInfo };

            var hosts = new List<Host>();
            if (host != null)
                hosts.Add(host);
            else if (cluster != null)
                hosts.AddRange(await GetClusterHostsAsync(cluster).ConfigureAwait(false));
            else if (dc != null)
            {
                var datacenter = Info.ListDatacenter().FirstOrDefault(p => p.Id == dc.Id) ?? dc;
                hosts.AddRange(datacenter.Hosts);
                foreach (var dcCluster in datacenter.Clusters)
                    hosts.AddRange(await GetClusterHostsAsync(dcCluster, true).ConfigureAwait(false));
            }

            ct.ThrowIfCancellationRequested();
            var vms = await GetHostsVmListAsync(hosts.ToArray(), ct).ConfigureAwait(false);
            return vms.ToList();
        }

        /// <summary>
        /// Lists the host's VMs again and tells the new list (VmListChanged).
        /// </summary>
        public async Task UpdateHostVmListAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            var vmList = await ListAllVmInfoAsync(host, ct).ConfigureAwait(false);
            VmListChanged?.Invoke(this, new VmListChangedEventArgs(host, vmList));
        }

        /// <summary>
        /// The VMs of the hosts given, all in one list (used by the optimizer moves).
        /// </summary>
        private async Task<IList<VMInfo>> GetHostsVmListAsync(Host[] hosts, CancellationToken ct)
        {
            var vmLists = await Task.WhenAll(hosts.Select(h => ListAllVmInfoAsync(h, ct))).ConfigureAwait(false);
            return vmLists.SelectMany(p => p.VmInfoList).ToList();
        }

        /// <summary>
        /// The VM as the host has it now (the one listed, brought up to date); null when the host
        /// has no such VM.
        /// </summary>
        public VMInfo GetVmInfo(Host host, Guid vmId)
        {
            var scope = host.GetScope(WmiConnectionType.RootVirtualDefault);
            VMInfo current;
            try
            {
                using (var vm = host.GetVmById(scope, vmId))
                    current = new VMInfo(host, new ComputerSystem(scope, vm));
            }
            catch (VmNotFoundException)
            {
                return null;
            }

            lock (_syncHostVmLists)
            {
                List<VMInfo> known;
                if (!_hostVmLists.TryGetValue(host.Id, out known))
                    return current;
                var index = known.FindIndex(p => p.VmId == vmId);
                if (index < 0)
                {
                    known.Add(current);
                    return current;
                }
                return TakeReading(known[index], current);
            }
        }

        public ComputerSystem GetVmComputerSystem(Host host, Guid vmId)
        {
            var scope = host.GetScope(WmiConnectionType.RootVirtualDefault);
            using (var vm = VirtCommonHelper.GetVmById(scope, vmId))
                return new ComputerSystem(scope, vm);
        }

        /// <summary>
        /// The VM listed before, brought to the new reading; the new reading when there was none.
        /// </summary>
        private static VMInfo TakeReading(VMInfo known, VMInfo current)
        {
            if (known == null)
                return current;

            known.Host = current.Host;
            if (!VMInfo.VmEqualComparer.Equals(known, current) || known.HealthState != current.HealthState ||
                known.ReplicationHealth != current.ReplicationHealth)
                known.UpdateState(current);
            return known;
        }

        /// <summary>
        /// The VM of the host's list with this id; null when the host was not listed or has no such VM.
        /// </summary>
        private VMInfo FindListedVm(Host host, Guid vmId)
        {
            lock (_syncHostVmLists)
            {
                List<VMInfo> known;
                return _hostVmLists.TryGetValue(host.Id, out known) ? known.FirstOrDefault(p => p.VmId == vmId) : null;
            }
        }

        #endregion

        #region Updates from VmUpdateManager

        /// <summary>
        /// A job on the VM reported its status (empty when it ended).
        /// </summary>
        public void UpdateVmStatus(Host host, Guid vmId, string status, string jobPath = null)
        {
            var vm = FindListedVm(host, vmId);
            if (vm != null)
                vm.StatusText = status ?? string.Empty;

            VmStatusChanged?.Invoke(this, new VmStatusChangedEventArgs(host, vmId, status, jobPath));
        }

        /// <summary>
        /// A VM of the host was added, changed or deleted: the listed VM takes the new state
        /// (VmStateChanged); an added or deleted or renamed VM changes the host's list, which is
        /// read again (VmListChanged).
        /// </summary>
        public void UpdateState(VMInfo vmInfo, WmiOperation operation)
        {
            var host = vmInfo.Host;
            var listChanged = operation == WmiOperation.Inserted || operation == WmiOperation.Deleted;
            VMInfo vm;
            lock (_syncHostVmLists)
            {
                List<VMInfo> known;
                if (_hostVmLists.TryGetValue(host.Id, out known))
                {
                    var index = known.FindIndex(p => p.VmId == vmInfo.VmId);
                    vm = index < 0 ? vmInfo : known[index];
                    if (operation == WmiOperation.Deleted)
                    {
                        if (index >= 0)
                        {
                            known.RemoveAt(index);
                            TakeReading(vm, vmInfo);
                        }
                    }
                    else if (index < 0)
                    {
                        known.Add(vmInfo);
                        listChanged = true;
                    }
                    else
                    {
                        listChanged |= vm.VmName != vmInfo.VmName;
                        TakeReading(vm, vmInfo);
                    }
                }
                else
                    vm = vmInfo;
            }

            VmStateChanged?.Invoke(this, new VmStateChangedEventArgs(vm));

            if (listChanged)
                UpdateHostVmListAsync(host).ContinueWith(t => Log.Warn($"Update VM list of host '{host}' failed", t.Exception),
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The VM's settings changed: the listed VM's summary is read again from them.
        /// </summary>
        public void UpdateSettings(Host host, Guid vmId, string settingsPath)
        {
            var vm = FindListedVm(host, vmId);
            if (vm == null)
                return;

            try
            {
                var vsms = host.GetVirtualSystemManagementServiceAsync().GetResult();
                var summary = vsms.GetVmSummaryInformationAsync(new[] { settingsPath }, SummaryInformationRequested).GetResult();
                TakeSummary(vm, summary?.FirstOrDefault());
            }
            catch (Exception ex)
            {
                Log.Warn($"Update summary of {vm.GetVmInformation()} failed: {ex.GetDetailedErrorMessage()}");
            }
        }

        /// <summary>
        /// Reads what the guests report of themselves (name, addresses, ...) and tells it for each
        /// VM (VmKvpGuestItemsChanged). A VM whose items cannot be read is left as it was.
        /// </summary>
        public async Task UpdateGuestIntrinsicItems(Host host, VMInfo[] vmInfos)
        {
            foreach (var vmInfo in vmInfos)
            {
                try
                {
                    var items = await vmInfo.GetGuestIntrinsicExchangeItemsAsync(CancellationToken.None).ConfigureAwait(false);
                    vmInfo.KvpGuestIntrinsicItems = new GuestIntrinsicItems(items);
                }
                catch (Exception ex)
                {
                    Log.Debug($"Guest items of {vmInfo.GetVmInformation()} were not read: {ex.Message}");
                    continue;
                }

                VmKvpGuestItemsChanged?.Invoke(this, new VmKvpGuestItemsChangedEventArgs(vmInfo));
            }
        }

        /// <summary>
        /// Reads the summary of each VM (notes, guest system, load, memory, jobs, checkpoints), all
        /// VMs of a host in one call.
        /// </summary>
        public async Task GetVmStatusesAsync(IReadOnlyList<VMInfo> vms, CancellationToken ct = default(CancellationToken))
        {
            await Task.WhenAll(vms.GroupBy(p => p.Host).Select(async hostVms =>
            {
                var host = hostVms.Key;
                var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
                var settingsPaths = await Task.Run(() => hostVms.Select(vm =>
                {
                    using (var settings = vm.GetSettings())
                        return settings.Path.Path;
                }).ToArray(), ct).ConfigureAwait(false);

                var summaries = await vsms.GetVmSummaryInformationAsync(settingsPaths, SummaryInformationRequested, ct).ConfigureAwait(false);
                if (summaries == null)
                    return;
                foreach (var vm in hostVms)
                    TakeSummary(vm, summaries.FirstOrDefault(p => p.Name == vm.VmId));
            })).ConfigureAwait(false);
        }

        private static void TakeSummary(VMInfo vm, VmSummaryInformation summary)
        {
            if (summary == null)
                return;
            vm.Summary = summary;
            vm.StatusText = summary.JobStatus ?? string.Empty;
            if (summary.SnapshotIds != null)
                vm.UpdateHasSnapshots(summary.SnapshotIds.Count > 0);
        }

        #endregion

        #region Power

        public bool StartVm(Host host, Guid id)
        {
            return StartVmAsync(host, id).GetResult();
        }

        public Task<bool> StartVmAsync(Host host, Guid id)
        {
            return ChangeVmStateAsync(host, id, "Start", vm => vm.StartVmAsync());
        }

        public bool StopVm(Host host, Guid id)
        {
            return StopVmAsync(host, id).GetResult();
        }

        /// <summary>
        /// Turns the VM off (its guest is not asked).
        /// </summary>
        public Task<bool> StopVmAsync(Host host, Guid id)
        {
            return ChangeVmStateAsync(host, id, "Turn off", vm => vm.StopVmAsync());
        }

        /// <summary>
        /// Asks the guest to shut down and waits until the VM is off, for the timeout given (the
        /// host's when none); false when the guest declines or the time runs out. The task can be
        /// cancelled from the task list, which ends the wait.
        /// </summary>
        public Task<bool> ShutdownVmAsync(Host host, Guid id, string reason, TimeSpan timeout = default(TimeSpan), CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
        {
            var cts = ct.CanBeCanceled ? CancellationTokenSource.CreateLinkedTokenSource(ct) : new CancellationTokenSource();
            return ChangeVmStateAsync(host, id, "Shut down", vm => vm.ShutdownVmAsync(reason ?? string.Empty, timeout, cts.Token, progress), cts);
        }

        public Task<bool> ShutdownVmAsync(Host host, Guid id)
        {
            return ShutdownVmAsync(host, id, string.Empty);
        }

        public Task<bool> SaveVmAsync(Host host, Guid id)
        {
            return ChangeVmStateAsync(host, id, "Save", vm => vm.SaveVmAsync());
        }

        public Task<bool> PauseVmAsync(Host host, Guid id)
        {
            return ChangeVmStateAsync(host, id, "Pause", vm => vm.PauseVmAsync());
        }

        public Task<bool> ResetVmAsync(Host host, Guid id)
        {
            return ChangeVmStateAsync(host, id, "Reset", vm => vm.ResetVmAsync());
        }

        /// <summary>
        /// Runs a state change of the VM as a task of the task list, e.g. "Start VM 'web01'".
        /// </summary>
        /// <exception cref="VmNotFoundException">The host has no such VM.</exception>
        private async Task<bool> ChangeVmStateAsync(Host host, Guid id, string action, Func<VirtualMachine, Task<bool>> change,
            CancellationTokenSource cts = null)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            using (var vm = new VirtualMachine(host.GetVmById(scope, id)))
            {
                return await ProcessTask(() => change(vm), id, vm.Name, host.FqdnName, $"{action} VM '{vm.Name}'", cts)
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the files of the VM's saved state from its configuration folder (the memory
        /// image and device state: .vmrs, or .vsv and .bin before Windows Server 2016), as when the
        /// saved state cannot be read back.
        /// </summary>
        public void RemoveVmSavedStateFiles(VMInfo vmInfo, VmManagementOptions vmOptions)
        {
            var folder = @"Virtual Machines".PathRootCombine(vmOptions.ConfigurationDataRoot, false);
            var id = vmInfo.VmId.ToString().ToUpperInvariant();
            var files = new[]
            {
                $@"{id}.vmrs".PathRootCombine(folder, false),
                $@"{id}\{id}.vsv".PathRootCombine(folder, false),
                $@"{id}\{id}.bin".PathRootCombine(folder, false)
            };

            ProcessTask(() => Task.Run(() =>
            {
                var scope = vmInfo.Host.GetScope(WmiConnectionType.CimV2);
                foreach (var file in files.Where(p => scope.CheckFilePath(p)))
                    scope.DeleteFile(file);
            }), vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"Delete saved state of VM '{vmInfo.VmName}'").WaitFinished();
        }

        #endregion

        #region Guest IP

        /// <summary>
        /// The VM's synthetic network adapters with the switch each is connected to.
        /// </summary>
        public List<NetworkAdapterId> GetEthernetSynthetic(VMInfo vmInfo)
        {
            var vswms = vmInfo.Host.GetVirtualSwitchManagementServiceAsync().GetResult();
            using (var settings = vmInfo.GetSettings())
            using (var resources = VirtualSystemManagementResources.GetSyntheticEthernetResources(settings))
            {
                return resources.GetResources(ResourceType.EthernetAdapter)
                    .Select(adapter => new NetworkAdapterId(adapter.TryGetPropertyValue<string>("InstanceID"),
                        adapter.TryGetPropertyValue<string>("ElementName"), adapter.Path.Path,
                        vswms.GetCurrentSwitchForConnection(adapter)))
                    .ToList();
            }
        }

        /// <summary>
        /// The guest's network settings of one of its adapters, as the guest reports them.
        /// </summary>
        public IReadOnlyList<GuestNetworkAdapterConfiguration> GetNetworkAdapterConfiguration(VMInfo vmInfo, NetworkAdapterId adapterId)
        {
            var scope = vmInfo.Scope ?? vmInfo.Host.GetScope(WmiConnectionType.RootVirtualDefault);
            using (var adapter = scope.CreateManagementObject(adapterId.WmiPath))
            using (var configurations = adapter.RetryGetRelated("Msvm_GuestNetworkAdapterConfiguration", "Msvm_SettingDataComponent"))
            {
                return configurations.OfType<ManagementObject>().Select(configuration =>
                {
                    using (configuration)
                        return new GuestNetworkAdapterConfiguration(configuration);
                }).ToList();
            }
        }

        /// <summary>
        /// Gives the guest new network settings for an adapter (a task of the task list); false
        /// when the host refuses them.
        /// </summary>
        public Task<bool> SetNetworkAdapterConfiguration(VMInfo vmInfo, GuestNetworkAdapterConfiguration adapterConfiguration)
        {
            return ProcessTask(async () =>
            {
                var vsms = await vmInfo.Host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
                using (var vm = vmInfo.GetVm())
                    return await vsms.SetGuestNetworkAdapterConfigurationAsync(vm, new[] { adapterConfiguration }).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"Set network settings of VM '{vmInfo.VmName}'");
        }

        #endregion

        #region VM watcher

        /// <summary>
        /// Watches every VM of the host: each VM added, changed or deleted goes to
        /// <paramref name="eventArrivedCallback"/>; when the watch ends by itself (the host gone),
        /// <paramref name="stoppedCallback"/> is told why.
        /// </summary>
        public Guid StartVmWatcher(Host host, VmComputerSystemUpdated eventArrivedCallback, VmWatcherStopped stoppedCallback = null)
        {
            var scope = host.GetScope(WmiConnectionType.RootVirtualDefault);
            var watcherId = Guid.NewGuid();
            var watcher = new WmiManagementEventWatcher(scope,
                new WqlEventQuery("__InstanceOperationEvent", TimeSpan.FromSeconds(1), "TargetInstance ISA 'Msvm_ComputerSystem'"));
            watcher.EventArrived += (sender, e) =>
            {
                try
                {
                    eventArrivedCallback(new WmiChangeInfo(e.NewEvent));
                }
                catch (Exception ex)
                {
                    Log.Error($"VM watcher on host '{host}' failed", ex);
                }
            };
            watcher.Stopped += (sender, e) =>
            {
                // Stopped by StopVmWatcher (no longer registered), or by itself.
                lock (_syncVmWatchers)
                {
                    if (!_vmWatchers.Remove(watcherId))
                        return;
                }
                stoppedCallback?.Invoke(e.StopReason);
            };

            lock (_syncVmWatchers)
                _vmWatchers[watcherId] = watcher;
            try
            {
                watcher.Start();
            }
            catch
            {
                lock (_syncVmWatchers)
                    _vmWatchers.Remove(watcherId);
                watcher.Dispose();
                throw;
            }

            return watcherId;
        }

        public void StopVmWatcher(Guid watcherId)
        {
            WmiManagementEventWatcher watcher;
            lock (_syncVmWatchers)
            {
                if (!_vmWatchers.TryGetValue(watcherId, out watcher))
                    return;
                _vmWatchers.Remove(watcherId);
            }

            watcher.Dispose();
        }

        #endregion

        #region Report data

        public async Task<Byte[]> GetVirtualSystemThumbnailImageAsync(Host host, Guid id, uint widthPixels, uint heightPixels)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            using (var vm = host.GetVmById(scope, id))
                return await vsms.GetVirtualSystemThumbnailImageAsync(vm, widthPixels, heightPixels).ConfigureAwait(false);
        }

        /// <summary>
        /// What a report shows of the VM, the parts the report parameters ask for: its settings and
        /// summary, disks, integration services, management options, checkpoints (each with its
        /// disk files), DVD drives and network adapters (each with its switch's name).
        /// </summary>
        public Task<VmReportInfo> GetVmReportInfoAsync(ManagementServices services, VMInfo vmInfo, ShowReportParameters reportParameters)
        {
            return Task.Run(async () =>
            {
                var report = new VmReportInfo { VmState = vmInfo.State };
                using (var vm = vmInfo.GetVm())
                using (var settings = VirtCommonHelper.GetVirtualSystemSettingData(vm, RealizedSettingsType))
                {
                    if (reportParameters.ShowSummary || reportParameters.ShowCPU || reportParameters.ShowMemory || reportParameters.ShowDetailedVMInfo)
                    {
                        report.VmSettings = new VMSettings(settings);
                        var summary = await services.Vsms.GetVmSummaryInformationAsync(new[] { settings.Path.Path }, SummaryInformationRequested).ConfigureAwait(false);
                        report.VmSummaryInfo = summary?.FirstOrDefault();
                    }

                    if (reportParameters.ShowDisk)
                    {
                        report.DiskList = new List<DiskResourceDescriptor>();
                        using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                        {
                            foreach (var disk in disks)
                            {
                                var path = disk.GetConnection();
                                if (string.IsNullOrEmpty(path))
                                    continue;
                                VirtualHardDiskInfo info;
                                try
                                {
                                    info = await services.Ims.GetVirtualHardDiskInfoAsync(path).ConfigureAwait(false);
                                }
                                catch (Exception ex)
                                {
                                    // A disk file the host cannot read is still listed, with what is known of it.
                                    Log.Warn($"Disk '{path}' of {vmInfo.GetVmInformation()} was not read: {ex.GetDetailedErrorMessage()}");
                                    report.DiskList.Add(new DiskResourceDescriptor(Guid.Empty, path, 0, VirtualHardDiskFormat.Unknown, VirtualHardDiskType.Unknown));
                                    continue;
                                }
                                Guid diskId;
                                Guid.TryParse(info.VirtualDiskId, out diskId);
                                report.DiskList.Add(new DiskResourceDescriptor(diskId, path,
                                    (int)(info.MaxInternalSize / (1024UL * 1024 * 1024)), info.Format, info.DiskType, info.ParentPath));
                            }
                        }
                    }

                    if (reportParameters.ShowIS)
                    {
                        try
                        {
                            report.IntegrationServicesInfo = vmInfo.GetIntergrationServicesInfo();
                        }
                        catch (KvpInvalidOperationException ex)
                        {
                            // A guest whose data exchange service does not answer reports no version.
                            Log.Debug($"Integration services of {vmInfo.GetVmInformation()} were not read: {ex.Message}");
                            report.IntegrationServicesInfo = string.Empty;
                        }
                    }

                    if (reportParameters.ShowDetailedVMInfo)
                        report.ManagementOptions = new VmManagementOptions(vm, settings);

                    if (reportParameters.ShowCheckpoints)
                    {
                        report.Snapshots = new List<Tuple<SnapshotNode, List<string>>>();
                        using (var snapshotSettings = VirtCommonHelper.GetVmAndSnapshotSettings(vm))
                        {
                            var snapshots = services.Vsms.GetSnapshots(vmInfo.VmId).Where(p => p.IsSnapshot);
                            foreach (var snapshot in snapshots)
                            {
                                var snapshotSetting = snapshotSettings.FirstOrDefault(p =>
                                    VirtCommonHelper.GetMicrosoftInstanceId(p.TryGetPropertyValue<string>("InstanceID")) == snapshot.Id);
                                var files = new List<string>();
                                if (snapshotSetting != null)
                                    using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(snapshotSetting))
                                        files.AddRange(disks.Select(p => p.GetConnection()).Where(p => !string.IsNullOrEmpty(p)));
                                report.Snapshots.Add(Tuple.Create(snapshot, files));
                            }
                        }
                    }

                    if (reportParameters.ShowDVD)
                        report.VmDvdDrives = services.Vsms.GetVmDvdDrives(settings);

                    if (reportParameters.ShowNetwork)
                    {
                        report.NetworkAdapters = new List<Tuple<NetworkAdapterId, NetworkAdapterSetting, string>>();
                        foreach (var getResources in new Func<ManagementObject, VirtualSystemManagementResources>[]
                                     { VirtualSystemManagementResources.GetSyntheticEthernetResources, VirtualSystemManagementResources.GetEmulatedEthernetResources })
                        {
                            using (var resources = getResources(settings))
                            {
                                foreach (var adapter in resources.GetResources(ResourceType.EthernetAdapter))
                                {
                                    var switchId = services.Vswms.GetCurrentSwitchForConnection(adapter);
                                    report.NetworkAdapters.Add(Tuple.Create(
                                        new NetworkAdapterId(adapter.TryGetPropertyValue<string>("InstanceID"), adapter.TryGetPropertyValue<string>("ElementName"),
                                            adapter.Path.Path, switchId),
                                        new NetworkAdapterSetting(adapter, vmInfo.ReplicationHealth != ReplicationHealth.NotApplicable),
                                        (switchId ?? NetworkSwitchId.NotConnectedSwitchId).ElementName));
                                }
                            }
                        }
                    }
                }

                return report;
            });
        }

        #endregion
    }
}
