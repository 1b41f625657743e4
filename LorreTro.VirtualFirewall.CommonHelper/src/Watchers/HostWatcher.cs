/*
 * Runs a background thread for one Hyper-V host that starts a VMComputerSystemWatcher and passes
 * each change it reports, together with HostInfo, to the callback given to the constructor. The
 * thread then blocks on a ManualResetEvent until StopWatcher sets it. StopWatcher waits up to
 * three seconds for the thread to end and aborts it after that. Dispose closes and nulls the
 * event, so StopWatcher has to run before Dispose.
 */
using System;
using System.Linq;
using System.Threading;
using System.Management;
using LorreTro.VirtualFirewall.CommonHelper;
using LorreTro.VirtualFirewall.WCFClientHelper;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public class HostWatcher : IWatcher, IDisposable
    {
        public delegate void VMListChangedEventHandler(HyperVInformation hvInfo, VMComputerSystemWatcher.VMComputerSystemChangesInfo changes);
        private ManualResetEvent stopEvent = new ManualResetEvent(false);        
        
        private int _CheckPeriod = 10000;
        Thread monitoringThread;

        private WatcherState currentState = WatcherState.Stopped;
        public HyperVInformation HostInfo { get; private set; }
        VMListChangedEventHandler VMListChangedCallback;
        
        public HostWatcher(HyperVInformation hvInfo, VMListChangedEventHandler callback, int checkPeriod)
        {
            this.HostInfo = hvInfo;
            this.VMListChangedCallback = callback;            

            _CheckPeriod = checkPeriod;            

        }


        private void MonitoringVMList()
        {
            try
            {
                // The inner watcher calls UpdateVMComputerSystem for each change, and it exists
                // only while this thread runs.
                VMComputerSystemWatcher w = new VMComputerSystemWatcher(HostInfo, UpdateVMComputerSystem);
                w.StartWatcher();
                stopEvent.WaitOne();
                w.StopWatcher();
                w.Dispose();
            }
            catch (Exception ex)
            {
                // StopWatcher's Abort raises a ThreadAbortException here, so that exception is not
                // logged.
                if (!(ex is ThreadAbortException))
                    Logger.LogException(string.Format("Exception occurred while starting watchers for host {0}.", HostInfo.Name), ex);

            }
            // Runs both after a normal stop and after a logged failure, so a start that fails
            // inside the thread also ends in Stopped.
            currentState = WatcherState.Stopped;
        }

        void UpdateVMComputerSystem(object param)
        {
            if (VMListChangedCallback != null)
            {
                // The cast assumes the inner watcher passes a VMComputerSystemChangesInfo; any
                // other object throws InvalidCastException on this thread.
                VMComputerSystemWatcher.VMComputerSystemChangesInfo changes = (VMComputerSystemWatcher.VMComputerSystemChangesInfo)param;                
                VMListChangedCallback.Invoke(HostInfo, changes);
            }
        }

        #region IWatcher members
        public void StartWatcher()
        {
            currentState = WatcherState.Starting;            
            monitoringThread = new Thread(MonitoringVMList);                
            monitoringThread.Start();
            // Running is set once the thread is started, before the inner watcher exists; a later
            // failure puts the state back to Stopped.
            currentState = WatcherState.Running;
        }

        public void StopWatcher()
        {
            currentState = WatcherState.Stopping;
            stopEvent.Set();
            if (monitoringThread != null)
            {
                // If the inner watcher's StopWatcher or Dispose is still running after 3000 ms,
                // the thread is aborted.
                if (!monitoringThread.Join(3000))
                {
                    // Abort the thread.
                    monitoringThread.Abort();
                }

                monitoringThread = null;
            }

            currentState = WatcherState.Stopped;
        }

        public WatcherState GetState()
        {
            return currentState;
        }

        #endregion

        #region IDisposable member
        bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// When disposing is true, the managed event is closed. The finalizer path only marks the
        /// object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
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

        ~HostWatcher()
        {
            Dispose(false);
        }
        #endregion
    }
}
