/*
 * Keeps one Hyper-V host under watch on a background thread. The loop checks the connection and
 * refreshes the VM list. When the host is reachable it builds a filtering engine and, once the
 * firewall starts, the host watchers; when the host is lost it stops them again. VM change
 * notifications update the host's VM list and the rules store, while firewall event-log entries
 * are matched to the VM owning their filter and buffered; a second thread drains that buffer into
 * the rules store. Pipe messages enter through ProcessQuery. The loop waits on stopEvent, which
 * Dispose closes and sets to null, so StopMonitoring has to come before Dispose.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;

using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Watchers;

using LorreTro.RulesManagement;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.CommonHelpers.CommonData;
using CommonData = LorreTro.CommonHelpers.CommonData;
using System.Management;

namespace LorreTro.VirtualFirewall.Helpers
{

    class HVHostMonitoring : IDisposable
    {
        internal HVHostMonitoring(HyperVInformationEx hvInfo)
        {
            this.hvInfo = hvInfo;
        }

        internal HyperVInformationEx HVInfo
        {
            get { return hvInfo; }
        }
        /// <summary>
        /// Returns true only when the host answers within CheckConnectionTimeout and its
        /// virtualization v2 scope comes back non-null. Any other failure is logged, as a warning
        /// when WMIHelper classifies it so and through ExceptionPolicy otherwise, and yields false,
        /// which MonitoringVMList treats as a lost connection.
        /// </summary>
        private bool CheckConnection()
        {
            if (!hvInfo.CanConnect(ConfigParameters.CheckConnectionTimeout))
            {
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can not connect to host: {0}", hvInfo.Name), 
                    "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                return false;
            }

            try
            {
                return (hvInfo.GetVirtualizationV2Scope() != null);
            }
            catch (Exception ex)
            {
                // A thread abort is passed on rather than turned into a false result.
                if (ex is ThreadAbortException) { throw; }

                if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex,
                    string.Format(CultureInfo.InvariantCulture, "Can't connect to virtualization scope of: {0}",
                                  hvInfo.Name)))
                    ExceptionPolicy.HandleException(ex);

                return false;
            }
        }

        
        /// <summary>
        /// IsStopped is cleared first because the updater thread started at the end loops only
        /// while it is false. Watchers are added to the shared list and then started in order. If
        /// one throws, only those counted in started are stopped, the list is emptied and the
        /// exception goes up to MonitoringVMList, which leaves running false and retries on a later
        /// pass. Example: with three watchers and the second throwing, started is 1, so only
        /// watchers[0] is stopped, and the updater thread is never started.
        /// </summary>
        private void StartHostWatchers()
        {
            IsStopped = false;

            // watch for VM changes on host
            watchers.Add(new VMComputerSystemWatcher(hvInfo, UpdateVMComputerSystem));
            // The Security log reader (System.Diagnostics.Eventing.Reader) is Windows only.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                watchers.Add(CreateEventLogWatcher());
            }
            // watch for host performance
            if (ConfigParameters.HostPerformanceMonitoringEnabled)
            {
                watchers.Add(new HostPerformanceWatcher(this.HVInfo));
            }

            // start all host watchers
            int started = 0;
            try
            {
                foreach (IWatcher watcher in watchers)
                {
                    watcher.StartWatcher();
                    started++;
                }
            }
            catch
            {
                for (int i = 0; i < started; i++)
                    watchers[i].StopWatcher();
                watchers.Clear();
                throw;
            }

            // The updater thread is created only after every watcher has started; StopHostWatchers
            // joins it.
            EventLogUpdaterThread = new Thread(EventLogUpdate);
            EventLogUpdaterThread.Start();

        }

        /// <summary>
        /// Made apart from the other watchers: where the event log reader is missing, its type does
        /// not load, and a method naming it cannot be compiled at all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private IWatcher CreateEventLogWatcher()
        {
            return new VFWEventLogWatcher(hvInfo, UpdateLogHandler);
        }

        /// <summary>
        /// Body of the updater thread. Under the lock the filled buffer is swapped for a new list,
        /// so UpdateLogHandler can keep adding while the taken list is sent to the rules store
        /// outside the lock. An empty buffer is left in place and nothing is sent. Errors go to
        /// ExceptionPolicy and the loop goes on, sleeping EventUpdaterCycle milliseconds (1500)
        /// between passes until it sees IsStopped set.
        /// </summary>
        private void EventLogUpdate()
        {
            while (!IsStopped)
            {
                try
                {
                    List<CommonData.VFWEvent> curList = null;
                    lock (EventsBufferSync)
                    {
                        if (EventsBuffer.Count > 0)
                        {
                            curList = EventsBuffer;
                            EventsBuffer = new List<CommonData.VFWEvent>();
                        }
                    }
                    if (curList != null)
                    {
                        RulesManagementAPI.AddLogEventList(curList);
                    }

                }
                catch (Exception ex)
                {
                    ExceptionPolicy.HandleException(ex);
                }

                Thread.Sleep(EventUpdaterCycle);
            }
        }

        /// <summary>
        /// Called by the event-log watcher for each accepted entry; entries that are not a VFWEvent
        /// are dropped. The engine's map from VM id to filter ids is searched for the VM whose list
        /// holds the event's FilterId. The event is stamped with that VM id and buffered only when
        /// that VM's LogLevel is DropedPackets. An event whose filter no VM owns, or whose owner
        /// logs at another level, is discarded.
        /// </summary>
        private void UpdateLogHandler(VFWEventLogWatcher.VFWEventLogEventAcceptedInfo changes)
        {
            try
            {
                CommonData.VFWEvent ev = changes.NewEvent as CommonData.VFWEvent;

                if (ev == null)
                    return;

                //Find owner
                Dictionary<Guid, List<ulong>> allVMFilters = FilteringEngine.GetAllVMsFilters();

                // The loop ends at the first VM owning the filter, whether or not the event was
                // kept.
                foreach (var vmidFilters in allVMFilters)
                {
                    if (!vmidFilters.Value.Contains(ev.FilterId)) continue;

                    CommonData.VMSettings vmSettings = RulesManagementAPI.GetVMSetting(vmidFilters.Key);
                    if (vmSettings.LogLevel != CommonData.LogLevel.DropedPackets) break;


                    ev.VMId = vmidFilters.Key;
                    lock (EventsBufferSync)
                    {
                        this.EventsBuffer.Add(ev);
                    }
                    break;
                }
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
        }
            

        /// <summary>
        /// Sets IsStopped so the updater loop exits, stops and forgets every watcher, then waits up
        /// to 3000 ms for the updater thread before aborting it. It runs both on connection loss
        /// and on final exit; an empty watcher list and a null thread are passed over, so a second
        /// call does no harm.
        /// </summary>
        private void StopHostWatchers()
        {
            IsStopped = true;
            foreach (IWatcher watcher in watchers)
                watcher.StopWatcher();

            watchers.Clear();

            if (EventLogUpdaterThread != null && !EventLogUpdaterThread.Join(3000))
                EventLogUpdaterThread.Abort();
        }

        /// <summary>
        /// Body of the monitoring thread; running records whether watchers are up. Each pass: if
        /// CheckConnection fails, running watchers are stopped and the check repeats after
        /// RestartMonitoringIfConnectionFailTimeout. Otherwise the VM list is refreshed and, when
        /// not running, a fresh engine is built and watchers are started once StartFirewall
        /// succeeds. The pass then waits CheckConnectionTimeout while running or
        /// RestartMonitoringIfConnectionFailTimeout otherwise. A signalled stopEvent ends the loop,
        /// and StopHostWatchers runs once more.
        /// </summary>
        private void MonitoringVMList()
        {
            try
            {
                bool running = false;
                while (true)
                {
                    // check connection to host and try to reconnect if fail
                    try
                    {
                        if (!CheckConnection())
                        {
                            if (running)
                            {
                                StopHostWatchers();
                                running = false;
                            }

                            // This wait is also where a stop request is noticed while the host is
                            // down; continue skips the second wait at the bottom of the loop.
                            if(stopEvent.WaitOne(ConfigParameters.RestartMonitoringIfConnectionFailTimeout))
                                break;

                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Try to restart monitoring of host: {0}", hvInfo.Name),
                                        "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                            continue;
                        }

                        // The VM list is refreshed on every pass that finds the host reachable,
                        // whether or not watchers are running.
                        UpdateVMList();

                        if (!running)
                        {
                            // A new engine is created on every restart, the one before released
                            // first. The watchers run only once the firewall has started, because
                            // their handlers use FilteringEngine.
                            if (FilteringEngine != null)
                            {
                                FilteringEngine.Dispose();
                            }
                            FilteringEngine = new Engine(HVInfo);
                            // try to start watchers on host
							if (FilteringEngine.StartFirewall())
							{
                                StartHostWatchers();
	                            running = true;
							} else
							{
                                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can't start monitoring for host {0}.", hvInfo.Name),
                                             "Diagnostic", System.Diagnostics.TraceEventType.Warning);
							}
                        }
                    }
                    catch (Exception e)
                    {
                        // COM and WMI errors are logged only as warnings, while other errors also
                        // go to ExceptionPolicy. In both cases running keeps its value, so a
                        // failed start is tried again on a later pass with a new engine.
                        if (e is COMException || e is ManagementException)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can't start monitoring for host {0}. Error: {1}.", hvInfo.Name, e.Message),
                                     "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                        }
                        else
                        {
                            // A thread abort leaves the loop without logging.
                            if (e is ThreadAbortException) { break; }
                            // error on start monitoring - force to restart
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can't start monitoring for host {0}. Unknown error.", hvInfo.Name),
                                         "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                            ExceptionPolicy.HandleException(e);
                        }
                    }

                    // wait on event
                    if (running)
                    {
                        if (stopEvent.WaitOne(ConfigParameters.CheckConnectionTimeout))
                            break;
                    }
                    else
                    {
                        if (stopEvent.WaitOne(ConfigParameters.RestartMonitoringIfConnectionFailTimeout))
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // nothing to do, just exit
                if (!(ex is ThreadAbortException))
                    ExceptionPolicy.HandleException(ex);
            }

            // Reached when the loop ends through stopEvent or when an error escapes it, so
            // watchers and the updater thread are not left running.
            try
            {
                StopHostWatchers();
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "MonitoringVMList: stop signaled for host: {0}", hvInfo.Name),
                             "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
            }
            catch (Exception ex)
            {
                // nothing to do, just exit
                if (!(ex is ThreadAbortException))
                    ExceptionPolicy.HandleException(ex);
            }
        }

        public void UpdateVMList()
        {
            hvInfo.UpdateVMList();
        }
        /// <summary>
        /// Always returns true; the connection check and the firewall start happen later on the new
        /// thread, so failures there appear only in logs.
        /// </summary>
        public bool StartMonitoring()
        {
            monitoringThread = new Thread(MonitoringVMList);
            monitoringThread.Start();

            return true;
        }

        /// <summary>
        /// Only signals the event and does not wait; the monitoring thread notices it at its next
        /// wait and stops the watchers itself.
        /// </summary>
        public void StopMonitoring()
        {
            stopEvent.Set();
        }
        /// <summary>
        /// Handler given to VMComputerSystemWatcher; errors other than aborts go to
        /// ExceptionPolicy. Create adds the VM to the host list and, when LoadSavedVMSettings
        /// returns false, sets its VirtualFirewallMonitoringState to DefaultMonitoringState. Modify
        /// logs a change from not running to running. Remove drops the VM from the list and its
        /// data from the rules store.
        /// </summary>
        private void UpdateVMComputerSystem(VMComputerSystemWatcher.VMComputerSystemChangesInfo changes)
        {
            try
            {
                switch (changes.Operation)
                {
                    case CommonHelper.WMIOperation.Create:
                        // new VM; create VM and check default monitoring option
                        hvInfo.VMList.UpdateVMInfo(HVInfo, changes.VMInfo);
                        VMInformationEx newVMInfo = hvInfo.VMList.FindVMById(changes.VMInfo.Id);
                        if (!LorreTro.RulesManagement.RulesManagementAPI.LoadSavedVMSettings(newVMInfo))
                        {
                            // for new VMs define monitoring default option
                            RulesManagementAPI.SetState(changes.VMInfo.Id, ConfigParameters.DefaultMonitoringState, CommonData.VMStates.VirtualFirewallMonitoringState);
                        }
                        break;

                    case CommonHelper.WMIOperation.Modify:

                        VMInformationEx tmpVM = hvInfo.VMList.FindVMById(changes.VMInfo.Id);
                        if (tmpVM == null)
                            Logger.Write(string.Format("VM {0} was not found in VMs list.", changes.VMInfo.Name));

                        // Read before UpdateVMInfo below can change it; a VM missing from the list
                        // counts as not running, so its first Modify with Running set is logged as
                        // a start.
                        bool oldRunningState = tmpVM != null ? tmpVM.Running : false;
                        hvInfo.VMList.UpdateVMInfo(HVInfo, changes.VMInfo);

                        if (!oldRunningState && changes.VMInfo.Running)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "{0} is now running", tmpVM != null ? tmpVM.InfoText : changes.VMInfo.Name), 
                                "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                        }
                        break;
                    case CommonHelper.WMIOperation.Remove:
                        hvInfo.VMList.RemoveVM(HVInfo, changes.VMInfo);

                        // remove VM from database
                        RulesManagementAPI.RemoveVMData(changes.VMInfo.Id);

                        break;
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException) { throw; }
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Casts the queued object to PipeMessageData and dispatches on DataType. VM and machine
        /// rule updates share ProcessUpdateRules, which tells them apart by VMId; unknown types
        /// return true.
        /// </summary>
        internal bool ProcessQuery(object objData)
        {
            PipeMessageData messageData = (PipeMessageData)objData;

            switch (messageData.DataType)
            {
                case PipeMessageData.TypeOfData.UpdateVMRules:
                    return ProcessUpdateRules(messageData);
                case PipeMessageData.TypeOfData.UpdateMachineRules:
                    return ProcessUpdateRules(messageData);
                case PipeMessageData.TypeOfData.AVResponse:
                    return ProcessAVResponseQuery(messageData);
                case PipeMessageData.TypeOfData.VMSettingsChanged:
                    return ProcessVMSettingsChanged(messageData);
                default:
                    return true;
            }
        }

        /// <summary>
        /// Saves a settings backup into the VM, then has the rules store update that VM's settings;
        /// returns true, and any exception goes to the caller.
        /// </summary>
        internal bool ProcessVMSettingsChanged(PipeMessageData messageData)
        {
            SaveVMSettingsBackup(messageData.VMId);
            RulesManagementAPI.UpdateVMSetting(messageData.VMId);
            return true;
        }

        
        internal bool ProcessAVResponseQuery(PipeMessageData messageData)
        {
            bool ret = false;
            try
            {
                ret = true;
                // The record is stamped with the local time of this call.
                RulesManagementAPI.AddAVLogRecord(new CommonData.AVLogRecord()
                                                      {RecordBody = messageData.LogRecordData, VMId = messageData.VMId, Time = DateTime.Now});
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }

            return ret;
        }

        /// <summary>
        /// Builds a VMSettingsBackup from the VM's rules (queried with Guid.Empty as second
        /// argument), settings and state, serializes it to a string and stores it through the VM's
        /// SaveVMSettings. A VM not found on this host is skipped; true is returned in both cases.
        /// </summary>
        internal bool SaveVMSettingsBackup(Guid vmId)
        {
            VMInformationEx theVM = hvInfo.FindVMById(vmId);
            if (theVM != null)
            {
                CommonData.VMSettingsBackup settingsBackup = new CommonData.VMSettingsBackup(
                                                RulesManagementAPI.GetRules(vmId, Guid.Empty),
                                                RulesManagementAPI.GetVMSetting(vmId),
                                                RulesManagementAPI.GetVMState(vmId));

                theVM.SaveVMSettings((settingsBackup).SerializeToString(), null);
            }
            
            return true;
        }
        /// <summary>
        /// Guid.Empty returns false with nothing changed. Constant.AllMachinesId reloads the whole
        /// engine policy, while any other id updates only that VM's policy; the settings backup is
        /// then saved. Errors go to ExceptionPolicy and return false.
        /// </summary>
        internal bool ProcessUpdateRules(PipeMessageData messageData)
        {
            try
            {
                Guid id = messageData.VMId;

                if (id == Guid.Empty)
                {
                    return false;
                }

                if(id == Constant.AllMachinesId)
                {
                    FilteringEngine.ReloadPolicy();
                }
                else
                {
                    FilteringEngine.UpdateVMPolicy(id);
                }

                SaveVMSettingsBackup(id);

                return true;
            }
            catch (Exception e)
            {
                ExceptionPolicy.HandleException(e);
            }

            return false;
        }
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose closes stopEvent; the finalizer path touches no managed
        /// objects. No thread is stopped here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopEvent != null)
                    {
                        stopEvent.Close();
                        stopEvent = null;
                    }
                }
                disposed = true;
            }
        }
        ~HVHostMonitoring()
        {
            Dispose(false);
        }

        #endregion
        private HyperVInformationEx hvInfo;
        private Thread monitoringThread;
        /// <summary>
        /// Replaced by a new engine on every restart of the watchers and used by UpdateLogHandler
        /// and ProcessUpdateRules.
        /// </summary>
        private Engine FilteringEngine;

        //Subordinated threads
        private Thread EventLogUpdaterThread;

        /// <summary>
        /// Filled and emptied only by StartHostWatchers and StopHostWatchers, both called on the
        /// monitoring thread.
        /// </summary>
        private List<IWatcher> watchers = new List<IWatcher>();
        /// <summary>
        /// Written by the monitoring thread and read by the updater thread as its loop condition.
        /// </summary>
        private bool IsStopped = false;
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private bool disposed;

                private int EventUpdaterCycle = 1500;
        /// <summary>
        /// Replaced on every drain by EventLogUpdate; all reads and writes of the reference happen
        /// under EventsBufferSync.
        /// </summary>
        private List<CommonData.VFWEvent> EventsBuffer = new List<CommonData.VFWEvent>();
        private object EventsBufferSync = new object();
    }
}
