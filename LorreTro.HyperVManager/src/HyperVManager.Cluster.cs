using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterAdapters;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Tools;
using LorreTro.PSAdapter;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using VmMigrationType = LorreTro.Virtualization.Enums.VmMigrationType;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Failover cluster nodes and VMs (through _clusterManager), migration; replication is in
    /// HyperVManager.MovesAndReplication.cs, the optimizer moves in HyperVManager.OptimizerMoves.cs
    /// and .MovesAndReplication.cs.
    /// May implement the InitializeCluster hook (HyperVManager.Core.cs), which makes
    /// _clusterManager.
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<ClusterNodesUpdatedEventArgs> ClusterNodeChanged;

        /// <summary>
        /// The cluster API; its events update the host states and the VM lists of the nodes it
        /// has listed.
        /// </summary>
        partial void InitializeCluster()
        {
            _clusterManager = new FailoverClusterManager();
            _clusterManager.Init(UpdateHostVmListAsync, UpdateHostState);
        }

        public bool IgnoreDefaultPathOnClusterNode =>
            ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.GeneralIgnoreDefaultPathOnClusterNode, false);

        public IList<Host> GetClusterHosts(Cluster cluster)
        {
            return GetClusterHostsAsync(cluster).GetResult().ToList();
        }

        /// <summary>
        /// The cluster's nodes as the cluster lists them, taken into the cluster record (and the
        /// inventory) in place of the nodes it held. With ignoreErrors a cluster that cannot be
        /// read gives no nodes.
        /// </summary>
        public async Task<ICollection<Host>> GetClusterHostsAsync(Cluster cluster, bool ignoreErrors = false)
        {
            IReadOnlyList<Host> nodes;
            try
            {
                nodes = await _clusterManager.GetHostsAsync(cluster).ConfigureAwait(false);
            }
            catch (Exception ex) when (ignoreErrors && !(ex is OperationCanceledException))
            {
                Log.Warn(ex.Message);
                return new List<Host>();
            }

            // The record takes the list whole, so that a reader of its nodes never sees it half
            // filled.
            foreach (var node in nodes)
            {
                node.Cluster = cluster;
                node.ClusterId = cluster.Id;
            }
            cluster.Hosts = nodes.ToList();
            Info.SetClusterNodes(cluster.Id, cluster.Hosts);

            ClusterNodeChanged?.Invoke(this, new ClusterNodesUpdatedEventArgs(cluster, nodes.ToArray()));
            return nodes.ToList();
        }

        public IEnumerable<PhysicalDiskInfo> GetClusterDisks(Cluster cluster)
        {
            return _clusterManager.GetClusterDisksAsync(cluster).GetResult();
        }

        /// <summary>
        /// Moves a clustered VM to another node of its cluster, live or quick.
        /// </summary>
        public Task MigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null, ClusterVmMigrationType migrationType = ClusterVmMigrationType.QuickMigration)
        {
            return migrationType == ClusterVmMigrationType.Live
                ? _clusterManager.LiveMigrateAsync(vm, host, progress)
                : _clusterManager.QuickMigrateAsync(vm, host, progress);
        }

        public Task<NodeState> GetHostState(Host host)
        {
            return _clusterManager.GetNodeStateAsync(host);
        }

        public Task PauseAsync(Host host, bool drainRoles = false)
        {
            return ProcessTask(() => _clusterManager.PauseAsync(host, drainRoles), Guid.Empty, null, host.FqdnName,
                $"Pause cluster node '{host}'{(drainRoles ? " and drain its roles" : string.Empty)}");
        }

        public Task ResumeAsync(Host host, ClusterNodeResumeFailbackType failbackType = ClusterNodeResumeFailbackType.NoFailback)
        {
            return ProcessTask(() => _clusterManager.ResumeAsync(host, failbackType), Guid.Empty, null, host.FqdnName,
                $"Resume cluster node '{host}'");
        }

        /// <summary>
        /// Adds the host to the cluster; the cluster's nodes are read anew afterwards.
        /// </summary>
        public Task AddNodeAsync(Cluster cluster, string nodeName)
        {
            return ProcessTask(async () =>
            {
                await _clusterManager.AddNodeAsync(cluster, nodeName).ConfigureAwait(false);
                _clusterManager.Refresh();
            }, Guid.Empty, null, nodeName, $"Add node '{nodeName}' to cluster '{cluster}'");
        }

        /// <summary>
        /// Evicts the node from its cluster; the cluster's nodes are read anew afterwards.
        /// </summary>
        public Task RemoveNodeAsync(Host host)
        {
            return ProcessTask(async () =>
            {
                await _clusterManager.RemoveNodeAsync(host).ConfigureAwait(false);
                _clusterManager.Refresh();
            }, Guid.Empty, null, host.FqdnName, $"Evict node '{host}' from cluster '{host.Cluster}'");
        }

        /// <summary>
        /// Moves what the clustered VM keeps on one shared volume (its configuration, checkpoint
        /// and paging folders and its disks) to the same places on another.
        /// </summary>
        public Task MigrateStorageAsync(VMInfo vm, string storageSrcPath, string storageDestPath)
        {
            return ProcessTask(async () =>
            {
                var parameters = new VirtualMachineStorageMoveParameters();
                using (var settings = vm.GetSettings())
                {
                    parameters.ConfigurationFolder = RebasePath(settings.TryGetPropertyValue<string>("ConfigurationDataRoot"), storageSrcPath, storageDestPath);
                    parameters.SnapshotFolder = RebasePath(settings.TryGetPropertyValue<string>("SnapshotDataRoot"), storageSrcPath, storageDestPath);
                    parameters.PageFileFolder = RebasePath(settings.TryGetPropertyValue<string>("SwapFileDataRoot"), storageSrcPath, storageDestPath);

                    using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                        foreach (var disk in disks)
                        {
                            var path = disk.GetConnection();
                            var destination = RebasePath(path, storageSrcPath, storageDestPath);
                            if (destination != null)
                                parameters.VirtualHardDisks.Add(new VirtualHardDisk(path, disk.TryGetPropertyValue<string>("PoolID")) { DestinationPath = destination });
                        }
                }

                await _clusterManager.MigrateStorage(vm, parameters).ConfigureAwait(false);
            }, vm.VmId, vm.VmName, vm.Host.FqdnName, $"Move storage of VM '{vm.VmName}' from '{storageSrcPath}' to '{storageDestPath}'");
        }

        /// <summary>
        /// The path with its folder <paramref name="from"/> replaced by <paramref name="to"/>;
        /// null for a path outside it.
        /// </summary>
        private static string RebasePath(string path, string from, string to)
        {
            return PathIsEmbeddedCheck(path, from)
                ? to.TrimEnd('\\') + path.Substring(from.TrimEnd('\\').Length)
                : null;
        }

        public Task<Tuple<string, Guid>> CheckClusterNameAsync(Cluster cluster)
        {
            return _clusterManager.CheckOpenAsync(cluster);
        }

        /// <summary>
        /// The cluster the host is a node of, by its name and id; (null, Guid.Empty) for a host
        /// that is none.
        /// </summary>
        public async Task<Tuple<string, Guid>> GetClusterNameAsync(Host host)
        {
            var scope = await host.GetScopeAsync().ConfigureAwait(false);
            var clusterName = HostInfo.GetClusterName(scope);
            if (clusterName == null)
                return new Tuple<string, Guid>(null, Guid.Empty);

            return await CheckClusterNameAsync(new Cluster
            {
                Address = clusterName,
                Login = host.Login,
                Password = host.Password,
                Datacenter = host.Datacenter
            }).ConfigureAwait(false);
        }

        public bool ClusterIsWindows2012(Guid clusterId)
        {
            return _clusterManager.IsAtLeastWindows2012Async(clusterId).GetResult();
        }

        public Task AddVmToClusterAsync(Guid vmId, Host host)
        {
            return ProcessTask(() => _clusterManager.AddVmToClusterAsync(vmId, host), vmId, null, host.FqdnName,
                $"Add VM to cluster '{host.Cluster}'");
        }

        /// <summary>
        /// Removes the VM's role from the cluster; the VM stays on its node.
        /// </summary>
        public Task RemoveVmFromClusterAsync(VMInfo vmInfo)
        {
            return ProcessTask(() => _clusterManager.DeleteVmAsync(vmInfo.Host.ObjectName, vmInfo.Host.ClusterId ?? Guid.Empty, vmInfo.VmId),
                vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"Remove VM '{vmInfo.VmName}' from cluster '{vmInfo.Host.Cluster}'");
        }

        public Task UpdateVmFromClusterAsync(VMInfo vmInfo)
        {
            return ProcessTask(() => _clusterManager.UpdateVirtualMachineAsync(vmInfo.VmId, vmInfo.Host),
                vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"Update the cluster configuration of VM '{vmInfo.VmName}'");
        }

        public Task<VmMigrationData> GetVmMigrationDataAsync(VMInfo vmInfo)
        {
            return new VmMigrationData().InitDataAsync(this, vmInfo);
        }

        /// <summary>
        /// Moves the VM to another host (shared nothing). The manager's Move takes its storage
        /// along, to the paths of <paramref name="migrationParams"/>. Unless its network settings
        /// are kept, the VM first goes to the destination as a planned VM, which
        /// <paramref name="forPlannedVm"/> prepares (remaps) or refuses before the move ends.
        /// </summary>
        public async Task<InvokeResult> MigrateVmAsync(VMInfo vmInfo, VmMigrationParameters migrationParams, Host destinationHost, CancellationToken ct, IProgress<int> progress, Func<CancellationToken, Task<bool>> forPlannedVm)
        {
            var scope = await vmInfo.Host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            var type = migrationParams.MigrationType;
            bool throughPlannedVm = forPlannedVm != null && !type.HasFlag(VmMigrationType.KeepNetworkSettings);
            var migrationType = type.HasFlag(VmMigrationType.Move)
                ? VmMigrationType.VirtualSystemAndStorage
                : type & ~(VmMigrationType.Move | VmMigrationType.KeepNetworkSettings);
            if (migrationType == VmMigrationType.Unknown)
                migrationType = VmMigrationType.VirtualSystem;

            using (var service = new VirtualSystemMigrationService(scope))
            using (var vm = vmInfo.GetVm())
            {
                if (throughPlannedVm)
                {
                    using (var plannedSettings = CreateMigrationSettingData(scope, VmMigrationType.PlannedVirtualSystem))
                        await service.MigrateVirtualSystemToHostAsync(vm.Path.Path, destinationHost.Address, plannedSettings, null, null, progress, ct).ConfigureAwait(false);

                    if (!await forPlannedVm(ct).ConfigureAwait(false))
                    {
                        var destinationScope = await destinationHost.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
                        using (var planned = VirtCommonHelper.GetVmById(destinationScope, vmInfo.VmId, "Msvm_PlannedComputerSystem"))
                        using (var vsms = new VirtualSystemManagementService(destinationScope))
                            await vsms.DestroyVirtualSystemAsync(planned.Path.Path).ConfigureAwait(false);
                        return new InvokeResult { WmiReturnCode = WmiReturnCode.Failed };
                    }
                }

                using (var migrationSettings = CreateMigrationSettingData(scope, migrationType))
                using (var settings = vmInfo.GetSettings())
                {
                    if (throughPlannedVm)
                        migrationSettings["DestinationPlannedVirtualSystemId"] = vmInfo.VmId.ToString().ToUpperInvariant();

                    var newSystemSettings = migrationParams.VirtualMachinePath != null || migrationParams.SnapshotPath != null || migrationParams.SmartPagingFilePath != null;
                    if (migrationParams.VirtualMachinePath != null)
                        settings["ConfigurationDataRoot"] = migrationParams.VirtualMachinePath;
                    if (migrationParams.SnapshotPath != null)
                        settings["SnapshotDataRoot"] = migrationParams.SnapshotPath;
                    if (migrationParams.SmartPagingFilePath != null)
                        settings["SwapFileDataRoot"] = migrationParams.SmartPagingFilePath;

                    var newDisks = new List<string>();
                    using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                        foreach (var disk in disks)
                        {
                            var moving = migrationParams.MovingDisks.FirstOrDefault(d => string.Equals(d.SourcePath, disk.GetConnection(), StringComparison.OrdinalIgnoreCase));
                            if (moving == null)
                                continue;
                            disk.SetConnection(moving.DestinationPath);
                            newDisks.Add(disk.GetCimText());
                        }

                    return await service.MigrateVirtualSystemToHostAsync(vm.Path.Path, destinationHost.Address, migrationSettings,
                        newSystemSettings ? settings : null, newDisks.Count == 0 ? null : newDisks.ToArray(), progress, ct).ConfigureAwait(false);
                }
            }
        }

        private static ManagementObject CreateMigrationSettingData(ManagementScope scope, VmMigrationType migrationType)
        {
            var migrationSettings = scope.CreateClassInstance("Msvm_VirtualSystemMigrationSettingData");
            migrationSettings["MigrationType"] = (ushort)migrationType;
            return migrationSettings;
        }

        /// <summary>
        /// Why the VM of one host cannot move to the other; null when it can.
        /// </summary>
        public string CheckIfMigrationePossible(Host sourceHost, Host destinationHost)
        {
            if (string.Equals(sourceHost.Address, destinationHost.Address, StringComparison.OrdinalIgnoreCase))
                return $"'{sourceHost}' is the source and the destination of the migration.";

            var sourceScope = sourceHost.GetScope(WmiConnectionType.RootVirtualDefault);
            var destinationScope = destinationHost.GetScope(WmiConnectionType.RootVirtualDefault);
            if (!destinationHost.IsSameOrGreaterVersion(sourceHost))
                return $"'{destinationHost}' runs an older version of Windows than '{sourceHost}'.";
            if (!new MigrationSettings(sourceScope).MigrationEnabled)
                return $"Live migrations are not enabled on '{sourceHost}'.";
            if (!new MigrationSettings(destinationScope).MigrationEnabled)
                return $"Live migrations are not enabled on '{destinationHost}'.";
            return null;
        }

        public IReadOnlyList<CsvInfo> GetCsvInfo(Cluster cluster)
        {
            return _clusterManager.GetCsvInfoAsync(cluster).GetResult();
        }

        public async Task<MigrationMappingData> GetMigrationMappingData(VMInfo vmInfo, Host destination)
        {
            var destinationScope = await destination.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            using (var vm = vmInfo.GetVm())
                return GetMigrationMappingData(vm, destinationScope);
        }

        /// <summary>
        /// The destination's switch of the same name for each network adapter of the VM, and
        /// whether an adapter or a Fibre Channel adapter (its virtual SAN) has none there.
        /// </summary>
        public MigrationMappingData GetMigrationMappingData(ManagementObject vm, ManagementScope destinationScope)
        {
            var data = new MigrationMappingData { VmId = Guid.Parse(vm.TryGetPropertyValue<string>("Name")) };
            using (var settings = vm.GetVirtualSystemSettingData("Microsoft:Hyper-V:System:Realized"))
            {
                using (var ports = settings.RetryGetRelated("Msvm_EthernetPortAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent"))
                    foreach (ManagementObject port in ports)
                        using (port)
                        {
                            var switchPath = port.GetConnection();
                            if (string.IsNullOrEmpty(switchPath))
                                continue;
                            string switchName;
                            using (var sourceSwitch = vm.Scope.CreateManagementObject(switchPath))
                                switchName = sourceSwitch.TryGetPropertyValue<string>("ElementName");
                            using (var destinationSwitch = destinationScope.GetFirstOrDefaultWmiObject("Msvm_VirtualEthernetSwitch", $"ElementName = '{switchName?.Replace("\\", "\\\\").Replace("'", "\\'")}'"))
                            {
                                data.AdapterSwitches[port.TryGetPropertyValue<string>("InstanceID")] = destinationSwitch?.Path.Path;
                                data.NeedsAdapterRemap |= destinationSwitch == null;
                            }
                        }

                var sans = VirtualSwitchManagementService.GetSanInfo(destinationScope).Select(s => s.SanName).ToList();
                using (var fcPorts = settings.RetryGetRelated("Msvm_FcPortAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent"))
                    foreach (ManagementObject fcPort in fcPorts)
                        using (fcPort)
                            data.NeedsFcRemap |= !sans.Contains(fcPort.TryGetPropertyValue<string>("PoolID"), StringComparer.OrdinalIgnoreCase);
            }
            return data;
        }

        /// <summary>
        /// Connects the network adapters of the planned VM on the destination to the switches
        /// the mapping found there.
        /// </summary>
        public async Task RemapAdaptersInPlanned(MigrationMappingData mappingData, Host destinationHost)
        {
            var scope = await destinationHost.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            var ports = new List<string>();
            using (var planned = VirtCommonHelper.GetVmById(scope, mappingData.VmId, "Msvm_PlannedComputerSystem"))
            using (var settings = planned.GetVirtualSystemSettingData("Microsoft:Hyper-V:System:Planned"))
            using (var plannedPorts = settings.RetryGetRelated("Msvm_EthernetPortAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent"))
                foreach (ManagementObject port in plannedPorts)
                    using (port)
                    {
                        if (!mappingData.AdapterSwitches.TryGetValue(port.TryGetPropertyValue<string>("InstanceID"), out var switchPath) || switchPath == null)
                            continue;
                        port.SetConnection(switchPath);
                        ports.Add(port.GetCimText());
                    }

            if (ports.Count == 0)
                return;
            using (var vsms = new VirtualSystemManagementService(scope))
                await vsms.ModifyVirtualSystemResourcesAsync(null, ports.ToArray()).ConfigureAwait(false);
        }

        public async Task<MigrationSettings> GetMigrationSettings(Host host)
        {
            return new MigrationSettings(await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false));
        }

        /// <summary>
        /// Writes the host's Replica server settings.
        /// </summary>
        public async Task CommitReplicationChangesAsync(Host host, ReplicationSettings settings)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.HostReplica).ConfigureAwait(false);
            using (var replication = new ReplicationService(scope))
            using (var result = await replication.ModifyServiceSettingsAsync(settings).ConfigureAwait(false))
                if (result.WmiReturnCode != WmiReturnCode.Completed)
                    throw new InvokeMethodException("ModifyServiceSettings", scope, result.WmiReturnCode);
        }

        public async Task CommitMigrationChanges(Host host, MigrationSettings settings)
        {
            if (!await settings.CommitChangesAsync().ConfigureAwait(false))
                throw new InvalidOperationException($"The live migration settings of '{host}' could not be changed.");
        }

        /// <summary>
        /// Lets each of the two hosts delegate to the other the services a live migration uses
        /// (Kerberos constrained delegation in Active Directory).
        /// </summary>
        public async Task SetMigrationDelegatesAsync(Host source, Host destination, WmiCredentials credentials)
        {
            using (var activeDirectory = new ActiveDirectory(source.Address, credentials.Username, credentials.Password))
            {
                await activeDirectory.EnableMigration(await activeDirectory.GetComputerDistinguishedName(source.ObjectName).ConfigureAwait(false), destination.FqdnName).ConfigureAwait(false);
                await activeDirectory.EnableMigration(await activeDirectory.GetComputerDistinguishedName(destination.ObjectName).ConfigureAwait(false), source.FqdnName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The Replica broker of the cluster the host is a node of.
        /// </summary>
        public Task<ReplicaBroker> GetReplicaBrokerAsync(Host host)
        {
            return GetReplicaBrokerAsync(host.Cluster);
        }

        public Task<ReplicaBroker> GetReplicaBrokerAsync(Cluster cluster)
        {
            return _clusterManager.GetReplicaBroker(cluster);
        }

        public ManagementScope GetClusterScope(Cluster cluster)
        {
            return _clusterManager.GetClusterScope(cluster).GetResult();
        }

        /// <summary>
        /// Whether <paramref name="path"/> lies under <paramref name="root"/> (optimizer moves to
        /// shared storage).
        /// </summary>
        private static bool PathIsEmbeddedCheck(string path, string root)
        {
            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(root))
                return false;

            var folder = root.TrimEnd('\\');
            return string.Equals(path.TrimEnd('\\'), folder, StringComparison.OrdinalIgnoreCase)
                   || path.StartsWith(folder + '\\', StringComparison.OrdinalIgnoreCase);
        }
    }
}
