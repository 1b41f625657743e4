/*
 * Tracks antivirus scan schedules for a Hyper-V host and its virtual machines, and drives the
 * scans through the agent API. One thread loads schedules from the VMStateModel store: Initial
 * ones once at start, then OffByAgent ones every SchedulerCheckPeriod. CheckAndAddQueueItem turns
 * each schedule into a VMQueueItem on a shared queue, or writes a schedule state instead. A second
 * thread rotates that queue every second and either lets an item wait, ends it with a final
 * schedule state, or hands it to a BackgroundWorker. DoWork sends Start, Pause, Resume or Query
 * and stores the mapped state; RunWorkerCompleted finalises the schedule or requeues the item. The
 * queue is guarded by syncQueue, the worker list by syncWorkers, and both threads stop on
 * stopEvent, so StartWatcher must run before StopWatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using System.Diagnostics;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;
using CommonData = LorreTro.CommonHelpers.CommonData;
using LorreTro.VirtualFirewall.Helpers;
using LorreTro.VirtualFirewall.Diagnostic;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using VFRuleManagement = LorreTro.RulesManagement;
using VFRulesManagementAPI = LorreTro.RulesManagement.RulesManagementAPI;
using VFAVState = LorreTro.RulesManagement.RulesManagementAPI.VFAVState;
using System.Reflection;

namespace LorreTro.VirtualFirewall.Watchers
{
    /// <summary>
    /// Watcher for tracking AVScan schedule
    /// </summary>
    class AVScheduleWatcher : IWatcher
    {
        /// <summary>
        /// Set by StopWatcher to end both loops. A timed WaitOne serves as each loop's sleep and
        /// returns true once the event is set, while WaitOne(0) only checks the event without
        /// waiting.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread watcherThread;
        private HostsMonitoring hostMonitors;
        /// <summary>
        /// When an object id is a key here, CheckAndAddQueueItem marks that object's schedule
        /// Skipped instead of queuing it. The constructor creates the dictionary empty.
        /// </summary>
        private Dictionary<Guid, object> AVScanners;
        private Thread processQueueThread;
        /// <summary>
        /// FIFO of pending items; ProcessScheduleQueue takes each from the head and puts it back at
        /// the tail to wait. While a worker holds an item, the item is normally out of the queue
        /// until the completion handler requeues it.
        /// </summary>
        private Queue<VMQueueItem> vmQueue = new Queue<VMQueueItem>();
        /// <summary>
        /// These lock objects are static, so every instance shares them, along with the static
        /// hostStartTimes.
        /// </summary>
        private static object syncQueue = new object();
        private static object syncHostStartTimes = new object();
        /// <summary>
        /// Holds the last time a scan Start was claimed for each host, read and written by
        /// CheckShufflePeriod under syncHostStartTimes to space starts on one host apart.
        /// </summary>
        internal static Dictionary<HyperVInformation, DateTime> hostStartTimes = new Dictionary<HyperVInformation, DateTime>();
        /// <summary>
        /// Workers that are still running, kept so that StopWatcher can cancel and dispose them;
        /// RunWorkerCompleted removes each finished one.
        /// </summary>
        private List<BackgroundWorker> workers = new List<BackgroundWorker>();
        private static object syncWorkers = new object();
        private int queryTimeout = ConfigParameters.KVPWaitUpdateMax;

        /// <summary>
        /// Initializes a new instance of the <see cref="AVScheduleWatcher"/> class.
        /// </summary>
        /// <param name="hostMonitors"> Object, which represent class for monitoring VM </param>
        internal AVScheduleWatcher(HostsMonitoring hostMonitors)
        {
            // Save params
            this.hostMonitors = hostMonitors;
            AVScanners = new Dictionary<Guid, object>();
        }

        /// <summary>
        /// Runs once at the start of the monitoring thread and queues every schedule still in the
        /// Initial state.
        /// </summary>
        private void InitQueueItems()
        {
            try
            {
                using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                {
                    // Maps each object id to whether its antivirus scanner check is enabled; host
                    // schedules skip this lookup in CheckAndAddQueueItem.
                    Dictionary<Guid, bool> AVCheckStates = VFRuleManagement.RulesManagementAPI.GetCheckState(model, Constant.AllMachinesId, CommonData.VMStates.AntiVirusScanner);

                    // Key is the object id, where Constant.AllMachinesId marks a host schedule,
                    // and Value is the schedule id.
                    foreach (KeyValuePair<Guid, Guid> item in model.GetVMSchedulesWithState(VFRuleManagement.VMSchedulingState.Initial))
                    {
                        lock (syncQueue)
                        {
                            DateTime now = DateTime.Now;
                            VMQueueItem qItem = new VMQueueItem();
                            qItem.ScheduleId = item.Value;
                            // LastCheckTime is now and State is StartWaiting, so
                            // ProcessScheduleQueue holds these items for one
                            // AVStartShufflePeriodSec before the first start attempt.
                            qItem.LastCheckTime = now;
                            qItem.State = VMQueueItem.AVState.StartWaiting;
                            qItem.IsHost = (item.Key == Constant.AllMachinesId);
                            // A host item uses the host's ComputerId as its objectId, so
                            // perf-monitor calls and agent calls address the host.
                            qItem.objectId = qItem.IsHost ? hostMonitors.GetHVHost().ComputerId : item.Key;
                            if (qItem.IsHost)
                            {
                                qItem.HVInfo = hostMonitors.GetHVHost();
                            }
                            else
                            {
                                qItem.vmInfo = hostMonitors.GetVMById(qItem.objectId);
                            }
                            CheckAndAddQueueItem(qItem, model, AVCheckStates);
                        }
                    }

                    // Writes every schedule state set by CheckAndAddQueueItem in this pass at
                    // once. An exception inside the loop skips this call, so that pass's pending
                    // updates are not submitted.
                    model.SubmitChanges();
                }
            }
            catch (Exception exception)
            {
                // Rethrowing the abort lets it reach the outer handler in AVSchedulerMonitoring,
                // which ends the thread quietly.
                if (exception is ThreadAbortException) throw;

                ExceptionPolicy.HandleException(exception);
            }
        }

        /// <summary>
        /// Called under syncQueue. An id already in AVScanners makes the schedule Skipped, and a VM
        /// that cannot be found makes it Deactivated. A host, or a VM whose check is enabled, is
        /// queued and marked Initial; any other VM is marked NotActive. Only the model is updated
        /// here, and the caller must SubmitChanges.
        /// </summary>
        private void CheckAndAddQueueItem(VMQueueItem vmQueueItem, VFRuleManagement.VMStateModel model, Dictionary<Guid, bool> AVCheckStates)
        {
            if (!AVScanners.ContainsKey(vmQueueItem.objectId))
            {
                // Stops perf monitoring for the object before it is queued; DoWork adds it back
                // only when the agent reports a running scan.
                hostMonitors.RemoveFromPerfMonList(vmQueueItem.objectId);

                // Get HVInfo and VMInfo for object
                if (vmQueueItem.IsHost)
                {
                    vmQueueItem.HVInfo = hostMonitors.GetHVHost();
                }
                else
                {
                    vmQueueItem.vmInfo = hostMonitors.GetVMById(vmQueueItem.objectId);
                }

                // If VM for scheduling is not fund, schedule must be deactivated.
                if (!vmQueueItem.IsHost && vmQueueItem.vmInfo == null)
                {
                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Deactivated);
                    return;
                }

                // An object missing from AVCheckStates is treated the same as one whose check is
                // disabled.
                if (vmQueueItem.IsHost || (AVCheckStates.ContainsKey(vmQueueItem.objectId) && AVCheckStates[vmQueueItem.objectId]))
                {
                    DateTime now = DateTime.Now;
                    // InitTime starts the AVExpiredStartPeriodMin deadline that DoWork checks.
                    // LastStatusTime starts the clock that ProcessScheduleQueue uses to expire
                    // NotRetrieved items.
                    vmQueueItem.InitTime = now;
                    vmQueueItem.LastStatusTime = now;
                    EnqueueItem(vmQueueItem);
                    // Marking the schedule Initial takes OffByAgent schedules out of the set the
                    // monitoring loop queries, so each is queued once per state change.
                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Initial);
                }
                else
                {
                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.NotActive);
                }
            }
            else
            {
                model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Skipped);
            }
        }

        /// <summary>
        /// Body of the watcher thread: initial load, then a poll loop until stopEvent is set.
        /// </summary>
        private void AVSchedulerMonitoring()
        {
            try
            {
                InitQueueItems();

                // Monitoring
                while (true)
                {
                    try
                    {
                        // Waiting
                        if (stopEvent.WaitOne(ConfigParameters.SchedulerCheckPeriod))
                            break;

                        // Scanning
                        using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                        {
                            Dictionary<Guid, bool> AVCheckStates = VFRuleManagement.RulesManagementAPI.GetCheckState(model, Constant.AllMachinesId, CommonData.VMStates.AntiVirusScanner);

                            // Items built here get no LastCheckTime and default to
                            // AVState.Initial, so ProcessScheduleQueue dispatches them on its next
                            // pass without the start delay.
                            foreach (KeyValuePair<Guid, Guid> item in model.GetVMSchedulesWithState(VFRuleManagement.VMSchedulingState.OffByAgent))
                            {
                                // Checked for each schedule so that stopping is not delayed by a
                                // long list.
                                if (stopEvent.WaitOne(0))
                                    return;

                                lock (syncQueue)
                                {
                                    VMQueueItem qItem = new VMQueueItem();
                                    qItem.ScheduleId = item.Value;
                                    qItem.IsHost = (item.Key == Constant.AllMachinesId);
                                    qItem.objectId = qItem.IsHost ? hostMonitors.GetHVHost().ComputerId : item.Key;
                                    
                                    CheckAndAddQueueItem(qItem, model, AVCheckStates);
                                }
                            }

                            model.SubmitChanges();
                        }
                    }
                    catch (Exception exception)
                    {
                        // Other exceptions are handled and the loop continues with the next
                        // period; an abort goes to the outer catch.
                        if (exception is ThreadAbortException) throw;

                        ExceptionPolicy.HandleException(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                // An aborted thread just returns, which ends monitoring without logging.
                if (exception is ThreadAbortException) return;

                ExceptionPolicy.HandleException(exception);
            }
        }

        /// <summary>
        /// Gets first queue item
        /// </summary>
        private VMQueueItem FirstQueueItem
        {
            // Reading this property removes the head item, so each read consumes one item, and
            // null means the queue is empty.
            get
            {
                lock (syncQueue)
                {
                    return (vmQueue.Count > 0) ? vmQueue.Dequeue() : null;
                }
            }
        }

        private int PausedQueueItemsCount
        {
            get
            {
                lock (syncQueue)
                {
                    // Counts only items sitting in the queue; items held by a worker at that
                    // moment are out of the queue and are not counted.
                    return vmQueue.Count(p => p.State == VMQueueItem.AVState.Paused);
                }
            }
        }

        private int RunningQueueItemsCount
        {
            get
            {
                lock (syncQueue)
                {
                    // DoWork uses this count to decide between pause and resume, so the item it is
                    // processing never counts itself.
                    return vmQueue.Count(p => p.State == VMQueueItem.AVState.Running);
                }
            }
        }

        private int QueueLength
        {
            get
            {
                lock (syncQueue)
                {
                    return vmQueue.Count;
                }
            }
        }

        private void EnqueueItem(VMQueueItem item)
        {
            lock (syncQueue)
            {
                vmQueue.Enqueue(item);
            }
        }

        /// <summary>
        /// Invalid and FatalError items are taken out of the queue by ProcessScheduleQueue and
        /// their schedules are deactivated.
        /// </summary>
        private bool IsValidAVState(VMQueueItem item)
        {
            return (item.State != VMQueueItem.AVState.Invalid) && (item.State != VMQueueItem.AVState.FatalError);
        }

        /// <summary>
        /// Body of the queue thread: once a second it visits each queued item at most once and
        /// decides its next step.
        /// </summary>
        private void ProcessScheduleQueue()
        {
            while (true)
            {
                try
                {
                    // Waiting
                    if (stopEvent.WaitOne(1000))
                        break;

                    // The length is read once, so items requeued during the pass go behind the
                    // rest and wait for the next pass. Example: with A, B, C queued and A
                    // requeued, the loop makes three dequeues and ends with B's and C's outcome,
                    // then A at the tail.
                    for (int i = QueueLength; i > 0; i--)
                    {
                        VMQueueItem item = FirstQueueItem;
                        if (item == null)
                            break;

                        if (stopEvent.WaitOne(0))
                            return;

                        if (!IsValidAVState(item))
                        {
                            using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                            {
                                model.UpdateStateActiveVMSchedule(item.ScheduleId, VFRuleManagement.VMSchedulingState.Deactivated);
                                hostMonitors.RemoveFromPerfMonList(item.objectId);

                                model.SubmitChanges();
                            }
                            continue;
                        }

                        // A default LastCheckTime marks an item that was never checked, such as
                        // one queued from an OffByAgent schedule, and it skips the wait below.
                        if (item.LastCheckTime != default(DateTime))
                        {
                            double elapsed = (DateTime.Now - item.LastCheckTime).TotalMilliseconds;
                            // Starting states wait AVStartShufflePeriodSec seconds, converted to
                            // milliseconds: for example 30 s means 30000 ms. Other states compare
                            // elapsed milliseconds directly with AVSchedulerCheckPeriod.
                            if (item.State == VMQueueItem.AVState.Initial || item.State == VMQueueItem.AVState.StartWaiting)
                            {
                                if (elapsed < ConfigParameters.AVStartShufflePeriodSec * 1000)
                                {
                                    EnqueueItem(item);
                                    continue;
                                }
                            }
                            else if (elapsed < ConfigParameters.AVSchedulerCheckPeriod)
                            {
                                EnqueueItem(item);
                                continue; // repeat one more circle for rechecking last item
                            }
                        }


                        // Update info Retrieval
                        if (!item.IsHost)
                        {
                            // Refreshes the info so that overload data is current and a VM removed
                            // since queuing is noticed below.
                            item.vmInfo = hostMonitors.GetVMById(item.objectId);
                        }
                        else
                        {
                            item.HVInfo = hostMonitors.GetHVHost();
                        }

                        if (!item.IsHost &&  item.vmInfo == null)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Can not find {0}, so removing it from queue", item.Info), 
                                "Diagnostic" ,System.Diagnostics.TraceEventType.Warning);
                            using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                            {
                                model.UpdateStateActiveVMSchedule(item.ScheduleId, VFRuleManagement.VMSchedulingState.Deactivated);
                                hostMonitors.RemoveFromPerfMonList(item.objectId);

                                model.SubmitChanges();
                            }
                            continue;
                        }

                        // Stamped before dispatch, so the next wait in this loop is measured from
                        // this check.
                        item.LastCheckTime = DateTime.Now;
                        
                        if (item.State == VMQueueItem.AVState.NotRetrieved)
                        {
                            // Expires an item whose status has not been retrieved for too long.
                            // Example: with a period of 10 min, a last status at 10:00 and a check
                            // at 10:11, 11 > 10, so the schedule becomes Expired.
                            if ((item.LastCheckTime - item.LastStatusTime).TotalMinutes > ConfigParameters.AVExpiredVMIsNotRunningPeriodMin)
                            {
                                using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                                {
                                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "{0} antivirus status can not be retrieved more then {1} min", 
                                        item.Info, ConfigParameters.AVExpiredVMIsNotRunningPeriodMin), "Diagnostic" , System.Diagnostics.TraceEventType.Information);

                                    model.UpdateStateActiveVMSchedule(item.ScheduleId, VFRuleManagement.VMSchedulingState.Expired);
                                    hostMonitors.RemoveFromPerfMonList(item.objectId);

                                    model.SubmitChanges();
                                }
                                continue;
                            }
                        }
                        
                        // Initial or Completed items get a new worker; Running items still belong
                        // to a worker and only go back in the queue; other values are dropped.
                        switch (item.workerState)
                        {
                            case VMQueueItem.WorkerState.Initial:
                            case VMQueueItem.WorkerState.Completed:
                                // A new worker per dispatch carries two completion handlers:
                                // RunWorkerCompleted handles a normal result, and the lambda below
                                // handles a failed DoWork.
                                BackgroundWorker worker = new BackgroundWorker();
                                worker.DoWork += new DoWorkEventHandler(DoWork);
                                worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
                                worker.RunWorkerCompleted += (s, ev) =>
                                {
                                    // A failed worker gives no result back, so its item is requeued here.
                                    if (ev.Error != null)
                                    {
                                        // Setting Completed lets the next pass dispatch the item
                                        // again; the fresh LastCheckTime makes it wait first.
                                        item.workerState = VMQueueItem.WorkerState.Completed;
                                        item.LastCheckTime = DateTime.Now;
                                        EnqueueItem(item);
                                    }
                                };

                                // The state change and list entry happen under syncWorkers, so
                                // StopWatcher's cancel loop sees every started worker.
                                lock (syncWorkers)
                                {
                                    item.workerState = VMQueueItem.WorkerState.Running;
                                    worker.RunWorkerAsync(item);
                                    workers.Add(worker);
                                }
                                break;

                            case VMQueueItem.WorkerState.Running:
                                EnqueueItem(item);
                                break;

                            default:
                                break;
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (exception is ThreadAbortException) break;

                    ExceptionPolicy.HandleException(exception);
                }
            }
        }

        /// <summary>
        /// Runs on the worker's thread with the dequeued item and updates the item's State in
        /// place. It returns quietly if the argument or sender is of the wrong type, and no state
        /// is changed then.
        /// </summary>
        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Check arguments
            VMQueueItem vmQueueItem = e.Argument as VMQueueItem;
            BackgroundWorker worker = sender as BackgroundWorker;
            if (vmQueueItem == null || worker == null)
                return;

            // Default result is item
            e.Result = vmQueueItem;
            // If res stays Invalid, or becomes Initial, the item is marked Invalid at the end and
            // is later removed.
            VMQueueItem.AVState res = VMQueueItem.AVState.Invalid;
            // Items not yet started try to start; all other states are handled in the switch
            // below.
            if 
              (
                (vmQueueItem.State == VMQueueItem.AVState.Initial) ||
                (vmQueueItem.State == VMQueueItem.AVState.StartError) ||
                (vmQueueItem.State == VMQueueItem.AVState.StartWaiting)
               )
            {
                // Gives up when the start deadline has passed. Example: with
                // AVExpiredStartPeriodMin at 60, an InitTime of 09:00 and a current time of 10:01,
                // the state becomes FatalError and the schedule becomes Error.
                if ((DateTime.Now - vmQueueItem.InitTime).TotalMinutes > ConfigParameters.AVExpiredStartPeriodMin)
                {
                    res = VMQueueItem.AVState.FatalError;
                }
                else if (vmQueueItem.CheckShufflePeriod())
                {
                    // CheckShufflePeriod returned true, so this item has claimed the host's start
                    // slot for the current shuffle period.
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Try to start antivirus on {0}", vmQueueItem.Info), "Diagnostic" ,System.Diagnostics.TraceEventType.Verbose);

                    // Get schedule configuration
                    string location = Assembly.GetExecutingAssembly().Location;
                    // The configuration is read from Configuration.xml next to the executing
                    // assembly on each start attempt.
                    String configPath = Path.GetDirectoryName(location);
                    configPath = Path.Combine(configPath, "Configuration.xml");
                    SecurityManagerConfiguration configuration = ConfigHelper.GetSecurityManagerConfiguration(configPath);
                    string extForScan = configuration["ExtensionsForScan"];
                    string scanAll = configuration["ScanAll"];
                    bool res2;
                    // ScanAll parsed as true clears the extension list; a value that is false or
                    // cannot be parsed keeps ExtensionsForScan.
                    if (bool.TryParse(scanAll, out res2))
                    {
                        if (res2)
                        {
                            extForScan = string.Empty;
                        }
                    }
                    string removeSnapshot = configuration["RemoveSnapshot"];

                    // Passed to the agent in this fixed order: extensions, remove-snapshot
                    // setting, then two literal values.
                    string[] settings = new string[] { extForScan, removeSnapshot, "False", "True"};
                    
                    // Start scanner
                    res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Start, settings, vmQueueItem.IsHost);
                }
                else
                {
                    // Wait for retry start
                    res = VMQueueItem.AVState.StartWaiting;
                    // The host's start slot is taken, so the item stays in StartWaiting and tries
                    // again on a later pass.
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Waiting of start antivirus on {0}", vmQueueItem.Info), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                }
            }
            else
            {
                switch (vmQueueItem.State)
                {
                    case VMQueueItem.AVState.Running:
                    case VMQueueItem.AVState.AlreadyRunning:

                        // Pauses only when overloaded and at least one other queued item is
                        // Running, so a lone running scan is queried instead of paused.
                        if (vmQueueItem.Overloaded && RunningQueueItemsCount > 0)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Try to pause antivirus on {0} because: {1}", 
                                vmQueueItem.Info, vmQueueItem.OverloadReason), "Diagnostic", System.Diagnostics.TraceEventType.Information);
                            res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Pause, null, vmQueueItem.IsHost, vmQueueItem.OverloadReason);
                        }
                        else
                        {
                            res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Query, vmQueueItem.IsHost);
                        }
                        break;

                    case VMQueueItem.AVState.Paused:
                        
                        // Resumes when the load has dropped or when no queued item is Running, so
                        // some scan keeps going.
                        if (!vmQueueItem.Overloaded || RunningQueueItemsCount < 1)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Try to resume antivirus on {0}", vmQueueItem.Info), "Diagnostic" ,System.Diagnostics.TraceEventType.Information);
                            res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Resume, null, vmQueueItem.IsHost, "Host and VM is not overloaded.");
                        }
                        else
                        {
                            res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Query, vmQueueItem.IsHost);
                        }
                        break;
                    
                    default:
                        res = ProcessAVCommand(vmQueueItem.objectId, AVCommand.Query, vmQueueItem.IsHost);
                        break;
                }
            }

            if (res != VMQueueItem.AVState.Invalid && res != VMQueueItem.AVState.Initial)
            {
                switch (res)
                {
                    // A Running result turns perf monitoring on; the log message depends on
                    // whether the previous state was Paused.
                    case VMQueueItem.AVState.Running:
                        hostMonitors.AddToPerfMonList(vmQueueItem.objectId);
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, vmQueueItem.State == VMQueueItem.AVState.Paused ? "Scan resumed on {0}" : "Scan started on {0}", vmQueueItem.Info),
                            "Diagnostic", System.Diagnostics.TraceEventType.Information);
                        break;
                    case VMQueueItem.AVState.AlreadyRunning:
                        if (vmQueueItem.State == VMQueueItem.AVState.Initial)
                        {
                            hostMonitors.AddToPerfMonList(vmQueueItem.objectId);
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Scan already running on {0}", vmQueueItem.Info), 
                                "Diagnostic" ,System.Diagnostics.TraceEventType.Information);
                        }
                        break;
                    case VMQueueItem.AVState.Paused:
                        if (vmQueueItem.State != VMQueueItem.AVState.Paused)
                        {
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Paused antivirus on {0}", vmQueueItem.Info),
                                "Diagnostic" ,System.Diagnostics.TraceEventType.Information);
                        }
                        break;
                }

                // The agent's state is stored. Every answer except NotRetrieved refreshes
                // LastStatusTime, so the NotRetrieved expiry measures time since the last answer.
                vmQueueItem.State = res;
                if (vmQueueItem.State != VMQueueItem.AVState.NotRetrieved)
                {
                    vmQueueItem.LastStatusTime = DateTime.Now;
                }
            }
            else
            {
                // The Invalid item is dropped on the next pass, or is finalised as Deactivated
                // right away by RunWorkerCompleted.
                vmQueueItem.State = VMQueueItem.AVState.Invalid;
                Logger.Write(string.Format(CultureInfo.InvariantCulture, "Invalid AV state {0} on {1}", res.ToString(), vmQueueItem.Info),
                    "Diagnostic" ,System.Diagnostics.TraceEventType.Warning);
            }
        }

        /// <summary>
        /// Final states end a schedule instead of requeuing it; RunWorkerCompleted maps each one to
        /// a schedule state.
        /// </summary>
        private static bool IsFinalState(VMQueueItem.AVState state)
        {
            return (state == VMQueueItem.AVState.FatalError) ||
                (state == VMQueueItem.AVState.Invalid) ||
                (state == VMQueueItem.AVState.NotRunning);
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            try
            {
                // If success
                if (e.Cancelled == false && e.Error == null && e.Result != null)
                {
                    VMQueueItem vmQueueItem = e.Result as VMQueueItem;
                    if (vmQueueItem == null)
                    {
                        // A result of the wrong type becomes an Invalid placeholder item, which
                        // takes the final-state path.
                        vmQueueItem = new VMQueueItem();
                        vmQueueItem.State = VMQueueItem.AVState.Invalid;
                    }

                    // Finish worker
                    vmQueueItem.workerState = VMQueueItem.WorkerState.Completed;

                    // NotRunning comes from an agent reply of Ready, Stopped or Disabled, and
                    // marks a finished scan.
                    if (vmQueueItem.State == VMQueueItem.AVState.NotRunning)
                    {
                        hostMonitors.RemoveFromPerfMonList(vmQueueItem.objectId);
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Completed scan on {0}", vmQueueItem.Info),
                            "Diagnostic" ,System.Diagnostics.TraceEventType.Information);
                    }
                    else if (vmQueueItem.State == VMQueueItem.AVState.FatalError)
                    {
                        Logger.Write(string.Format(CultureInfo.InvariantCulture, "Scan can not be started on {0} from {1}", 
                            vmQueueItem.Info, vmQueueItem.InitTime), "Diagnostic" ,System.Diagnostics.TraceEventType.Information);
                    }

                    // Update state of scedule.
                    if (IsFinalState(vmQueueItem.State))
                    {
                        hostMonitors.RemoveFromPerfMonList(vmQueueItem.objectId);

                        // Update state of AVSchedule
                        using (VFRuleManagement.VMStateModel model = new VFRuleManagement.VMStateModel())
                        {
                            // NotRunning becomes Completed, FatalError becomes Error, and Invalid
                            // becomes Deactivated.
                            switch (vmQueueItem.State)
                            {
                                case VMQueueItem.AVState.NotRunning:
                                    // Update status of schedule to Completed
                                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Completed);
                                    break;
                                case VMQueueItem.AVState.FatalError:
                                    // Update status of schedule to Error
                                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Error);
                                    break;
                                default:
                                    // Update status of schedule to Deactivated - can not be run
                                    model.UpdateStateActiveVMSchedule(vmQueueItem.ScheduleId, VFRuleManagement.VMSchedulingState.Deactivated);
                                    break;
                            }

                            model.SubmitChanges();
                        }
                    }
                    else
                    {
                        // Requeued items are stamped now, so ProcessScheduleQueue holds them for
                        // the check or shuffle period before dispatching them again.
                        vmQueueItem.LastCheckTime = DateTime.Now;
                        EnqueueItem(vmQueueItem);
                    }
                }
                else if (e.Error != null)
                {
                    // The error is only handled here; the lambda handler attached in
                    // ProcessScheduleQueue requeues the item.
                    ExceptionPolicy.HandleException(e.Error);
                }
            }
            catch (Exception exception)
            {
                if (exception is ThreadAbortException) throw;

                ExceptionPolicy.HandleException(exception);
            }
            finally
            {
                // Runs on every path, so a finished worker always leaves the list and is disposed.
                lock (syncWorkers)
                {
                    workers.Remove(worker);
                }

                worker.Dispose();
            }
        }

        /// <summary>
        /// Overload without settings, used for Query commands.
        /// </summary>
        private VMQueueItem.AVState ProcessAVCommand(Guid vmId, AVCommand command, bool isHost)
        {
            return ProcessAVCommand(vmId, command, null, isHost);
        }

        /// <summary>
        /// Command names are sent to the agent as text through ToString.
        /// </summary>
        private enum AVCommand { Query, Start, Stop, Pause, Resume }

        /// <summary>
        /// Maps the agent's reply onto queue states. Ready (no scan of that machine left in the
        /// agent), Stopped or Disabled counts as a finished scan.
        /// Any other reply becomes FatalError. An exception becomes StartError for Start and
        /// NotRetrieved for anything else, so failures are retried rather than ending the schedule.
        /// </summary>
        private VMQueueItem.AVState ProcessAVCommand(Guid vmId, AVCommand command, string[] settings, bool isHost, string reason = null)
        {
            if (!string.IsNullOrEmpty(command.ToString()))
            {
                if (!string.IsNullOrEmpty(reason))
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Perform {0} command on {1} because {2}",
                        command.ToString(), isHost ? "Host" : "VM " + vmId.ToString(), reason), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                }
                else
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "ProcessAVCommand on {0}: {1}", 
                        isHost ? "Host" : "VM " + vmId.ToString() , command.ToString()), "Diagnostic" ,System.Diagnostics.TraceEventType.Verbose);
                }
                try
                {
                    string strResult;
                    if (!isHost)
                    {
                        // VM and host commands go to separate agent calls with the same command
                        // text and settings.
                        strResult = VFRulesManagementAPI.PerformAVAction(vmId, command.ToString(), settings);
                    }
                    else
                    {
                        strResult = VFRulesManagementAPI.PerformHostAVAction(vmId, command.ToString(), settings);
                    }

                    // A null reply becomes Unknown and falls to FatalError. Reply text that names
                    // no VFAVState member makes Enum.Parse throw, which the catch below handles.
                    VFAVState result = strResult != null ? (VFAVState)Enum.Parse(typeof(VFAVState), strResult) : VFAVState.Unknown;
                    switch (result)
                    {
                        case VFAVState.Running:
                            return VMQueueItem.AVState.Running;
                        case VFAVState.Paused:
                            return VMQueueItem.AVState.Paused;
                        case VFAVState.Ready:
                        case VFAVState.Stopped:
                        case VFAVState.Disabled:
                            return VMQueueItem.AVState.NotRunning;
                        default:
                            Logger.Write(string.Format(CultureInfo.InvariantCulture, "Invalid response state: {0} after ProcessAVCommand", result),
                                "Diagnostic" ,System.Diagnostics.TraceEventType.Error);
                            return VMQueueItem.AVState.FatalError;
                    }
                }
                catch (Exception ex)
                {
                    Logger.Write(string.Format(CultureInfo.InvariantCulture, "Error {0} during processsing ProcessAVCommand {1}", ex.Message, command.ToString()),
                        "Diagnostic" ,System.Diagnostics.TraceEventType.Error);

                    return command == AVCommand.Start ? VMQueueItem.AVState.StartError : VMQueueItem.AVState.NotRetrieved;
                }
            }
            return VMQueueItem.AVState.Invalid;
        }

        #region IWatcher Members

        /// <summary>
        /// Start VM monitoring
        /// </summary>
        public void StartWatcher()
        {
            // Both threads share stopEvent and the queue; StopWatcher joins these fields, so it
            // relies on this method having run.
            watcherThread = new Thread(AVSchedulerMonitoring);
            processQueueThread = new Thread(ProcessScheduleQueue);

            watcherThread.Start();
            processQueueThread.Start();
        }

        /// <summary>
        /// Stop VM monitoring
        /// </summary>
        public void StopWatcher()
        {
            try
            {
                // Signal the threads to stop
                stopEvent.Set();

                // Cancellation started process
                lock (syncWorkers)
                {
                    // CancelAsync only requests cancellation and does not stop a DoWork that is
                    // already running.
                    foreach (BackgroundWorker worker in workers)
                    {
                        worker.CancelAsync();
                    }
                }

                // Wait for workers
                Stopwatch sw = Stopwatch.StartNew();
                // Polls every 100 ms for at most one second while completion handlers remove
                // finished workers from the list.
                while (sw.ElapsedMilliseconds < 1000 && workers.Any())
                {
                    Thread.Sleep(100);
                }
                sw.Stop();

                // Dispose not completed workers
                foreach (BackgroundWorker worker in workers)
                {
                    // Workers still listed after the wait are disposed, and the list is then
                    // emptied.
                    worker.Dispose();
                }

                workers.Clear();

                // Wait for the watcher thread to shutdown
                if (!watcherThread.Join(3000))
                {
                    // Each thread gets three seconds to see stopEvent before it is aborted; the
                    // thread bodies treat the abort as a quiet exit.
                    watcherThread.Abort();
                }

                // Wait for the watcher thread to shutdown
                if (!processQueueThread.Join(3000))
                {
                    processQueueThread.Abort();
                }
            }
            catch
            {
                // Ignore errors while stop service
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Do something before garbage collector destroing it
        /// </summary>
        public void Dispose()
        {
            // StopWatcher sets stopEvent, so it needs to be called before this closes the event.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool disposed = false;
        /// <summary>
        /// Real disposing of object
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopEvent != null)
                    {
                        // Setting the field to null after Close makes a second Dispose(true) skip
                        // the event, and the disposed flag guards it as well.
                        stopEvent.Close();
                        stopEvent = null;
                    }
                }

                disposed = true;
            }
        }

        ~AVScheduleWatcher()
        {
            // With disposing false only the flag is set; the event is left to its own
            // finalisation.
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Carries one schedule's target, timing and scan state between the queue and the workers.
        /// A new item starts with State Initial and workerState Initial, because both are the zero
        /// values of their enums.
        /// </summary>
        private class VMQueueItem
        {
            /// <summary>
            /// AntiVirus states
            /// </summary>
            public enum AVState 
            { 
                /// <summary>
                /// State is not initialized
                /// </summary>
                Invalid = -1,

                /// <summary>
                /// Initial state
                /// </summary>
                Initial, 

                /// <summary>
                /// Error occurs while trying to start scanning on host or VM
                /// </summary>
                StartError,

                /// <summary>
                /// Waiting for retry of scanning start on host or VM
                /// </summary>
                StartWaiting,


                /// <summary>
                /// Fatal error occurs
                /// </summary>
                FatalError, 

                /// <summary>
                /// State can't be retrieved
                /// </summary>
                NotRetrieved,

                /// <summary>
                /// Retrieved that scanner is running
                /// </summary>
                Running,

                /// <summary>
                /// Retrieved that when avscan start command, scanning already running 
                /// </summary>
                AlreadyRunning,

                /// <summary>
                /// Retrieved that scanning is not running
                /// </summary>
                NotRunning,
                
                /// <summary>
                /// Retrieved that scanning is paused
                /// </summary>
                Paused,
                
                /// <summary>
                /// Pause of scanner is failed
                /// </summary>
                PauseFailed,

                /// <summary>
                /// Resume of scanner is failed
                /// </summary>
                ResumeFailed
            }

            /// <summary>
            /// Worker states - describes working item in workers queue
            /// </summary>
            public enum WorkerState 
            { 
                /// <summary>
                /// Initial state, item not sent to workers 
                /// </summary>
                Initial, 
                
                /// <summary>
                /// Item sent to workers, wainting of processing
                /// </summary>
                Running, 
                
                /// <summary>
                /// Completed state, item is processed, no more retries
                /// </summary>
                Completed 
            };

            /// <summary>
            /// Id of VM or host
            /// </summary>
            public Guid objectId;

            /// <summary>
            /// Stores Hyper-V Host informations
            /// </summary>
            HyperVInformationEx m_HVInfo;

            protected internal HyperVInformationEx HVInfo
            {
                // Falls back to the VM's host info when no host info was set, so VM items also
                // reach their host's overload data.
                get 
                {
                    HyperVInformationEx result = m_HVInfo;
                    if (result == null && vmInfo != null) result = vmInfo.HVInfo;
                    return result;
                }
                set 
                {
                    m_HVInfo = value;
                }
            }

            /// <summary>
            /// Stores info about virtual machine
            /// </summary>
            protected internal VMInformationEx vmInfo;

            /// <summary>
            /// Stores state
            /// </summary>
            public AVState State;

            /// <summary>
            /// Identify if object is host or VM
            /// </summary>
            public bool IsHost { get; set; }

            /// <summary>
            /// Worker state
            /// </summary>
            public WorkerState workerState;

            /// <summary>
            /// List of overloaded host resources
            /// </summary>
            public List<VFRuleManagement.ResourceType> OverloadedHostResources
            {
                get 
                { 
                    // Null when no host info is known; for VM items it returns the overloads of
                    // the VM's host.
                    List<VFRuleManagement.ResourceType> result = null;
                    if (HVInfo != null)
                    {
                        result = HVInfo.OverloadResources;
                    }
                    return result;
                }
            }

            /// <summary>
            /// List of overloaded VM resources
            /// </summary>
            public List<VFRuleManagement.ResourceType> OverloadedVMResources
            {
                get 
                {
                    List<VFRuleManagement.ResourceType> result = null;
                    if (vmInfo != null)
                    {
                        // For a VM, the VM's own overloaded resources are looked up on its host by
                        // Id; a host item uses the host's list.
                        result = vmInfo.HVInfo.GetOverloadVMResources(vmInfo.Id);
                    }
                    else if (HVInfo != null)
                    {
                        result = HVInfo.OverloadResources;
                    }

                    return result;
                }
            }

            protected internal string Info
            {
                get
                {
                    // Prefers the VM's text, then the host name, then a generic label with the
                    // object id, for use in log messages.
                    string result = string.Empty;
                    if (vmInfo != null)
                    {
                        result = vmInfo.InfoText;
                    }
                    else
                    if (HVInfo != null)
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "Host: {0}", HVInfo.Name);
                    }
                    else
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "{0} with Id: {1}" ,IsHost ? "Host" : "Virtual Machine", objectId);
                    }
                    return result;
                }
            }

            internal bool Overloaded
            {
                get 
                {
                    // True when either the host list or the VM list has at least one resource.
                    return OverloadedHostResources.Any() || OverloadedVMResources.Any();
                }
            }

            static string ListToString(System.Collections.IEnumerable list)
            {
                // Joins the items with ", ", for example two items A and B give "A, B"; a null
                // list gives null and an empty list gives an empty string.
                if (list == null) return null;

                string result = string.Empty;
                foreach (var item in list)
                {
                    if (!string.IsNullOrEmpty(result))
                    {
                        result += ", ";
                    }
                    result += item;
                }
                return result;
            }

            internal string OverloadReason
            {
                get
                {
                    // Builds text such as "Host H overloaded ( A ) and also VM overloaded ( B )",
                    // with either part left out when its list is empty, and returns "Unknown" when
                    // both are empty.
                    string result = string.Empty;
                    if (OverloadedHostResources.Any())
                    {
                        result = string.Format(CultureInfo.InvariantCulture, "Host {0} overloaded ( {1} )",
                            HVInfo != null ? HVInfo.Name : "" , ListToString(OverloadedHostResources));
                    }
                    if (OverloadedVMResources.Any())
                    {
                        if (!string.IsNullOrEmpty(result)) result += " and also ";
                        result += string.Format("VM overloaded ( {0} )", ListToString(OverloadedVMResources));
                    }
                    return !string.IsNullOrEmpty(result) ? result : "Unknown";
                }
            }

            /// <summary>
            /// Check period since All machines antivir started
            /// </summary>
            /// <returns></returns>
            internal bool CheckShufflePeriod()
            {
                // Under a static lock, lets at most one start per host through in each
                // AVStartShufflePeriodSec. Example: with a 60 s period and a start at 10:00:00, a
                // check at 10:00:30 returns false, while one at 10:01:05 records the time and
                // returns true.
                lock (syncHostStartTimes)
                {
                    DateTime updateTime = default(DateTime);
                    // Without host info nothing is recorded and the check always passes.
                    if (HVInfo != null)
                    {
                        // A host with no recorded start keeps the default time, so its first check
                        // passes.
                        if (hostStartTimes.ContainsKey(HVInfo))
                        {
                            updateTime = hostStartTimes[HVInfo];
                        }
                        if (updateTime + TimeSpan.FromSeconds(ConfigParameters.AVStartShufflePeriodSec) > DateTime.Now)
                        {
                            return false;
                        }
                        else
                        {
                            hostStartTimes[HVInfo] = DateTime.Now;
                        }
                    }

                    return true;
                }
            }

            /// <summary>
            /// Time of queueing
            /// </summary>
            public DateTime InitTime;

            /// <summary>
            /// Last time status was retrieved
            /// </summary>
            public DateTime LastStatusTime;
            /// <summary>
            /// Last check time
            /// </summary>
            public DateTime LastCheckTime;


            /// <summary>
            ///Stores a reference on the schedule.
            /// </summary>
            public Guid ScheduleId;
        }
    }
}
