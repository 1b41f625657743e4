using System;
using System.Collections.Generic;
using System.Diagnostics.Eventing.Reader;
using System.Management;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Monitoring samples, history and alarms, optimizer settings and signals, event-log alarms
    /// (EventLogsMonitor in HyperVManager.4.cs), the monitor database and the mail notifier.
    /// May implement the InitializeMonitoring and CloseMonitoring hooks (HyperVManager.Core.cs).
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<SignalToOptimizerEventArgs> OptimizerSignal;

        public event EventHandler MonitorAlarm;

        public event EventHandler MonitorCylenoEvent;

        public event EventHandler MonitorStarwindEvent;

        public event EventHandler OptimizerSettingsChanged;

        public object SyncCylenoEventList { get; } = new object();

        public ICollection<CylenoLogEntry> CylenoEventList => throw new NotImplementedException("phase 2: monitoring");

        public object SyncStarwindEventList { get; } = new object();

        public ICollection<StarwindLogEntry> StarwindEventList => throw new NotImplementedException("phase 2: monitoring");

        public object SyncNotificationList { get; } = new object();

        public FixedSizeList<AlarmContainer> NotificationList => throw new NotImplementedException("phase 2: monitoring");

        public OptimizerSettings OptimizerSettings { get => throw new NotImplementedException("phase 2: monitoring"); set => throw new NotImplementedException("phase 2: monitoring"); }

        public object SyncMonitorData { get; } = new object();

        public Dictionary<Guid, List<MonitorData>> MonitorData => throw new NotImplementedException("phase 2: monitoring");

        public void SignalSettingsChanged()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void NotifyMonitoring(IEnumerable<MonitorNotification> data)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public MonitoringSettings GetMonitoringSettings()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void SeekForCylenoAlarms()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void SeekForStarwindAlarms()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void SeekForAlarms()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void ProcessMonitorData(List<MonitorData> list)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public double[] GetApproxRatios(IList<HostMonitorHistoryContainer.ApproxContainer> ratios, DateTime time)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void FinalizeHistory()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public KeyValuePair<DateTime, DateTime> GetApproximatedValueRange(IList<HostMonitorHistoryContainer.ApproxContainer> ratios)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public string LastMonitorDatabaseConnectionError => throw new NotImplementedException("phase 2: monitoring");

        public Task<bool> CheckMonitorDatabaseConnectionAsync(string errorPrefix = null)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public Dictionary<CounterType, string> GetDiskCounterInfo(Guid hostUuid)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public CounterType GetDiskCounterType(Guid hostUuid, DiskInfo diskInfo, bool addIfNotExist = true)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public List<HostMonitorHistoryContainer.ApproxContainer> GetMonitorHistoryData(DateTime @from, DateTime to, CounterType type, Guid hostUuid, Guid vmId = default(Guid))
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void RestartAlarmWatchers(SortedDictionary<string, SortedDictionary<int, string>> newAlarmSettings)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void StartPointWriterThread()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        /// <summary>
        /// The monitor database named by the dbConfiguration/connection node of the Manager's
        /// configuration file.
        /// </summary>
        public static IDatabaseConnection MonitorDatabase => throw new NotImplementedException("phase 2: monitoring");

        /// <summary>
        /// The mail notifier; the Manager sets which notifications it sends (SettingsProvider).
        /// </summary>
        public static MailNotifier NotifyManager { get; } = new MailNotifier();

        /// <summary>
        /// Raises an event of the manager (MonitorCylenoEvent, MonitorStarwindEvent...).
        /// </summary>
        private void NotifyHandler(EventHandler handler)
        {
            handler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The hosts whose event logs are watched (EventLogsMonitor).
        /// </summary>
        private IList<Host> GetHosts()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        /// <summary>
        /// The event log query of the live watch.
        /// </summary>
        private static string GetEventsFilter()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        /// <summary>
        /// The event log query of the records written since <paramref name="from"/>.
        /// </summary>
        private static string GetEventsFilter(string filter, DateTime from)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }
    }

    /// <summary>
    /// Creates the monitor database's tables and tells its provider.
    /// </summary>
    public static class DatabaseOperator
    {
        public static void CreateDatabaseTables(IDatabaseConnection connection, bool readProvider)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public static bool IsSqlite(IDatabaseConnection connection)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }
    }

    /// <summary>
    /// The monitor database connection given by a dbConfiguration/connection node (provider,
    /// databaseServer, windowsAuthentication, login, pass).
    /// </summary>
    public class DatabaseConnectionFromXml : IDatabaseConnection
    {
        public DatabaseConnectionFromXml(XmlNode connectionNode)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public string Provider { get; }
        public string SqlServer { get; }
        public bool IsWindowsAuthentication { get; }
        public string Username { get; }
        public string Password { get; }
    }

    /// <summary>
    /// Sends notifications by mail, those the settings switch on.
    /// </summary>
    public class MailNotifier : INotifier
    {
        public SettingsProvider<INotificationBase> SettingsProvider { get; set; }

        public Task Notify(object notificationModel)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }
    }

    /// <summary>
    /// Reads and watches an event log of a host.
    /// </summary>
    internal sealed class RemoteEventGetter : IDisposable
    {
        public RemoteEventGetter(Guid hostUuid, string address, string login, SecureString password)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        /// <summary>
        /// The records of the log that the query selects and <paramref name="check"/> accepts.
        /// </summary>
        public List<EventRecord> LoadEventRecords(string logName, string query, Predicate<EventRecord> check)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        /// <summary>
        /// Calls <paramref name="onEvent"/> for each record the query selects as it is written.
        /// </summary>
        public void RegisterActionOnEvent(string logName, string query, EventHandler<EventRecordWrittenEventArgs> onEvent)
        {
            throw new NotImplementedException("phase 2: monitoring");
        }

        public void Dispose()
        {
            throw new NotImplementedException("phase 2: monitoring");
        }
    }
}
