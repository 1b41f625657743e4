using System;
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
    /// 015's Monitor tab as the Manager loads it (Init with its tree and engine, then the tree's
    /// selection), on a form of its own on a UI thread, over the engine on the stand-in host with a
    /// SQLite monitor database.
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
        /// Runs the body on a UI thread of its own (STA, Windows Forms context), as the Manager's.
        /// </summary>
        private static void OnUiThread(Action body)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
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
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(condition());
        }

        [Fact]
        public void MonitorTabShowsTheHostsSamplesFedThroughTheEngineAndItsAlarm()
        {
            using (var engine = new ManagerOnStandIn())
            {
                var path = Path.Combine(ProductInfo.ProgramDataPath, "galtavex.Manager.exe.config");
                File.WriteAllText(path, "<configuration><dbConfiguration><connection provider=\"System.Data.SQLite\" /></dbConfiguration></configuration>");
                ProductInfo.ManagerConfigurationPath = path;
                try
                {
                    engine.Host.GetScopeAsync().GetAwaiter().GetResult();
                    engine.Host.State = NodeState.Up;
                    ApplicationData.Current.RoamingSettings.Values[SettingNames.MonitorNotificationHostCritCpu] = 90;
                    var now = DateTime.Now;
                    engine.Manager.ProcessMonitorData(Enumerable.Range(0, 3).Select(i => new MonitorData(engine.Host.Uuid,
                        new[] { 91f + i, 40f, 1000f, 2000f, 50f }, new VmMonitorData[0], new List<DiskInfo>()) { Timestamp = now.AddSeconds(i - 3) }).ToList());

                    OnUiThread(() =>
                    {
                        using (var form = new Form())
                        {
                            var view = new TreeView { Selected = engine.Host };
                            var plugin = new MonitorPlugin { Dock = DockStyle.Fill };
                            form.Controls.Add(plugin);
                            form.Show();
                            plugin.Init(view, engine.Manager, null);
                            plugin.BeforeObjectChanged(true);

                            var cpu = Control<ChartControl>(plugin, "chartControlCpu");
                            var alerts = Control<ListView>(plugin, "listViewAlerts");
                            PumpUntil(() => cpu.Series[0].Points.Count == 3 && alerts.Items.Count > 0);
                            Assert.Equal(new[] { 91.0, 92, 93 }, cpu.Series[0].Points.Select(p => p.Values[0]));
                            Assert.Equal(2, cpu.Series[1].Points.Count);
                            var alarm = alerts.Items.Cast<ListViewItem>().Select(p => (AlarmContainer)p.Tag)
                                .Single(p => p.CounterType == CounterType.CPU);
                            Assert.Equal(EventLevels.Critical, alarm.Level);
                            Assert.Equal(engine.Host.Uuid, alarm.Notification.HostUuid);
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
    }
}
