using System;
using System.Runtime.Remoting.Messaging;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.Manager.Interfaces
{
    // This type implements the async lazy pattern.  It is a direct analog to normal Lazy<T> types.
    // For more information on the async lazy type, see:
    // http://blogs.msdn.com/b/pfxteam/archive/2011/01/15/10116210.aspx
    public class AsyncLazy<T>
    {
        // The lazily-initialized value.
        private Task<T> _value;
        // The asynchronous factory method for producing the lazily-initialized value.
        // It is set to null once the factory has been invoked to allow
        // the delegate to be collected after use.
        private Func<Task<T>> _valueFactory;
        /// <summary>
        /// Per-instance key into the logical call context. That context flows into async
        /// continuations, so reentrancy is caught across awaits, not only on the same thread.
        /// </summary>
        private readonly string _identity = Guid.NewGuid().ToString();
        private readonly object _syncObject = new object();

        // Creates an async lazy object that executes the specified delegate when
        // awaited.  The delegate will be executed at most once.  If executing it
        // raises an exception, the same exception will be re-raised to all subsequent
        // awaiters, to ensure that the asynchronous delegate executes just once.
        public AsyncLazy(Func<Task<T>> valueFactory)
        {
            _valueFactory = valueFactory;
        }

        public bool IsValueCreated
        {
            get
            {
                // Full fence so a reader on another thread sees the null written by GetValueAsync
                // rather than a stale delegate.
                Thread.MemoryBarrier();
                // True as soon as the factory has started, not when its task completes.
                return _valueFactory == null;
            }
        }

        // Asynchronously gets the lazily-initialized value.
        // This method may be called concurrently; however, for each AsyncLazy
        // instance, the valueFactory is only executed the first time this method is called.
        // Once complete, the result will be cached and subsequent calls to this method
        // will return immediately.
        public Task<T> GetValueAsync()
        {
            // If another call to GetValueAsync() is running within the factory
            // we will get a stack overflow and we should throw a reentrancy exception instead
            if ((_value == null || !_value.IsCompleted) && CallContext.LogicalGetData(_identity) != null)
                throw new Exception("ValueFactoryReentrancy");

            // Double-checked locking is used here to optimize the lazy initialization.
            if (_value == null)
            {
                // If this thread was reentered due to a fault inside valueFactory, prevent a dead lock
                if (Monitor.IsEntered(_syncObject))
                    throw new Exception("ValueFactoryReentrancy");

                lock (_syncObject)
                {
                    if (_value == null)
                    {
                        // Marks this logical flow as inside the factory. The check at the top of
                        // GetValueAsync relies on it.
                        CallContext.LogicalSetData(_identity, new object());

                        try
                        {
                            // Clear out the valueFactory delegate before it's executed - we
                            // won't need this object to be kept alive any longer.  It's also possible
                            // that the caller threw an OCE or other exception, so we'll store that
                            // task for later awaits.
                            var local = _valueFactory;
                            // Cleared before the call, so no later or reentrant call can run the
                            // factory a second time.
                            _valueFactory = null;
                            _value = local();
                        }
                        catch (Exception ex)
                        {
                            // A synchronous throw becomes a faulted task, so every caller observes
                            // the same exception through await.
                            var tcs = new TaskCompletionSource<T>();
                            tcs.SetException(ex);
                            _value = tcs.Task;
                        }
                        finally
                        {
                            // Removed even on failure, so later calls from this flow aren't
                            // mistaken for reentrancy.
                            CallContext.FreeNamedDataSlot(_identity);
                        }
                    }
                }
            }

            // If the factory method was called and the task is not yet complete,
            // this will allow multiple awaiters to wait on the same task.
            return this._value;
        }

        public override string ToString()
        {
            if (_value == null || !_value.IsCompleted)
                return "LazyValueNotCreated";
            // Covers both Faulted and Canceled tasks.
            if (_value.Status != TaskStatus.RanToCompletion)
                return "LazyValueFaulted";
            // The task has already completed, so Result does not block.
            return _value.Result.ToString();
        }
    }
}
