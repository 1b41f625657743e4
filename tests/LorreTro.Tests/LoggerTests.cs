using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Core;
using log4net.Layout;
using LorreTro;
using LorreTro.FileLogger;
using Xunit;

namespace LorreTro.Tests
{
    public class LoggerTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "p010-" + Guid.NewGuid().ToString("N"));
        string logDir => Path.Combine(dir, "Logs", "Default");
        string todayLog => Path.Combine(logDir, DateTime.Today.ToString("yyyy-MM-dd") + " CommonHelper.log");

        public void Dispose()
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        // log4net's default repository and the config file are per AppDomain, so each run gets its own.
        void InDomain(string config, CrossAppDomainDelegate body)
        {
            Directory.CreateDirectory(dir);
            string configFile = Path.Combine(dir, "app.config");
            File.WriteAllText(configFile, "<configuration>" + config + "</configuration>");
            AppDomain domain = AppDomain.CreateDomain("p010", null, new AppDomainSetup
            {
                ApplicationBase = Path.GetDirectoryName(new Uri(typeof(LoggerTests).Assembly.CodeBase).LocalPath),
                ConfigurationFile = configFile,
            });
            try
            {
                domain.SetData("logDir", logDir);
                domain.DoCallBack(body);
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        static string[] Messages(string file) =>
            File.ReadAllLines(file).Select(l => l.Substring(l.IndexOf(" - ") + 3)).ToArray();

        [Fact]
        public void RepeatedMessagesAreWrittenOnceThenCounted()
        {
            InDomain("", InLogDomain.LogRepeats);

            Assert.Equal(new[] { "disk full", "started", "[Count 3]  disk full" }, Messages(todayLog));
        }

        [Fact]
        public void LogsFromMaxSizeRollBackupsDaysOnAreDeleted()
        {
            Directory.CreateDirectory(logDir);
            Func<int, string, string> dated = (days, name) =>
                Path.Combine(logDir, DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd ") + name);
            foreach (string file in new[] { dated(13, "CommonHelper.log"), dated(14, "CommonHelper.log"), dated(14, "Other.log") })
                File.WriteAllText(file, "old");

            InDomain("", InLogDomain.Open);

            Assert.True(File.Exists(dated(13, "CommonHelper.log")));
            Assert.False(File.Exists(dated(14, "CommonHelper.log")));
            Assert.True(File.Exists(dated(14, "Other.log")));
        }

        [Fact]
        public void BatchedEventsAreCollapsedToo()
        {
            string file = Path.Combine(dir, "app.log");
            var appender = new ExtendedLog4NetRollingFileAppender
            {
                File = file,
                Layout = new PatternLayout("%message%newline"),
            };
            appender.ActivateOptions();
            Func<string, LoggingEvent> info = m => new LoggingEvent(typeof(LoggerTests), null, "App", Level.Info, m, null);

            ((log4net.Appender.IBulkAppender)appender).DoAppend(new[] { info("x"), info("x"), info("x"), info("y") });
            appender.Close();

            Assert.Equal(new[] { "x", "y", "[Count 3]  x" }, File.ReadAllLines(file));
        }

        [Fact]
        public void CountIsWrittenEachIntervalAndARepeatAfterItIsWrittenAgain()
        {
            InDomain("<configSections><section name=\"fileLogger\" type=\"LorreTro.FileLogger.Config.SectionHandler, LorreTro\"/></configSections>" +
                     "<fileLogger><outputIntervalSeconds value=\"2\"/></fileLogger>", InLogDomain.LogAcrossInterval);

            Assert.Equal(new[] { "x", "[Count 2]  x", "x" }, Messages(todayLog));
        }

        [Fact]
        public void LoggerWritesUnderTheCallingAssemblyThroughTheConfiguredAppender()
        {
            InDomain("<configSections><section name=\"log4net\" type=\"log4net.Config.Log4NetConfigurationSectionHandler, log4net\"/></configSections>" +
                     "<log4net><appender name=\"File\" type=\"LorreTro.FileLogger.ExtendedLog4NetRollingFileAppender, LorreTro\">" +
                     "<file value=\"" + logDir + Path.DirectorySeparatorChar + "\"/><staticLogFileName value=\"false\"/>" +
                     "<rollingStyle value=\"Date\"/><datePattern value=\"yyyy-MM-dd 'CommonHelper.log'\"/>" +
                     "<layout type=\"log4net.Layout.PatternLayout\"><conversionPattern value=\"%logger - %message%newline\"/></layout></appender>" +
                     "<root><level value=\"INFO\"/><appender-ref ref=\"File\"/></root></log4net>", InLogDomain.LogThroughLogger);

            Assert.Equal(new[] { "LorreTro.Tests - started" }, File.ReadAllLines(todayLog));
        }

        [Fact]
        public void EachAssemblyWritesOnlyItsOwnMessagesIntoItsLogFile()
        {
            // Where Logger writes an assembly's log without log4net settings in the config file.
            Func<Assembly, string> log = a => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "galtavex",
                a.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "Default", "Logs", "Default", DateTime.Today.ToString("yyyy-MM-dd ") + a.GetName().Name + ".log");
            string testsLog = log(typeof(LoggerTests).Assembly), helpersLog = log(typeof(LorreTro.VirtualFirewall.Diagnostic.Logging.Logger).Assembly);
            var made = new[] { testsLog, helpersLog }.Where(f => !File.Exists(f)).ToList();
            try
            {
                InDomain("", InLogDomain.LogFromTwoAssemblies);

                Assert.Equal(new[] { "from the tests" }, Messages(testsLog).Where(m => m.StartsWith("from the ")));
                Assert.Equal(new[] { "from the helpers" }, Messages(helpersLog).Where(m => m.StartsWith("from the ")));
            }
            finally
            {
                made.ForEach(File.Delete);
            }
        }

        /// <summary>Opens and closes the appender on dated files under logDir, starting with the base name.</summary>
        void OpenDated(string baseName, string datePattern, int maxSizeRollBackups)
        {
            var appender = new ExtendedLog4NetRollingFileAppender
            {
                File = logDir + Path.DirectorySeparatorChar + baseName,
                StaticLogFileName = false,
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Date,
                DatePattern = datePattern,
                MaxSizeRollBackups = maxSizeRollBackups,
                AppendToFile = true,
                Layout = new PatternLayout("%message%newline"),
            };
            appender.ActivateOptions();
            appender.Close();
        }

        [Fact]
        public void ANegativeMaxSizeRollBackupsKeepsTodaysLog()
        {
            Directory.CreateDirectory(logDir);
            File.WriteAllText(todayLog, "old" + Environment.NewLine);

            OpenDated("", "yyyy-MM-dd 'CommonHelper.log'", -1);

            Assert.Equal(new[] { "old" }, File.ReadAllLines(todayLog));
        }

        [Fact]
        public void OldLogsOfABaseFileNameAreDeletedToo()
        {
            Directory.CreateDirectory(logDir);
            Func<int, string> dated = days => Path.Combine(logDir, "app" + DateTime.Today.AddDays(-days).ToString("yyyy-MM-dd") + ".log");
            File.WriteAllText(dated(13), "old");
            File.WriteAllText(dated(14), "old");

            OpenDated("app", "yyyy-MM-dd'.log'", 14);

            Assert.True(File.Exists(dated(13)));
            Assert.False(File.Exists(dated(14)));
        }
    }

    /// <summary>
    /// Runs inside the test's AppDomain; sets up log4net as Logger.Setup does, with the folder in temp.
    /// </summary>
    static class InLogDomain
    {
        static ILog Configure()
        {
            new LoggerSettings
            {
                LogEntryPattern = "%date [%thread] %-5level - %message%newline",
                File = (string)AppDomain.CurrentDomain.GetData("logDir") + Path.DirectorySeparatorChar,
                AppendToFile = true,
                StaticLogFileName = false,
                MaxSizeRollBackups = 14,
                DatePattern = "yyyy-MM-dd 'CommonHelper.log'",
                RollingStyle = RollingStyleMode.Date,
                LogLevel = LogEntryLevel.Info,
            }.ConfigureLog4Net();
            return LogManager.GetLogger("App");
        }

        public static void Open()
        {
            Configure();
            LogManager.GetRepository().Shutdown();
        }

        public static void LogRepeats()
        {
            ILog log = Configure();
            for (int i = 0; i < 3; i++)
                log.Info("disk full");
            log.Info("started");
            LogManager.GetRepository().Shutdown();
        }

        public static void LogAcrossInterval()
        {
            ILog log = Configure();
            log.Info("x");
            log.Info("x");
            string file = Path.Combine((string)AppDomain.CurrentDomain.GetData("logDir"), DateTime.Today.ToString("yyyy-MM-dd") + " CommonHelper.log");
            for (int i = 0; i < 50 && !Read(file).Contains("[Count 2]"); i++)
                Thread.Sleep(200);
            log.Info("x");
            LogManager.GetRepository().Shutdown();
        }

        static string Read(string file)
        {
            using (var reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }

        /// <summary>This assembly and the common helpers (through their logger) log once each.</summary>
        public static void LogFromTwoAssemblies()
        {
            Logger.WriteInfo("from the tests");
            LorreTro.VirtualFirewall.Diagnostic.Logging.Logger.Write("from the helpers");
            Logger.Shutdown();
        }

        public static void LogThroughLogger()
        {
            Logger.WriteInfo("started");
            Logger.Shutdown();
        }
    }
}
