/*
 * Throttles work posted to a WPF Dispatcher by counting its pending operations through dispatcher
 * hooks and holding extra delegates in a shared queue. Assigning DefaultDispatcher moves the hook
 * subscriptions to the new dispatcher. The counter goes up for each operation that is pending when
 * posted and down when one completes or aborts. EnqueueInvoke posts directly while fewer than 100
 * operations are pending and nothing is queued, and otherwise queues the delegate. When the
 * default dispatcher goes idle, queued delegates are posted to it, not to the dispatcher given to
 * EnqueueInvoke.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Threading;

namespace LorreTro.FailoverClustering
{
    public static class Global
    {
        public static bool IsProcessShuttingDown { get; set; }

        public static bool IsDebug { get { return false; } }
        public static bool KeepStackTraceBetweenCalls { get { return false; } }


        private static readonly Queue<Delegate> FunctionsQueue = new Queue<Delegate>();
        private static readonly object FunctionsQueueLock = new object();

        public static int DefaultDispatcherPendingOperations { get; private set; }

        private static Dispatcher _defaultDispatcher;
        public static Dispatcher DefaultDispatcher
        {
            get { return _defaultDispatcher; }
            set
            {
                // Unsubscribes from the previous dispatcher so its operations no longer change the
                // shared counter.
                if (_defaultDispatcher != null)
                {
                    _defaultDispatcher.Hooks.OperationPosted -= Dispatcher_OperationPosted;
                    _defaultDispatcher.Hooks.OperationCompleted -= Dispatcher_OperationCompleted;
                    _defaultDispatcher.Hooks.OperationAborted -= Dispatcher_OperationAborted;

                    _defaultDispatcher.Hooks.DispatcherInactive -= Dispatcher_DispatcherInactive;
                }

                _defaultDispatcher = value;
                if (_defaultDispatcher == null) return;

                _defaultDispatcher.Hooks.OperationPosted += Dispatcher_OperationPosted;
                _defaultDispatcher.Hooks.OperationCompleted += Dispatcher_OperationCompleted;
                _defaultDispatcher.Hooks.OperationAborted += Dispatcher_OperationAborted;

                _defaultDispatcher.Hooks.DispatcherInactive += Dispatcher_DispatcherInactive;
            }
        }

        [DebuggerStepThrough]
        public static string GetStackIfDebugEnabled()
        {
            // Skips one frame so the trace starts at the caller. Because
            // KeepStackTraceBetweenCalls is fixed at false, this returns null.
            return KeepStackTraceBetweenCalls ? new StackTrace(1, true).ToString() : null;
        }

        public static void WriteLineThreadTerminated()
        {
            if ((Thread.CurrentThread.ThreadState & System.Threading.ThreadState.AbortRequested) == System.Threading.ThreadState.AbortRequested) return;
            var a = (int)Thread.CurrentThread.ThreadState;
        }

        #region EventHandlers
        static void Dispatcher_OperationAborted(object sender, DispatcherHookEventArgs e)
        {
            DefaultDispatcherPendingOperations--;
        }

        static void Dispatcher_OperationCompleted(object sender, DispatcherHookEventArgs e)
        {
            DefaultDispatcherPendingOperations--;
            // Clamps at zero, since operations posted before the hooks were attached can still
            // complete and would otherwise drive the count negative.
            if (DefaultDispatcherPendingOperations < 0) DefaultDispatcherPendingOperations = 0;
        }

        static void Dispatcher_OperationPosted(object sender, DispatcherHookEventArgs e)
        {
            // Counts only operations still pending at post time, matching the decrements made on
            // completion or abort.
            if (e.Operation.Status != DispatcherOperationStatus.Pending) return;
            DefaultDispatcherPendingOperations++;
        }
        #endregion

        public static void EnqueueInvoke(this Dispatcher dispatcher, Delegate method)
        {
            lock (FunctionsQueueLock)
            {
                // Requiring an empty queue preserves order: once anything is queued, later calls
                // queue behind it instead of overtaking it.
                if (DefaultDispatcherPendingOperations < 100 && FunctionsQueue.Count == 0)
                    dispatcher.BeginInvoke(method);
                else
                    FunctionsQueue.Enqueue(method);
            }
        }

        static void Dispatcher_DispatcherInactive(object sender, EventArgs e)
        {
            lock (FunctionsQueueLock)
            {
                if (FunctionsQueue.Count <= 0) return;
                // Posts at most 100 delegates per idle event. For example, 250 queued delegates
                // need three idle events to drain, and the remainder waits for the next
                // inactivity.
                var counter = 100;
                while (FunctionsQueue.Count > 0 && counter-- > 0)
                    _defaultDispatcher.BeginInvoke(FunctionsQueue.Dequeue());    
            }
        }
    }
}
