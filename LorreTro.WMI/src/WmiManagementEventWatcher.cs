using System;
using System.Management;
using System.Threading;

namespace LorreTro.WMI
{
    public delegate void NewEventArrivedEventHandler(object sender, NewEventArrivedEventArgs e);

    public delegate void EventStoppedEventHandler(object sender, EventStoppedEventArgs e);

    /// <summary>
    /// Subscribes to WMI events of a scope. EventArrived gives each event with the scope it came
    /// from; Stopped tells that no more events come, with the reason when the subscription failed
    /// (null when it was stopped here, by Stop, Dispose or the cancellation token).
    /// </summary>
    public class WmiManagementEventWatcher : IDisposable
    {
        private readonly ManagementScope _scope;
        private readonly ManagementEventWatcher _watcher;
        private readonly CancellationToken _ct;
        private CancellationTokenRegistration _ctRegistration;
        private volatile bool _stopping;
        private bool _disposed;

        public WmiManagementEventWatcher(ManagementScope scope, EventQuery query, EventWatcherOptions options = null,
                                         CancellationToken ct = default(CancellationToken))
        {
            _scope = scope;
            _ct = ct;
            _watcher = options == null
                ? new ManagementEventWatcher(scope, query)
                : new ManagementEventWatcher(scope, query, options);
            _watcher.EventArrived += WatcherEventArrived;
            _watcher.Stopped += WatcherStopped;
        }

        public event NewEventArrivedEventHandler EventArrived;

        public event EventStoppedEventHandler Stopped;

        public ManagementScope Scope => _scope;

        public void Start()
        {
            _stopping = false;
            _watcher.Start();
            _ctRegistration = _ct.Register(Stop);
        }

        public void Stop()
        {
            _stopping = true;
            _watcher.Stop();
        }

        private void WatcherEventArrived(object sender, EventArrivedEventArgs e)
        {
            EventArrived?.Invoke(this, new NewEventArrivedEventArgs(_scope, e.NewEvent));
        }

        private void WatcherStopped(object sender, StoppedEventArgs e)
        {
            var reason = _stopping || e.Status == ManagementStatus.NoError || e.Status == ManagementStatus.OperationCanceled
                             ? null
                             : new InvalidOperationException($"The WMI event subscription on {_scope.GetScopeInfo()} stopped: {e.Status}");
            Stopped?.Invoke(this, new EventStoppedEventArgs(reason));
        }

        public void Dispose()
        {
            if (_disposed)
                return;
            _disposed = true;

            _ctRegistration.Dispose();
            try
            {
                Stop();
            }
            finally
            {
                _watcher.EventArrived -= WatcherEventArrived;
                _watcher.Dispose();
            }
        }
    }
}
