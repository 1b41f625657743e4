using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using Mono.Data.Sqlite;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Monitoring samples, history and alarms, optimizer settings and signals, event-log alarms
    /// (EventLogsMonitor in HyperVManager.HostPowerAndEventLogs.cs), the monitor database and the
    /// mail notifier.
    /// Samples come in through ProcessMonitorData (the Optimizer's monitoring): the newest of each
    /// host are kept for the live charts (MonitorData), each counter's samples of a period are
    /// approximated (ApproxHelpers) and written to the monitor database by the point writer, and
    /// counters over their thresholds (GetMonitoringSettings) become alarms (NotificationList).
    /// </summary>
    public partial class HyperVManager
    {
        /// <summary>
        /// The history keeps one approximation per counter and period.
        /// </summary>
        private static readonly TimeSpan HistoryPeriod = TimeSpan.FromMinutes(10);
        /// <summary>
        /// A straight line per period, as the Monitor draws its trends; the history table keeps its
        /// two ratios (Ratio0, Ratio1).
        /// </summary>
        private const int HistoryApproxDegree = 1;
        private const int DefaultMonitorHistory = 60;
        private const int DefaultMonitorHistoryRetentionDays = 365;
        private const int DefaultLoadEventsForNumberOfHours = 24;
        private const int NotificationListMaxItems = 1000;
        private const int EventListMaxItems = 1000;
        private static readonly TimeSpan EventLogsCheckTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Where the third-party services write their events, and the names their records carry.
        /// </summary>
        private const string CylenoLogName = "Application";
        private const string CylenoProviderPrefix = "Cyleno";
        private const string StarwindLogName = "Application";
        private const string StarwindProviderPrefix = "StarWind";
        private const string AlarmWatcherPrefix = "Alarm";

        private const string InsertHistorySql = "INSERT INTO MonitorHistory (HostUuid, VmId, CounterType, FromTime, Ratio0, Ratio1) VALUES (@hostUuid, @vmId, @counterType, @fromTime, @ratio0, @ratio1)";
        private const string DeleteOldHistorySql = "DELETE FROM MonitorHistory WHERE FromTime < @before";
        private const string SelectHistorySql = "SELECT FromTime, Ratio0, Ratio1 FROM MonitorHistory WHERE HostUuid = @hostUuid AND VmId = @vmId AND CounterType = @counterType AND FromTime >= @from AND FromTime <= @to ORDER BY FromTime";
        private const string SelectDiskCountersSql = "SELECT CounterType, VolumeGuid, Name FROM DiskCounters WHERE HostUuid = @hostUuid";
        private const string InsertDiskCounterSql = "INSERT INTO DiskCounters (HostUuid, CounterType, VolumeGuid, Name) VALUES (@hostUuid, @counterType, @volumeGuid, @name)";

        private readonly FixedSizeList<AlarmContainer> _notificationList = new FixedSizeList<AlarmContainer> { MaxItems = NotificationListMaxItems };
        private readonly Dictionary<Guid, List<MonitorData>> _monitorData = new Dictionary<Guid, List<MonitorData>>();
        /// <summary>
        /// Per host, the time of the newest sample already sought for alarms.
        /// </summary>
        private readonly Dictionary<Guid, DateTime> _alarmsSoughtUntil = new Dictionary<Guid, DateTime>();
        private OptimizerSettings _optimizerSettings = new OptimizerSettings();
        private FixedSizeList<CylenoLogEntry> _cylenoEventList;
        private FixedSizeList<StarwindLogEntry> _starwindEventList;
        private volatile string _lastMonitorDatabaseConnectionError;

        private readonly object _syncHistory = new object();
        private readonly object _syncHistoryWrite = new object();
        private readonly Dictionary<Tuple<Guid, Guid, CounterType>, HistoryPeriodPoints> _historyPeriods = new Dictionary<Tuple<Guid, Guid, CounterType>, HistoryPeriodPoints>();
        private readonly List<HistoryPeriodPoints> _historyToWrite = new List<HistoryPeriodPoints>();
        private readonly AutoResetEvent _historyAdded = new AutoResetEvent(false);
        private readonly object _syncPointWriter = new object();
        private Thread _pointWriterThread;
        private ManualResetEvent _pointWriterStop;

        private readonly object _syncDiskCounters = new object();
        private readonly Dictionary<Guid, List<DiskCounter>> _diskCounters = new Dictionary<Guid, List<DiskCounter>>();

        private readonly object _syncEventLogsMonitors = new object();
        /// <summary>
        /// The stop event of each event-log monitor running, by its name.
        /// </summary>
        private readonly Dictionary<string, ManualResetEvent> _eventLogsMonitorStops = new Dictionary<string, ManualResetEvent>();

        public event EventHandler<SignalToOptimizerEventArgs> OptimizerSignal;

        public event EventHandler MonitorAlarm;

        public event EventHandler MonitorCylenoEvent;

        public event EventHandler MonitorStarwindEvent;

        public event EventHandler OptimizerSettingsChanged;

        public object SyncCylenoEventList { get; } = new object();

        /// <summary>
        /// Null until SeekForCylenoAlarms has started the watch.
        /// </summary>
        public ICollection<CylenoLogEntry> CylenoEventList => _cylenoEventList;

        public object SyncStarwindEventList { get; } = new object();

        /// <summary>
        /// Null until SeekForStarwindAlarms has started the watch.
        /// </summary>
        public ICollection<StarwindLogEntry> StarwindEventList => _starwindEventList;

        public object SyncNotificationList { get; } = new object();

        public FixedSizeList<AlarmContainer> NotificationList => _notificationList;

        public OptimizerSettings OptimizerSettings
        {
            get => _optimizerSettings;
            set
            {
                _optimizerSettings = value;
                NotifyHandler(OptimizerSettingsChanged);
            }
        }

        public object SyncMonitorData { get; } = new object();

        /// <summary>
        /// The newest samples of each host (MonitorHistory of them), oldest first.
        /// </summary>
        public Dictionary<Guid, List<MonitorData>> MonitorData => _monitorData;

        partial void CloseMonitoring()
        {
            lock (_syncEventLogsMonitors)
            {
                foreach (var stop in _eventLogsMonitorStops.Values)
                    stop.Set();
                _eventLogsMonitorStops.Clear();
            }

            Thread writer;
            lock (_syncPointWriter)
            {
                writer = _pointWriterThread;
                _pointWriterThread = null;
                _pointWriterStop?.Set();
            }
            writer?.Join();
            FinalizeHistory();
        }

        /// <summary>
        /// Tells the Optimizer and the plug-ins that the options were changed.
        /// </summary>
        public void SignalSettingsChanged()
        {
            OptimizerSignal?.Invoke(this, new SignalToOptimizerEventArgs(SignalToOptimizerType.SettingsChanged));
            NotifyHandler(OptimizerSettingsChanged);
        }

        /// <summary>
        /// Enters alarms in the notification list: a custom alarm as it is, a sample (Data) as one
        /// alarm per counter over its threshold. An alarm that repeats one of the list within the
        /// alarm frequency takes its place and counts the repeat; only a new one is sent to the
        /// notifier. MonitorAlarm is raised when the list changed.
        /// </summary>
        public void NotifyMonitoring(IEnumerable<MonitorNotification> data)
        {
            var settings = GetMonitoringSettings();
            var alarmFrequency = TimeSpan.FromSeconds(ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.AlarmFrequency, (int)Globals.AlarmFrequencyDefault.TotalSeconds));
            var hosts = Info.GetHosts();
            var raised = new List<MonitorNotification>();
            var changed = false;
            lock (SyncNotificationList)
            {
                foreach (var notification in data)
                {
                    notification.Source = notification.Source ?? hosts.FirstOrDefault(p => p.Uuid == notification.HostUuid);
                    var alarms = notification.CustomAlarm != null
                        ? new[] { new AlarmContainer(notification) }
                        : GetCounterAlarms(notification, settings).ToArray();
                    foreach (var alarm in alarms)
                    {
                        changed = true;
                        var previous = _notificationList.LastOrDefault(p => IsSameAlarm(p, alarm));
                        if (previous != null && alarm.EventTime - previous.EventTime <= alarmFrequency)
                        {
                            alarm.FirstEventTime = previous.FirstEventTime;
                            alarm.RepeatCount = previous.RepeatCount + 1;
                            _notificationList.Remove(previous);
                        }
                        else if (!raised.Contains(alarm.Notification))
                            raised.Add(alarm.Notification);
                        _notificationList.Add(alarm);
                    }
                }
            }

            if (changed)
                NotifyHandler(MonitorAlarm);
            foreach (var notification in raised)
                _notifier.Notify(notification).ContinueWith(t => Log.Warn("Monitor alarm notification failed", t.Exception?.GetBaseException()),
                    TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// The alarm thresholds of the options, by counter (0 raises none): host processor,
        /// memory, disk and network, the allocated space of the host's disks (under DiskStart),
        /// and the VMs' processor, memory, disk and network.
        /// </summary>
        public MonitoringSettings GetMonitoringSettings()
        {
            var options = ApplicationData.Current.RoamingSettings;
            var settings = new MonitoringSettings();
            for (var counterType = CounterType.CPU; counterType < CounterType.Length; counterType++)
                settings.WarningLoad[counterType] = settings.CriticalLoad[counterType] = settings.WarningVmLoad[counterType] = settings.CriticalVmLoad[counterType] = 0;

            void Read(Dictionary<CounterType, float> loads, CounterType counterType, string name) => loads[counterType] = options.GetValueOrDefault(name, 0f);
            Read(settings.WarningLoad, CounterType.CPU, SettingNames.MonitorNotificationHostWarnCpu);
            Read(settings.WarningLoad, CounterType.Memory, SettingNames.MonitorNotificationHostWarnMem);
            Read(settings.WarningLoad, CounterType.Disk, SettingNames.MonitorNotificationHostWarnDisc);
            Read(settings.WarningLoad, CounterType.Network, SettingNames.MonitorNotificationHostWarnNet);
            Read(settings.WarningLoad, CounterType.DiskStart, SettingNames.MonitorNotificationHostWarnDiscFreeSpace);
            Read(settings.CriticalLoad, CounterType.CPU, SettingNames.MonitorNotificationHostCritCpu);
            Read(settings.CriticalLoad, CounterType.Memory, SettingNames.MonitorNotificationHostCritMem);
            Read(settings.CriticalLoad, CounterType.Disk, SettingNames.MonitorNotificationHostCritDisc);
            Read(settings.CriticalLoad, CounterType.Network, SettingNames.MonitorNotificationHostCritNet);
            Read(settings.CriticalLoad, CounterType.DiskStart, SettingNames.MonitorNotificationHostCritDiscFreeSpace);
            Read(settings.WarningVmLoad, CounterType.CPU, SettingNames.MonitorNotificationVmWarnCpu);
            Read(settings.WarningVmLoad, CounterType.Memory, SettingNames.MonitorNotificationVmWarnMem);
            Read(settings.WarningVmLoad, CounterType.Disk, SettingNames.MonitorNotificationVmWarnDisk);
            Read(settings.WarningVmLoad, CounterType.Network, SettingNames.MonitorNotificationVmWarnNet);
            Read(settings.CriticalVmLoad, CounterType.CPU, SettingNames.MonitorNotificationVmCritCpu);
            Read(settings.CriticalVmLoad, CounterType.Memory, SettingNames.MonitorNotificationVmCritMem);
            Read(settings.CriticalVmLoad, CounterType.Disk, SettingNames.MonitorNotificationVmCritDisk);
            Read(settings.CriticalVmLoad, CounterType.Network, SettingNames.MonitorNotificationVmCritNet);
            return settings;
        }

        /// <summary>
        /// Starts watching the Cyleno server's event log (the host the options name) into
        /// CylenoEventList; MonitorCylenoEvent is raised for each new record.
        /// </summary>
        public void SeekForCylenoAlarms()
        {
            StartEventLogsMonitor(CylenoProviderPrefix, false, stop => ListenServerEventLogs<CylenoLogEntry>(stop, SettingNames.CylenoServer,
                CylenoLogName, CylenoProviderPrefix, SyncCylenoEventList, list => _cylenoEventList = list, () => NotifyHandler(MonitorCylenoEvent)));
        }

        /// <summary>
        /// Starts watching the StarWind server's event log (the host the options name) into
        /// StarwindEventList; MonitorStarwindEvent is raised for each new record.
        /// </summary>
        public void SeekForStarwindAlarms()
        {
            StartEventLogsMonitor(StarwindProviderPrefix, false, stop => ListenServerEventLogs<StarwindLogEntry>(stop, SettingNames.StarwindServer,
                StarwindLogName, StarwindProviderPrefix, SyncStarwindEventList, list => _starwindEventList = list, () => NotifyHandler(MonitorStarwindEvent)));
        }

        /// <summary>
        /// Seeks alarms in the samples not sought yet (see NotifyMonitoring).
        /// </summary>
        public void SeekForAlarms()
        {
            var notifications = new List<MonitorNotification>();
            lock (SyncMonitorData)
            {
                foreach (var samples in _monitorData)
                {
                    _alarmsSoughtUntil.TryGetValue(samples.Key, out var soughtUntil);
                    notifications.AddRange(samples.Value.Where(p => p.Timestamp > soughtUntil)
                        .Select(p => new MonitorNotification(p.Timestamp) { HostUuid = p.HostUuid, Data = p }));
                    if (samples.Value.Count > 0)
                        _alarmsSoughtUntil[samples.Key] = samples.Value.Max(p => p.Timestamp);
                }
            }

            if (notifications.Count > 0)
                NotifyMonitoring(notifications);
        }

        /// <summary>
        /// Takes samples of the hosts' load (a sample without data, of a host that could not be
        /// read, is left out): keeps them for the live charts, adds them to the history and seeks
        /// alarms in them.
        /// </summary>
        public void ProcessMonitorData(List<MonitorData> list)
        {
            var samples = list?.Where(p => p.PerformanceData != null).ToList();
            if (samples == null || samples.Count == 0)
                return;

            var kept = ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.MonitorHistory, DefaultMonitorHistory);
            lock (SyncMonitorData)
            {
                foreach (var sample in samples)
                {
                    if (!_monitorData.TryGetValue(sample.HostUuid, out var hostSamples))
                        _monitorData.Add(sample.HostUuid, hostSamples = new List<MonitorData>());
                    hostSamples.Add(sample);
                    if (hostSamples.Count > kept)
                        hostSamples.RemoveRange(0, hostSamples.Count - kept);
                }
            }

            foreach (var sample in samples)
                AddToHistory(sample);
            SeekForAlarms();
        }

        /// <summary>
        /// The ratios of the history period that holds <paramref name="time"/> (the last one starting
        /// at or before it); null when the history starts later.
        /// </summary>
        public double[] GetApproxRatios(IList<HostMonitorHistoryContainer.ApproxContainer> ratios, DateTime time)
        {
            return ratios?.LastOrDefault(p => p.From <= time)?.Ratios;
        }

        /// <summary>
        /// Writes the periods of history still being gathered, e.g. when the monitoring stops.
        /// </summary>
        public void FinalizeHistory()
        {
            lock (_syncHistory)
            {
                _historyToWrite.AddRange(_historyPeriods.Values);
                _historyPeriods.Clear();
            }
            WriteHistory();
        }

        /// <summary>
        /// From the start of the first period of the history to the end of its last.
        /// </summary>
        public KeyValuePair<DateTime, DateTime> GetApproximatedValueRange(IList<HostMonitorHistoryContainer.ApproxContainer> ratios)
        {
            return ratios == null || ratios.Count == 0
                ? default(KeyValuePair<DateTime, DateTime>)
                : new KeyValuePair<DateTime, DateTime>(ratios.First().From, ratios.Last().From + HistoryPeriod);
        }

        /// <summary>
        /// Why the monitor database could last not be used; null after it was reached.
        /// </summary>
        public string LastMonitorDatabaseConnectionError => _lastMonitorDatabaseConnectionError;

        /// <summary>
        /// Opens the monitor database (MonitorDatabase) and asks it a query; false, with
        /// LastMonitorDatabaseConnectionError set, when that fails.
        /// </summary>
        public Task<bool> CheckMonitorDatabaseConnectionAsync(string errorPrefix = null)
        {
            return Task.Run(() =>
            {
                try
                {
                    using (var connection = DatabaseOperator.OpenConnection(MonitorDatabase))
                    using (var command = DatabaseOperator.CreateCommand(connection, null, "SELECT 1"))
                        command.ExecuteScalar();
                    _lastMonitorDatabaseConnectionError = null;
                    return true;
                }
                catch (Exception ex)
                {
                    SetMonitorDatabaseError(errorPrefix ?? "Check monitor database connection", ex);
                    return false;
                }
            });
        }

        /// <summary>
        /// The host's disks that have a counter, by counter (DiskStart and up), with their names.
        /// </summary>
        public Dictionary<CounterType, string> GetDiskCounterInfo(Guid hostUuid)
        {
            try
            {
                lock (_syncDiskCounters)
                    return GetDiskCounters(hostUuid).ToDictionary(p => p.CounterType, p => p.Name);
            }
            catch (Exception ex) when (IsDatabaseError(ex))
            {
                SetMonitorDatabaseError("Get disk counters", ex);
                return new Dictionary<CounterType, string>();
            }
        }

        /// <summary>
        /// The counter of a host's disk (its allocated space), by volume GUID, else by name. A disk
        /// without one gets the next free counter from DiskStart on when
        /// <paramref name="addIfNotExist"/>, else CounterType.Length, which has no history.
        /// </summary>
        public CounterType GetDiskCounterType(Guid hostUuid, DiskInfo diskInfo, bool addIfNotExist = true)
        {
            lock (_syncDiskCounters)
            {
                var counters = GetDiskCounters(hostUuid);
                var counter = counters.FirstOrDefault(p => diskInfo.VolumeGuid != Guid.Empty ? p.VolumeGuid == diskInfo.VolumeGuid : p.Name == diskInfo.Name);
                if (counter != null)
                    return counter.CounterType;
                if (!addIfNotExist)
                    return CounterType.Length;

                counter = new DiskCounter(counters.Count == 0 ? CounterType.DiskStart : counters.Max(p => p.CounterType) + 1, diskInfo.VolumeGuid, diskInfo.Name);
                using (var connection = DatabaseOperator.OpenConnection(MonitorDatabase))
                using (var command = DatabaseOperator.CreateCommand(connection, null, InsertDiskCounterSql,
                           ("@hostUuid", hostUuid.ToString()), ("@counterType", (int)counter.CounterType),
                           ("@volumeGuid", counter.VolumeGuid.ToString()), ("@name", counter.Name ?? string.Empty)))
                    command.ExecuteNonQuery();
                counters.Add(counter);
                return counter.CounterType;
            }
        }

        /// <summary>
        /// The history of a counter of the host, or of its VM <paramref name="vmId"/>: the periods
        /// starting from <paramref name="from"/> to <paramref name="to"/>, oldest first. Empty when
        /// the monitor database can't be read (LastMonitorDatabaseConnectionError tells why).
        /// </summary>
        public List<HostMonitorHistoryContainer.ApproxContainer> GetMonitorHistoryData(DateTime @from, DateTime to, CounterType type, Guid hostUuid, Guid vmId = default(Guid))
        {
            var result = new List<HostMonitorHistoryContainer.ApproxContainer>();
            try
            {
                using (var connection = DatabaseOperator.OpenConnection(MonitorDatabase))
                using (var command = DatabaseOperator.CreateCommand(connection, null, SelectHistorySql,
                           ("@hostUuid", hostUuid.ToString()), ("@vmId", vmId.ToString()), ("@counterType", (int)type),
                           ("@from", @from.Ticks), ("@to", to.Ticks)))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(new HostMonitorHistoryContainer.ApproxContainer(new DateTime(reader.GetInt64(0)), new[] { reader.GetDouble(1), reader.GetDouble(2) }));
                }
            }
            catch (Exception ex) when (IsDatabaseError(ex))
            {
                SetMonitorDatabaseError("Get monitor history", ex);
            }
            return result;
        }

        /// <summary>
        /// Watches the event logs the settings name: for each log, the event ids that raise an
        /// alarm, with the alarm's text. The watchers running are stopped first.
        /// </summary>
        public void RestartAlarmWatchers(SortedDictionary<string, SortedDictionary<int, string>> newAlarmSettings)
        {
            lock (_syncEventLogsMonitors)
            {
                foreach (var name in _eventLogsMonitorStops.Keys.Where(p => p.StartsWith(AlarmWatcherPrefix)).ToList())
                {
                    _eventLogsMonitorStops[name].Set();
                    _eventLogsMonitorStops.Remove(name);
                }
            }

            if (newAlarmSettings == null)
                return;
            foreach (var log in newAlarmSettings)
                StartEventLogsMonitor($"{AlarmWatcherPrefix} {log.Key}", true, stop => ListenAlarmEventLogs(log.Key, log.Value, stop));
        }

        /// <summary>
        /// Starts the thread that writes the history periods to the monitor database as they end.
        /// </summary>
        public void StartPointWriterThread()
        {
            lock (_syncPointWriter)
            {
                if (_pointWriterThread != null)
                    return;
                var stop = _pointWriterStop = new ManualResetEvent(false);
                _pointWriterThread = new Thread(() =>
                {
                    while (WaitHandle.WaitAny(new WaitHandle[] { stop, _historyAdded }) != 0)
                        WriteHistory();
                }) { Name = "Monitor history point writer", IsBackground = true };
                _pointWriterThread.Start();
            }
        }

        /// <summary>
        /// The monitor database named by the dbConfiguration/connection node of the Manager's
        /// configuration file; null when the file or the node is missing.
        /// </summary>
        public static IDatabaseConnection MonitorDatabase
        {
            get
            {
                var path = ProductInfo.ManagerConfigurationPath;
                if (!File.Exists(path))
                    return null;
                var document = new XmlDocument { XmlResolver = null };
                document.Load(path);
                var node = document.SelectSingleNode("/configuration/dbConfiguration/connection");
                return node == null ? null : new DatabaseConnectionFromXml(node);
            }
        }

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
        /// The hosts whose event logs are watched (EventLogsMonitor): those connected.
        /// </summary>
        private IList<Host> GetHosts()
        {
            return Info.GetHosts().Where(p => p.IsAvailable()).ToList();
        }

        /// <summary>
        /// The event log query of the live watch: every record (the monitor checks them).
        /// </summary>
        private static string GetEventsFilter()
        {
            return "*";
        }

        /// <summary>
        /// The event log query of the records written since <paramref name="from"/>, that the
        /// System condition <paramref name="filter"/> (when given) selects as well.
        /// </summary>
        private static string GetEventsFilter(string filter, DateTime from)
        {
            var time = $"TimeCreated[@SystemTime>='{from.ToUniversalTime():yyyy-MM-ddTHH:mm:ss.fffZ}']";
            return $"*[System[{(string.IsNullOrEmpty(filter) ? time : $"({filter}) and {time}")}]]";
        }

        private void SetMonitorDatabaseError(string errorPrefix, Exception ex)
        {
            _lastMonitorDatabaseConnectionError = ErrorHelper.GetErrorMessage(ex, "The monitor database can't be used. Error:");
            Log.WarnFormat("{0}: {1}", errorPrefix, _lastMonitorDatabaseConnectionError);
        }

        private static bool IsDatabaseError(Exception ex)
        {
            return ex is DbException || ex is InvalidOperationException || ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException;
        }

        #region Alarms

        /// <summary>
        /// The counters of a sample over their thresholds, critical before warning: the host's, its
        /// VMs' and the allocated space of its disks (a custom alarm per disk).
        /// </summary>
        private static IEnumerable<AlarmContainer> GetCounterAlarms(MonitorNotification notification, MonitoringSettings settings)
        {
            var data = notification.Data;
            if (data?.PerformanceData == null)
                yield break;

            for (var i = 0; i < data.PerformanceData.Length && i < (int)CounterType.Length; i++)
            {
                var level = GetAlarmLevel(data.PerformanceData[i], (CounterType)i, settings.WarningLoad, settings.CriticalLoad);
                if (level != EventLevels.Normal)
                    yield return new AlarmContainer(notification, Guid.Empty, level, (CounterType)i);
            }

            foreach (var vm in data.VmData ?? new List<VmMonitorData>())
            {
                for (var i = 0; i < vm.Performance.Length && i < (int)CounterType.Length; i++)
                {
                    var level = GetAlarmLevel(vm.Performance[i], (CounterType)i, settings.WarningVmLoad, settings.CriticalVmLoad);
                    if (level != EventLevels.Normal)
                        yield return new AlarmContainer(notification, vm.VmId, level, (CounterType)i);
                }
            }

            foreach (var disk in (data.Volumes ?? new List<DiskInfo>()).Where(p => p.Size > 0))
            {
                var allocated = GetAllocatedSpace(disk);
                var level = GetAlarmLevel(allocated, CounterType.DiskStart, settings.WarningLoad, settings.CriticalLoad);
                if (level != EventLevels.Normal)
                    yield return new AlarmContainer(new MonitorNotification(notification.EventTime)
                    {
                        HostUuid = notification.HostUuid,
                        Source = notification.Source,
                        Data = data,
                        CustomAlarm = new CustomAlarmInfo(level, Guid.Empty, notification.Source?.ToString(),
                            $"Disk '{disk.Name}' allocated space is over its {level.ToString().ToLowerInvariant()} threshold",
                            $"Disk '{disk.Name}' allocated space: {allocated:F0}%")
                    });
            }
        }

        private static EventLevels GetAlarmLevel(double value, CounterType counterType, Dictionary<CounterType, float> warning, Dictionary<CounterType, float> critical)
        {
            if (critical.TryGetValue(counterType, out var threshold) && threshold != 0 && value > threshold)
                return EventLevels.Critical;
            if (warning.TryGetValue(counterType, out threshold) && threshold != 0 && value > threshold)
                return EventLevels.Warning;
            return EventLevels.Normal;
        }

        /// <summary>
        /// The same alarm of the same host (and VM): same level and counter, or an equal custom
        /// alarm.
        /// </summary>
        private static bool IsSameAlarm(AlarmContainer alarm, AlarmContainer other)
        {
            var custom = alarm.Notification.CustomAlarm;
            return alarm.Notification.HostUuid == other.Notification.HostUuid && alarm.VmId == other.VmId && alarm.Level == other.Level
                   && alarm.CounterType == other.CounterType
                   && (custom == null ? other.Notification.CustomAlarm == null : custom.IsEqual(other.Notification.CustomAlarm));
        }

        private static double GetAllocatedSpace(DiskInfo disk)
        {
            return (disk.Size - disk.FreeSpace) * 100.0 / disk.Size;
        }

        #endregion

        #region History

        /// <summary>
        /// The samples of one counter (of a host or of one of its VMs) in a period of history.
        /// </summary>
        private sealed class HistoryPeriodPoints
        {
            private static readonly DateTime OleDateZero = DateTime.FromOADate(0);

            public HistoryPeriodPoints(Guid hostUuid, Guid vmId, CounterType counterType, DateTime from)
            {
                HostUuid = hostUuid;
                VmId = vmId;
                CounterType = counterType;
                From = from;
            }

            public Guid HostUuid { get; }
            public Guid VmId { get; }
            public CounterType CounterType { get; }
            public DateTime From { get; }
            public List<PerformanceCounterValue> Points { get; } = new List<PerformanceCounterValue>();

            /// <summary>
            /// The ratios of the line through the samples, of x the OLE date as the history's
            /// readers take it. The line is fitted over the time since the period's start, since the
            /// OLE dates of one period differ too little for the normal equations, and then moved to
            /// x. A single sample (or samples of one time) gives their average.
            /// </summary>
            public double[] GetRatios()
            {
                var points = Points.Select(p => new PerformanceCounterValue(OleDateZero + (p.DateTime - From), p.PerfValue, p.Count)).ToList();
                var matrix = ApproxHelpers.ToTriangleMatrix(ApproxHelpers.GetApproxMatrix(points, HistoryApproxDegree), true);
                if (ApproxHelpers.GetTriangleMatrixDeterminator(matrix) == 0)
                    return new[] { Points.Average(p => p.PerfValue), 0 };

                var ratios = ApproxHelpers.GaussResolve(matrix);
                return new[] { ratios[0] - ratios[1] * From.ToOADate(), ratios[1] };
            }
        }

        /// <summary>
        /// Adds a sample's counters to the periods being gathered: the host's, its VMs' and the
        /// allocated space of its disks. A period the sample is past is handed to the point writer.
        /// </summary>
        private void AddToHistory(MonitorData sample)
        {
            var values = new List<Tuple<Guid, CounterType, double>>();
            for (var i = 0; i < sample.PerformanceData.Length; i++)
                values.Add(Tuple.Create(Guid.Empty, (CounterType)i, (double)sample.PerformanceData[i]));
            foreach (var vm in sample.VmData ?? new List<VmMonitorData>())
                for (var i = 0; i < vm.Performance.Length; i++)
                    values.Add(Tuple.Create(vm.VmId, (CounterType)i, vm.Performance[i]));
            try
            {
                foreach (var disk in (sample.Volumes ?? new List<DiskInfo>()).Where(p => p.Size > 0))
                    values.Add(Tuple.Create(Guid.Empty, GetDiskCounterType(sample.HostUuid, disk), GetAllocatedSpace(disk)));
            }
            catch (Exception ex) when (IsDatabaseError(ex))
            {
                SetMonitorDatabaseError("Monitor history of the host's disks", ex);
            }

            var from = new DateTime(sample.Timestamp.Ticks - sample.Timestamp.Ticks % HistoryPeriod.Ticks);
            var ended = false;
            lock (_syncHistory)
            {
                foreach (var value in values)
                {
                    var key = Tuple.Create(sample.HostUuid, value.Item1, value.Item2);
                    if (!_historyPeriods.TryGetValue(key, out var period) || period.From != from)
                    {
                        if (period != null)
                        {
                            _historyToWrite.Add(period);
                            ended = true;
                        }
                        _historyPeriods[key] = period = new HistoryPeriodPoints(sample.HostUuid, value.Item1, value.Item2, from);
                    }
                    period.Points.Add(new PerformanceCounterValue(sample.Timestamp, value.Item3, 1));
                }
            }
            if (ended)
                _historyAdded.Set();
        }

        /// <summary>
        /// Writes the ended periods to the monitor database and drops the history older than the
        /// retention the options set (days). Periods that can't be written are dropped.
        /// </summary>
        private void WriteHistory()
        {
            lock (_syncHistoryWrite)
            {
                List<HistoryPeriodPoints> periods;
                lock (_syncHistory)
                {
                    periods = _historyToWrite.ToList();
                    _historyToWrite.Clear();
                }
                if (periods.Count == 0)
                    return;

                try
                {
                    var retention = ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.MonitorHistoryRetention, DefaultMonitorHistoryRetentionDays);
                    using (var connection = DatabaseOperator.OpenConnection(MonitorDatabase))
                    using (var transaction = connection.BeginTransaction())
                    {
                        foreach (var period in periods)
                        {
                            var ratios = period.GetRatios();
                            using (var command = DatabaseOperator.CreateCommand(connection, transaction, InsertHistorySql,
                                       ("@hostUuid", period.HostUuid.ToString()), ("@vmId", period.VmId.ToString()),
                                       ("@counterType", (int)period.CounterType), ("@fromTime", period.From.Ticks),
                                       ("@ratio0", ratios[0]), ("@ratio1", ratios[1])))
                                command.ExecuteNonQuery();
                        }
                        using (var command = DatabaseOperator.CreateCommand(connection, transaction, DeleteOldHistorySql,
                                   ("@before", DateTime.Now.AddDays(-retention).Ticks)))
                            command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
                catch (Exception ex)
                {
                    // The point writer's thread must not end on a database it can't reach.
                    SetMonitorDatabaseError($"Write {periods.Count} monitor history periods", ex);
                }
            }
        }

        /// <summary>
        /// A disk of a host and the counter of its allocated space.
        /// </summary>
        private sealed class DiskCounter
        {
            public DiskCounter(CounterType counterType, Guid volumeGuid, string name)
            {
                CounterType = counterType;
                VolumeGuid = volumeGuid;
                Name = name;
            }

            public CounterType CounterType { get; }
            public Guid VolumeGuid { get; }
            public string Name { get; }
        }

        /// <summary>
        /// The host's disk counters, read from the monitor database once (under _syncDiskCounters).
        /// </summary>
        private List<DiskCounter> GetDiskCounters(Guid hostUuid)
        {
            if (_diskCounters.TryGetValue(hostUuid, out var counters))
                return counters;

            counters = new List<DiskCounter>();
            using (var connection = DatabaseOperator.OpenConnection(MonitorDatabase))
            using (var command = DatabaseOperator.CreateCommand(connection, null, SelectDiskCountersSql, ("@hostUuid", hostUuid.ToString())))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                    counters.Add(new DiskCounter((CounterType)reader.GetInt32(0), Guid.Parse(reader.GetString(1)), reader.GetString(2)));
            }
            _diskCounters.Add(hostUuid, counters);
            return counters;
        }

        #endregion

        #region Event logs

        /// <summary>
        /// Runs an event-log monitor on a thread of its own until its stop event is set (Close, or
        /// a restart). A monitor that can't run (Mono has no System.Diagnostics.Eventing.Reader, so
        /// nothing that names its types can be compiled there) is logged and ends alone.
        /// </summary>
        private void StartEventLogsMonitor(string name, bool restart, Action<ManualResetEvent> listen)
        {
            var stop = new ManualResetEvent(false);
            lock (_syncEventLogsMonitors)
            {
                if (_eventLogsMonitorStops.TryGetValue(name, out var running))
                {
                    if (!restart)
                        return;
                    running.Set();
                }
                _eventLogsMonitorStops[name] = stop;
            }

            new Thread(() =>
            {
                try
                {
                    listen(stop);
                }
                catch (Exception ex)
                {
                    Log.Error($"{name} event log monitoring failed", ex);
                }
            }) { Name = $"{name} event log monitoring", IsBackground = true }.Start();
        }

        /// <summary>
        /// Watches the log of the host the setting <paramref name="serverSetting"/> names for the
        /// records of the provider, into a new list given to <paramref name="setList"/>;
        /// <paramref name="raise"/> is called for each new record.
        /// </summary>
        private void ListenServerEventLogs<T>(ManualResetEvent stop, string serverSetting, string logName, string provider,
            object syncEventList, Action<FixedSizeList<T>> setList, Action raise) where T : class
        {
            var options = ApplicationData.Current.RoamingSettings;
            var server = options.GetValueOrDefault(serverSetting, string.Empty);
            var list = new FixedSizeList<T> { MaxItems = EventListMaxItems };
            lock (syncEventList)
                setList(list);
            new EventLogsMonitor<T>
            {
                mre = new ManualResetEventSlim(),
                logName = logName,
                eventsNamePrefix = provider,
                hyperVManager = this,
                hostCheckCondition = h => IsServer(h, server),
                syncEventList = syncEventList,
                eventList = list,
                loadFromTime = DateTime.Now.AddHours(-options.GetValueOrDefault(SettingNames.LoadEventsForNumberOfHours, DefaultLoadEventsForNumberOfHours)),
                eventRecordCheckCondition = r => r.ProviderName?.StartsWith(provider, StringComparison.OrdinalIgnoreCase) == true,
                eventHandler = (s, e) => raise(),
                stopEvent = stop,
                checkTimeout = EventLogsCheckTimeout
            }.StartListenHostEventLogs(this);
        }

        /// <summary>
        /// Raises an alarm for each new record of the log whose event id the settings name.
        /// </summary>
        private void ListenAlarmEventLogs(string logName, SortedDictionary<int, string> events, ManualResetEvent stop)
        {
            var alarms = new FixedSizeList<EventLogAlarm> { MaxItems = EventListMaxItems };
            var syncAlarms = new object();
            new EventLogsMonitor<EventLogAlarm>
            {
                mre = new ManualResetEventSlim(),
                logName = logName,
                eventsNamePrefix = AlarmWatcherPrefix,
                hyperVManager = this,
                syncEventList = syncAlarms,
                eventList = alarms,
                loadFromTime = DateTime.Now,
                eventRecordCheckCondition = r => events.ContainsKey(r.Id),
                eventHandler = (s, e) =>
                {
                    EventLogAlarm[] raised;
                    lock (syncAlarms)
                    {
                        raised = alarms.ToArray();
                        alarms.Clear();
                    }
                    NotifyMonitoring(raised.Select(p => new MonitorNotification(p.TimeCreated)
                    {
                        HostUuid = p.HostUuid,
                        CustomAlarm = new CustomAlarmInfo(p.Level, Guid.Empty, p.ProviderName, events[p.EventId], p.Description)
                    }).ToList());
                },
                stopEvent = stop,
                checkTimeout = EventLogsCheckTimeout
            }.StartListenHostEventLogs(this);
        }

        private static bool IsServer(Host host, string server)
        {
            return !string.IsNullOrEmpty(server) &&
                   (string.Equals(host.Address, server, StringComparison.OrdinalIgnoreCase) || string.Equals(host.FqdnName, server, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// A record of a watched log that raises an alarm.
        /// </summary>
        private sealed class EventLogAlarm
        {
            public EventLogAlarm(Guid hostUuid, EventRecord record)
            {
                HostUuid = hostUuid;
                EventId = record.Id;
                // Event log levels are those of EventLevels (1 critical .. 4 information); 0 is
                // information too.
                Level = record.Level >= 1 && record.Level <= 4 ? (EventLevels)record.Level.Value : EventLevels.Information;
                TimeCreated = record.TimeCreated ?? DateTime.Now;
                ProviderName = record.ProviderName;
                using (new CultureChanger(null))
                    Description = record.FormatDescription();
            }

            public Guid HostUuid { get; }
            public int EventId { get; }
            public EventLevels Level { get; }
            public DateTime TimeCreated { get; }
            public string ProviderName { get; }
            public string Description { get; }
        }

        #endregion
    }

    /// <summary>
    /// Creates the monitor database's tables and tells its provider: SQLite (a file in the
    /// product's data folder) or SQL Server (the catalog Monitor on the server the configuration
    /// names).
    /// </summary>
    public static class DatabaseOperator
    {
        private const string SqliteFileName = "Monitor.sqlite";
        private const string SqlServerCatalog = "Monitor";

        /// <summary>
        /// The tables the monitoring reads and writes, with the statements that make each: the
        /// history (per host, VM (empty GUID for the host), counter and period start in ticks, the
        /// ratios of the period's line) and the counters of the hosts' disks.
        /// </summary>
        private static readonly KeyValuePair<string, string[]>[] Tables =
        {
            new KeyValuePair<string, string[]>("MonitorHistory", new[]
            {
                "CREATE TABLE MonitorHistory (HostUuid nvarchar(36) NOT NULL, VmId nvarchar(36) NOT NULL, CounterType int NOT NULL, FromTime bigint NOT NULL, Ratio0 float NOT NULL, Ratio1 float NOT NULL)",
                "CREATE INDEX IX_MonitorHistory ON MonitorHistory (HostUuid, VmId, CounterType, FromTime)"
            }),
            new KeyValuePair<string, string[]>("DiskCounters", new[]
            {
                "CREATE TABLE DiskCounters (HostUuid nvarchar(36) NOT NULL, CounterType int NOT NULL, VolumeGuid nvarchar(36) NOT NULL, Name nvarchar(260) NOT NULL)"
            })
        };

        /// <summary>
        /// Makes the tables the database lacks. With <paramref name="readProvider"/> the ADO.NET
        /// provider registered under the configured provider name is used, else SQLite or SQL
        /// Server as the name says.
        /// </summary>
        public static void CreateDatabaseTables(IDatabaseConnection connection, bool readProvider)
        {
            using (var db = OpenConnection(connection, readProvider))
            {
                var existing = db.GetSchema("Tables").Rows.Cast<DataRow>().Select(p => p["TABLE_NAME"] as string).ToList();
                foreach (var table in Tables.Where(p => !existing.Contains(p.Key, StringComparer.OrdinalIgnoreCase)))
                {
                    foreach (var sql in table.Value)
                    {
                        using (var command = CreateCommand(db, null, sql))
                            command.ExecuteNonQuery();
                    }
                }
            }
        }

        public static bool IsSqlite(IDatabaseConnection connection)
        {
            return connection != null && ProductInfo.IsSqliteProvider(connection.Provider);
        }

        /// <summary>
        /// An open connection to the monitor database.
        /// </summary>
        internal static DbConnection OpenConnection(IDatabaseConnection connection, bool readProvider = false)
        {
            if (connection == null)
                throw new InvalidOperationException($"No monitor database is configured in '{ProductInfo.ManagerConfigurationPath}'");

            var factory = readProvider
                ? DbProviderFactories.GetFactory(connection.Provider)
                : IsSqlite(connection) ? (DbProviderFactory)SqliteFactory.Instance : SqlClientFactory.Instance;
            var builder = factory.CreateConnectionStringBuilder();
            if (IsSqlite(connection))
            {
                Directory.CreateDirectory(ProductInfo.ProgramDataPath);
                builder["Data Source"] = Path.Combine(ProductInfo.ProgramDataPath, SqliteFileName);
            }
            else
            {
                builder["Data Source"] = connection.SqlServer;
                builder["Initial Catalog"] = SqlServerCatalog;
                builder["Integrated Security"] = connection.IsWindowsAuthentication;
                if (!connection.IsWindowsAuthentication)
                {
                    builder["User ID"] = connection.Username;
                    builder["Password"] = connection.Password;
                }
            }

            var db = factory.CreateConnection();
            try
            {
                db.ConnectionString = builder.ConnectionString;
                db.Open();
                return db;
            }
            catch
            {
                db.Dispose();
                throw;
            }
        }

        /// <summary>
        /// A command of the statement with its values as parameters (name, value).
        /// </summary>
        internal static DbCommand CreateCommand(DbConnection connection, DbTransaction transaction, string sql, params (string Name, object Value)[] parameters)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = transaction;
            foreach (var parameter in parameters)
            {
                var dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Name;
                dbParameter.Value = parameter.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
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
            string Read(string name) => connectionNode.Attributes?[name]?.Value;
            Provider = Read("provider");
            SqlServer = Read("databaseServer");
            IsWindowsAuthentication = bool.TryParse(Read("windowsAuthentication"), out var windowsAuthentication) && windowsAuthentication;
            Username = Read("login");
            Password = Read("pass");
        }

        public string Provider { get; }
        public string SqlServer { get; }
        public bool IsWindowsAuthentication { get; }
        public string Username { get; }
        public string Password { get; }
    }

    /// <summary>
    /// The mail settings a MailNotifier asks for before each notification.
    /// </summary>
    public class MailSettingsRequiredEventArgs : EventArgs
    {
        public string SmtpAddress { get; set; }
        public int Port { get; set; }
        public bool RequiresAuthentication { get; set; }
        public bool EnableSsl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Sender { get; set; }
        /// <summary>
        /// Addresses separated by ';' or ','.
        /// </summary>
        public string Recipients { get; set; }
        public bool MailNotifierEnabled { get; set; }
    }

    /// <summary>
    /// Sends notifications by mail, those the settings switch on: a notification whose class
    /// names its view (NotificationViewAttribute) is rendered by the view's Render(model) and
    /// sent over SMTP with the settings SettingsRequired gives at that time.
    /// </summary>
    public class MailNotifier : INotifier
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MailNotifier));

        public SettingsProvider<INotificationBase> SettingsProvider { get; set; }

        public event EventHandler<MailSettingsRequiredEventArgs> SettingsRequired;

        public async Task Notify(object notificationModel)
        {
            var model = notificationModel as INotificationBase;
            if (model == null || SettingsProvider?.IsEnabled(model) != true)
                return;

            var settings = new MailSettingsRequiredEventArgs();
            SettingsRequired?.Invoke(this, settings);
            if (!settings.MailNotifierEnabled || string.IsNullOrEmpty(settings.SmtpAddress) || string.IsNullOrEmpty(settings.Recipients))
                return;

            var viewType = model.GetType().GetCustomAttribute<NotificationViewAttribute>()?.ViewType;
            if (viewType == null)
            {
                Log.DebugFormat("No mail view for the notification '{0}'", model.Type);
                return;
            }

            var view = Activator.CreateInstance(viewType);
            using (var message = (MailMessage)viewType.GetMethod("Render", new[] { model.GetType() }).Invoke(view, new object[] { model }))
            using (var client = new SmtpClient(settings.SmtpAddress, settings.Port) { EnableSsl = settings.EnableSsl })
            {
                if (settings.RequiresAuthentication)
                    client.Credentials = new NetworkCredential(settings.UserName, settings.Password);
                message.From = new MailAddress(settings.Sender);
                foreach (var recipient in settings.Recipients.Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries))
                    message.To.Add(recipient.Trim());
                await client.SendMailAsync(message).ConfigureAwait(false);
            }
        }
    }

    /// <summary>
    /// Reads and watches an event log of a host, over a session with the host's credentials.
    /// </summary>
    internal sealed class RemoteEventGetter : IDisposable
    {
        private readonly EventLogSession _session;
        private readonly List<EventLogWatcher> _watchers = new List<EventLogWatcher>();

        public RemoteEventGetter(Guid hostUuid, string address, string login, SecureString password)
        {
            HostUuid = hostUuid;
            if (string.IsNullOrEmpty(login))
            {
                // No credentials: the session runs as the current user.
                _session = new EventLogSession(address);
            }
            else
            {
                var separator = login.IndexOf('\\');
                _session = new EventLogSession(address, separator < 0 ? null : login.Substring(0, separator),
                    login.Substring(separator + 1), password, SessionAuthentication.Default);
            }
        }

        public Guid HostUuid { get; }

        /// <summary>
        /// The records of the log that the query selects and <paramref name="check"/> accepts.
        /// </summary>
        public List<EventRecord> LoadEventRecords(string logName, string query, Predicate<EventRecord> check)
        {
            var records = new List<EventRecord>();
            using (var reader = new EventLogReader(new EventLogQuery(logName, PathType.LogName, query) { Session = _session }))
            {
                for (var record = reader.ReadEvent(); record != null; record = reader.ReadEvent())
                {
                    if (check?.Invoke(record) != false)
                        records.Add(record);
                    else
                        record.Dispose();
                }
            }
            return records;
        }

        /// <summary>
        /// Calls <paramref name="onEvent"/> for each record the query selects as it is written.
        /// </summary>
        public void RegisterActionOnEvent(string logName, string query, EventHandler<EventRecordWrittenEventArgs> onEvent)
        {
            var watcher = new EventLogWatcher(new EventLogQuery(logName, PathType.LogName, query) { Session = _session });
            watcher.EventRecordWritten += onEvent;
            watcher.Enabled = true;
            _watchers.Add(watcher);
        }

        public void Dispose()
        {
            _watchers.DisposeMembers();
            _session.Dispose();
        }
    }
}

