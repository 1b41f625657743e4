/*
 * Tracks a watcher's lifecycle state around hooks that subclasses supply: StartWatcher moves
 * through Starting to Running around OnWatcherStarting, and StopWatcher moves through Stopping to
 * Stopped around OnWatcherStopping; disposal defers to the subclass's Dispose(bool).
 */
using System;
 
namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public abstract class WatcherBase: IWatcher, IDisposable
    {
        public void StartWatcher()
        {
            currentState = WatcherState.Starting;

            // If this hook throws, Running is never set and GetState keeps reporting Starting.
            OnWatcherStarting();

            currentState = WatcherState.Running;
        }

        public void StopWatcher()
        {
            currentState = WatcherState.Stopping;
            
            OnWatcherStopping();

            currentState = WatcherState.Stopped;
        }

        public WatcherState GetState()
        {
            return currentState;
        }

        protected abstract void OnWatcherStarting();

        protected abstract void OnWatcherStopping();

        /// <summary>
        /// A new watcher reports Stopped until StartWatcher is called.
        /// </summary>
        private WatcherState currentState = WatcherState.Stopped;

        #region IDisposable

        protected abstract void Dispose(Boolean disposing);

        public
        void Dispose()
        {
                Dispose(true);
            
            // Suppress finalization of this instance.
            GC.SuppressFinalize(this); //preventing garbage collector from calling Finalize      
        }

        #endregion
    }
}
