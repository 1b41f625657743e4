using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Xml;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.Watchers;
using LorreTro.RulesManagement;
using LorreTro.VirtualFirewall;
using LorreTro.VirtualFirewall.vFWWCFLibrary;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using Xunit;
using Port = LorreTro.VirtualFirewall.CommonDataTypes.Port;
using ProtocolName = LorreTro.CommonHelpers.CommonNames.ProtocolName;

namespace LorreTro.Tests
{
    /// <summary>
    /// The manager service installed in a temp folder (its exe, libraries, stand-ins and shipped
    /// configuration, with the database in the folder and one-second scheduler periods) and
    /// started as the service control manager would, in an AppDomain based there. A listener on
    /// the RPC endpoint mapper port stands in for the Windows host the monitoring checks first.
    /// </summary>
    public sealed class FirewallServiceInstall : IDisposable
    {
        const string Exe = "galtavex.VirtualFirewall.Manager.exe";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "p039-" + Guid.NewGuid().ToString("N"));
        public readonly EndpointAddress Address;
        readonly TcpListener rpc = new TcpListener(IPAddress.Any, 135);
        readonly AppDomain domain;

        public FirewallServiceInstall()
        {
            string bin = Path.GetDirectoryName(new Uri(typeof(FirewallServiceInstall).Assembly.CodeBase).LocalPath);
            Directory.CreateDirectory(Path.Combine(Dir, "wmi-hosts"));
            foreach (string file in new[] { Exe, "Configuration.xml", "LorreTro.Tests.dll" })
                File.Copy(Path.Combine(bin, file), Path.Combine(Dir, file));
            foreach (string file in Directory.GetFiles(Path.Combine(bin, "wmi-hosts"), "*.xml"))
                File.Copy(file, Path.Combine(Dir, "wmi-hosts", Path.GetFileName(file)));
            foreach (AssemblyName reference in typeof(ManagementService).Assembly.GetReferencedAssemblies())
                Copy(bin, reference);
            Copy(bin, typeof(FactAttribute).Assembly.GetName());

            var config = new XmlDocument();
            config.Load(Path.Combine(bin, Exe + ".config"));
            ((XmlElement)config.SelectSingleNode("//connectionStrings/add[@name='DBConnection']"))
                .SetAttribute("connectionString", "Data Source=" + Path.Combine(Dir, "vFW.db"));
            foreach (string key in new[] { "SchedulerCheckPeriod", "AVSchedulerCheckPeriod" })
            {
                XmlElement setting = config.CreateElement("add");
                setting.SetAttribute("key", key);
                setting.SetAttribute("value", "1000");
                config.SelectSingleNode("/configuration/appSettings").AppendChild(setting);
            }
            config.Save(Path.Combine(Dir, Exe + ".config"));
            Address = new EndpointAddress(((XmlElement)config.SelectSingleNode("//services/service/endpoint")).GetAttribute("address"));

            rpc.Start();
            domain = AppDomain.CreateDomain("p039", null,
                new AppDomainSetup { ApplicationBase = Dir, ConfigurationFile = Path.Combine(Dir, Exe + ".config") });
            Run(_ => { InstalledService.Call("OnStart", new object[] { new string[0] }); return null; });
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
        /// Runs body in the service's domain; body captures nothing, its argument and result cross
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
            Run(_ => { InstalledService.Call("OnStop", null); return null; });
            AppDomain.Unload(domain);
            rpc.Stop();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The service inside the install's domain, and what the tests read of its state.
    /// </summary>
    static class InstalledService
    {
        static readonly ManagementService Service = new ManagementService();

        public static void Call(string method, object[] args) =>
            typeof(ManagementService).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Service, args);

        static object Field(object o, string name) =>
            o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static).GetValue(o);

        static object HostsMonitor => Field(Service, "HostsMonitor");

        public static object HostMonitorField(string name) => Field(((IList)Field(HostsMonitor, "hostMonitors"))[0], name);

        /// <summary>The filtering engine of the local host, once its monitoring runs.</summary>
        public static Engine Engine => (Engine)HostMonitorField("FilteringEngine");

        public static IEnumerable<VMInformation> VMs =>
            ((IEnumerable)Field(HostsMonitor, "HostsVMs").GetType().GetMethod("GetAllVMList").Invoke(Field(HostsMonitor, "HostsVMs"), null))
                .Cast<VMInformation>();

        public static IEnumerable<string> MonitoredVMs => VMs.Select(vm => vm.Name).OrderBy(n => n);

        /// <summary>Waits up to a minute for the condition.</summary>
        public static bool Until(Func<bool> condition)
        {
            for (int i = 0; i < 300; i++, Thread.Sleep(200))
                if (condition())
                    return true;
            return false;
        }
    }

    /// <summary>
    /// A service of bin run by mono-service as the README starts it, in the foreground so that it
    /// is this process's child, and stopped as the README stops it (SIGTERM to its pid).
    /// </summary>
    public sealed class ServiceProcess : IDisposable
    {
        public static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(ServiceProcess).Assembly.CodeBase).LocalPath);
        readonly string lockFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".lock");
        readonly Process process;

        public ServiceProcess(string exe, string dir, string args = "")
        {
            process = Process.Start(new ProcessStartInfo("mono-service", $"--no-daemon -l:{lockFile} -d:{dir} {Path.Combine(Bin, exe)} {args}") { UseShellExecute = false });
            // mono-service catches SIGTERM (bit 14 of the mask) once OnStart has returned.
            Assert.True(InstalledService.Until(() => process.HasExited || (Convert.ToUInt64(File.ReadAllLines($"/proc/{process.Id}/status")
                .First(l => l.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & (1UL << 14)) != 0) && !process.HasExited);
        }

        /// <summary>True once the service has stopped (its lock file is gone) and its process ended.</summary>
        public bool Stop()
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            return process.WaitForExit(30000) && !File.Exists(lockFile);
        }

        public void Dispose()
        {
            if (!process.HasExited)
                process.Kill();
            process.Dispose();
        }
    }

    public class FirewallServiceProcessTests
    {
        [Theory]
        [InlineData("galtavex.VirtualFirewall.AVService.exe")]
        [InlineData("galtavex.VirtualFirewall.Manager.exe")]
        public void StoppedServiceEndsItsProcess(string exe)
        {
            // The management service keeps its database in its working folder.
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "p19-" + Guid.NewGuid().ToString("N"))).FullName;
            using (var service = new ServiceProcess(exe, dir))
                Assert.True(service.Stop());
            Directory.Delete(dir, true);
        }
    }

    /// <summary>One install of the service for every class that talks to it: a second one in the
    /// same process can't take the first one's WCF port.</summary>
    [CollectionDefinition("Firewall service")]
    public class FirewallServiceCollection : ICollectionFixture<FirewallServiceInstall>
    {
    }

    [Collection("Firewall service")]
    public class FirewallServiceTests : IDisposable
    {
        // Machines of the WMI stand-in's host, which is this machine.
        static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D"), Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C"),
            Test01 = new Guid("9C0E5D4A-6B7F-4A8C-9DAE-3F4A5B6C7D8E");
        readonly FirewallServiceInstall install;

        public FirewallServiceTests(FirewallServiceInstall install)
        {
            this.install = install;
        }

        // The service takes a bounded number of sessions, so each test closes the ones it opened.
        readonly List<ICommunicationObject> clients = new List<ICommunicationObject>();

        // Mono's net.tcp listener now and then drops a new connection without answering it: the
        // open then fails, or waits until the dropped socket is collected. Such a channel is
        // given up after a while and the open made again on a new one.
        // Mono's channel factory opens in CreateChannel and leaves a transaction scope of its own as
        // the thread's ambient transaction, which later SQLite work on the thread would enlist in
        // (or, once the channel's close completes the scope, fail on): the thread gets back the one
        // it had.
        ISecurityManagerService Client()
        {
            for (int attempt = 1; ; attempt++)
            {
                Transaction found = Transaction.Current;
                ISecurityManagerService client = ChannelFactory<ISecurityManagerService>.CreateChannel(new NetTcpBinding(SecurityMode.None), install.Address);
                Transaction.Current = found;
                clients.Add((ICommunicationObject)client);
                Task open = Task.Run(() => ((ICommunicationObject)client).Open());
                try
                {
                    if (open.Wait(TimeSpan.FromSeconds(20)) || attempt == 3)
                        return client;
                }
                catch (AggregateException) when (attempt < 3)
                {
                }
                ((ICommunicationObject)client).Abort();
            }
        }

        public void Dispose() => clients.ForEach(c => c.Abort());

        static Rule AddRule(ISecurityManagerService client, Guid vm, TrafficDirection direction) =>
            client.AddRule(RuleTypeName.IP, vm, Guid.Empty, "web", "", direction, RuleAction.Block, ProtocolName.TCP,
                new List<Port> { new Port(80, 80) }, null, null, null, null, -1, true);

        [Fact]
        public void ServiceReadsAndWritesItsSettingsOverTcp()
        {
            ISecurityManagerService client = Client();
            string before = client.GetConfigParameter("DefaultMonitoringState");
            client.SetConfigParameter("DefaultMonitoringState", "False", false);

            Assert.Equal("True", before);
            Assert.Equal("False", client.GetConfigParameter("DefaultMonitoringState"));
            Assert.Null(client.GetConfigParameter("NoSuchSetting"));
            client.SetConfigParameter("DefaultMonitoringState", "True", false);
        }

        [Fact]
        public void MonitoringFollowsTheHostsMachines()
        {
            var result = (object[])install.Run(_ =>
            {
                // The host's watchers run once its monitoring has started.
                InstalledService.Until(() => InstalledService.HostMonitorField("EventLogUpdaterThread") != null);
                string listed = string.Join(" ", InstalledService.MonitoredVMs);
                var scope = WmiHelper.GetScope("localhost", WmiConnectionType.VirtualizationV2);
                using (var vsms = new VirtualSystemManagementService(scope))
                using (var defined = vsms.DefineVirtualSystemAsync(new VirtualSystemSettings("app01", @"D:\Hyper-V", VirtualSystemSubType.Generation2)).Result)
                {
                    Guid id = new ComputerSystem(defined).VmId;
                    // A new machine gets the default monitoring state, as it has no saved settings; a
                    // deleted one leaves no state behind.
                    Func<bool> stored = () => RulesManagementAPI.GetCheckState(Constant.AllMachinesId, VMStates.MonitoringState).ContainsKey(id);
                    bool added = InstalledService.Until(() => InstalledService.MonitoredVMs.Contains("app01") && stored());
                    vsms.DestroyVirtualSystemAsync(defined.Path.Path).Wait();
                    bool removed = InstalledService.Until(() => !InstalledService.MonitoredVMs.Contains("app01") && !stored());
                    return new object[] { listed, added, removed };
                }
            });

            Assert.Equal(new object[] { "db01 test01 web01", true, true }, result);
        }

        [Fact]
        public void RulesReachTheFiltersOfMonitoredMachines()
        {
            install.Run(_ => InstalledService.Until(() => InstalledService.HostMonitorField("EventLogUpdaterThread") != null));
            ISecurityManagerService client = Client();
            Func<Guid, int, bool> reaches = (vm, count) => (bool)install.Run(arg =>
            {
                var a = (object[])arg;
                return InstalledService.Until(() => InstalledService.Engine.GetFiltersIDs((Guid)a[0]).Count == (int)a[1]);
            }, new object[] { vm, count });

            // A rule for both directions gives a filter on each side of the virtual switch; one
            // for an unmonitored machine waits until it is monitored.
            AddRule(client, Web01, TrafficDirection.Inbound);
            client.SetVMMonitoring(new List<Guid> { Db01 }, true);
            Rule rule = AddRule(client, Db01, TrafficDirection.Any);
            bool db01Filtered = reaches(Db01, 2);
            bool web01Unfiltered = reaches(Web01, 0);
            client.SetVMMonitoring(new List<Guid> { Web01 }, true);
            bool web01Filtered = reaches(Web01, 1);
            client.RemoveRule(rule.Id, true);
            bool db01Cleared = reaches(Db01, 0);

            Assert.Equal(new[] { true, true, true, true }, new[] { db01Filtered, web01Unfiltered, web01Filtered, db01Cleared });
        }

        /// <summary>
        /// A rule change has the service back up the machine's rules on the machine itself (the
        /// firewall extension's feature on its switch port); a rule the service no longer has
        /// comes back from there, as for a machine that arrives on the host.
        /// </summary>
        [Fact]
        public void RulesAreBackedUpOnTheMachineAndRestoredFromIt()
        {
            install.Run(_ => InstalledService.Until(() => InstalledService.HostMonitorField("EventLogUpdaterThread") != null));
            Guid rule = AddRule(Client(), Test01, TrafficDirection.Outbound).Id;

            var result = (object[])install.Run(arg =>
            {
                var ids = (Guid[])arg;
                VMInformation vm = InstalledService.VMs.Single(m => m.Id == ids[0]);
                Func<string> saved = vm.GetSavedVMSettings;
                bool backedUp = InstalledService.Until(() => saved().Length > 0 && EncodedObjectBase<VMSettingsBackup>.Deserialize(saved()).RulesList.Any(r => r.Id == ids[1]));
                RulesManagementAPI.RemoveRule(ids[1], false);
                bool loaded = RulesManagementAPI.LoadSavedVMSettings(vm);
                return new object[] { backedUp, loaded, RulesManagementAPI.GetRules(ids[0], Guid.Empty).Any(r => r.Id == ids[1]) };
            }, new[] { Test01, rule });

            Assert.Equal(new object[] { true, true, true }, result);
        }

        [Fact]
        public void ScheduledScanRunsToCompletionAndItsLogIsKept()
        {
            var commands = new List<string>();
            // The antivirus service's end of the pipes: a scan runs when started and has completed
            // when next asked.
            using (var antivirus = new PipeWatcher<PipeMessageData>("vFW_AVQuery_570B93A8-2023-4412-8340-6927A5560098", data =>
            {
                var query = (PipeMessageData)data;
                string command = query.Information.Split('|')[0];
                lock (commands)
                    if (query.VMId == Db01)
                        commands.Add(command);
                PipeHelper<PipeMessageData>.SendMessage("vFW_AVResponse_" + query.Id,
                    new PipeMessageData(PipeMessageData.TypeOfData.ResponseData) { Id = query.Id, Information = command == "Start" ? "Running" : "Completed" });
            }))
            {
                antivirus.StartWatcher();
                ISecurityManagerService client = Client();
                client.SetAVCheckState(Db01, true);
                // As the console's schedule form sets it: a start time, no next run time.
                client.SetSchedule(new Schedule("hourly", "")
                {
                    Definition = new ScheduleDefinition { Item = new MinuteRecurrence { MinutesInterval = 60 } },
                    StartDateTime = DateTime.Now.AddSeconds(2)
                });
                bool completed = (bool)install.Run(id => InstalledService.Until(() =>
                    RulesManagementAPI.GetVMSchedules((Guid)id).Any(a => a.State == VMSchedulingState.Completed)), Db01);
                // The scanner sends its log to the manager on the pipe named by the bare prefix.
                PipeHelper<PipeMessageData>.SendMessage(PipeNames.AVResponsePipeNameTemplate,
                    new PipeMessageData(PipeMessageData.TypeOfData.AVResponse) { VMId = Db01, LogRecordData = "Anti-Malware Scan completed." });
                bool logged = (bool)install.Run(id => InstalledService.Until(() => RulesManagementAPI.GetAVLogRecord((Guid)id).Any()), Db01);
                antivirus.StopWatcher();

                Assert.True(completed);
                Assert.Equal(new[] { "Start", "Query" }, commands.Take(2));
                Assert.True(logged);
                Assert.Equal("Anti-Malware Scan completed.", client.GetAVLog(Db01).Single().RecordBody);
            }
        }
    }
}
