/*
 * Runs a background thread that periodically has VMStateModel drop old VM schedules, refresh
 * running schedules and process schedules active between the previous and current check.
 * StartWatcher creates the thread, and StopWatcher signals stopEvent, then waits up to three
 * seconds before aborting the thread. StopWatcher swallows every exception, including a call made
 * before StartWatcher. Dispose closes stopEvent, so it belongs after StopWatcher.
 */
using System;
using System.Threading;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.RulesManagement;
using LorreTro.VirtualFirewall.Helpers;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class ScheduleMonitoring : IWatcher, IDisposable
    {
        private ManualResetEvent stopEvent = new ManualResetEvent(false);

        private HostsMonitoring hostMonitors;

        private Thread watcherThread;
        private DateTime lastCheckTime;

        private static Random r = new Random();

        internal ScheduleMonitoring(HostsMonitoring hostMonitors)
        {
            this.hostMonitors = hostMonitors;
        }

        private void ScheduleMonitoringWorker()
        {
            try
            {
                // Waits a random 0 to 999 ms before the first reset.
                System.Threading.Thread.Sleep(r.Next(1000));

                using (var vmStateManager = new VMStateModel())
                {
                    // Setting lastCheckTime here makes the first pass cover the window from
                    // startup to its own check time.
                    lastCheckTime = DateTime.Now;
                    vmStateManager.ResetSchedulesStates();
                }

                while (true)
                {
                    try
                    {
                        // WaitOne returns true once stopEvent is set, ending the loop; otherwise
                        // it times out after the check period and a pass runs.
                        if (stopEvent.WaitOne(ConfigParameters.SchedulerCheckPeriod))
                        {
                            break;
                        }
                        using (var vmStateManager = new VMStateModel())
                        {
                            // checkTime is taken once and later becomes lastCheckTime, so each
                            // window starts exactly where the previous one ended.
                            var checkTime = DateTime.Now;
                            vmStateManager.RemoveRetainVMSchedules(DateTime.Now.AddDays(-1 * ConfigParameters.VMSchedulerRetainPeriodDays));
                            vmStateManager.UpdateStateRunningSchedules();
                            vmStateManager.ProcessActiveSchedules(lastCheckTime, checkTime);
                            lastCheckTime = checkTime;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An abort is rethrown to the outer handler; any other error is handled
                        // and the loop keeps running.
                        if (ex is ThreadAbortException)
                        {
                            throw;
                        }
                        ExceptionPolicy.HandleException(ex);
                    }

                }
            }
            catch (Exception ex)
            {
                // An abort, as StopWatcher may cause, ends the worker without going through
                // ExceptionPolicy.
                if (ex is ThreadAbortException)
                {
                    return;
                }

                ExceptionPolicy.HandleException(ex);
            }
        }

        #region IWatcher Members

        public void StartWatcher()
        {
            watcherThread = new Thread(new ThreadStart(ScheduleMonitoringWorker));
            watcherThread.Start();
        }

        public void StopWatcher()
        {
            try
            {
                stopEvent.Set();

                // Join returns false if the worker is still running after 3000 ms, and only then
                // is the thread aborted.
                if (!watcherThread.Join(3000))
                {
                    watcherThread.Abort();
                }
            }
                //in case if watcherThread not intialized due some errors
            catch
            {
            }
        }

        #endregion

        #region IDisposable Members
        
        private bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }


        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopEvent != null)
                    {
                        stopEvent.Close();
                        // Setting the field to null stops a second Dispose from closing the event
                        // again; the finalizer path passes false and never touches it.
                        stopEvent = null;
                    }
                }
                
                disposed = true;
            }
        
        }

        ~ScheduleMonitoring()
        {
            Dispose(false);
        }

        #endregion
        
    }
}
