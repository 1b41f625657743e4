using System;
using System.Management;
using System.Reflection;
using System.Threading;
using log4net;

namespace LorreTro.WMI
{
    /// <summary>
    /// Checks every MonitorFrequency that the scope still answers. OnScopeDisconnected is raised
    /// when it stops answering, OnScopeReconnected when it answers again.
    /// </summary>
    public class ScopeMonitor : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ManagementScope _scope;
        private readonly object _sync = new object();
        private Timer _timer;
        private bool _connected = true;

        public ScopeMonitor(ManagementScope scope)
        {
            _scope = scope;
        }

        public TimeSpan MonitorFrequency { get; set; } = TimeSpan.FromSeconds(5);

        public event EventHandler OnScopeDisconnected;

        public event EventHandler OnScopeReconnected;

        public void Start()
        {
            lock (_sync)
            {
                _connected = true;
                _timer?.Dispose();
                _timer = new Timer(Check, null, MonitorFrequency, MonitorFrequency);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void Check(object state)
        {
            // A timer tick that comes while the previous check still runs is skipped.
            if (!Monitor.TryEnter(_sync))
                return;
            bool? changedTo = null;
            try
            {
                if (_timer == null)
                    return;

                bool answers;
                try
                {
                    WmiHelper.Reconnect(_scope);
                    answers = true;
                }
                catch (Exception ex)
                {
                    Log.DebugFormat("Scope {0} does not answer: {1}", _scope.GetScopeInfo(), ex.Message);
                    answers = false;
                }

                if (answers != _connected)
                {
                    _connected = answers;
                    changedTo = answers;
                }
            }
            finally
            {
                Monitor.Exit(_sync);
            }

            if (changedTo == true)
                OnScopeReconnected?.Invoke(this, EventArgs.Empty);
            else if (changedTo == false)
                OnScopeDisconnected?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
