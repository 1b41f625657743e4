/*
 * Adapts one failover cluster to the manager: it opens the cluster under impersonation, waits for
 * the cluster's object caches to load, and then answers queries for nodes, VMs, disks and CSVs. It
 * also moves, adds, renames and deletes clustered VMs, and changes node state. GetClusterInitTask
 * runs Initialize once, which calls Open and then polls the CacheManager flags until they are set
 * or a minute passes. Open creates the ClusterAdapter that the VM operations need, so it must run
 * before them. Migrations start a group move and then follow MSCluster_Resource WMI events to
 * decide when the move has ended and how it ended. Cluster callbacks are turned into the
 * ClusterVmAddedOrRemoved and ClusterNodeStateChanged events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Linq.SqlClient;
using System.IO;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Text;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterHelpers;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.QueryHelpers;
using LorreTro.FailoverClustering.StorageHelpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;
using LorreTro.WMI.CIMObjects;
using log4net;
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.ExceptionsHelpers;
using LorreTro.FailoverClustering.SafeHelpers;
using LorreTro.Helpers;
using BitConverter = System.BitConverter;
// The cluster's own migration state and resource kinds, not the Hyper-V ones of LorreTro.Virtualization.Enums.
using MigrationState = LorreTro.FailoverClustering.Enums.ClusterMigrationState;
using ClusterResourceTypeKind = LorreTro.Clustering.Enums.ResourceKind;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    public class ClusterManagerAdapter : IDisposable
    {
        /// <summary>
        /// A logger shared by every instance, named after this class.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ClusterObjects.Cluster _cluster;
        private readonly WmiAdapter _wmiAdapter;
        /// <summary>
        /// Replaced by each Initialize run and cancelled by a finished cache wait and by Dispose.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// The cache wait gives up after this time; with the 100 ms poll below, that is at most
        /// about 600 checks.
        /// </summary>
        private static TimeSpan _waitForCacheFillTimeout = TimeSpan.FromMinutes(1);

        private static readonly TimeSpan CheckCacheTimeout = TimeSpan.FromMilliseconds(100);
        /// <summary>
        /// Static and writable, so a change applies to every instance. A migration that reports no
        /// end within these 10 minutes is reported as failed.
        /// </summary>
        public static TimeSpan MigrationTimeout = new TimeSpan(0, 10, 0);

        /// <summary>
        /// The object is built while impersonating the cluster's account. Access and COM failures
        /// are rethrown with the cluster address and that account, so a failed connection shows
        /// which credentials were used. The callbacks are attached before Open so no cache
        /// notification is missed.
        /// </summary>
        public ClusterManagerAdapter(Manager.Interfaces.Cluster clusterObj)
        {
            using (var impersonator = new ClusterImpersonator(clusterObj))
            {
                try
                {
                    _cluster = new ClusterObjects.Cluster(clusterObj, ClusterAccessRights.GenericAll);
                    // Marks the cluster as not ready until Initialize finishes.
                    _cluster.ClusterObj.Initialized(false);
                    _wmiAdapter = new WmiAdapter(_cluster);

                    _cluster.VmListChanged = OnVmListChanged;
                    _cluster.NodeStateChanged = OnNodeStateChanged;
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw ex.CreateDetailedException(@"to cluster: '{0}'".FormatString(clusterObj.Address), impersonator.Account);
                }
                catch (COMException ex)
                {
                    throw ex.CreateDetailedException(@"cluster: '{0}'".FormatString(clusterObj.Address), impersonator.Account);
                }
            }
        }

        private object _syncGetClusterInitTask;

        /// <summary>
        /// Creates the lock object on first use. CompareExchange keeps the first object stored, so
        /// concurrent first callers all lock the same instance.
        /// </summary>
        private object SyncGetClusterInitTask
        {
            get
            {
                if (_syncGetClusterInitTask == null)
                    Interlocked.CompareExchange(ref _syncGetClusterInitTask, new object(), null);
                return _syncGetClusterInitTask;
            }
        }

        private Task _clusterInitTask;

        /// <summary>
        /// Starts Initialize only once and hands every caller the same task. A task that failed or
        /// timed out stays cached, so later callers see the same outcome.
        /// </summary>
        internal Task GetClusterInitTask()
        {
            lock (SyncGetClusterInitTask)
            {
                return _clusterInitTask ?? (_clusterInitTask = Initialize());
            }
        }


        /// <summary>
        /// Opens the cluster, waits for the caches, and only then marks the cluster initialized. A
        /// cancellation is rethrown as it is, and a timeout is rethrown without being logged. Any
        /// other error is logged and then rethrown.
        /// </summary>
        async private Task Initialize()
        {
            try
            {
                // A fresh source, so that an earlier cancellation does not end this run's cache
                // wait at once.
                _cancellationTokenSource = new CancellationTokenSource();
                var ct = _cancellationTokenSource.Token;

                _cluster.ClusterObj.Initialized(false);


                Log.DebugFormat("'{0}' ClusterManagerAdapter Open".FormatString(_cluster.Name));
                await Open(ct);

                Log.DebugFormat("'{0}' ClusterManagerAdapter WaitForCache".FormatString(_cluster.Name));
                // Once CacheLoaded is true, even after an earlier timeout, the wait is skipped.
                if (!CacheLoaded)
                {
                    await WaitForCacheFilling(_cancellationTokenSource).ConfigureAwait(false);
                }

                _cluster.ClusterObj.Initialized(true);
                Log.DebugFormat("'{0}' ClusterManagerAdapter Initialized".FormatString(_cluster.Name));
            }
            catch (Exception ex)
            {
                if (ex is OperationCanceledException) throw;
                if (!(ex is TimeoutException))
                    Log.Error(ex);
                throw;
            }

        }


        internal event EventHandler<ClusterVmAddedOrRemovedEventArgs> ClusterVmAddedOrRemoved;
        internal event EventHandler<ClusterNodeStateChangedEventArgs> ClusterNodeStateChanged;

        /// <summary>
        /// Translates the node name into the node id and raises ClusterVmAddedOrRemoved. When
        /// nothing is subscribed, no lookup is done. When the resulting id is Guid.Empty, no event
        /// is raised.
        /// </summary>
        private void OnVmListChanged(string nodeName)
        {
            var handler = ClusterVmAddedOrRemoved;
            if (handler != null)
            {
                var nodeId = _cluster.Id.Mutate(GetNodeIdByName(nodeName));
                if (Guid.Empty != nodeId)
                    handler(this, new ClusterVmAddedOrRemovedEventArgs(_cluster.ClusterObj.Id, nodeId, nodeName));
            }
        }

        /// <summary>
        /// Same translation as OnVmListChanged, but it raises ClusterNodeStateChanged and passes on
        /// the new state.
        /// </summary>
        private void OnNodeStateChanged(string nodeName, NodeState nodeState)
        {
            var handler = ClusterNodeStateChanged;
            if (handler != null)
            {
                var nodeId = _cluster.Id.Mutate(GetNodeIdByName(nodeName));
                if (Guid.Empty != nodeId)
                    handler(this, new ClusterNodeStateChangedEventArgs(_cluster.ClusterObj.Id, nodeId, nodeName, nodeState));
            }
        }


        /// <summary>
        /// Replaces _clusterAdapter on every call. Every method that uses _clusterAdapter therefore
        /// needs this method to have run first.
        /// </summary>
        public Task Open(CancellationToken ct)
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                _cluster.ClusterObj.Initialized(false);
                _clusterAdapter = new ClusterAdapter(_wmiAdapter, _cluster);
                return _clusterAdapter.Open(_cluster.GetClusterScope(), ct);
            }
        }

        public bool CacheLoaded { get; private set; }

        public string Name
        {
            get { return _cluster.Name; }
        }

        /// <summary>
        /// Races a polling task against a timeout task that share one source, and whichever ends
        /// first cancels the other. When the caches load, the timeout's delay is cancelled and
        /// WhenAll throws a cancellation, which is swallowed. When the minute passes, the poll is
        /// cancelled and WhenAll rethrows the TimeoutException.
        /// </summary>
        async private Task WaitForCacheFilling(CancellationTokenSource cts)
        {
            var ct = cts.Token;
            var taskWaitCacheFilling = Task.Run(async () =>
            {
                try
                {
                    // All four caches (resources, groups, nodes and resource types) must report
                    // loaded. The loop checks again every 100 ms.
                    while (!(_cluster.CacheManager.ResourceCacheLoaded && _cluster.CacheManager.GroupCacheLoaded
                        && _cluster.CacheManager.NodeCacheLoaded && _cluster.CacheManager.ResourceTypeCacheLoaded))
                    {
                        await Task.Delay(CheckCacheTimeout, ct).ConfigureAwait(false);
                    }
                    cts.Cancel();
                }
                finally
                {
                    // Set in finally, so CacheLoaded also becomes true when the poll ends by
                    // timeout or cancellation.
                    CacheLoaded = true;
                }
            });

            var taskTimeout = Task.Run(async () =>
            {
                //The method should throw timeout exception when Timeout is reached / expired.
                await Task.Delay(_waitForCacheFillTimeout, ct).ConfigureAwait(false);
                cts.Cancel();
                throw new TimeoutException("Timeout exceeded during wait for cluster '{0}' initialize. Timeout: {1}"
                    .FormatString(_cluster.Name, _waitForCacheFillTimeout.ToReadableString()));

            });

            try
            {
                await Task.WhenAll(taskWaitCacheFilling, taskTimeout).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs the clusterable-disk detection against this cluster. No result is returned.
        /// </summary>
        public void GetClusterableDisks()
        {
            var clusterableDisks = new ClusterableDisks();
            clusterableDisks.DetermineClusterableDisks(_cluster);
        }


        /// <summary>
        /// Builds one Host per cluster node and reports each node's state through the callback. A
        /// node with no known state is reported as (NodeState)(-1). For example, node "N1" in
        /// domain "corp.local" gets the name "N1.corp.local".
        /// </summary>
        public List<Host> GetAllNodes(UpdateHostStateDelegate updateHostState)
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                var hosts = new List<Host>();
                var nodes = _cluster.GetNodes();
                foreach (var node in nodes)
                {
                    var state = node.State ?? (NodeState)(-1);
                    var host = new Host(_cluster.Id.Mutate(node.Id),
                        string.Format("{0}.{1}", node.Name, _cluster.DomainName),
                        node.Name, node.Fqdn, _cluster.ClusterObj.Datacenter, _cluster.ClusterObj);
                    // Starts the VMMS service update for the host without waiting for it.
                    host.UpdateVmmsService().Forget();
                    updateHostState(host, state);
                    hosts.Add(host);
                }
                return hosts;
            }
        }

        private Guid GetNodeIdByName(string nodeName)
        {
            return _wmiAdapter.Nodes.GetNodeIdFromName(nodeName);
        }

        /// <summary>
        /// Lists the VMs owned by the host's node in two queries: first the VM groups owned by the
        /// node, then the VM resources inside those groups. An unknown node gives an empty list.
        /// </summary>
        public List<VMInfo> GetAllVms(Host host)
        {
            var  nodeName = host.ObjectName;
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                var nodeId = GetNodeIdByName(nodeName);
                if (Guid.Empty == nodeId) return new List<VMInfo>();

                var queryInfo = new QueryInfo
                {
                    WhereLambdaExpression = g => g.GroupType == GroupType.VirtualMachine && g.OwnerNode.Id == nodeId
                };
                var groupIds = _cluster.Select(queryInfo).Select(g => g.Id).ToList();

                queryInfo = new QueryInfo
                {
                    WhereLambdaExpression = r => r.ResourceType.ResourceKind == ClusterResourceTypeKind.VirtualMachine
                        && groupIds.Contains(r.OwnerGroup.Id)
                };
                return _cluster.Select(queryInfo).Select(clusterResource =>
                {
                    var vmId = clusterResource.VmId;

                    var ownerGroupName = clusterResource.OwnerGroup.Name;

                    // The group state gives the VM state: Online maps to Running, Offline maps to
                    // Off, and any other state maps to Unknown.
                    return new VMInfo(vmId, ownerGroupName, host,
                        clusterResource.OwnerGroup.GroupState == GroupState.Online ? VmComputerSystemState.Running :
                            (clusterResource.OwnerGroup.GroupState == GroupState.Offline ? VmComputerSystemState.Off : VmComputerSystemState.Unknown))
                    { ClusterVmName = clusterResource.OwnerGroup.Name };
                }).Where(vm => Guid.Empty != vm.VmId).ToList();
            }
        }

        /// <summary>
        /// Returns every physical-disk resource with its size and volumes. A disk whose details
        /// cannot be read is still listed, with Capacity 0 and only the volumes collected before
        /// the error.
        /// </summary>
        public IReadOnlyList<PhysicalDiskInfo> GetClusterDisks()
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                var queryResourceInfo = new QueryInfo
                {
                    WhereLambdaExpression = r => r.ResourceType.ResourceKind == ClusterResourceTypeKind.PhysicalDisk
                };
                var allDisks = _cluster.Select(queryResourceInfo);

                var physicalDisks = new List<PhysicalDiskInfo>();
                foreach (var disk in allDisks)
                {
                    var diskSize = 0UL;
                    var volumes = new List<DiskVolume>();
                    try
                    {
                        // The CSV list is fetched again for each disk. It is used to give a volume
                        // the friendly CSV path when the CSV resource has the disk's name.
                        var csvVolumes = GetCsvVolumes();
                        var clusterDisk = disk.GetClusterDisk();
                        if (clusterDisk != null)
                        {
                            diskSize = clusterDisk.Size;
                            foreach (var diskPartition in clusterDisk.Partitions)
                            {
                                // Free space and size are given in MiB using integer division, so
                                // 5,368,709,120 bytes become 5120 and any remainder is dropped.
                                var diskVolume = new DiskVolume(diskPartition.VolumeGuid, diskPartition.Label,
                                    diskPartition.Name, diskPartition.FileSystem, (uint) (diskPartition.FreeSpace/(1024*1024)),
                                    (uint) (diskPartition.Size/(1024*1024)));

                                var csvVolume = csvVolumes == null ? null
                                    : csvVolumes.FirstOrDefault(c => c.SharedVolumeResourceName == disk.Name);
                                if (csvVolume != null)
                                    diskVolume.FriendlyVolumeName = csvVolume.FriendlyVolumeName;
                                volumes.Add(diskVolume);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logged at debug level only, so one unreadable disk does not stop the
                        // rest of the list.
                        Log.Debug(ex);
                    }

                    var diskInfo = new PhysicalDiskInfo
                    {
                        Id = disk.Id,
                        Name = disk.Name,
                        State = disk.ResourceState,
                        OwnerNode = disk.GetOwnerNodeName(),
                        Capacity = diskSize,
                        Volumes = volumes,
                    };
                    physicalDisks.Add(diskInfo);
                }
                return physicalDisks;
            }
        }

        /// <summary>
        /// Looks up the group's current owner in the WMI adapter's name-to-owner map. The lock is
        /// the one held while groups load, so no half-loaded map is read. An unknown group gives
        /// null.
        /// </summary>
        private string GetOwnerNode(string groupName)
        {
            lock (_wmiAdapter.Groups.LoadingGroupLock)
            {
                string ownerNodeName;
                if (_wmiAdapter.MappingGroupNameOwnerNode.TryGetValue(groupName, out ownerNodeName))
                    return ownerNodeName;
            }
            return null;
        }

        private IReadOnlyList<ClusterSharedVolumeInfo> GetCsvVolumes()
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                return _wmiAdapter.Resource.GetCsvVolumes();
            }
        }

        /// <summary>
        /// Uses the first CSV as the default location and returns null when the cluster has none.
        /// </summary>
        public string GetDefaultCsvPath()
        {
            var volumes = GetCsvVolumes();
            return !(volumes != null && volumes.Any()) ? null : volumes[0].FriendlyVolumeName;
        }

        public void AddVirtualMachine(Guid vmId, string ownerNodeName)
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                _clusterAdapter.AddVirtualMachine(vmId, ownerNodeName);
            }
        }

        public void RenameVm(Guid vmId, string newName, string ownerNodeName)
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                _clusterAdapter.RenameVm(vmId, newName, ownerNodeName);
                // Raises the list-changed notification so subscribers reload this node's VMs after
                // the rename.
                _cluster.VmListChanged?.Invoke(ownerNodeName);
            }
        }

        /// <summary>
        /// A VM the cluster no longer knows is treated as already deleted. The caches are
        /// invalidated and the node's VM list is announced as changed instead of failing. Any other
        /// error is logged and rethrown.
        /// </summary>
        public void DeleteVirtualMachine(string nodeName, Guid vmId)
        {
            try
            {
                Log.DebugFormat("{0} with id: '{1}'", "DeleteVirtualMachine", vmId);
                _clusterAdapter.DeleteVirtualMachine(vmId);
            }
            catch (ClusterObjectNotFoundException ex)
            {
                Log.WarnFormat("{0} error {1}", "DeleteVirtualMachine", ex.Message);
                _cluster.CacheManager.Invalidate();
                _cluster.VmListChanged?.Invoke(nodeName);
            }
            catch (Exception ex)
            {
                Log.Error("DeleteVirtualMachine", ex);
                throw;
            }
        }

        /// <summary>
        /// A missing VM resource only logs a warning, so bringing an absent VM online is not an
        /// error.
        /// </summary>
        public void Online(Guid vmId)
        {
            try
            {
                _clusterAdapter.Online(vmId);
            }
            catch (ClusterObjectNotFoundException ex)
            {
                Log.Warn(ex.Message);
            }
        }
        /// <summary>
        /// Like Online, a missing VM resource only logs a warning.
        /// </summary>
        public void Offline(Guid vmId)
        {
            try
            {
                _clusterAdapter.Offline(vmId);
            }
            catch (ClusterObjectNotFoundException ex)
            {
                Log.Warn(ex.Message);
            }
        }

        /// <summary>
        /// Does nothing on clusters older than Windows Server 2012.
        /// </summary>
        public void UpdateVirtualMachine(Guid vmId, string ownerNodeName)
        {
            if (!IsAtLeastWindows2012()) return;
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                _clusterAdapter.UpdateVirtualMachineSettings(vmId);
            }
        }

        public ManagementScope GetClusterScope()
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                return _cluster.GetClusterScope();
            }
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed;

        /// <summary>
        /// Runs only once. Cleanup happens only on an explicit Dispose; the finalizer only sets the
        /// flag. The order is: mark the cluster not ready, cancel any pending cache wait, close the
        /// adapter, then release the cluster and the WMI connection.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
            {
                _cluster.ClusterObj.Initialized(false);
                _cancellationTokenSource.Cancel();
                _clusterAdapter?.Close();
                _cluster?.Dispose();
                _wmiAdapter?.Dispose();
            }
            _disposed = true;
        }

        ~ClusterManagerAdapter()
        {
            Dispose(false);
        }


        #endregion

        public bool IsAtLeastWindows2012()
        {
            return _cluster.IsAtLeastWindows2012;
        }
        
        /// <summary>
        /// Waits for the migration task while following WMI events for the VM's cluster resource.
        /// The wait ends in three ways: when the task ends, when cts is cancelled because the
        /// resource failed or checkMigrationState matched after the start, or when
        /// ctsWaitTerminated is cancelled because the resource was deleted, the VM moved away, or
        /// the watcher stopped. Whatever the ending, it returns the last status and any error text
        /// from the Hyper-V migration job. Cancelling ct is the only case that throws to the
        /// caller.
        /// </summary>
        private async Task<MigrationError> RunActionAndWaitForMigrationState(Task<MigrationStatus> task,
            string migrationInfo, Guid vmId, ClusterGroup group, string originalNode,
            Predicate<MigrationState> checkStartMigrationState, Predicate<MigrationState> checkMigrationState,
            IProgress<int> progress, CancellationTokenSource ctsWaitTerminated, CancellationToken ct = default(CancellationToken))
        {
            var cts = new CancellationTokenSource();
            var started = false;
            MigrationStatus lastMigrationStatus = null;
            var migrationError = new MigrationError();

            // The Hyper-V scope used for the migration-job error text exists only on Windows
            // Server 2012 and later.
            var virtScope = IsAtLeastWindows2012()
                ? _wmiAdapter.Scope.CloneScope(WmiConnectionType.Virtualization)
                : null;
            // Runs on the watcher's event thread. It only updates the shared flags and status and
            // cancels the sources. Errors are logged here because they cannot reach the awaiting
            // code.
            NewEventArrivedEventHandler clusterResourceUpdated = (sender, eventArgs) =>
            {
                try
                {
                    using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                    {
                        if (wmiChangeInfo.Operation == WmiOperation.Modified
                            || wmiChangeInfo.Operation == WmiOperation.Deleted)
                        {
                            using (var wmiObject = wmiChangeInfo.TargetInstance)
                            {
                                // A deleted resource ends the wait. If no status was seen before,
                                // the migration is counted as Completed.
                                if (wmiChangeInfo.Operation == WmiOperation.Deleted)
                                {
                                    // If there's no progress, assume migration succeeded
                                    if (lastMigrationStatus == null)
                                        lastMigrationStatus = new MigrationStatus(vmId, MigrationState.Completed, null, -1);

                                    ctsWaitTerminated.Cancel();
                                    Log.Info("{0} resource migrated".FormatString(migrationInfo));
                                }

                                // Try migration progress/status
                                var resource = new Resource(wmiObject);
                                var status = MigrationStatus.GetMigrationStatus(resource);
                                if (ReferenceEquals(status, null) == false && status.VmId == vmId)
                                {
                                    // Store this so we can report it back as the VM exits
                                    lastMigrationStatus = status;

                                    Log.Debug("MigrationState (VM Id: {0}: {1}".FormatString(vmId.ToUpperString(), status.MigrationState));
                                    // State None while the group is no longer on the original node
                                    // means the move has already happened, so the result is
                                    // Completed and the wait ends.
                                    if (status.MigrationState == MigrationState.None && GetOwnerNode(group.Name) != originalNode)
                                    {
                                        lastMigrationStatus = new MigrationStatus(vmId, MigrationState.Completed, null, -1);
                                        ctsWaitTerminated.Cancel();
                                        Log.Info(@"{0} resource already migrated".FormatString(migrationInfo));
                                    }
                                    // For a quick migration, the first status event counts as the
                                    // start. For a live migration, the start is the first state
                                    // above None.
                                    if (!started &&
                                        checkStartMigrationState(status.MigrationState))
                                    {
                                        started = true;
                                        Log.Info(@"{0} started".FormatString(migrationInfo));
                                    }

                                    // The end check runs only after the start has been seen.
                                    // Otherwise the None state before a live migration begins
                                    // would end the wait at once. A failed resource ends the wait
                                    // at any time.
                                    if (!cts.IsCancellationRequested &&
                                        (resource.State == ResourceState.FailedState ||
                                         started && checkMigrationState(status.MigrationState)))
                                    {
                                        cts.Cancel();
                                    }

                                    // Negative progress values are not reported.
                                    if (progress != null
                                        && status.MigrationProgress >= 0)
                                    {
                                        Log.Debug(@"{0} progress: {1}%".FormatString(migrationInfo, status.MigrationProgress));
                                        progress.Report(status.MigrationProgress);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Cluster Resource operation event handler failed", ex);
                }
            };
            // If the watcher stops, the wait is ended rather than left until the timeout.
            EventStoppedEventHandler stopHandler = (sender, eventArgs) => ctsWaitTerminated.Cancel();

            // Create a watcher and listen for events
            using (var clusterManagementWatcher = new WmiManagementEventWatcher(_wmiAdapter.Scope,
                new WqlEventQuery(@"__InstanceOperationEvent",
                    new TimeSpan(0, 0, 0, 1),
                    @"TargetInstance ISA '{0}'".FormatString(WmiClusterClassNames.Properties.MSCluster_Resource.Name))))
            {
                // The query polls every second for any operation on MSCluster_Resource instances.
                // The handlers are attached before Start so no early event is lost.
                clusterManagementWatcher.Stopped += stopHandler;
                clusterManagementWatcher.EventArrived += clusterResourceUpdated;
                clusterManagementWatcher.Start();

                try
                {
                    // The chained WithCancellation calls tie this wait to the caller's token, to
                    // the end-of-migration source cts, and to the termination source. The catch
                    // below tells which one ended it.
                    await task.WithCancellation(ct).WithCancellation(cts.Token).WithCancellation(ctsWaitTerminated.Token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Only the caller's own cancellation propagates. Cancellation by the watcher
                    // returns the status gathered from events.
                    if (ct.IsCancellationRequested) throw;
                    if (cts.Token.IsCancellationRequested)
                    {
                        migrationError.Status = lastMigrationStatus;
                        GetMigrationError(ref migrationError, virtScope, vmId);
                        return migrationError;
                    }
                    migrationError.Status = lastMigrationStatus;
                    GetMigrationError(ref migrationError, virtScope, vmId);
                    return  migrationError;
                }
                // Reached when the task ended by itself. In MigrateAsyncAndWait that means the
                // 10-minute delay ran out and the result is null, which is then reported as a
                // failure.
                migrationError.Status = task.Result;
                GetMigrationError(ref migrationError, virtScope, vmId);
                return migrationError;
            }
        }

        /// <summary>
        /// Fills in the error text from the first Msvm_MigrationJob whose VirtualSystemName is the
        /// VM id. It is skipped without a Hyper-V scope or with an empty id. WMI errors are
        /// ignored, so the text is added only when it can be read.
        /// </summary>
        private static void GetMigrationError(ref MigrationError migrationError, ManagementScope virtScope, Guid vmId)
        {
            if (virtScope == null || Guid.Empty == vmId) return;
            try
            {
                using (var job = WmiHelper.GetFirstOrDefaultWmiObject(virtScope, WmiVirtClassNames.Msvm_MigrationJob.Name,
                    @"VirtualSystemName='{0}'".FormatString(vmId)))
                {
                    var errorString = job?.TryGetPropertyValue<string>(WmiVirtPropertyNames.ErrorDescription, false);
                    if (!string.IsNullOrEmpty(errorString))
                        migrationError.ErrorDescription = errorString;
                }
            }
            catch (ManagementException)
            {
            }
        }

        /// <summary>
        /// The result of one migration wait: the final status and any error text from the migration
        /// job.
        /// </summary>
        public class MigrationError
        {
            public int Progress;
            public string ErrorDescription;
            public MigrationStatus Status;
        }

        public Task QuickMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null)
        {
            return MigrateAsyncAndWait(vm, host, ClusterVmMigrationType.Quick, progress);
        }

        public Task LiveMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null)
        {
            return MigrateAsyncAndWait(vm, host, ClusterVmMigrationType.Live, progress);
        }
        
        /// <summary>
        /// Builds the text used in the migration log lines, for example "Live migration
        /// '&lt;vm&gt;' to node 'N2'". A null host reads "Best Possible Node".
        /// </summary>
        private static string GetMigrationInformation(VMInfo vm, Host host, ClusterVmMigrationType migrationType)
        {
            return string.Format("{0} migration '{1}' to node '{2}'",
                    migrationType == ClusterVmMigrationType.Quick ? "Quick" : "Live",
                    vm.GetVmInformation(),
                    host == null ? "Best Possible Node" : host.ObjectName);
        }

        /// <summary>
        /// Runs the whole migration on the thread pool and returns a task that faults with
        /// MigrationFailed unless a final status was seen that is neither Failed nor Timeout.
        /// Errors from finding the group, starting the move or waiting are kept as the inner
        /// exception of that failure.
        /// </summary>
        private Task MigrateAsyncAndWait(VMInfo vm, Host host, ClusterVmMigrationType migrationType, IProgress<int> progress = null)
        {
            return Task.Run(() =>
            {
                var ctsWaitMigrationTerminated = new CancellationTokenSource();
                Exception ex = null;
                var migrationError = string.Empty;
                var migrationInfo = GetMigrationInformation(vm, host, migrationType);
                var migrationFailed = false;
                try
                {
                    // Obtain the groups
                    var group = _clusterAdapter.GetResourceGroupForVmId(vm.VmId);
                    if (group == null) throw new InvalidOperationException(@"VM cluster resource group not found for {0}".FormatString(vm.GetVmInformation()));
                    var workNode = GetOwnerNode(group.Name);
                    // Starts the move at once, then holds the task open for MigrationTimeout. The
                    // watcher ends it early by cancelling ctsWaitMigrationTerminated. If
                    // MigrateAsync throws, the task faults, the wait rethrows, and the catch below
                    // records the error.
                    var task = Task.Run<MigrationStatus>(async () =>
                    {
                        MigrateAsync(vm, group, host, migrationType, migrationInfo);
                        // Add a timeout in here.
                        await Task.Delay(MigrationTimeout, ctsWaitMigrationTerminated.Token);
                        return null;
                    }, ctsWaitMigrationTerminated.Token);

                    // The wait's result is taken synchronously inside this Task.Run. A live
                    // migration starts on the first state above None and ends on None or any state
                    // at or above Timeout. A quick migration counts as started on its first
                    // status.
                    var result = RunActionAndWaitForMigrationState(
                        task,
                        migrationInfo,
                        vm.VmId,
                        group,
                        workNode,
                        migrationState => migrationType == ClusterVmMigrationType.Quick || migrationState > MigrationState.None,
                        migrationState => migrationState == MigrationState.None || migrationState >= MigrationState.Timeout,
                        progress, ctsWaitMigrationTerminated)
                        .GetResult();

                    // True only when a status exists and is neither Failed nor Timeout. A null
                    // result or status, for example after the 10-minute timeout, leaves it false
                    // and leads to the exception below.
                    migrationFailed = result?.Status != null 
                        && result.Status.MigrationState != MigrationState.Failed
                        && result.Status.MigrationState != MigrationState.Timeout;
                        // Error text is added to the log line only when a status other than None
                        // exists.
                        migrationError = GetErrorInfo(result);
                }
                catch (Exception exception)
                {
                    ex = exception;
                }
                var status = string.Format("{0} {1}", migrationInfo,
                    migrationFailed
                        ? "succeeded"
                        : "failed.{0}".FormatString(migrationError));
                Log.Info(status);
                
                // The exception keeps the migration type, source host, VM name and braced VM id.
                // It also carries the logged status line and any exception caught above.
                if (!migrationFailed)
                    throw new LorreTroException(new ErrorInfo(ErrorCode.MigrationFailed,
                        new[]
                        {
                            "MigrationType", migrationType.ToString(),
                            "Source Host", vm.Host.ToString(),
                            "VMName", vm.VmName,
                            "VmId", vm.VmId.ToString("B")
                        }),
                        ex, status);
            });
        }

        /// <summary>
        /// For example, the description "Access denied" gives " Error: Access denied.". There is no
        /// text when there is no status or the state is None.
        /// </summary>
        private static string GetErrorInfo(MigrationError migrationError)
        {
            if (migrationError?.Status == null || migrationError.Status.MigrationState == MigrationState.None)
                return string.Empty;
            var sb = new StringBuilder();
            if (!string.IsNullOrEmpty(migrationError.ErrorDescription))
                sb.AppendFormat(@" Error: {0}.", migrationError.ErrorDescription);

            return sb.ToString();
        }

        /// <summary>
        /// Starts the move without waiting for it to finish. Windows Server 2012 and later use a
        /// group move that carries the migration type. Older clusters use the VM start-migration
        /// control code for live moves, and MoveClusterGroup for quick moves. An empty destination
        /// name lets the cluster pick the node.
        /// </summary>
        private void MigrateAsync(VMInfo vm, ClusterGroup group,
            Host host, ClusterVmMigrationType migrationType, string migrationInfo)
        {
            Log.Info("{0} starting ...".FormatString(migrationInfo));

            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                var destinationNode = host == null ? string.Empty : host.ObjectName;

                if (_cluster.IsAtLeastWindows2012)
                {
                    // The same migration type is given for both the VM configuration resource and
                    // the VM resource.
                    var propList = new List<Tuple<string, ClusterVmMigrationType>>
                    {
                        new Tuple<string, ClusterVmMigrationType>(@"Virtual Machine Configuration", migrationType),
                        new Tuple<string, ClusterVmMigrationType>(@"Virtual Machine", migrationType)
                    };
                    // The buffer holds a 4-byte count, then for each property a name entry of
                    // header plus aligned UTF-16 name, and a value entry of header plus 4-byte
                    // value. "Virtual Machine Configuration" has 29 characters, so its name takes
                    // (29+1)*2 = 60 bytes, and 68 with its 8-byte header. "Virtual Machine" takes
                    // 32 bytes, and 40 with its header.
                    var byteCount = 4; //(nPropertyCount)
                    foreach (var prop in propList)
                    {
                        byteCount += SafeNativeMethods.ClusterMacros.AlignClusProp(8 + (prop.Item1.Length + 1) * 2);
                        byteCount += 16;
                        byteCount += 4;
                    }

                    // The array starts zeroed, so the unwritten name terminator and the skipped
                    // padding stay zero.
                    var data = new byte[byteCount];

                    var index = 0;
                    Array.Copy(BitConverter.GetBytes(propList.Count), data, 4);
                    index += 4;  //move past count
                    foreach (var prop in propList)
                    {
                        var valueSize = (prop.Item1.Length + 1) * 2;
                        Array.Copy(BitConverter.GetBytes(0x00040003), 0, data, index, 4);
                        index += 4;
                        Array.Copy(BitConverter.GetBytes(valueSize), 0, data, index, 4);
                        index += 4;
                        // GetBytes adds no terminator. The extra 2 bytes counted in valueSize are
                        // the zeros already in the array.
                        var valueName = Encoding.Unicode.GetBytes(prop.Item1);
                        Array.Copy(valueName, 0, data, index, valueName.Length);
                        index += SafeNativeMethods.ClusterMacros.AlignClusProp(valueSize);
                        Array.Copy(BitConverter.GetBytes(0x00010002), 0, data, index, 4);
                        index += 4;
                        Array.Copy(BitConverter.GetBytes(4), 0, data, index, 4);			//length of data
                        index += 4;
                        Array.Copy(BitConverter.GetBytes((int)prop.Item2), 0, data, index, 4);	//data
                        index += 4;
                        index += 4;  //4 bytes - padding, this isn't aligned
                        Array.Copy(BitConverter.GetBytes(0), 0, data, index, 4);
                    }

                    // If the move fails, the group returns to its source node. The move is queued
                    // with high priority.
                    _wmiAdapter.Group.MoveToNewNodeParams(group.Id,
                        GroupMoveFlags.ReturnToSourceNodeOnError | GroupMoveFlags.Queued | GroupMoveFlags.HighPriority,
                        destinationNode, data);

                }
                else
                {
                    if (migrationType != ClusterVmMigrationType.Quick)
                    {
                        var vmId = vm.VmId;
                        var vmResource = _clusterAdapter.GetResourceForVmId(vmId);

                        // The destination name is passed in an unmanaged buffer. A null buffer is
                        // passed when no destination was given.
                        vmResource?.ExecuteOnResource(Guid.Empty, vmResource.Name,
                            resource => vmResource
                                .ExecuteOnControlCode(resource,
                                    CLUSCTL_RESOURCE_CODES.CLUSCTL_RESOURCE_VM_START_MIGRATION,
                                    string.IsNullOrEmpty(destinationNode)
                                        ? null
                                        : SafeNativeMethods.UnmanagedBuffer.Create(destinationNode)
                                )
                        );
                    }
                    else
                    {
                        ClusterNode destinationClusterNode = null;
                        if (!string.IsNullOrEmpty(destinationNode))
                        {
                            // The destination must be a known cluster node; an unknown name stops
                            // the move before any handle is opened.
                            destinationClusterNode = _cluster.Select<ClusterNode>(new QueryInfo()).FirstOrDefault(n => n.Name == destinationNode);
                            if (destinationClusterNode == null)
                                throw new InvalidOperationException("Destination node: {0} not found".FormatString(destinationNode));
                        }

                        using (var node = destinationClusterNode == null ? null
                            : SafeNativeMethods.OpenClusterNode(_cluster.ClusterHandle, destinationClusterNode.Name))
                        {
                            if (destinationClusterNode != null && (node == null || node.IsInvalid))
                                throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenClusterNode failed");
                            using (var groupObj = SafeNativeMethods.OpenClusterGroup(_cluster.ClusterHandle, group.Name))
                            {
                                if (groupObj == null || groupObj.IsInvalid)
                                    throw new Win32Exception(Marshal.GetLastWin32Error(), "OpenClusterGroup failed");

                                // With no destination, a new handle that was never opened is
                                // passed. IO_PENDING means the move goes on in the background and
                                // is not an error. Any other code except success throws.
                                var lret = (int)SafeNativeMethods.MoveClusterGroup(groupObj, node ?? new SafeHClusterNode());
                                if (lret == SafeNativeMethods.ERROR_IO_PENDING)
                                    Log.Debug(@"Quick migration operation in progress ...");
                                else if (lret != SafeNativeMethods.ERROR_SUCCESS)
                                    throw new Win32Exception(lret, "Quick migration failed");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the node state on a pool thread under the cluster's impersonation.
        /// </summary>
        public Task<NodeState> GetNodeStateAsync(string nodeName)
        {
            return Task.Run(() =>
            {
                using (new ClusterImpersonator(_cluster.ClusterObj))
                {
                    return _wmiAdapter.Nodes.GetNodeState(nodeName);
                }
            });
        }

        /// <summary>
        /// Pauses the node on a pool thread. drain and targetNode are passed on to the WMI call
        /// unchanged.
        /// </summary>
        public Task PauseAsync(string nodeName, bool drain, string targetNode = null)
        {
            return Task.Run(() =>
            {
                using (new ClusterImpersonator(_cluster.ClusterObj))
                {
                    _wmiAdapter.Node.Pause(nodeName, drain, targetNode);
                }
            });
        }

        public Task ResumeAsync(string nodeName, ClusterNodeResumeFailbackType failbackType)
        {
            return Task.Run(() =>
            {
                using (new ClusterImpersonator(_cluster.ClusterObj))
                {
                    _wmiAdapter.Node.Resume(nodeName, failbackType);
                }
            });
        }

        public Task AddNodeAsync(string nodeName)
        {
            return Task.Run(() =>
            {
                using (new ClusterImpersonator(_cluster.ClusterObj))
                {
                    _wmiAdapter.Cluster.AddNode(nodeName);
                }
            });
        }

        /// <summary>
        /// Only creating the task happens inside the impersonation block; the removal itself runs
        /// later on a pool thread.
        /// </summary>
        public Task RemoveNodeAsync(string nodeName)
        {
            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                return Task.Run(() => _wmiAdapter.Cluster.RemoveNode(nodeName));
            }
        }

        /// <summary>
        /// Moves the VM's storage through the VM's cluster resource. Clusters older than Windows
        /// Server 2012 get NotSupportedException, and a VM with no cluster resource gets
        /// InvalidOperationException.
        /// </summary>
        public void MigrateStorage(VMInfo vm, VirtualMachineStorageMoveParameters machineStorageMoveParameters)
        {
            if (!IsAtLeastWindows2012()) 
                throw new NotSupportedException();

            using (new ClusterImpersonator(_cluster.ClusterObj))
            {
                var clusterResource = _clusterAdapter.GetResourceForVmId(vm.VmId);
                if(clusterResource == null)
                    throw new InvalidOperationException(@"Can't find {0}".FormatString(vm.GetVmInformation()));
                _cluster.Server.Resource.VirtualMachineMoveStorage(clusterResource.Name, vm.Host.ToString(), machineStorageMoveParameters);
            }
        }

        /// <summary>
        /// Maps each CSV to a CsvInfo and returns an empty list when the CSV list is null.
        /// </summary>
        public IReadOnlyList<CsvInfo> GetCsvInfo()
        {
            var csvVolumes = GetCsvVolumes();
            return csvVolumes?.Select(v => new CsvInfo
            {
                Size = v.Partition.Size,
                FriendlyName = v.FriendlyVolumeName,
                VolumeName = v.Partition.Label,
                ResourceName = v.SharedVolumeResourceName,
                FreeSpace = (ulong)v.Partition.FreeSpace,
                PercentFree = v.Partition.PercentFree,
                PoolId = v.PoolId
            }).ToList() ?? new List<CsvInfo>();
        }

        public Tuple<string, Guid> GetClusterNames()
        {
            Log.Debug(@"ClusterManagerAdapter {0} returns: FQDN Name: ".FormatString(System.Reflection.MethodBase.GetCurrentMethod().Name)
                + @"'{0}', Id: '{1}'".FormatString(_cluster.FqdnName, _cluster.Id));
            return new Tuple<string, Guid>(_cluster.FqdnName, _cluster.Id);
        }

        /// <summary>
        /// Finds the Hyper-V Replica Broker group by its group type and throws InstanceNotFound
        /// when there is none. It then reads the resource that has the group's name and the
        /// resource of type Virtual Machine Replication Broker, and passes all three to
        /// ReplicaBroker.
        /// </summary>
        public ReplicaBroker GetReplicaBroker()
        {
            var scopeVirt = _wmiAdapter.Scope;
            using (var resourceGroup = WmiHelper.GetFirstOrDefaultWmiObject(scopeVirt,
                WmiClusterClassNames.Properties.MSCluster_ResourceGroup.Name, "GroupType = {0}".FormatString((int)GroupType.VMReplicaBroker)))
            {
                if (resourceGroup == null)
                    throw InstanceNotFound.Create("Hyper-V Replica Broker role is not found");
                var groupResource = new ResourceGroup(resourceGroup);
                var groupName = groupResource.Name;
                var managementObjectBroker = WmiHelper.GetFirstWmiObject(scopeVirt,
                    WmiClusterClassNames.Properties.MSCluster_Resource.Name,
                    @"Name = '{0}'".FormatString(groupName));

                var managementObjectBrokerResource = WmiHelper.GetFirstWmiObject(scopeVirt,
                    WmiClusterClassNames.Properties.MSCluster_Resource.Name,
                    @"Type = '{0}'".FormatString(@"Virtual Machine Replication Broker"));

                return new ReplicaBroker(resourceGroup, managementObjectBroker, managementObjectBrokerResource);
            }
        }

        /// <summary>
        /// Null until Open runs, and replaced on every Open. Close is called on it during Dispose.
        /// </summary>
        private ClusterAdapter _clusterAdapter;
    }
}
