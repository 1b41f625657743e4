/*
 * Keeps one adapter per failover cluster and routes cluster queries and VM or node operations to
 * it. The first call that passes a Cluster object creates the adapter. Concurrent callers share
 * one AsyncLazy load. The load stores the adapter, hooks its events, and then waits for the
 * adapter's own init task. A failed init is remembered for 60 seconds: during that window, new
 * loads for the same cluster rethrow the stored exception instead of trying again. Node lists are
 * cached per cluster. Adapter VM-list and node-state events are matched against that cache and
 * passed to the two delegates given to Init.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.ExtensionHelpers;
using LorreTro.FailoverClustering.ClusterHelpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;
using log4net;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// Callers must call Init before node lists or adapter events are used. Both GetHostsAsync and
    /// the event handlers invoke the delegates supplied there.
    /// </summary>
    public class FailoverClusterManager : IClusterManager, IDisposable
    {
        /// <summary>
        /// Only adapters that have been stored here can be reached through the Guid-based
        /// operations below.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, ClusterManagerAdapter> _clusterAdapters = new ConcurrentDictionary<Guid, ClusterManagerAdapter>();
        /// <summary>
        /// Maps a cluster id to the time of its last failed adapter init and the exception it
        /// threw. This plain Dictionary is only read or written while holding SyncInit.
        /// </summary>
        private readonly Dictionary<Guid, Tuple<DateTime, Exception>> _failedClusters = new Dictionary<Guid, Tuple<DateTime, Exception>>();
        /// <summary>
        /// Node lists from GetHostsAsync. ResolveClusterNode and OwnerNodeExists read only this
        /// cache and never query the cluster.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, IReadOnlyList<Host>> _clusterNodes = new ConcurrentDictionary<Guid, IReadOnlyList<Host>>();
        private readonly object _syncClusterNodes = new object();
        private readonly object _syncDictLazyLoads = new object();
        /// <summary>
        /// Holds one pending or finished adapter load per cluster id, so concurrent first calls
        /// share a single init. Where code holds both locks, _syncDictLazyLoads is taken inside
        /// SyncInit.
        /// </summary>
        private readonly Dictionary<Guid, AsyncLazy<ClusterManagerAdapter>> _dictLazyListLoads = new Dictionary<Guid, AsyncLazy<ClusterManagerAdapter>>();

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Length of time a recorded init failure blocks new attempts, for example a failure at
        /// 10:00:00 is rethrown at 10:00:30 but cleared and retried at 10:01:05.
        /// </summary>
        private static readonly TimeSpan FailedClusterClearTimeout = new TimeSpan(0, 0, 60);
        private UpdateHostVmListDelegate _updateHostVmList;
        private UpdateHostStateDelegate _updateHostState;
        private object _syncInit;
        private bool _disposed;


        #region IClusterManager Members

        /// <summary>
        /// Stores the callbacks used for host state during node listing and for adapter events;
        /// nothing checks them for null.
        /// </summary>
        public void Init(UpdateHostVmListDelegate updateHostVmList, UpdateHostStateDelegate updateHostState)
        {
            _updateHostVmList = updateHostVmList;
            _updateHostState = updateHostState;
        }

        /// <summary>
        /// Disposes every cached adapter and forgets every pending load under SyncInit, so the next
        /// call for any cluster builds a fresh adapter. Cached node lists and failure records are
        /// left untouched.
        /// </summary>
        private void ClearClusterAdapters()
        {
            lock (SyncInit)
            {
                _clusterAdapters.Values.ForEach(a => a.Dispose());
                _clusterAdapters.Clear();
                lock (_syncDictLazyLoads)
                {
                    _dictLazyListLoads.Clear();
                }
            }
        }

        public void Close()
        {
            ClearClusterAdapters();
        }

        #endregion


        /// <summary>
        /// Creates the lock object on first use. CompareExchange installs an object only while the
        /// field is still null, so every thread ends up locking the same instance.
        /// </summary>
        private object SyncInit
        {
            get
            {
                if (_syncInit == null)
                    Interlocked.CompareExchange(ref _syncInit, new object(), null);

                return _syncInit;
            }
        }


        #region Public methods

        /// <summary>
        /// Returns list of <see cref="Host"/> members of specified cluster 
        /// </summary>
        /// <param name="cluster"><see cref="Cluster"/> to list hosts from</param>
        /// <returns>List of <see cref="Host"/></returns>
        public async Task<IReadOnlyList<Host>> GetHostsAsync(Cluster cluster)
        {
            try
            {
                lock (_syncClusterNodes)
                {
                    IReadOnlyList<Host> nodes;
                    // An empty cached list counts as a miss and triggers a fresh query, so only a
                    // non-empty result is served from cache.
                    if (_clusterNodes.ContainsKey(cluster.Id))
                    {
                        nodes = _clusterNodes[cluster.Id];
                        if (nodes.Any())
                            return nodes;
                    }
                }

                // The lock is released before awaiting, so two callers can both query the cluster;
                // the last one to finish overwrites the cache entry.
                var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
                var nodes2 = adapter.GetAllNodes(_updateHostState);

                // Every host gets the cluster's login and password. The using block disposes the
                // credential's secret once all hosts have their copy set.
                var cred = cluster.GetLoginPass();
                using (cred.Value)
                {
                    nodes2.ForEach(host =>
                    {
                        host.Login = cred.Key;
                        host.SetSecurePassword(cred.Value);
                    });
                }

                lock (_syncClusterNodes)
                {
                    _clusterNodes[cluster.Id] = nodes2;
                }
                return nodes2;

            }
            catch (Exception ex)
            {
                // Any failure, including a null cluster or an adapter init error, is wrapped with
                // the cluster's text and original message; the original exception stays as the
                // inner exception.
                throw new InvalidOperationException(string.Format("Could not retrieve cluster nodes for '{0}'. Error: {1}", cluster, ex.Message), ex);
            }
        }


        /// <summary>
        /// Returns list of <see cref="VMInfo"/> stored on specified cluster node
        /// </summary>
        /// <param name="host"><see cref="Host"/> to list vms on</param>
        public async Task<IReadOnlyList<VMInfo>> ListAllVmInfoAsync(Host host)
        {
            try
            {
                var adapter = await GetClusterAdapterAsync(host.Cluster).ConfigureAwait(false);
                var vms = adapter.GetAllVms(host);
                
                return vms;
            }
            catch (InvalidOperationException invEx)
            {
                // Only InvalidOperationException, such as an init timeout or a missing adapter, is
                // turned into a warning and an empty list; other exceptions propagate to the
                // caller.
                Log.Warn(invEx.Message + " on " + host.ObjectName + " in cluster " + host.Cluster);
            }
            return new List<VMInfo>();
        }

        /// <summary>
        /// Returns list of <see cref="PhysicalDiskInfo"/> on specified cluster
        /// </summary>
        /// <param name="cluster"></param>
        public async Task<IReadOnlyList<PhysicalDiskInfo>> GetClusterDisksAsync(Cluster cluster)
        {
            var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
            return adapter.GetClusterDisks();
        }

        /// <summary>
        /// Returns default path for cluster shared volumes
        /// </summary>
        /// <param name="host"></param>
        public async Task<string> GetDefaultCsvPathAsync(Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.Cluster).ConfigureAwait(false);
            var defaultCsvPath = adapter.GetDefaultCsvPath();
            // A null or empty path from the adapter is reported as having no CSV volumes, so
            // callers never receive an empty path.
            if (string.IsNullOrEmpty(defaultCsvPath))
                throw new InvalidOperationException("No CSV volumes exists");

            return defaultCsvPath;
        }

        /// <summary>
        /// Adds spectified vm to cluster
        /// </summary>
        /// <param name="vmId">Unique Id of Vm</param>
        /// <param name="host"><see cref="Host"/> where Vm is located</param>
        public async Task AddVmToClusterAsync(Guid vmId, Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.Cluster).ConfigureAwait(false);
            adapter.AddVirtualMachine(vmId, host.ToString());
        }

        /// <summary>
        /// Renames VM on specified cluster node
        /// </summary>
        /// <param name="vmId">Unique Id of Vm</param>
        /// <param name="host"><see cref="Host"/> where Vm is located</param>
        /// <param name="newName">New name of VM</param>
        public async Task RenameVmAsync(Guid vmId, string newName, Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.Cluster).ConfigureAwait(false);
            adapter.RenameVm(vmId, newName, host.ToString());
        }

        /// <summary>
        /// Returns scope for cluster management
        /// </summary>
        /// <param name="cluster">Cluster to get scope for</param>
        public async Task<ManagementScope> GetClusterScope(Cluster cluster)
        {
            var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
            return adapter.GetClusterScope();
        }

        #endregion

        /// <summary>
        /// Returns null when the cluster has no cached node list or the node id is not in it.
        /// Events for such nodes are then silently dropped.
        /// </summary>
        private Host ResolveClusterNode(Guid clusterId, Guid nodeId)
        {
            Host node = null;
            IReadOnlyList<Host> nodes;
            lock (_syncClusterNodes)
            {
                if (_clusterNodes.TryGetValue(clusterId, out nodes) && nodes != null)
                    node = nodes.FirstOrDefault(h => h.Id == nodeId);
            }
            return node;
        }

        /// <summary>
        /// Guid.Empty is rejected here. Callers that pass a null ClusterId as Guid.Empty therefore
        /// fail with ArgumentException before any adapter is looked up.
        /// </summary>
        private ClusterManagerAdapter GetClusterManagerAdapter(Guid clusterId)
        {
            ClusterManagerAdapter result;

            lock (SyncInit)
            {
                if (clusterId == Guid.Empty)
                    throw new ArgumentException("Cluster id is invalid", "clusterId");

                _clusterAdapters.TryGetValue(clusterId, out result);
            }
            return result;
        }

        /// <summary>
        /// Runs on a LongRunning task. Unwrap turns the async lambda's Task&lt;Task&lt;T&gt;&gt;
        /// into the Task&lt;T&gt; that AsyncLazy awaits.
        /// </summary>
        private Task<ClusterManagerAdapter> InitClusterManagerAdapter(Cluster cluster)
        {
            return Task.Factory.StartNew(async () =>
            {
                ClusterManagerAdapter result;

                lock (SyncInit)
                {
                    result = GetClusterManagerAdapter(cluster.Id);

                    if (result == null)
                    {
                        // A cluster with no adapter and a failure younger than
                        // FailedClusterClearTimeout fails fast with the stored exception object
                        // instead of contacting the cluster again.
                        if (_failedClusters.ContainsKey(cluster.Id))
                        {
                            if ((DateTime.Now - _failedClusters[cluster.Id].Item1) < FailedClusterClearTimeout)
                            {
                                lock (_syncDictLazyLoads)
                                {
                                    // Removing the lazy entry before throwing makes the next
                                    // caller create a new load rather than reuse this faulted one;
                                    // that new load then checks the timeout again.
                                    _dictLazyListLoads.Remove(cluster.Id);
                                }
                                throw _failedClusters[cluster.Id].Item2;
                            }

                            // The failure is older than the timeout, so it is forgotten and a new
                            // adapter is built below.
                            _failedClusters.Remove(cluster.Id);
                        }
                    }
                }

                if (result == null)
                    result = new ClusterManagerAdapter(cluster);

                // The adapter is stored before its init completes, so the Guid overload below can
                // find it and await that init.
                _clusterAdapters[cluster.Id] = result;
                result.ClusterVmAddedOrRemoved += OnClusterVmAddedOrRemoved;
                result.ClusterNodeStateChanged += OnClusterNodeStateChanged;
                // Waits for the adapter's init task; on a non-timeout, non-cancel failure that
                // overload records the failure and drops this adapter.
                var a = await GetClusterAdapterAsync(cluster.Id).ConfigureAwait(false);
                return a;

            }, TaskCreationOptions.LongRunning).Unwrap();
        }

        /// <summary>
        /// Every Cluster-based public method enters here. Only these methods can create an adapter;
        /// Guid-based methods need one created earlier.
        /// </summary>
        private async Task<ClusterManagerAdapter> GetClusterAdapterAsync(Cluster cluster)
        {
            if (cluster == null)
                throw new ArgumentNullException("cluster");

            AsyncLazy<ClusterManagerAdapter> taskInitClusterManagerAdapter;

            lock (_syncDictLazyLoads)
            {
                // Looks up and creates the entry under the lock so that only one AsyncLazy exists
                // per cluster id at a time.
                if (!_dictLazyListLoads.TryGetValue(cluster.Id, out taskInitClusterManagerAdapter))
                {
                    taskInitClusterManagerAdapter =
                        new AsyncLazy<ClusterManagerAdapter>(() => InitClusterManagerAdapter(cluster));

                    _dictLazyListLoads[cluster.Id] = taskInitClusterManagerAdapter;
                }
            }

            var loader = await taskInitClusterManagerAdapter.GetValueAsync().ConfigureAwait(false);
            return loader;
        }


        /// <summary>
        /// Never creates an adapter. It throws InvalidOperationException if no Cluster-based call
        /// has stored one for this id yet, then waits for that adapter's init.
        /// </summary>
        private async Task<ClusterManagerAdapter> GetClusterAdapterAsync(Guid clusterId)
        {
            ClusterManagerAdapter result;

            lock (SyncInit)
            {
                result = GetClusterManagerAdapter(clusterId);
                if (result == null)
                    throw new InvalidOperationException("Cluster adapter is not initialized for cluster");
            }

            try
            {
                await result.GetClusterInitTask().ConfigureAwait(false);
                return result;
            }
            catch (OperationCanceledException)
            {
                // Cancellation is rethrown as a new OperationCanceledException naming the cluster,
                // without the original as inner exception, and no failure is recorded.
                throw new OperationCanceledException(string.Format("Can't initialize adapter for cluster: '{0}' (Operation canceled)", result.Name));
            }
            catch (TimeoutException ex)
            {
                // Timeouts become InvalidOperationException, which ListAllVmInfoAsync turns into
                // an empty list. Timeouts also skip the failure record, so the next call can retry
                // at once.
                throw new InvalidOperationException(string.Format("Can't initialize adapter for cluster: '{0}'", result.Name), ex);
            }
            catch (Exception ex)
            {
                bool removed;
                lock (SyncInit)
                {
                    // Records the failure so that InitClusterManagerAdapter rethrows it for the
                    // next 60 seconds.
                    _failedClusters[clusterId] = new Tuple<DateTime, Exception>(DateTime.Now, ex);
                    // The ICollection Remove matches both key and value, so it drops the entry
                    // only if it still holds this same adapter instance and leaves one stored
                    // meanwhile by another load.
                    removed = ((ICollection<KeyValuePair<Guid, ClusterManagerAdapter>>)_clusterAdapters)
                        .Remove(new KeyValuePair<Guid, ClusterManagerAdapter>(clusterId, result));
                    if (removed)
                    {
                        lock (_syncDictLazyLoads)
                        {
                            _dictLazyListLoads.Remove(clusterId);
                        }
                    }
                }
                // Dispose runs after the locks are released, and only for the adapter this call
                // actually removed.
                if (removed)
                    result.Dispose();
                // Rethrows the original exception with its stack intact.
                throw;
            }
        }

        /// <summary>
        /// Runs the update on the thread pool without waiting, so the adapter raising the event
        /// returns at once; errors end in the log only.
        /// </summary>
        private void OnClusterVmAddedOrRemoved(object sender, ClusterVmAddedOrRemovedEventArgs eventArgs)
        {
            Task.Run(async () =>
            {
                try
                {
                    var host = ResolveClusterNode(eventArgs.ClusterId, eventArgs.NodeId);
                    if (host != null)
                    {
                        // The VM list update runs while impersonating the cluster's identity, and
                        // the impersonation ends when the block exits.
                        using (new ClusterImpersonator(host.Cluster))
                        {
                            await _updateHostVmList(host, default(CancellationToken)).ConfigureAwait(false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // COM, access, timeout and invalid-operation errors are logged as warnings
                    // with the message only; any other exception is logged as an error with full
                    // details.
                    if (ex is COMException || ex is UnauthorizedAccessException || ex is System.TimeoutException || ex is InvalidOperationException)
                        Log.Warn(string.Format("{0} failed: {1}", nameof(OnClusterVmAddedOrRemoved), ex.Message));
                    else
                        Log.Error(string.Format("{0} failed", nameof(OnClusterVmAddedOrRemoved)), ex);
                }
            });
        }


        /// <summary>
        /// Same fire-and-forget pattern as the VM handler, but every failure is logged as an error.
        /// </summary>
        private void OnClusterNodeStateChanged(object sender, ClusterNodeStateChangedEventArgs eventArgs)
        {
            Task.Run(() =>
            {
                try
                {
                    var host = ResolveClusterNode(eventArgs.ClusterId, eventArgs.NodeId);
                    if (host != null)
                        _updateHostState(host, eventArgs.NodeState);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            });
        }


        #region IClusterManager Implemetation
        /// <summary>
        /// Deletes vm on specified cluster
        /// </summary>
        /// <param name="nodeName">Cluster node</param>
        /// <param name="clusterId">Cluster id to delete vm on</param>
        /// <param name="vmId">Vm id</param>
        public async Task DeleteVmAsync(string nodeName, Guid clusterId, Guid vmId)
        {
            Log.Debug(string.Format("{0} nodeName: '{1}', clusterId: '{2}', VM id: '{3}'",
                nameof(DeleteVmAsync),
                nodeName,
                clusterId,
                vmId));
 
            var adapter = await GetClusterAdapterAsync(clusterId).ConfigureAwait(false);
            adapter.DeleteVirtualMachine(nodeName, vmId);
        }

        /// <summary>
        /// Brings cluster virtual machine online
        /// </summary>
        /// <param name="clusterId">Cluster id</param>
        /// <param name="vmId">Vm guid</param>
        public async Task BringOnline(Guid clusterId, Guid vmId)
        {
            var adapter = await GetClusterAdapterAsync(clusterId).ConfigureAwait(false);
            adapter.Online(vmId);
        }

        public async Task TakeOffline(Guid clusterId, Guid vmId)
        {
            var adapter = await GetClusterAdapterAsync(clusterId).ConfigureAwait(false);
            adapter.Offline(vmId);
        }

        ///<summary>
        /// Live migrates vm to a specified host
        ///</summary>
        /// <param name="vm">vm to migrate</param>
        /// <param name="host"><see cref="Host"/> to live migrate Vm to</param>
        /// <param name="progress">progress to show</param>
        public async Task LiveMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null)
        {
            // A VM whose host has no ClusterId passes Guid.Empty, which ends in ArgumentException
            // from GetClusterManagerAdapter.
            var adapter = await GetClusterAdapterAsync(vm.Host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            await adapter.LiveMigrateAsync(vm, host, progress).ConfigureAwait(false);
        }

        ///<summary>
        /// Quick migrates vm to a specified host
        ///</summary>
        /// <param name="vm">vm to migrate</param>
        /// <param name="host"><see cref="Host"/> to quick migrate Vm to</param>
        /// <param name="progress">progress to show</param>
        public async Task QuickMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null)
        {
            var adapter = await GetClusterAdapterAsync(vm.Host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            await adapter.QuickMigrateAsync(vm, host, progress).ConfigureAwait(false);
        }

        ///<summary>
        /// Retrieves <see cref="NodeState"/> from the <see cref="Host"/>.
        ///</summary>
        /// <param name="host"><see cref="Host"/> to return status for</param>
        /// <returns></returns>
        public async Task<NodeState> GetNodeStateAsync(Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            var result = await adapter.GetNodeStateAsync(host.ObjectName).ConfigureAwait(false);
            return result;
        }


        public async Task PauseAsync(Host host, bool drain, string targetNode = null)
        {
            var adapter = await GetClusterAdapterAsync(host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            await adapter.PauseAsync(host.ObjectName, drain, targetNode).ConfigureAwait(false);
        }

        public async Task ResumeAsync(Host host, ClusterNodeResumeFailbackType failbackType)
        {
            var adapter = await GetClusterAdapterAsync(host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            await adapter.ResumeAsync(host.ObjectName, failbackType).ConfigureAwait(false);
        }

        public async Task AddNodeAsync(Cluster cluster, string nodeName)
        {
            var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
            await adapter.AddNodeAsync(nodeName).ConfigureAwait(false);
        }

        public async Task RemoveNodeAsync(Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            await adapter.RemoveNodeAsync(host.ObjectName).ConfigureAwait(false);
        }

        public async Task MigrateStorage(VMInfo vm, VirtualMachineStorageMoveParameters machineStorageMoveParameters)
        {
            var adapter = await GetClusterAdapterAsync(vm.Host.ClusterId ?? Guid.Empty).ConfigureAwait(false);
            adapter.MigrateStorage(vm, machineStorageMoveParameters);
        }

        public async Task<IReadOnlyList<CsvInfo>> GetCsvInfoAsync(Cluster cluster)
        {
            var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
            return adapter.GetCsvInfo();
        }


        /// <summary>
        /// возвращает значение true, если версия кластера не ниже Windows 2012
        /// </summary>
        public async Task<bool> IsAtLeastWindows2012Async(Guid clusterId)
        {
            var adapter = await GetClusterAdapterAsync(clusterId).ConfigureAwait(false);
            return adapter.IsAtLeastWindows2012();
        }

        /// <summary>
        /// Uses a temporary adapter that is neither cached nor recorded as failed, and disposes it
        /// afterwards. Any error is logged at debug level and returned as (null, Guid.Empty).
        /// </summary>
        public Task<Tuple<string, Guid>> CheckOpenAsync(Cluster cluster)
        {
            return Task.Factory.StartNew(() =>
            {
                try
                {
                    using (var adapter = new ClusterManagerAdapter(cluster))
                    {
                        return adapter.GetClusterNames();
                    }
                }
                catch (Exception ex)
                {
                    Log.Debug("FailoverClusterManager CheckOpenAsync", ex);
                    return new Tuple<string, Guid>(null, Guid.Empty);
                }
            }, TaskCreationOptions.LongRunning);
        }

        public async Task UpdateVirtualMachineAsync(Guid vmId, Host host)
        {
            var adapter = await GetClusterAdapterAsync(host.Cluster).ConfigureAwait(false);
            adapter.UpdateVirtualMachine(vmId, host.ToString());
        }

        /// <summary>
        /// Resets all state: adapters are disposed, and pending loads, cached node lists and
        /// failure records are cleared. The next call for any cluster starts from scratch, without
        /// the 60-second block.
        /// </summary>
        public void Refresh()
        {
            ClearClusterAdapters();
            lock (_syncClusterNodes)
            {
                _clusterNodes.Clear();
            }

            lock (SyncInit)
            {
                _failedClusters.Clear();
            }
        }

        /// <summary>
        /// Checks only cached node lists: returns true if the cluster of any clustered VM in the
        /// list has a cached node whose ObjectName matches the given node, ignoring case.
        /// </summary>
        public bool OwnerNodeExists(IEnumerable<VMInfo> vmList, Host node)
        {
            lock (_syncClusterNodes)
            {
                IReadOnlyList<Host> nodes;
                return vmList.Where(vm => vm.IsClustered).Any(vm => _clusterNodes.TryGetValue(vm.Host.ClusterId ?? Guid.Empty, out nodes)
                    && nodes.Any(n => string.Equals(n.ObjectName, node.ObjectName, StringComparison.OrdinalIgnoreCase)));
            }
        }

        #endregion

        public async Task<ReplicaBroker> GetReplicaBroker(Cluster cluster)
        {
            var adapter = await GetClusterAdapterAsync(cluster).ConfigureAwait(false);
            return adapter.GetReplicaBroker();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Adapters are disposed only on an explicit Dispose. The finalizer path just marks the
        /// object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing)
                Close();

            _disposed = true;
        }

        ~FailoverClusterManager()
        {
            Dispose(false);
        }
    }
}
