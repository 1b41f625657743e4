using System;
using System.Diagnostics;
using System.Reflection;
using log4net;

// Callers (galtavex.Manager, LorreTro.Manager.Interfaces' VmTimeMeter and Host, LorreTro.VmConsole.Plugin,
// LorreTro.HyperVManager.Plugin, galtavex.GuestConsole) reach TimeMeter through LorreTro.Helpers
// alone, so it keeps that namespace here.
namespace LorreTro.Helpers
{
    /// <summary>
    /// Measures an operation from construction to Dispose and logs how long it took. Use in a using
    /// block; an early Dispose (e.g. before a message loop) ends the measurement, and the Dispose at
    /// the end of the block then logs nothing more.
    /// </summary>
    public class TimeMeter : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _operationName;
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private bool _disposed;

        public TimeMeter(string operationName)
        {
            _operationName = operationName;
        }

        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            _stopwatch.Stop();
            Log.DebugFormat("{0}: {1} ms", _operationName, _stopwatch.ElapsedMilliseconds);
        }
    }
}
