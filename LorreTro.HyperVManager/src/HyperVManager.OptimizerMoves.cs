/*
 * Runs Dynamic Optimization moves for a host group in the background. StartMove registers one task
 * per group name, and CheckMove later collects its result while IsMoving reports whether an entry
 * exists. The task picks running VMs on a source host and tries them one by one, clustered VMs
 * against nodes of the same cluster through OptClusterMigrate first, then the rest through
 * OptMigrate with storage parameters built per target host. It stops after the first successful
 * migration, after also handing VMs linked by NotTogether rules to OptMigrateAny. Success messages
 * and any error are sent as one notification when the task ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    public partial class HyperVManager : IHyperVManager, ITaskList, IDisposable
    {
        #region Optimizer
        /// <summary>
        /// Returns at once; the work runs on a pool task. Every return path inside the task yields
        /// hostUuid, so once finished the task result is always the source host UUID. The task
        /// fills errorMessage and successfulMigrations, which the finally block reads.
        /// </summary>
        public void StartMove(Guid hostUuid, string groupName, Guid[] vmsToMove,
            Dictionary<Guid, string> targetHosts, List<MigrationRule> rules)
        {
            // Source host details are appended only after the host is found, so a missing-host
            // notification carries just this sentence.
            string generalMessage = $"The Dynamic Optimization migration was attempted for host group '{groupName}'.";

            List<string> successfulMigrations = new List<string>();
            string errorMessage = null;

            Task<Guid> migratorTask = Task.Run(async () =>
            {
                try
                {
                    ICollection<Host> hosts = Info.GetHosts();
                    Host host = hosts.FirstOrDefault(p => p.Uuid == hostUuid);

                    if (host == null)
                    {
                        errorMessage = $"The source host with UUID '{hostUuid}' was not found.";
                        return hostUuid;
                    }

                    generalMessage += $" Source host: '{host}' (UUID: '{hostUuid}').";
                    var hostVmList = await GetHostsVmListAsync(new Host[] {host}, CancellationToken.None).ConfigureAwait(false);

                    // Each target key is matched to a known host. Unknown UUIDs and hosts in
                    // maintenance are dropped, and the remaining hosts keep the enumeration order
                    // of targetHosts.
                    List<Host> existingHosts = targetHosts.Select(p => hosts.FirstOrDefault(s => s.Uuid == p.Key)).Where(p => p != null && !p.IsMaintenance()).ToList();

                    if (!existingHosts.Any())
                    {
                        errorMessage = "None of the existing hosts can be used as a destination for a move operation.";
                        return hostUuid;
                    }

                    // Ids that GetVmInfo cannot resolve and VMs that are not running are dropped.
                    List<VMInfo> vmInfoToMove = vmsToMove.Select(p => GetVmInfo(host, p)).Where(p => p != null && p.IsRunning).ToList();

                    // This case only logs at debug level and sets no errorMessage, so no
                    // notification is sent.
                    if (!vmInfoToMove.Any())
                    {
                        string message = "No virtual machines suitable for move operation were found on the source host.";
                        Log.Debug(message);
                        return hostUuid;
                    }

                    if (host.IsCluster())
                    {
                        List<VMInfo> clusteredVms = new List<VMInfo>();

                        // There is no increment on removal, because RemoveAt shifts the next
                        // element into index i. Example: [A(clustered), B, C(clustered)] gives
                        // clusteredVms [A, C] and leaves [B].
                        for (int i = 0; i < vmInfoToMove.Count; )
                        {
                            if (vmInfoToMove[i].IsClustered)
                            {
                                clusteredVms.Add(vmInfoToMove[i]);
                                vmInfoToMove.RemoveAt(i);
                            }
                            else
                            {
                                i++;
                            }
                        }

                        // Only targets in the source host's own cluster are tried. Non-clustered
                        // VMs on a clustered source fall through to the ordinary migration path
                        // below.
                        foreach (Host node in existingHosts.Where(p => p.IsCluster() && p.ClusterId == host.ClusterId))
                        {
                            IList<VMInfo> targetNodeVms = null;

                            foreach (VMInfo vm in clusteredVms)
                            {
                                Host closureNode = node;
                                VMInfo closureVm = vm;
                                MigrationRule[] applicableRules = rules.Where(p => p.VmIds.Contains(closureVm.VmId)).ToArray();

                                if (applicableRules.Length > 0 && targetNodeVms == null)
                                {
                                    targetNodeVms = (await GetHostsVmListAsync(new Host[] {node}, CancellationToken.None).ConfigureAwait(false)).Where(p => p.IsClustered).ToList();
                                }

                                // A VM listed in any rule whose state is not Fulfilled is skipped
                                // for this node, but it is tried again against the next node.
                                if (applicableRules.Any(p => p.State != RuleState.Fulfilled))
                                {
                                    continue;
                                }

                                // On failure the next clustered VM is tried. A failure has already
                                // been logged inside OptClusterMigrate.
                                bool success = await OptClusterMigrate(host, closureNode, closureVm, successfulMigrations).ConfigureAwait(false);

                                if (!success)
                                {
                                    continue;
                                }

                                // Example: a NotTogether rule over {A, B, C} and moving A gives
                                // linkedVmIds {B, C}. Ids from other rule types are not included.
                                Guid[] linkedVmIds = applicableRules.Where(p => p.Type == RuleType.NotTogether).SelectMany(p => p.VmIds).Distinct()
                                    .Where(p => p != closureVm.VmId).ToArray();

                                await OptMigrateAny(host, closureNode, linkedVmIds, hostVmList, null, targetHosts, successfulMigrations).ConfigureAwait(false);
                                // After the first successful cluster move the run ends. The other
                                // clustered VMs and every non-clustered VM stay where they are
                                // until a later StartMove.
                                return hostUuid;
                            }
                        }
                    }

                    // GetVmMigrationDataAsync is invoked once per remaining VM here. The returned
                    // tasks are reused for every target host instead of being requested again.
                    Dictionary<VMInfo, Task<VmMigrationData>> vmPool = vmInfoToMove.ToDictionary(vm => vm, GetVmMigrationDataAsync);

                    List<Host> targetHostPoolSorted = new List<Host>();
                    int uncHostIndex = 0;

                    // Indexing targetHosts is valid because existingHosts was built from its keys.
                    // Hosts whose path is null or empty are skipped. UNC hosts go to the front in
                    // encounter order, for example L1, U1, L2, U2 becomes U1, U2, L1, L2.
                    foreach (Host hostKvp in existingHosts.Where(p => targetHosts[p.Uuid] != null))
                    {
                        string storagePath = targetHosts[hostKvp.Uuid];
                        if (String.IsNullOrEmpty(storagePath)) continue;

                        if (PathHelpers.IsUncPath(storagePath))
                        {
                            targetHostPoolSorted.Insert(uncHostIndex++, hostKvp);
                        }
                        else targetHostPoolSorted.Add(hostKvp);
                    }

                    foreach (Host targetHost in targetHostPoolSorted)
                    {
                        IList<VMInfo> targetHostVms = null;

                        // The UNC check is made on the combined path, not on the raw value.
                        string vmStoragePath = PathHelpers.PathRootCombine(targetHosts[targetHost.Uuid], null, true);
                        bool isUncPath = PathHelpers.IsUncPath(vmStoragePath);

                        // The pool is rebuilt for each target host because the migration
                        // parameters depend on the target and its storage path.
                        List<Tuple<VMInfo, VmMigrationParameters>> vmPoolSorted = new List<Tuple<VMInfo, VmMigrationParameters>>();
                        int uncVmIndex = 0;

                        foreach (var vmInfo in vmPool)
                        {
                            // With the first callback, pairs are appended in order on a UNC
                            // target, but on a local target they are inserted at the running
                            // uncVmIndex. The second callback always puts its pair at the head of
                            // the list.
                            await OptSetMigrationParams(targetHost, isUncPath, vmStoragePath, vmInfo, (vm, parameters) =>
                            {
                                var pair = Tuple.Create(vm, parameters);
                                if (isUncPath)
                                {
                                    vmPoolSorted.Add(pair);
                                }
                                else vmPoolSorted.Insert(uncVmIndex++, pair);
                            }, (vm, parameters) => vmPoolSorted.Insert(0, Tuple.Create(vm, parameters))).ConfigureAwait(false);
                        }

                        foreach (var vmPair in vmPoolSorted)
                        {
                            VMInfo vmInfo = vmPair.Item1;
                            Host destinationHost = targetHost;
                            MigrationRule[] applicableRules = rules.Where(p => p.VmIds.Contains(vmInfo.VmId)).ToArray();

                            if (applicableRules.Length > 0 && targetHostVms == null)
                            {
                                targetHostVms = await GetHostsVmListAsync(new Host[] { targetHost }, CancellationToken.None).ConfigureAwait(false);
                            }

                            // As in the cluster path, a VM with any rule that is not Fulfilled is
                            // skipped for this target only.
                            if (applicableRules.Any(p => p.State != RuleState.Fulfilled))
                            {
                                continue;
                            }

                            // A false result moves on to the next VM on the same target. Once a
                            // target's pool is exhausted, the next target host is tried.
                            bool success = await OptMigrate(host, targetHost, vmPair, successfulMigrations).ConfigureAwait(false);

                            if (!success)
                            {
                                continue;
                            }

                            Guid[] linkedVmIds = applicableRules.Where(p => p.Type == RuleType.NotTogether).SelectMany(p => p.VmIds).Distinct()
                                .Where(p => p != vmInfo.VmId).ToArray();

                            // The sorted pool for this target is passed on, whereas the cluster
                            // path passes null here.
                            await OptMigrateAny(host, destinationHost, linkedVmIds, hostVmList, vmPoolSorted, targetHosts, successfulMigrations).ConfigureAwait(false);
                            return hostUuid;
                        }
                    }

                    // Reached when every candidate was skipped or failed, so nothing was moved.
                    return hostUuid;
                }
                finally
                {
                    // A notification goes out only when an error was recorded or something moved.
                    // A run where every attempt failed, or where an exception escaped the try
                    // block, sends nothing.
                    if (errorMessage != null || successfulMigrations.Any())
                        _notifier.Notify(new OptimizerNotification
                        {
                            GeneralMessage = generalMessage,
                            ErrorMessage = errorMessage,
                            SuccessfulMigrations = successfulMigrations
                        });
                }
            });

            // The group stays registered until CheckMove reads the completed result.
            _groupMigration.Add(groupName, migratorTask);
        }

        /// <summary>
        /// Stays true after the task has finished, until CheckMove has consumed the result.
        /// </summary>
        public bool IsMoving(string group)
        {
            return _groupMigration.ContainsKey(group);
        }

        public Guid CheckMove(string groupName)
        {
            // Guid.Empty means the move is still running, or none is registered for the group. The
            // entry stays until a completed result is read, and reading it frees the group for a
            // new StartMove.
            if (!_groupMigration.TryGetValue(groupName, out var migration) || !migration.IsCompleted) return Guid.Empty;

            Guid taskGuid = migration.GetResult();
            _groupMigration.Remove(groupName);
            
            return taskGuid;
        }

        private async Task<bool> OptClusterMigrate(Host host, Host targetNode, VMInfo info, List<string> migrList)
        {
            const string operationName = "Cluster migration";

            try
            {
                // Cluster moves here always request the Quick migration type.
                LorreTro.Clustering.Enums.ClusterVmMigrationType type = LorreTro.Clustering.Enums.ClusterVmMigrationType.Quick;

                Log.Info($"{operationName} started for VM '{info.VmName}' from host '{host.ObjectName}' to host '{targetNode.ObjectName}'");
                // The result of ProcessTask is not inspected, so only a thrown exception marks
                // this move as failed, unlike OptMigrate, which also checks the WMI return code.
                await ProcessTask(() => MigrateAsync(info, targetNode, null, type),
                    info.VmId, info.VmName, host.FqdnName,
                    $"{operationName} of VM '{info.VmName}' from host '{host.ObjectName}' to host '{targetNode.ObjectName}'").ConfigureAwait(false);

                string message = $"{operationName} completed for VM '{info.VmName}' from host '{host.ObjectName}' to host '{targetNode.ObjectName}'";
                Log.Info(message);
                migrList.Add(message);
                return true;
            }
            catch (Exception e)
            {
                // LorreTro exceptions are logged by message only. Any other exception is logged
                // with context and the exception itself.
                if (e is LorreTroException)
                    Log.Error(e.Message);
                else Log.Error($"{operationName} from host '{host.ObjectName}' to host '{targetNode.ObjectName}' " +
                               $"for VM '{info.VmName}' failed", e);

                return false;
            }
        }

        /// <summary>
        /// Builds the preparation step that MigrateVmAsync receives. It returns false, without
        /// remapping, when the mapping needs adapter or Fibre Channel remapping; otherwise it
        /// remaps adapters for the planned VM and returns true.
        /// </summary>
        private Func<CancellationToken, Task<bool>> OptPreparePlanned(Host target, VMInfo vmInfo)
        {
            return async p =>
            {
                var migrationMappingData = await GetMigrationMappingData(vmInfo, target).ConfigureAwait(false);

                if (migrationMappingData.NeedsAdapterRemap || migrationMappingData.NeedsFcRemap) return false;

                await RemapAdaptersInPlanned(migrationMappingData, target).ConfigureAwait(false);

                return true;
            };
        }

        private async Task<bool> OptMigrate(Host host, Host targetHost, Tuple<VMInfo, VmMigrationParameters> vmMigrParams, List<string> migrList)
        {
            const string operationName = "Migration";

            VMInfo pInfo = vmMigrParams.Item1;
            VmMigrationParameters pMigrationParams = vmMigrParams.Item2;

            try
            {
                Log.Info($"{operationName} started for VM '{pInfo.VmName}' from host '{host.ObjectName}' to host '{targetHost.ObjectName}'");

                InvokeResult taskResult = await ProcessTask(
                    () => MigrateVmAsync(pInfo, pMigrationParams, targetHost, CancellationToken.None, null, OptPreparePlanned(targetHost, pInfo)),
                    pInfo.VmId, pInfo.VmName, host.FqdnName,
                    $"{operationName} of VM '{pInfo.VmName}' from host '{host.ObjectName}' to host '{targetHost.ObjectName}'").ConfigureAwait(false);

                // A non-success return code yields false with no error log entry and no message in
                // the list.
                if (taskResult.WmiReturnCode != WmiReturnCode.Success) return false;

                string message = $"{operationName} completed for VM '{pInfo.VmName}' from host '{host.ObjectName}' to host '{targetHost.ObjectName}'";
                Log.Info(message);
                migrList.Add(message);
                return true;
            }
            catch (Exception e)
            {
                // Every exception is logged with host and VM context, including LorreTro
                // exceptions, which OptClusterMigrate logs by message only.
                Log.Error($"{operationName} from host '{host.ObjectName}' to host '{targetHost.ObjectName}' " +
                          $"for VM '{pInfo.VmName}' failed", e);
                return false;
            }
        }
        #endregion
    }
}
