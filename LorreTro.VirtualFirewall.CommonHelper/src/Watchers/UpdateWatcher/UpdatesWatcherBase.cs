/*
 * Runs update tasks on a background worker, fed by requests of type T that arrive through a pipe
 * watcher. Each request is matched by DataType to a task already in the retry list, or the fabric
 * builds a new task, and the task runs at once. Tasks that fail stay in UpdateTaskList, which
 * UpdateTaskListSync guards. The main loop retries all of them every NotificationCheckPeriod
 * milliseconds until StopEvent is set, and then the pipe watcher is stopped.
 */
using LorreTro.VirtualFirewall.CommonDataTypes.Updater;
using LorreTro.VirtualFirewall.CommonHelper.Pipes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers.UpdateWatcher
{
    public abstract class UpdatesWatcherBase<T> : BackgroundWorkerBase where T : PipeMessageDataBase
    {
        UpdaterTaskFabricBase _UpdaterFabric;
        /// <summary>
        /// Wait between retry passes, in milliseconds; it is read on each loop iteration.
        /// </summary>
        public int NotificationCheckPeriod = 60000;

        private string _PipeName = string.Empty;
        private IWatcher _PipeWatcher;
        private object UpdateTaskListSync = new object();
        /// <summary>
        /// Holds at most one task per Type, because PerformUpdateTask adds a task only when none of
        /// that Type is present.
        /// </summary>
        private List<UpdaterTaskBase> UpdateTaskList = new List<UpdaterTaskBase>();

        protected abstract UpdaterImplementationBase GetUpdaterImplementation(UpdaterTaskBase task);

        public UpdatesWatcherBase(string pipeName, UpdaterTaskFabricBase updaterTaskFabric) : base()
        {
            _PipeName = string.Copy(pipeName);
            _UpdaterFabric = updaterTaskFabric;
        }

        protected override void WorkingMethod(object workerParameter)
        {
            _PipeWatcher = new PipeWatcher<T>(_PipeName, ProcessUpdateRequest);
            _PipeWatcher.StartWatcher();

            // Initial tasks run before the first wait, and any that fail join the retry list.
            var initialUpdaters = GetInitialUpdaters();
            if (initialUpdaters != null)
                foreach (var task in initialUpdaters)
                    PerformUpdateTask(task);

            do
            {
                try
                {
                    List<UpdaterTaskBase> updatersList;
                    lock (UpdateTaskListSync)
                    {
                        // Works on a snapshot because PerformUpdateTask adds to and removes from
                        // UpdateTaskList under the same lock, and enumerating the live list while
                        // it changes would throw.
                        updatersList = new List<UpdaterTaskBase>(UpdateTaskList);
                    }
                    foreach (var updater in updatersList)
                        PerformUpdateTask(updater);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
                
            } while (!StopEvent.WaitOne(NotificationCheckPeriod));

            _PipeWatcher.StopWatcher();
        }

        /// <summary>
        /// Runs a task only when it is Pending, so a task already Executing on another thread is
        /// skipped. A success removes it from the retry list; a failure or a skip leaves or adds it
        /// there.
        /// </summary>
        protected void PerformUpdateTask(UpdaterTaskBase task)
        {
            bool isSuccess = false;
            try
            {
                if (task.CurrentState == UpdaterTaskState.Pending)
                {
                    task.CurrentState = UpdaterTaskState.Executing;
                    task.LastAttempt = DateTime.Now;
                    task.AttemptCount++;

                    UpdaterImplementationBase updaterImp = GetUpdaterImplementation(task);
                    isSuccess = updaterImp.DoWork();
                    // Set back to Pending only on the normal path; the catch below does the same when
                    // DoWork throws.
                    task.CurrentState = UpdaterTaskState.Pending;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException("Failed to process update request.", ex);
                task.CurrentState = UpdaterTaskState.Pending;
                isSuccess = false;
            }

            lock (UpdateTaskListSync)
            {
                if (isSuccess)
                {
                    // Example: the list holds a task of Type A. When that task succeeds it is
                    // removed, and when it fails again nothing is added, so Type A appears once.
                    if (UpdateTaskList.Exists((o) => o.Type == task.Type))
                        UpdateTaskList.Remove(task);
                }
                else
                {
                    if (!UpdateTaskList.Exists((o) => o.Type == task.Type))
                        UpdateTaskList.Add(task);
                }
            }
        }
        
        /// <summary>
        /// The default supplies no startup tasks; derived classes can override it to queue work
        /// that runs before the first wait.
        /// </summary>
        protected virtual IEnumerable<UpdaterTaskBase> GetInitialUpdaters()
        {
            return new List<UpdaterTaskBase>();
        }

        private void ProcessUpdateRequest(object objData)
        {
            try
            {
                T messageData = (T)objData;
                Logger.WriteInfo(String.Format("Received update request: {0}", messageData.DataType));

                UpdaterTaskBase updater = null;
                lock (UpdateTaskListSync)
                {
                    // Reusing the listed task keeps its AttemptCount and state, so a request for a
                    // Type that is still Executing is skipped by PerformUpdateTask instead of
                    // starting a second run.
                    if (UpdateTaskList.Exists((o) => o.Type == messageData.DataType))
                        updater = UpdateTaskList.Where((o) => o.Type == messageData.DataType).FirstOrDefault();
                    else
                        updater = _UpdaterFabric.GetUpdaterTask(messageData);
                }

                // A null task comes only from a fabric that returns null for this data, and it is
                // logged as unsupported.
                if (updater != null)
                    PerformUpdateTask(updater);
                else
                    Logger.WriteWarning(String.Format("Failed to process update request. Unsupported type of data: {0}", 
                        messageData.DataType));
                
            }
            catch (Exception ex)
            {
                Logger.LogException("Failed to process Update Request", ex);
            }
        }
    }
}
