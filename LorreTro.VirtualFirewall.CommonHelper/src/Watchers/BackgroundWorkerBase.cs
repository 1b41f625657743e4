using System;
using System.Threading;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    /// <summary>
    /// Common base class for all watchers
    /// </summary>
    public abstract class BackgroundWorkerBase : IWatcher, IDisposable
    {
        private Thread NotifierWorkThread;

        private object WorkerParam;
        /// <summary>
        /// Initial signal for watcher stop signal
        /// </summary>
        protected ManualResetEvent StopEvent = new ManualResetEvent(false);

        /// <summary>
        /// Final signal - indicates that work thread stopped 
        /// </summary>
        protected ManualResetEvent StopCompleteEvent = new ManualResetEvent(false);

        /// <summary>
        /// Period of time to waitfor thread stopped gracefully. 
        /// If this time are not enough, thread are aborted forcibly
        /// </summary>
        private int WaitForStopPeriod = 10000;

        private WatcherState currentState = WatcherState.Stopped;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="workerParam">Worker thread parameter</param>
        public BackgroundWorkerBase(object workerParam=null)
        {
            WorkerParam = workerParam;
        }
    
        /// <summary>
        /// Wrapper for Working method - used to correct thread exception processing and to determine thread stopped state
        /// </summary>
        /// <param name="threadParameter">Thread parameter - binded to WorkerParam</param>
        private void WorkingThreadMethod(object threadParameter)
        {
            try
            {
                //    Perform user code
                WorkingMethod(threadParameter);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
            }

            // Set whether WorkingMethod returned or threw, so StopWatcher stops waiting as soon as
            // the work ends.
            StopCompleteEvent.Set();
            currentState = WatcherState.Stopped;
        }

        /// <summary>
        /// User work method. Should be overridden by user; by default waits for the stop signal.
        /// </summary>
        /// <param name="workerParameter">Worker thread parameter</param>
        protected virtual void WorkingMethod(object workerParameter)
        {
            // Overrides must watch StopEvent and return promptly. Otherwise StopWatcher aborts
            // them after WaitForStopPeriod.
            StopEvent.WaitOne(); // Wait for thread stop
        }

        /// <summary>
        /// Start user watcher working thread
        /// </summary>
        public void StartWatcher()
        {
            // The thread field is never reset, so a watcher can start only once. Calling again
            // after a stop does nothing.
            if (NotifierWorkThread == null)
            {
                currentState = WatcherState.Starting;
                NotifierWorkThread = new Thread(WorkingThreadMethod);
                NotifierWorkThread.Start(WorkerParam);
                // Running is set once the thread is started, not when WorkingMethod begins.
                currentState = WatcherState.Running;
            }
        }

        /// <summary>
        /// Stop user watcher working thread
        /// </summary>
        public void StopWatcher()
        {
            currentState = WatcherState.Stopping;
            StopEvent.Set();
            // Waits up to 10000 ms. If the watcher was never started, the event is never set, so
            // this waits the full period and then skips the abort because the thread is null.
            if (!StopCompleteEvent.WaitOne((WaitForStopPeriod)) && NotifierWorkThread!=null && NotifierWorkThread.IsAlive)
            {
                NotifierWorkThread.Abort();
            }
        }

        bool disposed;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose. Close events and other releaseable resources
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The events are nulled here, so StopWatcher must complete before Dispose
                    // while the worker thread still uses them.
                    StopEvent.Close();
                    StopEvent = null;
                    StopCompleteEvent.Close();
                    StopCompleteEvent = null;
                }
                // indicate that the instance has been disposed.
                disposed = true;
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~BackgroundWorkerBase()
        {
            Dispose(false);
        }

        /// <summary>
        /// Return custom watcher state
        /// </summary>
        /// <returns>Watcher state</returns>
        public WatcherState GetState()
        {
            return currentState;
        }
    }
}
