using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers.Storage;
using LorreTro.HyperVManager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// LorreTro.HyperVManager's monitoring area (samples, history in the monitor database, alarms)
    /// through HyperVManager as LorreTro.VmConsole.Plugin creates it, with the Manager's
    /// configuration naming a SQLite monitor database in the program data folder.
    /// </summary>
    [Collection("WMI host")]
    public class HyperVManagerMonitoringTests
    {
        /// <summary>
        /// The Manager's configuration file (dbConfiguration/connection) in the engine's data
        /// folder, named by ProductInfo while the test runs.
        /// </summary>
        private sealed class MonitorConfiguration : IDisposable
        {
            public MonitorConfiguration(string provider = "System.Data.SQLite")
            {
                var path = Path.Combine(ProductInfo.ProgramDataPath, "galtavex.Manager.exe.config");
                File.WriteAllText(path, $"<configuration><dbConfiguration><connection provider=\"{provider}\" databaseServer=\"\" windowsAuthentication=\"False\" login=\"\" pass=\"\" /></dbConfiguration></configuration>");
                ProductInfo.ManagerConfigurationPath = path;
            }

            public string DatabaseFile => Path.Combine(ProductInfo.ProgramDataPath, "Monitor.sqlite");

            public void Dispose()
            {
                ProductInfo.ManagerConfigurationPath = null;
            }
        }

        private static MonitorData Sample(Guid host, DateTime time, float cpu, Guid vm = default(Guid), double vmCpu = 0)
        {
            var vms = vm == Guid.Empty ? new VmMonitorData[0] : new[] { new VmMonitorData(vm, new[] { vmCpu, 1024, 10, 20, vmCpu }) };
            return new MonitorData(host, new[] { cpu, 50f, 1000f, 2000f, cpu }, vms, new List<DiskInfo>())
            {
                Timestamp = time
            };
        }

        [Fact]
        public async Task SamplesAreWrittenToAFreshSqliteDatabaseAndReadBackAsHistory()
        {
            using (var engine = new ManagerOnStandIn())
            using (var configuration = new MonitorConfiguration())
            {
                Assert.True(await engine.Manager.CheckMonitorDatabaseConnectionAsync("Monitor"));
                DatabaseOperator.CreateDatabaseTables(HyperVManager.HyperVManager.MonitorDatabase, false);
                Assert.True(DatabaseOperator.IsSqlite(HyperVManager.HyperVManager.MonitorDatabase));
                Assert.True(File.Exists(configuration.DatabaseFile));

                var host = Guid.NewGuid();
                var vm = Guid.NewGuid();
                var period = DateTime.Today.AddHours(-1);
                engine.Manager.StartPointWriterThread();
                engine.Manager.ProcessMonitorData(new List<MonitorData>
                {
                    Sample(host, period.AddMinutes(1), 40, vm, 10),
                    Sample(host, period.AddMinutes(1.5), 50, vm, 20),
                    Sample(host, period.AddMinutes(11), 70, vm, 30)
                });

                // The first period ended with the last sample: the point writer stores it; the
                // second is stored when the history is finalized.
                var deadline = DateTime.Now.AddSeconds(30);
                while (engine.Manager.GetMonitorHistoryData(period, period.AddHours(1), CounterType.CPU, host).Count == 0 && DateTime.Now < deadline)
                    Thread.Sleep(50);
                Assert.Single(engine.Manager.GetMonitorHistoryData(period, period.AddHours(1), CounterType.CPU, host));
                engine.Manager.FinalizeHistory();

                var history = engine.Manager.GetMonitorHistoryData(period, period.AddHours(1), CounterType.CPU, host);
                Assert.Equal(new[] { period, period.AddMinutes(10) }, history.Select(p => p.From));
                Assert.Equal(45, history[0].Ratios.GetApproximatedValue(period.AddMinutes(1.25).ToOADate()), 3);
                Assert.Equal(70, history[1].Ratios.GetApproximatedValue(period.AddMinutes(15).ToOADate()), 3);
                var vmHistory = engine.Manager.GetMonitorHistoryData(period, period.AddHours(1), CounterType.CPU, host, vm);
                Assert.Equal(15, vmHistory[0].Ratios.GetApproximatedValue(period.AddMinutes(1.25).ToOADate()), 3);
            }
        }

        [Fact]
        public async Task SampleOverItsThresholdRaisesOneAlarmThatCountsItsRepeats()
        {
            using (var engine = new ManagerOnStandIn())
            {
                await engine.Host.GetScopeAsync();
                ApplicationData.Current.RoamingSettings.Values[SettingNames.MonitorNotificationHostWarnCpu] = 70;
                ApplicationData.Current.RoamingSettings.Values[SettingNames.MonitorNotificationHostCritCpu] = 90;
                var alarms = 0;
                engine.Manager.MonitorAlarm += (s, e) => Interlocked.Increment(ref alarms);

                engine.Manager.ProcessMonitorData(new List<MonitorData> { Sample(engine.Host.Uuid, DateTime.Now, 60) });
                Assert.Equal(0, alarms);
                engine.Manager.ProcessMonitorData(new List<MonitorData> { Sample(engine.Host.Uuid, DateTime.Now, 95) });
                engine.Manager.ProcessMonitorData(new List<MonitorData> { Sample(engine.Host.Uuid, DateTime.Now.AddSeconds(5), 97) });

                Assert.Equal(2, alarms);
                lock (engine.Manager.SyncNotificationList)
                {
                    var alarm = Assert.Single(engine.Manager.NotificationList);
                    Assert.Equal(EventLevels.Critical, alarm.Level);
                    Assert.Equal(CounterType.CPU, alarm.CounterType);
                    Assert.False(alarm.IsVm);
                    Assert.Equal(engine.Host.Uuid, alarm.Notification.Source.Uuid);
                    Assert.Equal(1, alarm.RepeatCount);
                }
            }
        }

        [Fact]
        public async Task DatabaseThatCannotBeOpenedSetsTheConnectionError()
        {
            using (var engine = new ManagerOnStandIn())
            using (var configuration = new MonitorConfiguration())
            {
                File.WriteAllText(configuration.DatabaseFile, new string('x', 200));

                Assert.False(await engine.Manager.CheckMonitorDatabaseConnectionAsync("Monitor"));
                Assert.Contains("not a database", engine.Manager.LastMonitorDatabaseConnectionError);
                Assert.Empty(engine.Manager.GetMonitorHistoryData(DateTime.MinValue, DateTime.Now, CounterType.CPU, Guid.NewGuid()));
            }
        }
    }
}
