using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Xml;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.RulesManagement;
using Xunit;
using ProtocolName = LorreTro.CommonHelpers.CommonNames.ProtocolName;

namespace LorreTro.Tests
{
    /// <summary>
    /// An install folder of the firewall back end in temp: the rules library and what it loads, the
    /// manager service's exe (a placeholder) and config beside it, naming a SQLite database there.
    /// The library finds the config next to itself, so the calls run in an AppDomain based in the
    /// folder. Like the manager service, the domain creates the tables at start and listens on the
    /// rules pipe, keeping every notification it gets.
    /// </summary>
    public sealed class RulesManagementInstall : IDisposable
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "p031-" + Guid.NewGuid().ToString("N"));
        public string ConfigPath => Path.Combine(Dir, "galtavex.VirtualFirewall.Manager.exe.config");
        readonly AppDomain domain;

        public RulesManagementInstall()
        {
            Directory.CreateDirectory(Dir);
            string bin = Path.GetDirectoryName(new Uri(typeof(RulesManagementInstall).Assembly.CodeBase).LocalPath);
            Copy(bin, typeof(RulesManagementAPI).Assembly.GetName());
            Copy(bin, typeof(FactAttribute).Assembly.GetName());
            File.Copy(Path.Combine(bin, "LorreTro.Tests.dll"), Path.Combine(Dir, "LorreTro.Tests.dll"));
            // The WMI stand-in's host files go beside it: this machine is the stand-in's localhost.
            foreach (string file in Directory.GetFiles(Path.Combine(bin, "wmi-hosts"), "*.xml"))
                File.Copy(file, Path.Combine(Directory.CreateDirectory(Path.Combine(Dir, "wmi-hosts")).FullName, Path.GetFileName(file)));
            File.WriteAllText(Path.Combine(Dir, "galtavex.VirtualFirewall.Manager.exe"), "");
            File.WriteAllText(ConfigPath,
                "<?xml version=\"1.0\" encoding=\"utf-8\"?><configuration>" +
                "<configSections><section name=\"MonitoredHosts\" type=\"System.Configuration.IgnoreSection, System.Configuration\" /></configSections>" +
                "<appSettings><add key=\"SchedulerCheckPeriod\" value=\"60000\" /><add key=\"ScanAll\" value=\"False\" /></appSettings>" +
                "<MonitoredHosts><host name=\"localhost\" /></MonitoredHosts>" +
                "<connectionStrings><add name=\"DBConnection\" providerName=\"Mono.Data.Sqlite\" connectionString=\"Data Source=" +
                Path.Combine(Dir, "vFW.db") + "\" /></connectionStrings></configuration>");
            domain = AppDomain.CreateDomain("p031", null, new AppDomainSetup { ApplicationBase = Dir });
            Run(_ =>
            {
                VMStateModel.CheckCreateTables();
                ManagerPipe.Watcher.StartWatcher();
                return null;
            });
        }

        void Copy(string bin, AssemblyName name)
        {
            string file = Path.Combine(bin, name.Name + ".dll");
            if (!File.Exists(file) || File.Exists(Path.Combine(Dir, name.Name + ".dll")))
                return;
            File.Copy(file, Path.Combine(Dir, name.Name + ".dll"));
            foreach (AssemblyName reference in Assembly.Load(name).GetReferencedAssemblies())
                Copy(bin, reference);
        }

        /// <summary>
        /// Runs body in the install's domain; body captures nothing, its argument and result cross
        /// by value.
        /// </summary>
        public object Run(Func<object, object> body, object arg = null)
        {
            domain.SetData("body", body);
            domain.SetData("arg", arg);
            domain.DoCallBack(RunBody);
            return domain.GetData("result");
        }

        static void RunBody()
        {
            AppDomain d = AppDomain.CurrentDomain;
            d.SetData("result", ((Func<object, object>)d.GetData("body"))(d.GetData("arg")));
        }

        public void Dispose()
        {
            Run(_ => { ManagerPipe.Watcher.StopWatcher(); return null; });
            AppDomain.Unload(domain);
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The manager service's end of the rules pipe, inside the install's domain.
    /// </summary>
    static class ManagerPipe
    {
        public static readonly BlockingCollection<PipeMessageData> Messages = new BlockingCollection<PipeMessageData>();
        public static readonly PipeWatcher<PipeMessageData> Watcher = new PipeWatcher<PipeMessageData>(
            "vFW_RulesModification_24B9E8D3-20A3-4e0d-8BD4-EA25249E1ADC", data => Messages.Add((PipeMessageData)data));

        /// <summary>
        /// The type of the next notification about vmId, null if none comes.
        /// </summary>
        public static object Next(Guid vmId)
        {
            PipeMessageData message;
            while (Messages.TryTake(out message, 30000))
                if (message.VMId == vmId)
                    return message.DataType;
            return null;
        }
    }

    public class RulesManagementTests : IClassFixture<RulesManagementInstall>
    {
        readonly RulesManagementInstall install;

        public RulesManagementTests(RulesManagementInstall install)
        {
            this.install = install;
        }

        static Rule AddRule(Guid vmId, string name, int priority, bool applyNow = false) =>
            RulesManagementAPI.AddRule(RuleTypeName.IP, vmId, Guid.Empty, name, "", TrafficDirection.Inbound, RuleAction.Allow,
                ProtocolName.TCP, null, null, null, null, null, priority, applyNow);

        static string Priorities(Guid vmId) =>
            string.Join(" ", RulesManagementAPI.GetRules(vmId, Guid.Empty).Select(r => r.Priority + ":" + r.Name));

        [Fact]
        public void RulesOfAMachineStayNumberedInOrder()
        {
            var result = (object[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid(), other = Guid.NewGuid();
                AddRule(vm, "a", -1);
                Rule b = AddRule(vm, "b", -1);
                Rule c = AddRule(vm, "c", -1);
                AddRule(other, "x", -1);
                AddRule(vm, "top", 1);
                string added = Priorities(vm);
                RulesManagementAPI.ChangeRule(c.Id, "c2", null, TrafficDirection.Outbound, null, null, null, null, null, null, null, 1, false);
                string changed = Priorities(vm);
                RulesManagementAPI.RemoveRule(b.Id, false);
                Rule last = AddRule(vm, "last", -1);
                return new object[] { added, changed, Priorities(vm), Priorities(other),
                    RulesManagementAPI.GetRules(Guid.Empty, c.Id).Single().Direction, last.Priority };
            });

            Assert.Equal(new object[] { "1:top 2:a 3:b 4:c", "1:c2 2:top 3:a 4:b", "1:c2 2:top 3:a 4:last", "1:x",
                TrafficDirection.Outbound, 4 }, result);
        }

        [Fact]
        public void ActualRulesAreThoseForAllAndForMonitoredMachinesOnThisHost()
        {
            // The host is checked on its RPC endpoint mapper port first; a listener stands in.
            var rpc = new TcpListener(IPAddress.Loopback, 135);
            rpc.Start();
            string result;
            try
            {
                result = (string)install.Run(_ =>
                {
                    // db01 and web01 are machines of this host (the WMI stand-in's localhost).
                    Guid db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D"), web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C"),
                        elsewhere = Guid.NewGuid();
                    RulesManagementAPI.SetState(new[] { db01, elsewhere }, true, VMStates.MonitoringState);
                    AddRule(db01, "db", -1);
                    AddRule(web01, "web", -1);
                    AddRule(elsewhere, "elsewhere", -1);
                    AddRule(Constant.AllMachinesId, "all", -1);
                    return string.Join(" ", RulesManagementAPI.GetActualRules().Select(r => r.Name).OrderBy(n => n));
                });
            }
            finally
            {
                rpc.Stop();
            }

            Assert.Equal("all db", result);
        }

        [Fact]
        public void EventLogKeepsTheNewestWithinRetentionAndCount()
        {
            var result = (string[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid();
                DateTime now = DateTime.Now;
                Func<int, double, VFWEvent> ev = (port, hoursAgo) => new VFWEvent
                {
                    VMId = vm, Time = now.AddHours(-hoursAgo), SourcePort = (ushort)port, DestPort = 80,
                    SourceAddress = IPAddress.Parse("10.0.0.5"), DestAddress = IPAddress.Parse("10.0.0.9"),
                    Reason = LogReason.PacketIsMatched, Direction = TrafficDirection.Incoming, Protocol = ProtocolName.TCP
                };
                Func<string> ports = () => string.Join(" ", RulesManagementAPI.GetLogEvents(vm).OrderBy(e => e.Time).Select(e => e.SourcePort));
                RulesManagementAPI.SetVMSettings(vm, 7, 3, LogLevel.DropedPackets);
                RulesManagementAPI.AddLogEventList(new List<VFWEvent> { ev(1, 240), ev(2, 5) });
                string retained = ports();
                RulesManagementAPI.AddLogEventList(new List<VFWEvent> { ev(3, 4), ev(4, 3), ev(5, 2) });
                RulesManagementAPI.AddLogEvent(ev(6, 1));
                string counted = ports();
                RulesManagementAPI.SetVMSettings(vm, null, 2, null);
                string applied = ports();
                RulesManagementAPI.AddAVLogRecord(new AVLogRecord { VMId = vm, Time = now, RecordBody = "EICAR found" });
                string av = RulesManagementAPI.GetAVLogRecord(vm).Single().RecordBody;
                RulesManagementAPI.RemoveVMData(vm);
                return new[] { retained, counted, applied, av, RulesManagementAPI.GetLogEvents(vm).Count.ToString() };
            });

            Assert.Equal(new[] { "2", "3 4 5 6", "5 6", "EICAR found", "0" }, result);
        }

        [Fact]
        public void StateFlagsAndSettingsAreStoredPerMachine()
        {
            var result = (object[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid(), other = Guid.NewGuid();
                RulesManagementAPI.SetState(vm, true, VMStates.IsMonitored);
                RulesManagementAPI.SetState(new[] { vm, other }, true, VMStates.AntivirusEnabled);
                RulesManagementAPI.SetState(other, false, VMStates.AVState);
                RulesManagementAPI.SetVMSettings(vm, 5, 100, LogLevel.DropedPackets);
                // Drops the 15 s cache, so the settings below come from the database.
                RulesManagementAPI.UpdateVMSetting(Constant.AllMachinesId);
                Dictionary<Guid, VMSettings> settings = RulesManagementAPI.GetVMsSettings(new[] { vm, other });
                VMState state = RulesManagementAPI.GetVMState(vm);
                string flags = state.IsMonitored + " " + state.AVCheckEnabled + " " +
                    RulesManagementAPI.GetCheckState(other, VMStates.AntiVirusScanner)[other] + " " +
                    RulesManagementAPI.GetCheckState(other, VMStates.VirtualFirewallMonitoringState)[other];
                RulesManagementAPI.RemoveVMData(vm);
                return new object[] { flags,
                    settings[vm].LogRetentionDays, settings[vm].LogRecordsCount, settings[vm].LogLevel,
                    settings[other].LogRetentionDays, settings[other].LogRecordsCount, settings[other].LogLevel,
                    RulesManagementAPI.GetCheckState(Constant.AllMachinesId, VMStates.MonitoringState).ContainsKey(vm),
                    RulesManagementAPI.GetAllVMSettings().ContainsKey(vm) };
            });

            Assert.Equal(new object[] { "True True False False", 5, 100, LogLevel.Filtered, 10, 1000, LogLevel.All, false, false }, result);
        }

        [Fact]
        public void ScheduledScanRunsUntilItsMachinesAreDone()
        {
            var result = (object[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid();
                RulesManagementAPI.SetState(vm, true, VMStates.AVCheckState);
                DateTime now = DateTime.Now;
                var schedule = new Schedule("nightly", "scan")
                {
                    Definition = new ScheduleDefinition { Item = new MinuteRecurrence { MinutesInterval = 60, ScanHost = true } },
                    StartDateTime = now.AddDays(-1), NextRunTime = now.AddMinutes(30)
                };
                RulesManagementAPI.SetSchedule(schedule);
                Func<object> state = () => RulesManagementAPI.GetSchedules(schedule.Id).Single().State;
                var log = new List<object>();
                using (var model = new VMStateModel())
                {
                    // One pass of the manager's schedule watcher, then the antivirus scheduler
                    // takes the new activities into its queue.
                    model.ProcessActiveSchedules(now, now.AddHours(1));
                    var taken = model.GetVMSchedulesWithState(VMSchedulingState.OffByAgent).ToList()
                        .Where(p => p.Key == vm || p.Key == Constant.AllMachinesId).ToList();
                    log.Add(string.Join(" ", taken.Select(p => p.Key == vm ? "vm" : "host").OrderBy(s => s)));
                    foreach (var item in taken)
                        model.UpdateStateActiveVMSchedule(item.Value, VMSchedulingState.Initial);
                    model.SubmitChanges();
                    model.UpdateStateRunningSchedules();
                    log.Add(state());
                    foreach (var item in taken)
                        model.UpdateStateActiveVMSchedule(item.Value, VMSchedulingState.Completed);
                    model.SubmitChanges();
                    model.UpdateStateRunningSchedules();
                    log.Add(state());
                }
                VMScheduleActivity activity = RulesManagementAPI.GetVMSchedules(vm).Single();
                log.Add(activity.Name);
                log.Add(activity.State);
                log.Add(RulesManagementAPI.GetSchedules(schedule.Id).Single().NextRunTime > now);
                RulesManagementAPI.RemoveSchedules(schedule.Id);
                log.Add(RulesManagementAPI.GetSchedules(schedule.Id).Count);
                return log.ToArray();
            });

            Assert.Equal(new object[] { "host vm", SchedulingState.Running, SchedulingState.Idle, "nightly", VMSchedulingState.Completed, true, 0 }, result);
        }

        [Theory]
        [InlineData(10, 69)]
        [InlineData(180, 50)]
        [InlineData(1440, 50)]
        public void TrendRestartsAfterAGap(int gapMinutes, int expected)
        {
            int value = (int)install.Run(gap =>
            {
                Guid computer = Guid.NewGuid();
                DateTime t0 = DateTime.Now.Date.AddDays(-2);
                using (var model = new MonitoringModel())
                {
                    var builder = new ShortTermTrendBuilder(model);
                    // About 50 for 20 minutes, then 80 after the gap. A gap of two hours or more
                    // (a whole day too) starts the trend afresh from the line fitted so far.
                    foreach (var sample in new[] { Tuple.Create(0, 50), Tuple.Create(10, 51), Tuple.Create(20, 50), Tuple.Create(20 + (int)gap, 80) })
                    {
                        builder.Update(new MonitoringData { ComputerId = computer, TimeStamp = t0.AddMinutes(sample.Item1), CpuUtilization = sample.Item2 });
                        model.SubmitChanges();
                    }
                }
                return RulesManagementAPI.GetTrends(computer, t0.AddMinutes(20 + (int)gap))[computer][ResourceType.CPU];
            }, gapMinutes);

            Assert.Equal(expected, value);
        }

        [Fact]
        public void ServiceSettingsAndMonitoredHostsAreWrittenToTheManagerConfig()
        {
            var result = (string[])install.Run(_ =>
            {
                RulesManagementAPI.SetServiceParameters(new Dictionary<string, string> { { "ScanAll", "True" }, { "AVLogDirectory", "/var/log/av" } });
                RulesManagementAPI.SetServiceHosts(new List<string> { "hv01", "hv02" });
                return new[] { RulesManagementAPI.GetServiceParameter("ScanAll"), RulesManagementAPI.GetServiceParameter("AVLogDirectory"),
                    RulesManagementAPI.GetServiceParameters().Count.ToString(), RulesManagementAPI.GetServiceParameter("Missing") };
            });

            Assert.Equal(new[] { "True", "/var/log/av", "3", null }, result);
            var config = new XmlDocument();
            config.Load(install.ConfigPath);
            Assert.Equal(new[] { "hv01", "hv02" },
                config.SelectNodes("/configuration/MonitoredHosts/host").Cast<XmlElement>().Select(h => h.GetAttribute("name")));
            Assert.NotNull(config.SelectSingleNode("/configuration/connectionStrings/add[@name='DBConnection']"));
        }

        [Fact]
        public void AntivirusCommandReturnsTheStateTheServiceReplies()
        {
            var result = (object[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid();
                PipeMessageData query = null;
                // The antivirus service's end: it answers on the reply pipe named after the query.
                using (var service = new PipeWatcher<PipeMessageData>("vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098", data =>
                {
                    query = (PipeMessageData)data;
                    PipeHelper<PipeMessageData>.SendMessage("vFW_AVResponse_" + query.Id,
                        new PipeMessageData(PipeMessageData.TypeOfData.ResponseData) { Id = query.Id, Information = "Running" });
                }))
                {
                    service.StartWatcher();
                    string state = RulesManagementAPI.PerformAVAction(vm, "Start", new[] { "exe;dll", "True", "False", "False" });
                    service.StopWatcher();
                    return new object[] { state, query.Information, query.DataType, query.VMId == vm };
                }
            });

            Assert.Equal(new object[] { "Running", "Start|exe;dll|True|False|False", PipeMessageData.TypeOfData.AVQuery, true }, result);
        }

        [Fact]
        public void ChangesNotifyTheManagerWithTheTypesItHandles()
        {
            var result = (object[])install.Run(_ =>
            {
                Guid vm = Guid.NewGuid();
                while (ManagerPipe.Messages.TryTake(out PipeMessageData stale)) { }
                AddRule(vm, "web", -1, true);
                object rule = ManagerPipe.Next(vm);
                RulesManagementAPI.SetState(vm, true, VMStates.MonitoringState);
                object state = ManagerPipe.Next(vm);
                RulesManagementAPI.SetVMSettings(vm, null, null, LogLevel.All);
                return new[] { rule, state, ManagerPipe.Next(vm) };
            });

            Assert.Equal(new object[] { PipeMessageData.TypeOfData.UpdateVMRules, PipeMessageData.TypeOfData.UpdateMachineRules,
                PipeMessageData.TypeOfData.VMSettingsChanged }, result);
        }

        [Fact]
        public void RestoredRuleMovesWithinItsStoredMachine()
        {
            var result = (string)install.Run(_ =>
            {
                Guid vm = Guid.NewGuid();
                AddRule(vm, "a", -1);
                Rule b = AddRule(vm, "b", -1);
                // As the machine's saved settings bring it back: the rule without its machine id.
                Rule saved = Rule.Deserialize(b.SerializeToString());
                using (var model = new RulesModel())
                    model.AddRule(vm, saved, 1, false);
                return Priorities(vm);
            });

            Assert.Equal("1:b 2:a", result);
        }
    }
}
