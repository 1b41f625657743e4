using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;

using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    public class VmUpdateManager : IVmUpdateManager
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private bool _disposed;
        private readonly object _syncHostMonitors = new object();
        private readonly Dictionary<Guid, HostEventsMonitor> _hostMonitors = new Dictionary<Guid, HostEventsMonitor>();
        private readonly IHyperVManager _hyperVManager;

        public VmUpdateManager(IHyperVManager hyperVManager, IDCInfo info)
        {
            _hyperVManager = hyperVManager;
            Info = info;
        }

        public IDCInfo Info { get; }

        /// <summary>
        /// One watcher is started per host of every datacenter. Errors on one cluster are logged,
        /// so the remaining clusters are still processed.
        /// </summary>
        public Task StartWatchers()
        {
            var datacenters = Info.ListDatacenter();
            return datacenters.ForEachAsync(async dc =>
            {
                await dc.Hosts.ForEachAsync(StartWatcher).ConfigureAwait(false);
                await dc.Clusters.ForEachAsync(async cluster =>
                {
                    try
                    {
                        await _hyperVManager.GetClusterHostsAsync(cluster, false).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex.GetDetailedErrorMessage());
                    }
                });
            });
        }

        /// <summary>
        /// The map is emptied under the lock, but monitors are cancelled outside it, because Cancel
        /// waits for each monitoring loop to end. Monitors are disposed only after all cancels have
        /// finished. Errors are logged, not thrown.
        /// </summary>
        public async Task StopWatchers()
        {
            try
            {
                List<HostEventsMonitor> hostMonitors;
                lock (_syncHostMonitors)
                {
                    hostMonitors = _hostMonitors.Values.ToList();
                    _hostMonitors.Clear();
                }

                await hostMonitors.ForEachAsync(hm => hm.Cancel()).ConfigureAwait(false);
                hostMonitors.ForEach(hm => hm.Dispose());
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// A host id that already has a monitor is ignored, so repeated calls start one loop per
        /// host. Creating the monitor starts its loop.
        /// </summary>
        public Task StartWatcher(Host host)
        {
            return Task.Run(() =>
            {
                try
                {
                    lock (_syncHostMonitors)
                    {
                        if (_hostMonitors.ContainsKey(host.Id))
                            return;

                        var hostMonitor = new HostEventsMonitor(_hyperVManager, host);
                        _hostMonitors[host.Id] = hostMonitor;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            });
        }

        /// <summary>
        /// An unknown host is a no-op. The monitor is removed from the map before it is cancelled.
        /// </summary>
        public Task StopWatcher(Host host)
        {
            return Task.Run(async () =>
            {
                try
                {
                    HostEventsMonitor hostMonitor;

                    lock (_syncHostMonitors)
                    {
                        if (_hostMonitors.TryGetValue(host.Id, out hostMonitor))
                            _hostMonitors.Remove(host.Id);
                    }

                    if (hostMonitor != null)
                        await hostMonitor.Cancel().ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            });
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only the disposing path waits for the watchers to stop. The finalizer path leaves them
        /// alone.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            if (disposing)
                StopWatchers().WaitFinished();

            _disposed = true;
        }

        ~VmUpdateManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs one reconnect loop per host. Each pass rebuilds the WMI connection if needed, then
        /// waits 5 seconds, until Cancel is called.
        /// </summary>
        private class HostEventsMonitor : IDisposable
        {
            private HostConnectionState _hostState;
            private readonly Task _monitorTask;
            private readonly IHyperVManager _hyperVManager;
            private readonly Host _host;
            private readonly CancellationTokenSource _cts = new CancellationTokenSource();
            private readonly TimeSpan _connectTimeout = new TimeSpan(0, 0, 30);
            private readonly TimeSpan _checkConnectivityTimeout = new TimeSpan(0, 0, 5);

            private Exception _lastConnectException;

            public HostEventsMonitor(IHyperVManager hyperVManager, Host host)
            {
                _hyperVManager = hyperVManager;
                _host = host;
                // Unwrap makes _monitorTask finish when the monitoring loop ends, not at its first
                // await, so Cancel can wait for the loop to exit. LongRunning gives the loop a
                // dedicated thread only until that first await.
                _monitorTask = Task.Factory.StartNew(async () => { await HostEventsMonitoring().ConfigureAwait(false); },
                    _cts.Token, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                    .Unwrap();
            }

            /// <summary>
            /// Returns null when the host's namespace is missing or it fails with a known
            /// connection error.
            /// </summary>
            private async Task<ManagementScope> GetScopeAsync(WmiConnectionType wmiConnectionType)
            {
                ManagementScope scope = null;
                try
                {
                    scope =
                        await _hyperVManager.GetManagementScopeAsync(_host, wmiConnectionType, _connectTimeout)
                            .ConfigureAwait(false);

                }
                catch (ManagementException manEx)
                {
                    // A missing namespace yields a null scope, and the loop retries on its next
                    // pass. Any other ManagementException goes up to the loop, which marks the
                    // host down.
                    if (manEx.ErrorCode != ManagementStatus.InvalidNamespace)
                        throw;
                }
                catch (Exception ex)
                {
                    // Only the first non-aggregate inner exception is classified and logged.
                    var aggregateEx = ex as AggregateException;
                    if (aggregateEx != null)
                        ex = aggregateEx.GetFirstNonAggregateInnerException().CreatePreserveStackTraceException();

                    if (ex is COMException ||
                        ex is UnauthorizedAccessException ||
                        ex is TimeoutException ||
                        ex is ManagementException)
                    {
                        // A host that stays unreachable fails the same way every 5 seconds.
                        // Logging only when the message changes keeps that to one warning per
                        // distinct error.
                        if (_lastConnectException == null || ex.Message != _lastConnectException.Message)
                        {
                            _lastConnectException = ex;
                            Log.WarnFormat("HostEventsMonitor for '{0}': {1}", _host, ex.GetDetailedErrorMessage());
                        }
                    }
                }

                return scope;
            }

            private async Task HostEventsMonitoring()
            {
                try
                {
                    var ct = _cts.Token;
                    while (true)
                    {
                        try
                        {
                            // A new connection state is built only when none exists or its
                            // watchers have dropped. The old one is disposed first, so its
                            // watchers stop before new ones start.
                            if (_hostState == null || !_hostState.WatcherConnected)
                            {
                                if (_hostState != null)
                                    _hostState.Dispose();

                                var cimScope = await GetScopeAsync(WmiConnectionType.CimScope).ConfigureAwait(false);

                                ManagementScope clusterScope = null;
                                ManagementScope virtScope = null;
                                if (cimScope != null)
                                {
                                    try
                                    {
                                        // A cluster scope is opened only for cluster hosts. A
                                        // missing cluster namespace leaves it null.
                                        if (_host.IsCluster())
                                        {
                                            clusterScope = await cimScope.CloneScopeAsync(
                                                WmiConnectionType.ClusterScope)
                                                .ConfigureAwait(false);
                                        }
                                    }
                                    catch (ManagementException ex)
                                    {
                                        if (ex.ErrorCode != ManagementStatus.InvalidNamespace)
                                            throw;
                                    }

                                    ct.ThrowIfCancellationRequested();

                                    // Hosts at Windows Server 2012 or later use the V2
                                    // virtualization namespace. Earlier ones use V1.
                                    var isV2 = SystemHelpers.GetVersion(cimScope).IsAtLeastWin2012();
                                    try
                                    {
                                        virtScope = await cimScope.CloneScopeAsync(
                                            isV2
                                                ? WmiConnectionType.VirtualizationScopeV2
                                                : WmiConnectionType.VirtualizationScopeV1)
                                            .ConfigureAwait(false);
                                    }
                                    catch (ManagementException ex)
                                    {
                                        if (ex.ErrorCode != ManagementStatus.InvalidNamespace)
                                            throw;
                                    }
                                }

                                ct.ThrowIfCancellationRequested();

                                // Without a virtualization scope no state is created. The next
                                // pass, 5 seconds later, tries again.
                                if (virtScope != null)
                                {
                                    try
                                    {
                                        // The constructor already starts the WMI watchers and
                                        // reports the host as up.
                                        _hostState = new HostConnectionState(_hyperVManager, _host, cimScope,
                                            virtScope, clusterScope);

                                        ct.ThrowIfCancellationRequested();

                                        var isRunning = false;
                                        try
                                        {
                                            // If the service check fails, the service is reported
                                            // as not running. InstanceNotFoundException is not
                                            // logged.
                                            await _host.UpdateVmmsService();
                                            isRunning = _host.IsVmmsRunning;
                                        }
                                        catch (Exception ex)
                                        {
                                            if (!InstanceNotFound.Is(ex))
                                                Log.Warn(ex.Message);
                                        }

                                        await _hyperVManager.UpdateVmmsServiceStateAsync(_host, isRunning).ConfigureAwait(false);
                                    }
                                    catch (ManagementException ex)
                                    {
                                        if (ex.ErrorCode != ManagementStatus.InvalidClass)
                                            throw;
                                        Log.WarnFormat("Management watcher class does not exist for host: '{0}'",
                                            _host.Address);
                                    }
                                }

                                clusterScope = null;

                                virtScope = null;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        catch (ManagementException ex)
                        {
                            var errorMessage = ex.GetDetailedErrorMessage();
                            Log.WarnFormat("Management error occurred on host {0}: {1}", _host, errorMessage);
                            // The failure may come before any connection state exists, so there
                            // may be nothing to mark down.
                            _hostState?.SetDownState();
                        }
                        catch (Exception ex)
                        {
                            var errorMessage = string.Format("Error occurred on host {0}: {1}",
                                _host, ex.GetDetailedErrorMessage());
                            // These are expected while a host is unreachable, so they are logged
                            // without a stack trace.
                            if (ex is COMException || ex is InvalidOperationException
                                || ex is UnauthorizedAccessException)
                            {
                                Log.Warn(errorMessage);
                            }
                            else
                            {
                                Log.Warn(errorMessage, ex);
                            }
                            _hostState?.SetDownState();
                        }

                        // Cancelling during this delay throws and ends the loop through the outer
                        // handler. An OperationCanceledException inside the body only ends that
                        // pass.
                        await Task.Delay(_checkConnectivityTimeout, ct).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    if (ex is COMException || ex is InvalidOperationException)
                        Log.Warn(
                            $"{nameof(HostEventsMonitoring)}: Error occurred on host {_host}: {ex.Message}");
                    else
                        Log.Error($"{nameof(HostEventsMonitoring)} failed:", ex);
                }
            }

            /// <summary>
            /// Order matters: cancel first, then wait for the loop to exit so it cannot build a new
            /// HostConnectionState, then stop the last one. StopMonitoring sets its exit flag, so
            /// shutting down does not report the host as down.
            /// </summary>
            public async Task Cancel()
            {
                _cts.Cancel();

                await _monitorTask.ConfigureAwait(false);

                _hostState?.StopMonitoring();
            }

            public void Dispose()
            {
                _hostState?.Dispose();
            }
        }

        /// <summary>
        /// Owns the WMI watchers of one connection to a host. When the scope monitor sees the scope
        /// disconnect, StopWatchers clears WatcherConnected, and the monitoring loop then rebuilds
        /// the state.
        /// </summary>
        private class HostConnectionState : IDisposable
        {
            private static readonly TimeSpan WatcherTimeSpan = new TimeSpan(0, 0, 1);
            private const ushort JobStateRunning = 4;
            private readonly IHyperVManager _hyperVManager;
            private readonly ScopeMonitor _scopeMonitor;
            private readonly ManagementScope _cimScope;
            private readonly ManagementScope _virtScope;
            private readonly ManagementScope _clusterScope;
            private readonly Host _host;
            private readonly TimeSpan _monitoringTime = new TimeSpan(0, 0, 5);
            private readonly TimeSpan _threadJoinTimeout = new TimeSpan(0, 0, 10);
            private readonly object _syncManagementEventWatchers = new object();
            private readonly List<WmiManagementEventWatcher> _managementEventWatchers =
                new List<WmiManagementEventWatcher>();

            private CancellationTokenSource _cancellationTokenSource;
            private bool _exit;
            private Dictionary<string, EventHandler<NewEventArrivedEventArgs>> _virtEventHandlers;

            public HostConnectionState(IHyperVManager hyperVManager, Host host, ManagementScope cimScope,
                ManagementScope virtScope, ManagementScope clusterScope)
            {
                _cimScope = cimScope;
                _virtScope = virtScope;
                _clusterScope = clusterScope;

                _hyperVManager = hyperVManager;
                _host = host;

                // The scope monitor checks a clone of the virtualization scope every 5 seconds.
                _scopeMonitor = new ScopeMonitor(virtScope.CloneScope())
                {MonitorFrequency = _monitoringTime};
                _scopeMonitor.OnScopeDisconnected += StopWatchers;

                // Making automatic status update for our host after starting WMI queries
                StartWatchers(null, null);

                _scopeMonitor.Start();
            }

            /// <summary>
            /// Reports both the host and its management service as down, and makes the monitoring
            /// loop reconnect.
            /// </summary>
            public void SetDownState()
            {
                WatcherConnected = false;
                _hyperVManager.UpdateHostState(_host, false);
                _hyperVManager.UpdateVmmsServiceStateAsync(_host, false).IgnoreUnobservedExceptions();
            }

            public bool WatcherConnected { get; private set; }

            /// <summary>
            /// Events whose target class has no entry in the handler map are ignored.
            /// </summary>
            private void VirtualizationWmiManagementWatcherEventArrived(object sender,
                NewEventArrivedEventArgs eventArgs)
            {
                using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                {
                    var className = wmiChangeInfo.TargetInstance.ClassPath.ClassName;
                    if (_virtEventHandlers != null && _virtEventHandlers.ContainsKey(className))
                        _virtEventHandlers[className](this, eventArgs);
                }
            }

            private void ManagementWatcherEventArrived(object sender, NewEventArrivedEventArgs eventArgs)
            {
                using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                {
                    VmListChanged(eventArgs.Scope.Clone(), wmiChangeInfo);
                }
            }

            /// <summary>
            /// A deleted service instance, or a missing or non-boolean Started value, counts as not
            /// running.
            /// </summary>
            private void ManagementWatcherVsmsServiceEventArrived(object sender, NewEventArrivedEventArgs eventArgs)
            {
                using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                using (wmiChangeInfo.TargetInstance)
                {
                    var isRunning = false;
                    if (wmiChangeInfo.Operation != WmiOperation.Deleted)
                    {
                        try
                        {
                            isRunning = (bool)wmiChangeInfo.TargetInstance["Started"];
                        }
                        catch
                        {
                        }
                    }

                    // The refresh leaves the host's state unknown: connecting again to the service
                    // that runs now gives it back.
                    if (isRunning)
                    {
                        _host.Refresh();
                        _hyperVManager.CheckVmmsServiceStateAsync(_host).IgnoreUnobservedExceptions();
                    }

                    _hyperVManager.UpdateVmmsServiceStateAsync(_host, isRunning).IgnoreUnobservedExceptions();
                }
            }

            /// <summary>
            /// Only newly inserted job associations start tracking. Exceptions are logged here so
            /// they do not escape into the watcher's event thread.
            /// </summary>
            private void ManagementWatcherJobEventArrived(object sender, NewEventArrivedEventArgs eventArgs)
            {
                try
                {
                    using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                    using (wmiChangeInfo.TargetInstance)
                    {
                        if (wmiChangeInfo.Operation == WmiOperation.Inserted)
                            StartTrackJob(eventArgs.Scope, wmiChangeInfo);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            /// <summary>
            /// Only Msvm_AffectedJobElement fills both elements. For Msvm_ConcreteJob the affected
            /// element stays null, so the tracking task returns without polling.
            /// </summary>
            private void StartTrackJob(ManagementScope scope, WmiChangeInfo changeInfo)
            {
                var server = scope.GetServer();
                ManagementObject affectedElement = null;
                ManagementObject jobElement = null;
                var targetInstanceClass = changeInfo.TargetInstance.ClassPath.ClassName;
                try
                {
                    switch (targetInstanceClass)
                    {
                        case "Msvm_ConcreteJob":
                            jobElement = WmiHelper.CreateManagementObject(scope,
                                changeInfo.TargetInstance.TryGetPropertyValue<string>("__RELPATH"));
                            break;
                        case "Msvm_AffectedJobElement":
                            jobElement =
                                WmiHelper.CreateManagementObject(scope,
                                    changeInfo.TargetInstance.TryGetPropertyValue<string>("AffectingElement"));
                            affectedElement =
                                WmiHelper.CreateManagementObject(scope,
                                    changeInfo.TargetInstance.TryGetPropertyValue<string>("AffectedElement"));
                            break;
                    }
                }
                catch (ManagementException mEx)
                {
                    // NotFound means the job or element no longer exists, and is returned from
                    // without a warning.
                    if (mEx.ErrorCode != ManagementStatus.NotFound)
                        Log.WarnFormat("Job object not found: Host: '{0}', ClassName: '{1}', JobObject: '{2}'", server,
                            targetInstanceClass, GetTextOfObject(jobElement));
                    return;
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }

                if (jobElement == null)
                {
                    Log.WarnFormat("Job object is null: Host: '{0}', ClassName: '{1}'", server,
                        targetInstanceClass);
                    return;
                }

                // START THREAD
                Task.Run(() =>
                {
                    // Both objects are disposed when the tracking task ends. A null in a using
                    // statement is skipped.
                    using (affectedElement)
                    using (jobElement)
                    {
                        if (jobElement == null || null == affectedElement)
                            return;

                        var vmId = Guid.Empty;
                        var statusJob = string.Empty;
                        try
                        {
                            try
                            {
                                string vmStringId = null;
                                switch (affectedElement.ClassPath.ClassName)
                                {
                                    case "Msvm_ComputerSystem":
                                        vmStringId = affectedElement.TryGetPropertyValue<string>("Name", false);
                                        break;
                                    case "Msvm_VirtualSystemSettingData":
                                        vmStringId =
                                            affectedElement.TryGetPropertyValue<string>(
                                                scope.IsVirtualizationV2NamespaceScope()
                                                    ? "VirtualSystemIdentifier"
                                                    : "SystemName", false);
                                        break;
                                }


                                if (string.IsNullOrEmpty(vmStringId))
                                    return;

                                // A name that is not a GUID throws FormatException here, which is
                                // logged below.
                                vmId = new Guid(vmStringId);
                                while (true)
                                {
                                    var status = VmSummaryInformation.GetJobStatus(jobElement);
                                    // Only status changes are reported, so a job polled every 300
                                    // ms does not send the same status repeatedly.
                                    if (Guid.Empty != vmId && status != statusJob)
                                    {
                                        statusJob = status;
                                        _hyperVManager.UpdateVmStatus(_host, vmId, statusJob, jobElement.Path.Path);
                                    }
                                    // Polls every 300 ms. Returns early when the watchers are
                                    // stopped.
                                    if (_cancellationTokenSource.Token.WaitHandle.WaitOne(300))
                                        break;

                                    // Once the job object is deleted, this throws NotFound, which
                                    // ends tracking quietly.
                                    jobElement.RetryGet();
                                    if ((ushort)jobElement["JobState"] != JobStateRunning)
                                    {
                                        break;
                                    }
                                }
                            }
                            catch (ManagementException mEx)
                            {
                                if (mEx.ErrorCode != ManagementStatus.NotFound)
                                    Log.Error(mEx);
                            }
                            catch (COMException comEx)
                            {
                                Log.WarnFormat("Error occurred on '{0}'. Error: {1}", scope.GetServer(),
                                    comEx.Message);
                            }
                            catch (Exception ex)
                            {
                                Log.Error(ex);
                            }
                        }
                        finally
                        {
                            // Runs after completion, cancellation or error. It clears the status
                            // shown for the VM, but only if one was reported.
                            if (Guid.Empty != vmId && !string.IsNullOrEmpty(statusJob))
                                _hyperVManager.UpdateVmStatus(_host, vmId, string.Empty, null);
                        }
                    }
                }, _cancellationTokenSource.Token);
            }

            /// <summary>
            /// Falls back to ToString when the XML text cannot be produced.
            /// </summary>
            private static string GetTextOfObject(ManagementBaseObject managementBaseObject)
            {
                var sidText = managementBaseObject.ToString();
                try
                {
                    sidText = managementBaseObject.GetText(TextFormat.WmiDtd20);
                }
                catch (ManagementException)
                {
                }
                return sidText;
            }

            private void ManagementWatcherKvpEventArrived(object sender, NewEventArrivedEventArgs eventArgs)
            {
                try
                {
                    using (var wmiChangeInfo = new WmiChangeInfo(eventArgs.NewEvent))
                    {
                        var targetInstanceClass = wmiChangeInfo.TargetInstance.ClassPath.ClassName;

                        if (targetInstanceClass != "Msvm_KvpExchangeComponent")
                            return;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            /// <summary>
            /// A deletion removes the VM's host-only items. A VM that is not in service and not in
            /// a temporary state gets its realized settings refreshed, and on V2 its host-only
            /// items and snapshot flag as well. Lookup errors of the listed kinds are ignored,
            /// since the VM may already be gone.
            /// </summary>
            private void VmListChanged(ManagementScope scope, WmiChangeInfo changesInfo)
            {
                try
                {
                    ComputerSystem vm;

                    bool? hasSnapshots = null;
                    vm = new ComputerSystem(scope, changesInfo.TargetInstance);
                    if (changesInfo.Operation == WmiOperation.Deleted)
                    {
                        _host.RemoveHostOnlyItems(vm.VmId);
                    }
                    else if (vm.IsInService == false && !vm.State.IsTemporaryState())
                    {
                        try
                        {
                            using (var computerSystem = _host.GetVmById(scope, vm.VmId))
                            {
                                if (computerSystem != null)
                                {
                                    using (var vmSettingData = computerSystem
                                        .GetVirtualSystemSettingData("Microsoft:Hyper-V:System:Realized"))
                                    {
                                        if (vmSettingData != null)
                                        {
                                            _hyperVManager.UpdateSettings(_host, vm.VmId, vmSettingData.Path.Path);
                                            if (scope.IsVirtualizationV2NamespaceScope())
                                            {
                                                var items =
                                                    VirtualSystemManagementService.GetHostOnlyItems(vmSettingData);
                                                if (items != null)
                                                    _host.UpdateHostOnlyItems(vm.VmId, items);
                                            }

                                            hasSnapshots = computerSystem.HasSnapshots();
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (!(ex is VmNotFoundException || ex is ManagementException || ex is COMException ||
                                  ex is InvalidOperationException))
                                Log.Error(ex);
                        }
                    }
                    var vmInfo = new VMInfo(_host, vm);
                    if (hasSnapshots != null)
                        vmInfo.UpdateHasSnapshots(hasSnapshots);

                    // A modification while the VM is in service is reported only if the VM is in a
                    // temporary state. Every other change is reported.
                    if (!(changesInfo.Operation == WmiOperation.Modified && vm.IsInService) || vm.State.IsTemporaryState())
                        _hyperVManager.UpdateState(vmInfo, changesInfo.Operation);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }

            /// <summary>
            /// Also runs from the constructor. Each start gets a fresh token source, so
            /// job-tracking tasks from earlier watchers have been cancelled. WatcherConnected
            /// becomes true only after the watcher has started. After any failure it stays false,
            /// and the monitoring loop rebuilds the state on its next pass.
            /// </summary>
            private void StartWatchers(object sender, EventArgs eventArgs)
            {
                try
                {
                    _hyperVManager.UpdateHostState(_host, true);
                    if (ProductInfo.IsManagerPlus())
                        _hyperVManager.Info.UpdateHost(_host);

                    _cancellationTokenSource = new CancellationTokenSource();

                    Log.Debug($"Starting watchers for host: '{_host}' ...");

                    // The keys serve twice: they build the WQL condition, and
                    // VirtualizationWmiManagementWatcherEventArrived uses them to dispatch by
                    // class name.
                    _virtEventHandlers = new Dictionary<string, EventHandler<NewEventArrivedEventArgs>>
                    {
                        {"Msvm_ComputerSystem", ManagementWatcherEventArrived},
                        {"Msvm_AffectedJobElement", ManagementWatcherJobEventArrived},
                        {"Msvm_VirtualSystemManagementService", ManagementWatcherVsmsServiceEventArrived},
                    };
                    StartManagementWatchers(_virtScope, _virtEventHandlers,
                        VirtualizationWmiManagementWatcherEventArrived);
                    
                    Log.Debug($"Started watchers for host: '{_host}'");

                    WatcherConnected = true;
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.Warn($"{ex.Message}. Possible callbacks are not allowed for this host.");
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(StartWatchers)} failed:", ex);
                }
            }

            /// <summary>
            /// The exit flag must be set before StopWatchers, otherwise shutdown would report the
            /// host as down.
            /// </summary>
            internal void StopMonitoring()
            {
                _scopeMonitor.Stop();
                _exit = true;

                StopWatchers(null, null);
            }

            /// <summary>
            /// Called from the scope monitor, from a watcher's Stopped event, from StopMonitoring
            /// and from Dispose, so it can run more than once. Calls after the first still report
            /// the host down unless exiting, then return early once the watcher list is empty.
            /// </summary>
            private void StopWatchers(object sender, EventArgs eventArgs)
            {
                try
                {
                    if (!_exit)
                        SetDownState();
                    WatcherConnected = false;

                    lock (_syncManagementEventWatchers)
                    {
                        if (!_managementEventWatchers.Any())
                            return;
                    }

                    Log.Debug($"Stop watchers for host: {_host}");

                    // Cancelling ends the job-tracking loops that wait on this token.
                    if (_cancellationTokenSource != null && !_cancellationTokenSource.IsCancellationRequested)
                        _cancellationTokenSource.Cancel();

                    lock (_syncManagementEventWatchers)
                    {
                        _managementEventWatchers.ForEach(w => w.Dispose());
                        _managementEventWatchers.Clear();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"{nameof(StopWatchers)} failed:", ex);
                }
            }

            /// <summary>
            /// One watcher covers every class in the keys. For the three keys used, the condition
            /// is "TargetInstance ISA 'Msvm_ComputerSystem' OR TargetInstance ISA
            /// 'Msvm_AffectedJobElement' OR TargetInstance ISA
            /// 'Msvm_VirtualSystemManagementService'". WMI polls it WITHIN 1 second.
            /// </summary>
            private void StartManagementWatchers(
                ManagementScope scope,
                Dictionary<string, EventHandler<NewEventArrivedEventArgs>> eventHandlers,
                NewEventArrivedEventHandler eventHandler)
            {
                if (eventHandlers == null || eventHandlers.Count == 0)
                    throw new ArgumentException("eventHandlers should be non empty");

                var queryParams = new StringBuilder();
                foreach (var eventHandler2 in eventHandlers.Keys)
                {
                    if (queryParams.Length > 0)
                        queryParams.Append(" OR ");
                    queryParams.Append($"TargetInstance ISA '{eventHandler2}'");
                }

                StartManagementWatcher(scope,
                   new WqlEventQuery("__InstanceOperationEvent", WatcherTimeSpan, queryParams.ToString()), eventHandler);
            }

            private void StartManagementWatcher(
                ManagementScope scope,
                EventQuery query,
                NewEventArrivedEventHandler eventHandler)
            {
                // Each watcher is tied to the token of the current start.
                var watcher = new WmiManagementEventWatcher(scope, query,
                    new EventWatcherOptions()
                    {
                        Timeout = _threadJoinTimeout,
                    }, _cancellationTokenSource.Token);
                watcher.EventArrived += eventHandler;

               // StopWatchers runs on the thread pool, so the watcher is disposed outside its own
               // Stopped callback.
               watcher.Stopped += 
                    (sender, args) => Task.Run(() => StopWatchers(null, null));
                watcher.Start();

                lock (_syncManagementEventWatchers)
                {
                    _managementEventWatchers.Add(watcher);
                }
            }

            /// <summary>
            /// Stops the watchers first, which reports the host down unless StopMonitoring ran
            /// before. It then releases the scope monitor and token source.
            /// </summary>
            public void Dispose()
            {
                StopWatchers(null, null);
                _scopeMonitor.Dispose();

                _cancellationTokenSource?.Dispose();
            }
        }
    }
}
