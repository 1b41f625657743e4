extern alias LorreTroLogger;

using System.Collections.Generic;
using System.Diagnostics;
using Log = LorreTroLogger::LorreTro.Logger;

namespace LorreTro.VirtualFirewall.Diagnostic.Logging
{
    /// <summary>
    /// Log entry point of the firewall line (rules database, services, console). Each entry goes
    /// to the product log through LorreTro.Logger (log4net), at the level matching its severity,
    /// and to every trace source in Writer named after its category.
    /// </summary>
    public static class Logger
    {
        private static readonly LogWriter writer = new LogWriter();

        public static LogWriter Writer
        {
            get { return writer; }
        }

        /// <summary>
        /// Category "General", severity Information.
        /// </summary>
        public static void Write(string message)
        {
            Write(message, "General", TraceEventType.Information);
        }

        public static void Write(string message, string category, TraceEventType severity)
        {
            switch (severity)
            {
                case TraceEventType.Critical:
                case TraceEventType.Error:
                    Log.WriteError(message);
                    break;
                case TraceEventType.Warning:
                    Log.WriteWarning(message);
                    break;
                case TraceEventType.Information:
                    Log.WriteInfo(message);
                    break;
                default:
                    Log.WriteDebug(message);
                    break;
            }

            writer.TraceEvent(category, severity, message);
        }

        /// <summary>
        /// Closes the product log, as a program does last (a service when it stops): the log
        /// file's writer thread keeps the process alive until then. Later entries go nowhere.
        /// </summary>
        public static void Shutdown()
        {
            log4net.LogManager.Shutdown();
        }
    }

    /// <summary>
    /// Trace sources that receive log entries of their category (source name), each filtered by
    /// its own switch level; the installer adds one to collect diagnostics for its error dialogs.
    /// </summary>
    public class LogWriter
    {
        private readonly List<TraceSource> sources = new List<TraceSource>();

        public void ResetSources()
        {
            lock (sources)
            {
                sources.Clear();
            }
        }

        public void AddSource(TraceSource source)
        {
            lock (sources)
            {
                sources.Add(source);
            }
        }

        internal void TraceEvent(string category, TraceEventType severity, string message)
        {
            lock (sources)
            {
                foreach (TraceSource source in sources)
                {
                    if (source.Name == category)
                    {
                        source.TraceEvent(severity, 0, message);
                    }
                }
            }
        }
    }
}
