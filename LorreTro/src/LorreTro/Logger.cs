/*
 * Offers static logging calls that route each message to a log4net logger chosen by the calling
 * assembly. Each public method captures its caller's assembly and asks GetLogger for that
 * assembly's logger, which Setup creates on first use and caches in a shared dictionary. When the
 * application config has no log4net section, Setup builds default LoggerSettings, and
 * ConfigureLog4Net attaches a deduplicating rolling file appender to a logger named after the
 * assembly or its LoggerFileNameAttribute. Otherwise, or when no appender exists at all, log4net
 * is configured from the application config. Shutdown drops the caller's cache entry and closes
 * the whole repository.
 */
using System;
using System.Linq;
using log4net;
using log4net.Core;
using System.Reflection;
using log4net.Layout;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.Concurrent;
using log4net.Repository.Hierarchy;
using LorreTro.FileLogger;
using LorreTro.FileLogger.Config;

namespace LorreTro
{
    /// <summary>
    /// Numeric values follow declaration order starting with Off as 0, not severity; Getlog4net
    /// maps them to log4net levels by name.
    /// </summary>
    public enum LogEntryLevel
    {
        Off = 0,
        All,
        Info,
        Critical,
        Debug,
        Error,
        Verbose,
        Warn
    }

    /// <summary>
    /// ConfigureLog4Net casts this by value to log4net's RollingMode, which has the same members at
    /// 0 to 3, so this order must stay as is.
    /// </summary>
    public enum RollingStyleMode
    {
        Once,
        Size,
        Date,
        Composite
    }

    public class Logger
    {
        #region Logger Settings
        /// <summary>
        /// Guards creating the dictionary and the check-then-configure of the appenders.
        /// </summary>
        static object sync = new Object();

        /// <summary>
        /// Caches loggers keyed by assembly simple name, or by the LoggerFileNameAttribute value
        /// when Setup takes its default path with that attribute present.
        /// </summary>
        static ConcurrentDictionary<string, ILog> _applicationLogs = new ConcurrentDictionary<string, ILog>();

        public static void InfoFormat(string message, object arg)
        {
            // GetCallingAssembly runs inside each public method so it names the assembly that
            // called this method; inside GetLogger it would name this assembly instead.
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // Uses the single-argument format overload; message is a composite format string such
            // as "Loaded {0}".
            logger.InfoFormat(message, arg);
        }

        public static void Info(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // message always goes through log4net's format path, even when no args are given, so
            // literal braces need doubling.
            logger.InfoFormat(message, args);
        }

        public static void Debug(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // A call with just a string binds here rather than to the params overload, so its text
            // is logged without formatting.
            logger.Debug(message);
        }

        public static void Debug(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.DebugFormat(message, args);
        }

        public static void Error(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // As with Debug, a lone string binds to this overload and is not formatted.
            logger.Error(message);
        }

        public static void Error(object message, Exception exception)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // Passes the exception separately, so log4net records it as the event's exception.
            logger.Error(message, exception);
        }

        public static void Error(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.ErrorFormat(message, args);
        }

        public static void WriteError(Exception ex)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            // The exception goes in as the message object with no exception argument, unlike
            // LogException, which passes it as the exception.
            logger.Error(ex);
        }
        #endregion

        private static ILog GetLogger(Assembly callingAssembly)
        {
            // The first lookup uses the assembly's simple name, e.g. "Billing" for Billing.dll.
            string assmblyName = callingAssembly.GetName().Name;
            // Checked once without the lock and again inside it, so concurrent first calls from
            // one assembly do not both configure it; Setup may switch the key to the
            // LoggerFileNameAttribute value, and then this first check misses on every call while
            // Setup's early return serves as the lookup.
            if (_applicationLogs == null || !_applicationLogs.ContainsKey(assmblyName))
                lock (sync)
                    if (_applicationLogs == null || !_applicationLogs.ContainsKey(assmblyName))
                        Setup(callingAssembly, out assmblyName);

            return _applicationLogs[assmblyName];
        }

        public static void Shutdown()
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            string assmblyName = callingAssembly.GetName().Name;

            ILog temp;
            // Removes only the entry keyed by the assembly's simple name.
            if (_applicationLogs != null && _applicationLogs.ContainsKey(assmblyName))
                _applicationLogs.TryRemove(assmblyName, out temp);

            var repository = LogManager.GetRepository();
            // Shuts down the whole default repository, closing every logger's appenders and not
            // only the caller's; each ExtendedLog4NetRollingFileAppender then writes its pending
            // count summaries in OnClose, which can wait up to two output intervals.
            repository.Shutdown();
        }

        public static void WriteDebug(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Debug(message);
        }

        public static void WriteDebugFormat(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.DebugFormat(message, args);
        }

        public static void WriteInfo(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Info(message);
        }

        public static void WriteInfoFormat(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.InfoFormat(message, args);
        }

        public static void WriteError(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Error(message);
        }

        public static void WriteErrorFormat(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.ErrorFormat(message, args);
        }

        public static void WriteWarning(string message)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Warn(message);
        }

        public static void WriteWarningFormat(string message, params object[] args)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.WarnFormat(message, args);
        }

        public static void LogException(Exception ex)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Error(null, ex);
        }

        public static void LogException(string message, Exception ex)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Error(message, ex);
        }

        public static void LogExceptionAsWarning(Exception ex)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Warn(null, ex);
        }

        public static void LogExceptionAsWarning(string message, Exception ex)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            ILog logger = GetLogger(callingAssembly);
            logger.Warn(message, ex);
        }

        private static void Setup(Assembly callingAssembly, out string callingAssemblyName)
        {
            // Assigned at once so that every return path, including the early one, hands GetLogger
            // a key.
            string assemblyName = callingAssembly.GetName().Name;
            callingAssemblyName = assemblyName;

            ILog log = null;

            try
            {
                //Load LoggerSettings from the caller config file if it exists.
                //Otherwise default settings is used.
                if (!Log4NetSettings.IsSettingInConfigFile)
                {
                    // The product name becomes a folder in the default log path, falling back to
                    // Default when the assembly has no AssemblyProductAttribute.
                    AssemblyProductAttribute productAttribute =
                        callingAssembly.GetCustomAttributes(
                            typeof(AssemblyProductAttribute), false).FirstOrDefault() as AssemblyProductAttribute;

                    string productName = productAttribute != null ? productAttribute.Product : "Default";
                    object[] attributes = callingAssembly.GetCustomAttributes(typeof(LoggerFileNameAttribute), false);
                    // The attribute value replaces the assembly name as logger name, cache key and
                    // file name, so assemblies with the same value share one logger and one file.
                    if (attributes.Any())
                    {
                        assemblyName = (attributes[0] as LoggerFileNameAttribute).Value;
                        callingAssemblyName = assemblyName;

                        // This name was already registered, by another assembly or an earlier
                        // call; returning here leaves callingAssemblyName pointing at that logger
                        // and adds no second set of appenders.
                        if (_applicationLogs != null && _applicationLogs.ContainsKey(assemblyName))
                            return;
                    }

                    // File ends with a directory separator and StaticLogFileName is false, so each
                    // file's name comes from DatePattern alone, e.g. the day's date followed by "
                    // Billing.log" for an assembly named Billing; MaxSizeRollBackups 14 keeps the
                    // last 14 days of files.
                    LoggerSettings settings = new LoggerSettings
                    {
                        LogEntryPattern = "%date [%thread] %-5level - %message%newline",
                        File = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                                                      "galtavex", productName, "Logs", "Default") + System.IO.Path.DirectorySeparatorChar,
                        AppendToFile = true,
                        StaticLogFileName = false,
                        MaxSizeRollBackups = 14,
                        DatePattern = string.Format("yyyy-MM-dd '{0}.log'", assemblyName),
                        RollingStyle = RollingStyleMode.Date,
                        LogLevel = LogEntryLevel.Info,
                        LoggerName = assemblyName,
                    };

                    // Under the lock: another thread's first call may be reading the appenders below.
                    lock (sync)
                        settings.ConfigureLog4Net();
                }

                // Setup already runs inside GetLogger's lock on sync; Monitor locks are reentrant,
                // so these nested locks on the same object do not block.
                lock (sync)
                {
                    if (_applicationLogs == null)
                    {
                        _applicationLogs = new ConcurrentDictionary<string, ILog>();
                    }
                }
            }
            catch
            {
            }

            // Runs after a swallowed failure too, so the caller still gets a logger, and the check
            // below can fall back to the config file.
            log = LogManager.GetLogger(assemblyName);
            // TryAdd keeps an existing entry if the same name was registered first.
            _applicationLogs.TryAdd(assemblyName, log);

            // When the config file has a log4net section, the first call finds no appenders yet,
            // so this is where that section gets loaded; later calls see appenders and skip it.
            lock (sync)
            {
                // Loads the application config only when nothing has put an appender on any logger.
                if (!log.Logger.Repository.GetAppenders().Any())
                    log4net.Config.XmlConfigurator.Configure();
            }
        }
    }

    /// <summary>
    /// Settings applied to a log4net logger (the root without a LoggerName) by ConfigureLog4Net.
    /// </summary>
    public class LoggerSettings 
    {
        #region Log4Net Settings
        /// <summary>
        /// Logger that gets the appenders, e.g. the calling assembly's name; the root when null.
        /// </summary>
        public string LoggerName { get; set; }

        /// <summary>
        /// Date pattern used to name the log files. Example - "yyyy-MM-dd 'app.log'"
        /// </summary>
        public string DatePattern { get; set; }

        /// <summary>
        /// Log Entry Pattern using %. Example - "%date [%thread] %-5level - %message%newline"
        /// </summary>
        public string LogEntryPattern { get; set; }

        /// <summary>
        /// File where desired to be logged.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// True to append to an existing log file
        /// </summary>
        public bool AppendToFile { get; set; }

        /// <summary>
        /// True if Log file name doesn't need to be changed
        /// </summary>
        public bool StaticLogFileName { get; set; }

        /// <summary>
        /// The maximum number of old log files that are kept.
        /// </summary>
        public int MaxSizeRollBackups { get; set; }

        /// <summary>
        /// Specify a maximum size that the output file is allowed to reach before being rolled over to backup files.
        /// </summary>
        public string MaxFileSize { get; set; }

        /// <summary>
        /// Specify how log files will be rolled. Possible values are Once, Size, Date, and Composite
        /// </summary>
        public RollingStyleMode RollingStyle { get; set; }

        /// <summary>
        /// Log Level of entries to be logged
        /// Off - nothing gets logged
        /// All - everything gets logged
        /// </summary>
        public LogEntryLevel LogLevel { get; set; }

        /// <summary>
        /// Adds a new rolling appender and a MemoryAppender to the LoggerName logger on every call,
        /// then sets the root level. That logger passes nothing on to its parents, so an assembly's
        /// messages are written only into its own file.
        /// </summary>
        public void ConfigureLog4Net()
        {
            log4net.Repository.Hierarchy.Hierarchy hierarchy =
                                        (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();

            log4net.Repository.Hierarchy.Logger logger = LoggerName == null
                ? hierarchy.Root : (log4net.Repository.Hierarchy.Logger)hierarchy.GetLogger(LoggerName);
            logger.Additivity = false;

            PatternLayout patternLayout = new PatternLayout { ConversionPattern = LogEntryPattern };
            // Activated before the appender gets it, because log4net layouts parse
            // ConversionPattern in ActivateOptions.
            patternLayout.ActivateOptions();

            ExtendedLog4NetRollingFileAppender roller = new ExtendedLog4NetRollingFileAppender()
            {
                File = File,
                Layout = patternLayout,
                MaxSizeRollBackups = MaxSizeRollBackups,
                MaximumFileSize = MaxFileSize,
                RollingStyle = (log4net.Appender.RollingFileAppender.RollingMode)RollingStyle,
                StaticLogFileName = StaticLogFileName,
                AppendToFile = AppendToFile,
                DatePattern = DatePattern,
            };
            // Activation opens the log file, which with Date rolling runs CleanupLogs first.
            roller.ActivateOptions();
            logger.AddAppender(roller);

            // The MemoryAppender keeps this logger's events in memory alongside the file.
            log4net.Appender.MemoryAppender memory = new log4net.Appender.MemoryAppender();
            memory.ActivateOptions();
            logger.AddAppender(memory);
            // The named logger has no level of its own, so it inherits this root level; each call
            // overwrites the level for every logger that inherits it.
            hierarchy.Root.Level = Getlog4net(LogLevel);
            // The appenders stop Setup from also running XmlConfigurator.
            hierarchy.Configured = true;
        }

        /// <summary>
        /// Maps each member by name; undefined values such as (LogEntryLevel)42 fall through to
        /// All.
        /// </summary>
        public static log4net.Core.Level Getlog4net(LogEntryLevel internalLevel)
        {
            switch (internalLevel)
            {
                case LogEntryLevel.All:
                    return log4net.Core.Level.All;
                case LogEntryLevel.Critical:
                    return log4net.Core.Level.Critical;
                case LogEntryLevel.Debug:
                    return log4net.Core.Level.Debug;
                case LogEntryLevel.Error:
                    return log4net.Core.Level.Error;
                case LogEntryLevel.Info:
                    return log4net.Core.Level.Info;
                case LogEntryLevel.Off:
                    return log4net.Core.Level.Off;
                case LogEntryLevel.Verbose:
                    return log4net.Core.Level.Verbose;
                case LogEntryLevel.Warn:
                    return log4net.Core.Level.Warn;
                default:
                    return log4net.Core.Level.All;
            }
        }
        #endregion
    }

    /// <summary>
    /// Placed on an assembly to set the logger name and file name that Logger.Setup's default
    /// configuration uses.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class LoggerFileNameAttribute : Attribute
    {
        public string Value { get; set; }

        public LoggerFileNameAttribute(string fileName)
        {
            this.Value = fileName;
        }
    }
}
