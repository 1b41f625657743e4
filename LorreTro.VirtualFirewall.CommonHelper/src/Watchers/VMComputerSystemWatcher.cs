/*
 * Reports virtual machine changes on a Hyper-V host to a callback. A WMI event watcher on the
 * host's virtualization v2 scope receives creation, deletion and modification events for
 * Msvm_ComputerSystem, and each event becomes a VMComputerSystemChangesInfo. WorkingMethod retries
 * setup every RetryWatchPeriod until it succeeds or stop is signalled, then blocks until stop and
 * tears everything down. A ScopeMonitor on the same scope disposes the event watcher when the
 * connection drops and rebuilds it against a fresh scope when it returns, so InitWatcher and
 * DeinitWatcher are called repeatedly.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.Globalization;
using System.Threading;
using LorreTro.CommonHelpers;
using LorreTro.WMI;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public class VMComputerSystemWatcher : BackgroundWorkerBase
    {
        /// <summary>
        /// Milliseconds between setup attempts; the warning reports this value divided by 1000,
        /// giving 15 seconds.
        /// </summary>
        private const int RetryWatchPeriod = 15000;
        /// <summary>
        /// Payload handed to the callback: the event kind, and the VM built from the event's target
        /// instance.
        /// </summary>
        public class VMComputerSystemChangesInfo
        {
            public WMIOperation Operation { get; set; }
            public VMInformation VMInfo { get; set; }
        }
        public delegate void VMComputerSystemUpdated(VMComputerSystemChangesInfo changes);

        private HyperVInformation hvInfo;
        private WmiManagementEventWatcher managementWatcher;
        private VMComputerSystemUpdated callback;
        private ScopeMonitor _ScopeMonitor;
        private bool disposed;

        #region Constructors
        public VMComputerSystemWatcher(HyperVInformation hvInfo, VMComputerSystemUpdated callback)
            : base()
        {
            this.hvInfo = hvInfo;
            this.callback = callback;
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Events are dropped when there is no callback or NewEvent is null. The target instance is
        /// disposed once the callback returns.
        /// </summary>
        private void managementWatcher_EventArrived(object sender, NewEventArrivedEventArgs e)
        {
            if (e.NewEvent != null && this.callback != null)
            {
                using (var targetInstance = (ManagementBaseObject)e.NewEvent["TargetInstance"])
                {
                    // Only target instances with a non-null OnTimeInMilliseconds value reach the
                    // callback; all others are silently ignored.
                    if (targetInstance["OnTimeInMilliseconds"] != null)
                    {
                        VMComputerSystemChangesInfo vmInfo = new VMComputerSystemChangesInfo();
                        vmInfo.Operation = (WMIOperation)WMIHelper.GetWMIOperation(e.NewEvent);
                        var vm = new VMInformation(targetInstance, hvInfo);
                        vmInfo.VMInfo = vm;
                        this.callback(vmInfo);
                    }
                }
            }
        }

        #endregion

        #region Support methods

        private void InitWatcher(ManagementScope scope)
        {
            // Disposing any earlier watcher first keeps a single subscription, so a reconnect does
            // not deliver each event twice.
            if (managementWatcher != null)
                DeinitWatcher();

            // WITHIN 10 makes WMI poll for these intrinsic events every 10 seconds, so a change
            // can be reported up to that long after it happens.
            var q = new WqlEventQuery("SELECT * FROM __InstanceOperationEvent " +
                                       " WITHIN 10 WHERE " +
                                       "(__CLASS='__InstanceCreationEvent' OR " +
                                       "__CLASS='__InstanceDeletionEvent' OR " +
                                       "__CLASS='__InstanceModificationEvent') " +
                                       "AND TargetInstance ISA 'Msvm_ComputerSystem'");
            var watcher = new WmiManagementEventWatcher(scope, q);
            watcher.EventArrived += managementWatcher_EventArrived;
            watcher.Start();

            // The field is set only after Start returns, so a failed Start leaves
            // managementWatcher null.
            this.managementWatcher = watcher;
        }

        private void InitScopeMonitor(ManagementScope scope)
        {
            // An existing monitor is kept, so its scope and handlers stay as first set up;
            // DeInitScopeMonitor must run before a new scope can be monitored.
            if (_ScopeMonitor == null)
            {
                _ScopeMonitor = new ScopeMonitor(scope);
                _ScopeMonitor.OnScopeDisconnected += _ScopeMonitor_OnScopeDisconnected;
                _ScopeMonitor.OnScopeReconnected += _ScopeMonitor_OnScopeReconnected;
                _ScopeMonitor.Start();
            }
        }

        private void DeInitScopeMonitor()
        {
            try
            {
                if (_ScopeMonitor != null)
                {
                    _ScopeMonitor.Stop();
                    _ScopeMonitor.Dispose();
                    _ScopeMonitor = null;
                }
            }
            catch (Exception ex)
            {
                Logger.WriteWarningFormat("Failed to de-initialize management scope watcher for host {0}. Error Message: {1}",
                    hvInfo.Name, ex.Message);
                // The reference is dropped even when Stop or Dispose throws, so the next
                // InitScopeMonitor builds a new monitor.
                _ScopeMonitor = null;
            }
        }

        void _ScopeMonitor_OnScopeReconnected(object sender, EventArgs e)
        {
            try
            {
                // A fresh scope is requested instead of reusing the one from startup. Failures are
                // only logged, leaving no event watcher until the next reconnect.
                InitWatcher(hvInfo.GetVirtualizationV2Scope());
            }
            catch (Exception ex)
            {
                Logger.WriteWarningFormat("Failed to initialize VMWatcher for host {0}. Error Message: {1}",
                    hvInfo.Name, ex.Message);
            }
        }

        void _ScopeMonitor_OnScopeDisconnected(object sender, EventArgs e)
        {
            DeinitWatcher();
        }

        #endregion

        #region BackgroundWorkerBase overrides

        protected override void WorkingMethod(object workerParameter)
        {
            do
            {
                try
                {
                    var scope = hvInfo.GetVirtualizationV2Scope();
                    InitScopeMonitor(scope);
                    InitWatcher(scope);
                    break; //Monitoring initialization finished without an exception. Go to the Stop Event await
                }
                catch(Exception ex)
                {
                    // Both parts are torn down so the next attempt starts from nothing; otherwise
                    // InitScopeMonitor would keep a monitor tied to the failed scope.
                    DeInitScopeMonitor();
                    DeinitWatcher();
                    Logger.WriteWarningFormat("Failed to conenct VMComputerSystemWatcher for host {0}. Next try after {1} seconds. Error message: {2}.",
                        hvInfo.Name, RetryWatchPeriod / 1000, ex.Message);
                }                
            } while (!StopEvent.WaitOne(RetryWatchPeriod));

            // After a successful break, this holds the thread until stop is signalled, and
            // monitoring then runs only through the event handlers.
            StopEvent.WaitOne();
            // Each teardown step has its own try, so a failure in one does not skip the other.
            try
            {
                DeInitScopeMonitor();
            }
            catch { }
            try
            {
                DeinitWatcher();
            }
            catch { }
        }

        #endregion

        #region StartStopManager

        private bool CheckConnection(HyperVInformation hvInfo, int waitPeriod)
        {
            bool isConnected = false;
            if (!hvInfo.CanConnect(waitPeriod))
                isConnected = false;
            else
            {
                try
                {
                    isConnected = hvInfo.GetVirtualizationV2Scope() != null;
                }
                catch (Exception ex)
                {
                    if (ex is ThreadAbortException)
                        throw;
                    if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex, String.Format(CultureInfo.InvariantCulture,
                            "Can't connect to virtualization scope of: {0}", hvInfo.Name)))
                        Logger.LogException(ex);
                    isConnected = false;
                }
            }
            return isConnected;
        }

        private void DeinitWatcher()
        {
            try
            {
                if (managementWatcher != null)
                    managementWatcher.Dispose();
            }
            catch (COMException ex)
            {
                if (ex.ErrorCode != -2147417848)//Specified object already disconnected
                    Logger.LogException(string.Format("Exception on VM Computer System watcher deinitialization. Host name: \"{0}\".",
                        hvInfo.Name), ex);
            }
            catch (Exception ex)
            {
                Logger.LogException(string.Format("Exception on VM Computer System watcher deinitialization. Host name: \"{0}\"",
                    hvInfo.Name), ex);
            }
            finally
            {
                // Cleared in finally, so a watcher whose Dispose threw is not disposed again
                // later.
                managementWatcher = null;
            }
        }
        #endregion

        /// <summary>
        /// The callback is cleared on every call, before the disposed check, so no further events
        /// reach it. The event watcher is disposed only when disposing is true, never from the
        /// finalizer, and only once because of the disposed flag.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            this.callback = null;

            if (!disposed)
            {
                if (disposing)
                {
                    if (managementWatcher != null)
                    {
                        managementWatcher.Dispose();
                        managementWatcher = null;
                    }
                }

                disposed = true;
            }
        }

        ~VMComputerSystemWatcher()
        {
            // Просто вызовите Dispose(false).
            Dispose(false);
        }
    }
}
