using System;

using System.IO.Pipes;
using System.Threading;
using System.Security.Principal;

namespace LorreTro.CommonHelpers.Watchers
{
    /// <summary>
    /// T is only passed through to PipeHelper; each received message is handed to the callback on
    /// its own new thread.
    /// </summary>
    public class PipeWatcher<T> : IWatcher, IDisposable where T : class
    {
        /// <summary>
        /// Static, so the lock is shared by every PipeWatcher of the same T, not just this
        /// instance.
        /// </summary>
        static object syncObject = new object();
       
        ParameterizedThreadStart callback;
        PipeHelper<T> pipe;
        private bool disposed;

        public PipeWatcher(String pipeName, ParameterizedThreadStart callback)
        {
            pipe = new PipeHelper<T>(pipeName);

            this.callback = callback;

        }


        /// <summary>
        /// The lock only guards reading callback against StopWatcher clearing it; the callback
        /// itself runs outside the lock on the new thread, so callbacks can overlap.
        /// </summary>
        private void DataBeingReceived(object messageData)
        {
            lock (syncObject)
            {
                if (callback != null)
                {
                    new Thread(callback).Start(messageData);
                }
            }
        }

        public void StartWatcher()
        {
            pipe.Start(DataBeingReceived);

        }

        /// <summary>
        /// Any exception from closing the pipe is swallowed; if Close throws, callback stays set
        /// and further messages may still be dispatched.
        /// </summary>
        public void StopWatcher()
        {
            try
            {
                pipe.Close();
                callback = null;
            }
            catch
            {

            }
        }

        #region IDisposable Members
        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the GC that the Finalize process no longer needs 
            // to be run for this object.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Process only if mananged and unmanaged resources have 
            // not been disposed of.
            if (!disposed)
            {
                if (disposing)
                {
                    // Dispose managed resources.
                    if (pipe != null)
                    {
                        // Only reached when disposing is true; from the finalizer the pipe is left
                        // alone.
                        pipe.Dispose();
                        pipe = null;
                    }
                }
            }

            // Set even on the finalizer path, so a later Dispose(true) will not dispose the pipe.
            disposed = true;
        }

        ~PipeWatcher()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal in terms of
            // readability and maintainability.
            Dispose(false);
        }

        #endregion
        
    }
}
