/*
 * Runs the caller's callback on a new thread for each message the pipe passes to
 * DataBeingReceived, which is registered when the watcher starts. Stopping closes the pipe and
 * drops the callback, and Dispose releases the pipe once.
 */
using System;
using LorreTro.VirtualFirewall.CommonHelper.Pipes;
using System.Threading;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public class PipeWatcher<T> : WatcherBase where T : class
    {
        /// <summary>
        /// Static in a generic class, so every PipeWatcher with the same T shares this one lock.
        /// </summary>
        private readonly static object syncObject = new object();

        ParameterizedThreadStart callback;

        PipeHelper<T> pipe;

        bool disposed;

        public PipeWatcher(string pipeName, ParameterizedThreadStart callback)
        {
            pipe = new PipeHelper<T>(pipeName);
            this.callback = callback;
        }

        #region Handlers

        private void DataBeingReceived(object messageData)
        {
            lock (syncObject)
            {
                if (this.callback != null)
                {
                    // The lock covers only starting the thread, not the callback itself, so
                    // handlers can run at the same time.
                    Thread handleMessage = new Thread(this.callback);
                    handleMessage.Start(messageData);
                }
            }
        }

        #endregion

        #region WatcherBase members

        protected override void OnWatcherStarting()
        {
            pipe.Start(DataBeingReceived);
        }

        protected override void OnWatcherStopping()
        {
            try
            {
                pipe.Close();
                // Once the callback is null, any later message starts no thread.
                this.callback = null;
            }
            catch
            {
            }
        }

        #endregion

        #region IDisposable members

        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // The pipe is released only on an explicit Dispose, not from the finalizer.
                if (disposing)
                {
                    if (this.pipe != null)
                    {
                        this.pipe.Dispose();
                        this.pipe = null;
                    }
                }
            
                this.disposed = true;
            }
        }

        #endregion

        ~PipeWatcher()
        {
            this.Dispose(false);
        }
    }
}
