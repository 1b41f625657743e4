using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Tools;
using LorreTro.Monitor.Plugin;
using LorreTro.UI;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// LorreTro.Monitor.Plugin's Monitor tab as the Manager loads it (Init with its tree and
    /// engine, then the tree's selection), on a form of its own on a UI thread, over the engine on
    /// the stand-in host with a SQLite monitor database.
    /// </summary>
    [Collection("WMI host")]
    public class MonitorPluginTests
    {
        private sealed class TreeView : IManagerObjectView
        {
            public object Selected;
            public object SelectedObject => Selected;
            public TreeNode SelectedNode => null;
            public HostSelectionMode SelectionType => HostSelectionMode.STANDARD_HOST_LIST_VIEW;
            public bool InvokeRequired => false;
            public bool InvokePossible => true;
            public object Invoke(Delegate d) => d.DynamicInvoke();
            public T GetSelected<T>() where T : class => Selected as T;
            public void UpdateSelectedHosts() { }
            public Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null) => Task.FromResult<object>(null);
            public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => DialogResult.OK;
            public void ControlSaveLayout(Control control, string prefixName) { }
            public void ControlRestoreLayout(Control control, string prefixName) { }
            public Host[] SelectedHosts => new[] { Selected as Host };
            public VMInfo SelectedVm => Selected as VMInfo;
            public Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync() => Task.FromResult<IReadOnlyList<VMInfo>>(new List<VMInfo>());
            public void UpdateVmList(VmListChangedEventArgs e) { }
            public VMInfo UpdateVm(VMInfo vmInfo) => vmInfo;
        }

        private static T Control<T>(MonitorPlugin plugin, string name)
        {
            return (T)typeof(MonitorPlugin).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(plugin);
        }

        /// <summary>
        /// The UI thread's context: what is posted to it runs when the thread pumps (PumpUntil).
        /// Mono's Windows Forms context marshals to the first thread that made it, for the whole
        /// process, so each test's UI thread has this one.
        /// </summary>
        private sealed class UiContext : SynchronizationContext
        {
            private readonly ConcurrentQueue<Tuple<SendOrPostCallback, object>> _posted = new ConcurrentQueue<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback d, object state) => _posted.Enqueue(Tuple.Create(d, state));

            public void RunPosted()
            {
                while (_posted.TryDequeue(out var item))
                    item.Item1(item.Item2);
            }
        }

        /// <summary>
        /// Runs the body on a UI thread of its own (STA), as the Manager's.
        /// </summary>
        private static void OnUiThread(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                WindowsFormsSynchronizationContext.AutoInstall = false;
                SynchronizationContext.SetSynchronizationContext(new UiContext());
                try
                {
                    body();
                }
                catch (Exception ex)
                {
                    error = ex;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static void PumpUntil(Func<bool> condition)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < deadline)
            {
                ((UiContext)SynchronizationContext.Current).RunPosted();
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        /// <summary>
        /// The Monitor tab with the stand-in host selected, once the engine (its host up, the
        /// monitor database made as the Manager makes it) has been given the samples.
        /// </summary>
        private static void ShowHost(Action<ManagerOnStandIn> feed, Action<MonitorPlugin> check)
        {
            using (var engine = new ManagerOnStandIn())
            {
                var path = Path.Combine(ProductInfo.ProgramDataPath, "galtavex.Manager.exe.config");
                File.WriteAllText(path, "<configuration><dbConfiguration><connection provider=\"System.Data.SQLite\" /></dbConfiguration></configuration>");
                ProductInfo.ManagerConfigurationPath = path;
                try
                {
                    LorreTro.HyperVManager.DatabaseOperator.CreateDatabaseTables(LorreTro.HyperVManager.HyperVManager.MonitorDatabase, false);
                    engine.Host.GetScopeAsync().GetAwaiter().GetResult();
                    engine.Host.State = NodeState.Up;
                    feed(engine);
                    OnUiThread(() =>
                    {
                        using (var form = new Form())
                        {
                            var plugin = new MonitorPlugin { Dock = DockStyle.Fill };
                            form.Controls.Add(plugin);
                            form.Show();
                            plugin.Init(new TreeView { Selected = engine.Host }, engine.Manager, null);
                            plugin.BeforeObjectChanged(true);
                            check(plugin);
                            plugin.OnUnload();
                        }
                    });
                }
                finally
                {
                    ProductInfo.ManagerConfigurationPath = null;
                }
            }
        }

        private static List<MonitorData> Samples(Guid host, DateTime from, TimeSpan step, params float[] cpu)
        {
            return cpu.Select((p, i) => new MonitorData(host, new[] { p, 40f, 1000f, 2000f, 50f }, new VmMonitorData[0], new List<DiskInfo>())
            {
                Timestamp = from + TimeSpan.FromTicks(step.Ticks * i)
            }).ToList();
        }

        [Fact]
        public void MonitorTabShowsTheHostsSamplesFedThroughTheEngineAndItsAlarm()
        {
            ShowHost(engine =>
            {
                ApplicationData.Current.RoamingSettings.Values[SettingNames.MonitorNotificationHostCritCpu] = 90;
                engine.Manager.ProcessMonitorData(Samples(engine.Host.Uuid, DateTime.Now.AddSeconds(-3), TimeSpan.FromSeconds(1), 91, 92, 93));
            }, plugin =>
            {
                var cpu = Control<ChartControl>(plugin, "chartControlCpu");
                var alerts = Control<ListView>(plugin, "listViewAlerts");
                // The samples' alarm, and the trend's (its line ends over the critical load).
                PumpUntil(() => cpu.Series[0].Points.Count == 3 && alerts.Items.Count == 2);
                Assert.Equal(new[] { 91.0, 92, 93 }, cpu.Series[0].Points.Select(p => p.Values[0]));
                Assert.Equal(93, cpu.Series[1].Points[1].Values[0], 3);
                var shown = alerts.Items.Cast<ListViewItem>().Select(p => (AlarmContainer)p.Tag).ToList();
                var alarm = shown.Single(p => p.CounterType == CounterType.CPU);
                Assert.Equal(EventLevels.Critical, alarm.Level);
                Assert.Equal(CounterType.CPU, shown.Single(p => p.Notification.CustomAlarm != null).Notification.CustomAlarm.CounterType);
            });
        }

        [Fact]
        public void HistoryPageDrawsTheHostsHistoryFromTheMonitorDatabase()
        {
            var from = DateTime.Now.AddHours(-3);
            ShowHost(engine =>
            {
                engine.Manager.ProcessMonitorData(Samples(engine.Host.Uuid, from, TimeSpan.FromMinutes(10), 20, 30, 40));
                engine.Manager.FinalizeHistory();
            }, plugin =>
            {
                var tabs = Control<TabControl>(plugin, "tabControl1");
                var chart = Control<ChartControl>(plugin, "chartControl1");
                PumpUntil(() => tabs.TabPages.Count == 5 && Control<ComboBox>(plugin, "comboBox1").SelectedIndex == 0);
                tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => (string)p.Tag == "CPU:All");
                // Each period of the last day, at its start and middle, on its own line.
                PumpUntil(() => chart.Series[0].Points.Count == 4);
                Assert.Equal(new[] { 20.0, 20, 30, 30 }, chart.Series[0].Points.Select(p => Math.Round(p.Values[0], 3)));
            });
        }
    }
}
