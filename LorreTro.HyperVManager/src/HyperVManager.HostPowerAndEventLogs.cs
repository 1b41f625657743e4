/*
 * Checks whether the virtual system management service runs on a host and records the outcome in
 * the host's state, reboots or shuts down a host through its management scope, and watches one
 * event log on every connected host. CheckVmmsServiceStateAsync hands the check to a generic
 * helper that turns most failures into an InvalidOperationException, then calls UpdateHostState
 * unless cancellation was requested. EventLogsMonitor<T> polls the host list until stopEvent is
 * set: each pass drops the watchers of hosts no longer listed and starts a RemoteEventGetter for
 * each newly available host, turning accepted records into T entries in a shared list. The monitor
 * reads its settings from its public fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.WMI;
// ReSharper disable LocalizableElement

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// HyperVManager
    /// </summary>
    public partial class HyperVManager : IHyperVManager, ITaskList, IDisposable
    {
        #region VirtualMachineManager event handlers
        /// <summary>
        /// Callback method
        /// </summary>
        /// <param name="host"></param>
        /// <param name="ct"></param>
        /// <returns></returns>
        public async Task CheckVmmsServiceStateAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            // Starts true, so a successful check reports the dependent service as found to
            // UpdateHostState.
            bool dependentServiceFound = true;

            try
            {
                await CheckVirtualManagementServiceStateAsync<VirtualSystemManagementService>(host, VmmServiceName, host.GetVirtualSystemManagementServiceAsync, ct);
                // Reached only when the helper returns, which means the service reported Started.
                host.IsVmmsRunning = true;
            }
            catch (OperationCanceledException) { }
            catch (Exception exc) when ((dependentServiceFound = host.LastConnectionError == null && exc is InvalidOperationException))
            {
                // The filter runs before the finally block and is kept for its side effect: it
                // stores false when the host has a connection error or the failure is not an
                // InvalidOperationException. The exception propagates either way, because a false
                // filter leaves it uncaught. Example: a COMException stores false and escapes; an
                // InvalidOperationException with no LastConnectionError stores true and is
                // rethrown here.
                throw;
            }
            finally
            {
                // A cancelled check leaves the host state untouched, even when the
                // OperationCanceledException was swallowed above.
                if (!ct.IsCancellationRequested)
                    UpdateHostState(host, dependentServiceFound);
            }
        }

        /// <summary>
        /// Creates the service through createService, refreshes it and reads Started; a not-found
        /// error during the refresh counts as not running. A stopped service and any failure of
        /// creation or refresh leave as an InvalidOperationException naming the host, except
        /// UnauthorizedAccessException and COMException, which the catch rethrows.
        /// </summary>
        private static async Task CheckVirtualManagementServiceStateAsync<T>(Host host, string serviceNameDecsription, Func<Task<T>> createService, CancellationToken ct)
            where T: ManagementServiceBase
        {
            using (new VmTimeMeter($"Check {serviceNameDecsription} state", host))
            {
                bool isServiceRunning = false;
                try
                {
                    var vsms = await createService().ConfigureAwait(false);
                    try
                    {
                        vsms.Refresh();
                        isServiceRunning = vsms.Started;
                    }
                    // InstanceNotFoundException (System.Core of the .NET Framework, not of Mono)
                    // is tested by its name, so that the method compiles on Mono as well.
                    catch (Exception e) when (e.GetType().FullName == "System.Management.Instrumentation.InstanceNotFoundException") { }
                    catch (ManagementException mex) when (mex.ErrorCode == ManagementStatus.NotFound) { }

                    if (!isServiceRunning)
                    {
                        // The outer catch below catches this exception too, so callers get it as
                        // the inner exception of the "not available" exception.
                        // host.LastConnectionError, possibly null, becomes its own inner
                        // exception.
                        throw new InvalidOperationException($"The {serviceNameDecsription} is not running on '{host}'", host.LastConnectionError);
                    }
                }
                catch (Exception ex)
                {
                    var exc = ex;
                    // Unwraps before classifying: an AggregateException is replaced by its first
                    // non-aggregate inner exception and a TargetInvocationException by its inner
                    // exception, so the type checks and the wrapping see the underlying error.
                    if (exc is AggregateException aggregateException)
                        exc = LorreTro.Helpers.Extensions.CreatePreserveStackTraceException(LorreTro.Helpers.Extensions.GetFirstNonAggregateInnerException(aggregateException));
                    else if ((exc as System.Reflection.TargetInvocationException)?.InnerException != null)
                        exc = exc.InnerException;

                    // The bare throw rethrows ex as caught, not the unwrapped exc, so an access or
                    // COM error that arrived inside an AggregateException or
                    // TargetInvocationException leaves still inside that wrapper.
                    if ((exc is UnauthorizedAccessException) || (exc is COMException))
                        throw;
                    throw new InvalidOperationException($"The {serviceNameDecsription} is not available on '{host}'", exc);
                }
            }
        }
        #endregion

        #region Class implementation
        /// <summary>
        /// A null host throws synchronously instead of returning a faulted task; otherwise the
        /// result is the uint that SystemHelpers.Reboot returns for the host's scope.
        /// </summary>
        public Task<uint> RebootAsync(Host host)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            // The continuation rethrows a failure of GetScopeAsync or Reboot, so the returned
            // task faults with it instead of completing with 0.
            uint res = 0;
            // Task.Run with an async lambda returns a task for the whole lambda, await included,
            // so the continuation reads res only after Reboot has written it.
            return Task.Run(async () =>
            {
                var scope = await host.GetScopeAsync();
                res = SystemHelpers.Reboot(scope);
            }).ContinueWith(t => { t.GetAwaiter().GetResult(); return res; });
        }

        /// <summary>
        /// A null host throws synchronously; otherwise the result is the uint
        /// SystemHelpers.Shutdown returns for the host's scope.
        /// </summary>
        public Task<uint> ShutdownAsync(Host host)
        {
            if (host == null)
                throw new ArgumentNullException(nameof(host));

            // Same pattern as RebootAsync: the task faults when the shutdown fails.
            uint res = 0;
            return Task.Run(async () =>
            {
                var scope = await host.GetScopeAsync();
                res = SystemHelpers.Shutdown(scope);
            }).ContinueWith(t => { t.GetAwaiter().GetResult(); return res; });
        }
        #endregion

        /// <summary>
        /// T needs a public constructor taking a Guid and an EventRecord, because
        /// Activator.CreateInstance builds each list entry that way.
        /// </summary>
        private class EventLogsMonitor<T> where T : class
        {
            /// <summary>
            /// Set when listening starts and reused in every WatchHost log message.
            /// </summary>
            private string operationPrefix;

            public void StartListenHostEventLogs(HyperVManager hyperVManager)
            {
                // Set before any host is contacted, so a waiter on mre is released as soon as the
                // listener starts.
                mre.Set();
                // ReSharper disable once UseObjectOrCollectionInitializer
                var watchers = new Dictionary<Guid, RemoteEventGetter>();
                // Guards the adds made by WatchHost and the final disposal.
                var syncWatchers = new object();
                try
                {
                    operationPrefix = $"Start {logName} log records monitoring for {eventsNamePrefix} events";
                    void WatchHost(Host host)
                    {
                        // A null hostCheckCondition lets every host through; only an explicit
                        // false skips it.
                        if (hostCheckCondition?.Invoke(host) == false) return;

                        try
                        {
                            var loginPass = host.GetLoginPass();
                            using (loginPass.Value)
                            {
                                // The getter gets a copy of Value because the enclosing using
                                // disposes the original when WatchHost returns, while the getter
                                // lives on in watchers.
                                var getter = new RemoteEventGetter(host.Uuid, host.Address, loginPass.Key, loginPass.Value?.Copy());
                                // Both are null while history is loaded, so loaded records raise
                                // no notification per record. They are assigned before live events
                                // are watched, whether or not history was loaded.
                                EventHandler notifyEventHandler = null;
                                Predicate<EventRecord> checkEventRecord = null;
                                // Disposes every record it receives, even when the record is
                                // filtered out or building T fails. ObjectDisposedException and
                                // UnauthorizedAccessException are logged at debug level; other
                                // exceptions reach the caller, onEvent or the history loop.
                                Action<object, EventRecord> onEventRecord = (sender, eventRecord) =>
                                {
                                    using (eventRecord)
                                    {
                                        try
                                        {
                                            if (checkEventRecord?.Invoke(eventRecord) == false)
                                                return;
                                            var evt = (T)Activator.CreateInstance(typeof(T), host.Uuid, eventRecord);
                                            lock (syncEventList)
                                            {
                                                eventList.Add(evt);
                                            }

                                            // Called after the lock on syncEventList is released,
                                            // so handlers do not run while holding it.
                                            hyperVManager.NotifyHandler(notifyEventHandler);
                                        }
                                        catch (Exception exc) when ((exc is ObjectDisposedException) || (exc is UnauthorizedAccessException))
                                        {
                                            Log.Debug($"{eventsNamePrefix} log entry create failed. Error: {exc.Message}");
                                        }
                                    }
                                };
                                // Handles live events and lets no exception escape: an
                                // EventException is thrown into the catch to be logged, a null
                                // record is ignored, cancellation and EventLogException are logged
                                // as warnings, and everything else as an error.
                                EventHandler<EventRecordWrittenEventArgs> onEvent = (sender, eventRecordWrittenEventArgs) =>
                                {
                                    string actionName = $"Get {eventsNamePrefix} log records (OnEvent)";
                                    string address = host.ToString();
                                    try
                                    {
                                        var ex = eventRecordWrittenEventArgs.EventException;
                                        if (ex != null) throw ex;
                                        var record = eventRecordWrittenEventArgs.EventRecord;
                                        if (record == null) return;
                                        onEventRecord(sender, record);
                                    }
                                    catch (OperationCanceledException exc)
                                    {
                                        Log.WarnFormat("{0} canceled from '{1}'. Error: {2}", actionName, address, exc.Message);
                                    }
                                    catch (Exception exc)
                                    {
                                        string message = $"{actionName} failed from '{address}'";
                                        if (exc is EventLogException)
                                            Log.WarnFormat("{0}. Error: {1}", message, exc.Message);
                                        else Log.Error(message, exc);
                                    }
                                };
                                // History loads only when loadFromTime has a value; the record
                                // condition goes to LoadEventRecords, since checkEventRecord is
                                // still null at this point.
                                if (loadFromTime != null)
                                {
                                    var ldt = loadFromTime.Value;
                                    string query = GetEventsFilter(null, ldt);
                                    Log.DebugFormat($@"Get events from '{host}', log name: '{logName}', query: '{query}'");
                                    var list = getter.LoadEventRecords(logName, query, eventRecordCheckCondition);
                                    list.ForEach(r =>
                                    {
                                        try
                                        {
                                            // A record that fails here, for example because T's
                                            // constructor throws, is logged at debug level and the
                                            // remaining records still load.
                                            onEventRecord(getter, r);
                                        }
                                        catch (Exception exc)
                                        {
                                            Log.Debug(ErrorHelper.GetDetailedErrorMessage(exc, $"Event log '{logName}' record parse error occurred on '{host}'"));
                                        }
                                    });
                                    Log.Debug($@"Get events from '{host}', log name: '{logName}' completed count: {list.Count}");
                                }
                                // Assigned only after all history records were handled, so only
                                // live events notify.
                                notifyEventHandler = eventHandler;
                                checkEventRecord = eventRecordCheckCondition;

                                lock (syncWatchers)
                                {
                                    // The getter is added before registration, so if
                                    // RegisterActionOnEvent throws it stays in watchers, is
                                    // disposed later, and its host is not retried. Add throws
                                    // ArgumentException on a duplicate Uuid, which the catch below
                                    // rethrows.
                                    watchers.Add(host.Uuid, getter);
                                    string query = GetEventsFilter();
                                    getter.RegisterActionOnEvent(logName, query, onEvent);
                                }

                                Log.Info($"{operationPrefix} from '{host}'");
                            }
                        }
                        catch (Exception exc)
                        {
                            // EventLogException, UnauthorizedAccessException, COMException and
                            // InvalidOperationException are logged as warnings and swallowed. A
                            // failure before watchers.Add leaves the host unwatched, so the next
                            // pass retries it. OperationCanceledException is logged at debug level
                            // and then rethrown, like every other type.
                            string message = $"{operationPrefix} {((exc is OperationCanceledException) ? "canceled" : "failed")} from '{host}'";
                            if (exc is OperationCanceledException)
                                Log.DebugFormat("{0}. Error: {1}", message, exc.Message);
                            if ((exc is EventLogException) || (exc is UnauthorizedAccessException) || (exc is COMException) ||
                                (exc is InvalidOperationException))
                                Log.WarnFormat("{0}. Error: {1}", message, exc.Message);
                            else throw;
                        }
                    }

                    // Each pass runs, then waits up to checkTimeout; WaitOne returns true once
                    // stopEvent is set, which ends the loop.
                    do
                    {
                        var hosts = hyperVManager.GetHosts(); // List of connected hosts (not to connect more then one time to host)
                        // A null or empty host list skips the pass, so existing watchers are kept,
                        // not removed.
                        if (hosts?.Any() == true)
                        {
                            // i advances only past a kept entry; after a removal the count drops
                            // and the same index is read again.
                            for (int i = 0; i < watchers.Count;)
                            {
                                var pair = watchers.ElementAt(i);
                                if (hosts.All(p => p.Uuid != pair.Key))
                                {
                                    // If host is disconnected remove its watcher
                                    pair.Value.Dispose();
                                    watchers.Remove(pair.Key);
                                    continue;
                                }
                                i++;
                            }
                            // Hosts with an empty Uuid are never watched, since the Uuid is the
                            // watchers key.
                            var newConnectedHosts = hosts.Where(p => p.IsAvailable() && (p.Uuid != Guid.Empty) && !watchers.ContainsKey(p.Uuid));
                            try
                            {
                                // Exceptions rethrown by WatchHost are logged below, and polling
                                // continues.
                                newConnectedHosts.ForEachAsync(WatchHost).WaitFinished();
                            }
                            catch (Exception exc)
                            {
                                Log.Error($"{logName} event log monitoring error", exc);
                            }
                        }
                    } while (!stopEvent.WaitOne(checkTimeout));
                }
                catch (ObjectDisposedException) { }
                finally
                {
                    lock (syncWatchers)
                    {
                        // Runs on every exit, including a disposed stopEvent or a rethrown
                        // exception, and disposes each getter still in watchers.
                        watchers.Values.ToList().DisposeMembers();
                    }
                }
            }

            public ManualResetEventSlim mre;
            public string logName;
            public string eventsNamePrefix;
            public HyperVManager hyperVManager;
            public Predicate<Host> hostCheckCondition;
            public object syncEventList;
            /// <summary>
            /// Shared with other readers through syncEventList, which every add here locks.
            /// </summary>
            public FixedSizeList<T> eventList;
            /// <summary>
            /// Null means no history is loaded; only live events are watched.
            /// </summary>
            public DateTime? loadFromTime;
            public Predicate<EventRecord> eventRecordCheckCondition;
            public EventHandler eventHandler;
            public ManualResetEvent stopEvent;
            /// <summary>
            /// Interval between host-list passes, also the longest wait before a set stopEvent is
            /// seen.
            /// </summary>
            public TimeSpan checkTimeout;
        }
    }
}
