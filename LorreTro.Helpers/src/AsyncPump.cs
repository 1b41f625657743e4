using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.Helpers
{
    /// <summary>
    /// Runs an async method to its end on the calling thread: its continuations are queued to a
    /// context of this thread and run here, so what is bound to the thread (an impersonation)
    /// holds for the whole method. Exceptions of the method are thrown from Run.
    /// </summary>
    public static class AsyncPump
    {
        public static void Run(Func<Task> func)
        {
            if (func == null)
                throw new ArgumentNullException(nameof(func));

            var previous = SynchronizationContext.Current;
            var context = new SingleThreadSynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                var task = func();
                if (task == null)
                    throw new InvalidOperationException("No task was given");
                task.ContinueWith(t => context.Complete(), TaskScheduler.Default);
                context.RunOnCurrentThread();
                task.GetAwaiter().GetResult();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        private sealed class SingleThreadSynchronizationContext : SynchronizationContext
        {
            private readonly BlockingCollection<KeyValuePair<SendOrPostCallback, object>> _queue =
                new BlockingCollection<KeyValuePair<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state)
            {
                _queue.Add(new KeyValuePair<SendOrPostCallback, object>(d, state));
            }

            public override void Send(SendOrPostCallback d, object state)
            {
                throw new NotSupportedException("Synchronous sending is not supported.");
            }

            public void RunOnCurrentThread()
            {
                foreach (var workItem in _queue.GetConsumingEnumerable())
                    workItem.Key(workItem.Value);
            }

            public void Complete()
            {
                _queue.CompleteAdding();
            }
        }
    }
}
