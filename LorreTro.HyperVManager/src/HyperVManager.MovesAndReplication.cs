/*
 * Part of the HyperVManager class that plans VM moves between hosts and wraps Hyper-V replication
 * operations. OptMigrateAny narrows the requested VMs and sends clustered VMs that stay inside one
 * cluster to OptClusterMigrate. For the remaining VMs it gets move parameters, reusing presorted
 * ones or building them with OptSetMigrationParams, and passes each to OptMigrate. Most
 * replication methods get a WMI scope, either the HostReplica connection or the VM's own, and run
 * their work through ProcessTask with the VM id, name, host FQDN and a description. A shared
 * test-replica lookup backs the test-failover, stop and initiate-failover paths.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;
using log4net;

#endregion

namespace LorreTro.HyperVManager
{
    public partial class HyperVManager : IHyperVManager, ITaskList, IDisposable
    {
        /// <summary>
        /// Awaits the VM's migration data and reports the result through one of two callbacks. If
        /// the storage is UNC and every disk is UNC and passes PathIsEmbeddedCheck against the
        /// storage root, the parameters go to onUncFound with no disks or paths set. If free space
        /// at the target is below the summed disk values, it returns without calling either
        /// callback. Otherwise it relocates all disks and VM files to vmStoragePath and calls
        /// onMixed.
        /// </summary>
        private static async Task OptSetMigrationParams(Host target, bool isUncPath, string vmStoragePath,
            KeyValuePair<VMInfo, Task<VmMigrationData>> vmInfoMigrData, Action<VMInfo, VmMigrationParameters> onUncFound,
            Action<VMInfo, VmMigrationParameters> onMixed)
        {
            var migrationParams =
                new VmMigrationParameters(VmMigrationType.Move | VmMigrationType.KeepNetworkSettings);

            var migrationDisks = (await vmInfoMigrData.Value.ConfigureAwait(false)).VmDisks;

            // All() is true for an empty disk set, so a VM with no disks on UNC storage takes the
            // onUncFound branch.
            if (isUncPath && migrationDisks.All(p => p.Key.IsUncPath() &&
                                                     PathIsEmbeddedCheck(p.Key.PathRootCombine(null, true),
                                                         Path.GetPathRoot(vmStoragePath))))
            {
                onUncFound(vmInfoMigrData.Key, migrationParams);
                return;
            }

            // Example: disks of 10 GB and 30 GB sum to 40 GB, so with 35 GB free the VM gets no
            // parameters at all.
            if (DiskHelper.GetPathFreeSpace(target.GetScope(), vmStoragePath) <
                migrationDisks.Aggregate(0UL, (current, disk) => current + disk.Value))
                return;

            // Each disk keeps its file name but is placed under the storage path, e.g. a disk
            // named vm1.vhdx gets a target built from "vm1.vhdx" and vmStoragePath.
            migrationParams.MovingDisks = migrationDisks.Select(disk =>
                new MovingVirtualDisk(disk.Key,
                    Path.GetFileName(disk.Key).PathRootCombine(vmStoragePath, true))).ToArray();

            // Smart paging, snapshot and configuration files all share the single storage path.
            migrationParams.SmartPagingFilePath = migrationParams.SnapshotPath = migrationParams.VirtualMachinePath =
                vmStoragePath;

            onMixed(vmInfoMigrData.Key, migrationParams);
        }

        private async Task OptMigrateAny(Host sourse, Host destination, IEnumerable<Guid> vmIds,
            IList<VMInfo> hostVmList, List<Tuple<VMInfo, VmMigrationParameters>> vmPoolSorted,
            Dictionary<Guid, string> targetHosts, List<string> migrList)
        {
            var clusterMigration = new List<VMInfo>();

            // Rebinding to a new filtered list keeps the RemoveAt calls below from changing the
            // caller's list.
            hostVmList =
                new List<VMInfo>(
                    hostVmList.Where(p => vmIds.Contains(p.VmId)));

            // Clustered VMs are split out only when both hosts belong to the same cluster;
            // otherwise they take the storage move path like any other VM.
            if (sourse.IsCluster() && destination.IsCluster() && sourse.ClusterId == destination.ClusterId)
            {
                // The index advances only for kept VMs, because RemoveAt shifts the next VM into
                // slot i. Example: [A clustered, B] removes A, then checks B at index 0, then
                // stops.
                for (var i = 0; i < hostVmList.Count;)
                {
                    var vmInfo = hostVmList[i];

                    if (!vmInfo.IsClustered)
                    {
                        i++;
                        continue;
                    }

                    clusterMigration.Add(vmInfo);
                    hostVmList.RemoveAt(i);
                }
            }

            // The indexer throws if the destination's Uuid has no entry in targetHosts.
            var hostStorage = targetHosts[destination.Uuid];

            // With no storage path, non-clustered VMs are not moved, but the clustered ones below
            // still are.
            if (!string.IsNullOrEmpty(hostStorage))
            {
                var vmStoragePath = hostStorage.PathRootCombine(null, true);
                var isUncPath = vmStoragePath.IsUncPath();
                var linkedVmList = new List<Tuple<VMInfo, VmMigrationParameters>>();

                // One callback serves both outcomes, so UNC-found and relocated VMs land in the
                // same list, and VMs without enough space are left out.
                Action<VMInfo, VmMigrationParameters> addToList =
                    (info, parameters) => linkedVmList.Add(new Tuple<VMInfo, VmMigrationParameters>(info, parameters));

                foreach (var linkedVm in hostVmList)
                {
                    // vmPoolSorted may be null; then every VM gets freshly computed parameters.
                    var existing =
                        vmPoolSorted?.FirstOrDefault(p => p.Item1.VmId == linkedVm.VmId);

                    if (existing != null)
                    {
                        linkedVmList.Add(existing);
                    }
                    else
                    {
                        // Migration data is fetched and awaited one VM at a time.
                        await
                            OptSetMigrationParams(destination, isUncPath, vmStoragePath,
                                new KeyValuePair<VMInfo, Task<VmMigrationData>>(linkedVm,
                                    GetVmMigrationDataAsync(linkedVm)), addToList, addToList).ConfigureAwait(false);
                    }
                }

                // Moves start only after all parameters are collected, and run one after another.
                foreach (var linkedVmPair in linkedVmList)
                    await OptMigrate(sourse, destination, linkedVmPair, migrList).ConfigureAwait(false);
            }

            // Cluster migrations run last, after all storage moves have finished.
            foreach (var clusteredVm in clusterMigration)
                await OptClusterMigrate(sourse, destination, clusteredVm, migrList).ConfigureAwait(false);
        }

        public async Task<VmReplicationInfo> GetVmReplicationInfoAsync(VMInfo vmInfo)
        {
            var scope = await vmInfo.Host.GetScopeAsync(WmiConnectionType.HostReplica).ConfigureAwait(false);

            return await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId,
                vmInfo.Host.GetHostObjectPath(scope),
                vmInfo.Host.FqdnName).ConfigureAwait(false);
        }

        /// <summary>
        /// The replication relationship is created before replication is started. startTime
        /// defaults to a default DateTime and is passed through unchanged.
        /// </summary>
        public async Task EnableReplicationAsync(VMInfo vmInfo, ReplicationSettingData data,
            DateTime startTime = new DateTime())
        {
            await ProcessTask(async () =>
            {
                var scope = await vmInfo.Host.GetScopeAsync(WmiConnectionType.HostReplica).ConfigureAwait(false);

                using (var vm = vmInfo.GetVm())
                using (var replicationSource = new ReplicationService(scope))
                {
                    await replicationSource.CreateReplicationRelationshipAsync(vm, data).ConfigureAwait(false);
                    await replicationSource.StartReplicationAsync(vm.ToString(), startTime).ConfigureAwait(false);
                }

                return true;
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Enable replication of VM '{vmInfo.VmName}'").ConfigureAwait(false);
        }

        /// <summary>
        /// Commit runs through the HostReplica connection of the VM's host.
        /// </summary>
        public Task<InvokeResult> CommitFailoverAsync(VMInfo vmInfo)
        {
            return ProcessTask(async () =>
            {
                using (var replicationService = new ReplicationService(vmInfo.Host.GetScope(WmiConnectionType.HostReplica)))
                    return await replicationService.CommitFailoverAsync(vmInfo.ManagementObjectPath).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Commit failover replication of VM '{vmInfo.VmName}'");
        }

        /// <summary>
        /// Unlike commit and cancel, reversal uses the VM's own scope rather than a HostReplica
        /// connection.
        /// </summary>
        public Task<InvokeResult> ReverseReplicationAsync(VMInfo vmInfo, ReplicationSettingData data)
        {
            return ProcessTask(async () =>
            {
                using (var replicationService = new ReplicationService(vmInfo.Scope))
                    return await replicationService.ReverseReplicationRelationshipAsync(vmInfo.ManagementObjectPath, data).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Reverse replication of VM '{vmInfo.VmName}'");
        }

        /// <summary>
        /// Stops the VM before reverting the failover.
        /// </summary>
        public Task<InvokeResult> CancelFailoverAsync(VMInfo vmInfo)
        {
            return ProcessTask(async () =>
            {
                await StopVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);

                using (
                    var replicaService =
                        new ReplicationService(vmInfo.Host.GetScope(WmiConnectionType.HostReplica)))
                    return await replicaService.RevertFailoverAsync(vmInfo.ManagementObjectPath);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Cancel failover replication of VM '{vmInfo.VmName}'");
        }

        /// <summary>
        /// The extension call passes true and the VM's path along with the host object path from
        /// the same scope.
        /// </summary>
        public async Task ExtendReplicationAsync(VMInfo vmInfo, VmReplicationInfo info, ReplicationSettingData data,
            DateTime startTime = new DateTime())
        {
            await ProcessTask(async () =>
            {
                var scope = vmInfo.Scope;

                await info.ExtendReplica(vmInfo.Scope,
                    vmInfo.Host.GetHostObjectPath(scope),
                    data, true, vmInfo.ManagementObjectPath, startTime).ConfigureAwait(false);

                return true;
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Extend replication of VM '{vmInfo.VmName}'").ConfigureAwait(false);
        }

        /// <summary>
        /// The task description adds "extended " only when removeExtended is set.
        /// </summary>
        public Task RemoveReplicationAsync(VMInfo vmInfo, VmReplicationInfo vmReplicationInfo, bool removeExtended)
        {
            return ProcessTask(async () =>
            {
                await
                    vmReplicationInfo.RemoveReplicationAsync(vmInfo.Scope,
                        vmInfo.Host.GetHostObjectPath(vmInfo.Scope), removeExtended).ConfigureAwait(false);
                return true;
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Remove {(removeExtended ? "extended " : string.Empty)}replication of VM '{vmInfo.VmName}'");
        }

        /// <summary>
        /// Finds the test replica as the first Msvm_ComputerSystem related through
        /// Msvm_ReplicaSystemDependency, or null when there is none.
        /// </summary>
        private static async Task<System.Management.ManagementObject> GetTestReplicaObjectAsync(VMInfo vmInfo)
        {
            using (var vm = vmInfo.GetVm())
                return await vm.RetryGetFirstOrDefaultRelatedAsync("Msvm_ComputerSystem",
                    "Msvm_ReplicaSystemDependency").ConfigureAwait(false);
        }

        /// <summary>
        /// Blocks on the async lookup through GetResult. A null result is allowed inside the using
        /// block.
        /// </summary>
        public bool IsTestReplicaPresent(VMInfo vmInfo)
        {
            using (var testObj = GetTestReplicaObjectAsync(vmInfo).GetResult())
                return testObj != null;
        }

        /// <summary>
        /// Wraps the found test system as a VMInfo on the same host as the source VM.
        /// </summary>
        public async Task<VMInfo> GetTestReplicaAsync(VMInfo vmInfo)
        {
            using (var testObj = await GetTestReplicaObjectAsync(vmInfo).ConfigureAwait(false))
            {
                if (testObj == null) return null;

                return new VMInfo(vmInfo.Host, new ComputerSystem(testObj));
            }
        }

        public List<ReplicationRecoveryPoint> GetReplicationRecoveryPoints(VMInfo vmInfo)
        {
            return ReplicationRecoveryPoint.GetRecoveryPoints(vmInfo.Scope, vmInfo.VmId);
        }

        /// <summary>
        /// Stops any running test failover first. A null point sends a null recovery point path.
        /// </summary>
        public async Task<InvokeResult> InitiateFailoverAsync(VMInfo vmInfo, ReplicationRecoveryPoint point = null)
        {
            return await ProcessTask(async () =>
            {
                await StopTestFailoverAsync(vmInfo).ConfigureAwait(false);

                using (var replicaService = new ReplicationService(vmInfo.Scope))
                    return
                        await replicaService.InitiateFailoverAsync(vmInfo.ManagementObjectPath, point?.WmiPath).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Initiate failover replication of VM '{vmInfo.VmName}'").ConfigureAwait(false);
        }

        /// <summary>
        /// Runs outside ProcessTask. Any return code other than Completed yields null, and a
        /// successful call can still yield null if no test replica is found.
        /// </summary>
        public async Task<VMInfo> TestReplicaSystemAsync(VMInfo vmInfo, ReplicationRecoveryPoint point = null)
        {
            using (var replicaService = new ReplicationService(vmInfo.Scope))
            {
                var result =
                        await replicaService.TestReplicaSystemAsync(vmInfo.ManagementObjectPath, point?.WmiPath).ConfigureAwait(false);

                if (result.WmiReturnCode != WmiReturnCode.Completed)
                    return null;

                return await GetTestReplicaAsync(vmInfo).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Without a test replica it returns early, and no task is recorded.
        /// </summary>
        public async Task StopTestFailoverAsync(VMInfo vmInfo)
        {
            var testVm = await GetTestReplicaAsync(vmInfo).ConfigureAwait(false);

            if (testVm == null) return;

            await
                ProcessTask(async () =>
                {
                    await StopVmAsync(testVm.Host, testVm.VmId).ConfigureAwait(false);

                    return true;
                }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                    $"Stop test failover replication of VM '{vmInfo.VmName}'").ConfigureAwait(false);
        }

        /// <summary>
        /// Planned failover is requested as a state change to Replicating with the flag set to
        /// false.
        /// </summary>
        public Task<InvokeResult> PlannedFailoverAsync(VMInfo vmInfo, VmReplicationInfo vmReplicationInfo)
        {
            return ProcessTask(() =>
                vmReplicationInfo.RequestReplicationStateChange(vmInfo.Scope, vmInfo.Host.GetHostObjectPath(vmInfo.Scope),
                    ReplicationRequestedState.Replicating,
                    false), vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName,
                $"Request planned failover replication of VM '{vmInfo.VmName}'");
        }

        /// <summary>
        /// Reads the host's replication settings through a HostReplica scope; the service is
        /// disposed after the read.
        /// </summary>
        public async Task<ReplicationSettings> GetReplicationSettingsAsync(Host host)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.HostReplica).ConfigureAwait(false);

            using (var replication = new ReplicationService(scope))
                return replication.GetReplicationSettings();
        }


        /// <summary>
        /// Returns the statistics task directly, without ProcessTask, so no task is recorded for
        /// this read.
        /// </summary>
        public Task<Tuple<ReplicationStatistics[], CimError[]>> GetReplicationStatisticsAsync(
            VmReplicationInfo vmReplicationInfo, VMInfo vmInfo, bool forExtended)
        {
            return vmReplicationInfo.GetStatisticsAsync(vmInfo.Scope, vmInfo.Host.GetHostObjectPath(vmInfo.Scope),
                forExtended);
        }
    }
}
