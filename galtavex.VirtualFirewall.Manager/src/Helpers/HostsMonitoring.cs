/*
 * Runs the service's monitoring: per-host HVHostMonitoring objects plus watchers for pipe
 * messages, schedules and performance, all driven from one background thread. Hosts are registered
 * with AddHostToMonitoring. Start then checks database access, creates tables and launches
 * MainServiceThread, which starts the hosts and watchers and blocks until Stop sets stopEvent.
 * After that it stops and disposes the watchers and then the hosts, and sets stopedEvent, which
 * Stop waits on. Pipe callbacks offer each message to the hosts in turn under syncHostMonitors,
 * and watchers reach the performance VM list and the overloaded-resource map through the internal
 * members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.RulesManagement;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.VirtualFirewall.Watchers;
using LorreTro.CommonHelpers;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal class HostsMonitoring : IDisposable
    {
        #region  Members

        /// <summary>
        /// Static, so every instance shares one lock over hostMonitors; it is taken by
        /// registration, start, shutdown and the pipe callbacks.
        /// </summary>
        private static object syncHostMonitors = new object();
        /// <summary>
        /// Guards replacing and reading overloadVMResources.
        /// </summary>
        private static object syncOverloadVMResources = new object();

        private List<HVHostMonitoring> hostMonitors = new List<HVHostMonitoring>();
        /// <summary>
        /// Filled by MainServiceThread, which is also the only place its watchers are started,
        /// stopped and disposed.
        /// </summary>
        private List<IWatcher> watchers = new List<IWatcher>();

        /*process runs while event is not triggered*/
        ManualResetEvent stopEvent = new ManualResetEvent(false);
        /*synchronization object */
        ManualResetEvent stopedEvent = new ManualResetEvent(false);

        /// <summary>
        /// Only queried here, through GetVMById.
        /// </summary>
        internal AllVMList     HostsVMs    = new AllVMList();

        /// <summary>
        /// Ids of VMs whose performance is sampled; VMPerformanceWatcher reads it every period
        /// through PerfMonVMList.
        /// </summary>
        private LockedList<Guid> perfMonVMList = new LockedList<Guid>();

        /// <summary>
        /// Maps a VM id to its overloaded resource types; UpdateOverloadedVMList replaces the whole
        /// map.
        /// </summary>
        private Dictionary<Guid, List<ResourceType>> overloadVMResources = new Dictionary<Guid, List<ResourceType>>();

        #endregion

        /// <summary>
        /// Add given host to monitoring.
        /// </summary>
        /// <param name="hvInfo"></param>
        public void AddHostToMonitoring(HyperVInformationEx hvInfo)
        {
            lock (syncHostMonitors)
            {
                // Register hosts before Start: MainServiceThread calls StartMonitoring once, only
                // on the hosts present when it begins.
                hostMonitors.Add(new HVHostMonitoring(hvInfo));
            }
        }

        /// <summary>
        /// Starts host monitoring and watchers, waits for the stop signal
        /// and then stops them.
        /// </summary>
        private void MainServiceThread()
        {
            // Any exception here is handled and ends the thread, setting stopedEvent so that a
            // later Stop does not wait forever.
            try
            {
                // The lock keeps AddHostToMonitoring from changing the list while it is being
                // iterated.
                lock (syncHostMonitors)
                {
                    //start host monitoring
                    foreach (HVHostMonitoring hostMonitor in hostMonitors)
                    {
                        hostMonitor.StartMonitoring();
                    }
                }

                //rules modification watcher
                watchers.Add(new PipeWatcher<PipeMessageData>("vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC", ProcessQuery));
                //antivirus scan result query watcher
                watchers.Add(new PipeWatcher<PipeMessageData>("vFW_AVResponse_", AVResponceCallback));
                //settings changed watcher
                watchers.Add(new PipeWatcher<PipeMessageData>("vFW_SettingsChanged_6FF4E633-C422-44C3-B4AA-315DC6119176", ReloadSettings));
                //scheduled rules modification watcher
                if (ConfigParameters.ScheduleEnabled)
                {
                    // These configuration flags are read once, when the thread starts; the watcher
                    // list is not rebuilt afterwards.
                    watchers.Add(new ScheduleMonitoring(this));
                    //scheduled scan watcher
                    watchers.Add(new AVScheduleWatcher(this));
                }
                //add VM performance monitoring
                if (ConfigParameters.VMPerformanceMonitoringEnabled)
                {
                    watchers.Add(new VMPerformanceWatcher(this));
                }
                //add overloading watcher if needed
                if (ConfigParameters.HostPerformanceMonitoringEnabled || ConfigParameters.VMPerformanceMonitoringEnabled)
                {
                    // A single OverloadWatcher serves both host and VM performance monitoring, so
                    // it is added if either one is enabled.
                    watchers.Add(new OverloadWatcher(this));
                }
                //start watchers
                foreach (IWatcher watcher in watchers)
                {
                    watcher.StartWatcher();
                }
                // Blocks this thread until Stop sets stopEvent; everything after this is the
                // shutdown sequence.
                stopEvent.WaitOne();
                Logger.Write("Stop watchers", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                //stop watchers
                foreach (IWatcher watcher in watchers)
                {
                    // Watchers, which call back into this class, are shut down before the hosts
                    // they reach are stopped and disposed.
                    watcher.StopWatcher();
                    //dispose it
                    watcher.Dispose();
                }
                Logger.Write("Stop host monitoring", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                lock (syncHostMonitors)
                {
                    foreach (HVHostMonitoring hostMonitor in hostMonitors)
                    {
                        hostMonitor.StopMonitoring();
                        hostMonitor.Dispose();
                    }
                }
                Logger.Write("Service thread exiting...", "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                // Releases Stop, which is blocked on this event.
                stopedEvent.Set();
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc);
                stopedEvent.Set();
            }
        }

        /// <summary>
        /// Start monitoring.
        /// </summary>
        public void Start()
        {
            // These checks run on the caller's thread, so a failure propagates out of Start before
            // any monitoring thread exists.
            Configurator.CheckDatabaseAccess();
            VMStateModel.CheckCreateTables();
            // The thread object is not kept; Stop coordinates with the thread only through the two
            // events.
            Thread monitoringThread = new Thread(new ThreadStart(MainServiceThread));
            monitoringThread.Start();
        }

        /// <summary>
        /// Stop monitoring.
        /// </summary>
        public void Stop()
        {
            // Requires a prior Start: only MainServiceThread sets stopedEvent, so this wait
            // returns only after that thread has shut down.
            stopEvent.Set();
            stopedEvent.WaitOne();
        }

        #region Settings reload verification

        private void ReloadSettings(object objData)
        {
            try
            {
                // Called from the settings-changed pipe watcher; errors go through ExceptionPolicy
                // instead of reaching the watcher.
                ConfigParameters.ReloadSettings();
            }
            //thread aborting is expected
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc);
            }
        }
        #endregion
        #region Antivirus scan result callback
        //process message from host about scan result
        private void AVResponceCallback(object objData)
        {
            // On .NET Framework a ThreadAbortException is raised again at the end of the empty
            // catch, so catching it only keeps it out of ExceptionPolicy.
            try
            {
                if (null != objData)
                {
                    lock (syncHostMonitors)
                    {
                        //notify all hosts
                        foreach (HVHostMonitoring host in hostMonitors)
                        {
                            // A host that returns true has handled the message, so no later host
                            // is offered it; a null message is never dispatched.
                            if (host.ProcessQuery(objData))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            //thread instance aborting is expected
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc);
            }
        }
        #endregion
        #region ProcessQuery
        /// <summary>
        /// Uses the same first-host-wins dispatch as AVResponceCallback, here for messages from the
        /// rules-modification pipe.
        /// </summary>
        private void ProcessQuery(object objData)
        {
            try
            {
                if (null != objData)
                {
                    lock (syncHostMonitors)
                    {
                        //notify all hosts
                        foreach (HVHostMonitoring host in hostMonitors)
                        {
                            if (host.ProcessQuery(objData))
                            {
                                break;
                            }
                        }
                    }
                }
            }
            //thread instance aborting is expected
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc);
            }
        }
        #endregion
        #region VM performance monitoring

        internal IEnumerable<Guid> PerfMonVMList
        {
            get
            {
                // Callers get what GetClonedList returns rather than the LockedList field itself.
                return perfMonVMList.GetClonedList();
            }

        }

        internal void AddToPerfMonList(Guid id)
        {
            perfMonVMList.Add(id);
        }

        internal void RemoveFromPerfMonList(Guid id)
        {
            // Besides dropping the id, asks a short-lived MonitoringModel to remove the machine;
            // the model is disposed right after.
            perfMonVMList.Remove(id);
            using (MonitoringModel model = new MonitoringModel())
            {
                model.RemoveMachine(id);
            }
        }

        #endregion

        #region Overloaded VM List

        internal void UpdateOverloadedVMList(Dictionary<Guid, List<ResourceType>> overloadedVMResources)
        {
            lock (syncOverloadVMResources)
            {
                // The caller's dictionary is stored as is, not copied, so the caller should not
                // change it after this call.
                this.overloadVMResources = overloadedVMResources;
            }
        }

        /// <summary>
        /// Gets the overloaded resources for specified VM id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>Overloaded resources list.</returns>
        public List<ResourceType> GetOverloadVMResources(Guid id)
        {
            List<ResourceType> resourceList;
            lock (syncOverloadVMResources)
            {
                // Unknown ids get a new empty list, and known ids get the list stored in the map.
                // Example: after an update with {A: [r1]}, id A returns that same [r1] list object
                // and any other id returns an empty list.
                resourceList = overloadVMResources.ContainsKey(id) ? overloadVMResources[id] : new List<ResourceType>();
            }
            return resourceList;
        }

        #endregion

        #region Helper methods

        internal VMInformationEx GetVMById(Guid vmId)
        {
            return HostsVMs.FindVMById(vmId);
        }

        internal HyperVInformationEx GetHVHost()
        {
            HyperVInformationEx result = null;
            // Returns the information of the first registered host, or null when no host has been
            // registered.
            if (null != hostMonitors && 0 != hostMonitors.Count)
            {
                result = hostMonitors.First().HVInfo; 
            }

            return result;
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the garbage collector that the object doesn't require finalization,
            // because disposal logic was executed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose after the first do nothing.
            if (!disposed)
            {
                if (disposing)
                {
                    // The events are closed only when disposing; Stop must have returned first,
                    // since the monitoring thread waits on one event and sets the other.
                    if (null != stopEvent)
                    {
                        stopEvent.Close();
                        stopEvent = null;
                    }
                    if (null != stopedEvent)
                    {
                        stopedEvent.Close();
                        stopedEvent = null;
                    }
                }

                disposed = true;
            }
        }

        ~HostsMonitoring()
        {
            // From the finalizer only the flag is set; the event handles are not touched.
            Dispose(false);
        }
        #endregion

        private bool disposed;
    }
}
