using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The tree as a plug-in sees it: the object the test selects, and the plug-in actions asked
    /// of the Manager, kept.
    /// </summary>
    internal sealed class TestObjectView : IManagerObjectView
    {
        public readonly List<Tuple<string, string, object>> Actions = new List<Tuple<string, string, object>>();

        public object SelectedObject { get; set; }
        public T GetSelected<T>() where T : class => SelectedObject as T;

        public Task<object> ProcessActionAsync(string pluginName, string actionName, object context = null)
        {
            lock (Actions)
                Actions.Add(Tuple.Create(pluginName, actionName, context));
            return Task.FromResult<object>(null);
        }

        public TreeNode SelectedNode => throw new NotImplementedException();
        public HostSelectionMode SelectionType => throw new NotImplementedException();
        public bool InvokeRequired => false;
        public bool InvokePossible => true;
        public object Invoke(Delegate d) => d.DynamicInvoke();
        public void UpdateSelectedHosts() => throw new NotImplementedException();
        public DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton) => throw new NotImplementedException();
        public void ControlSaveLayout(Control control, string prefixName) => throw new NotImplementedException();
        public void ControlRestoreLayout(Control control, string prefixName) => throw new NotImplementedException();
        public Host[] SelectedHosts => throw new NotImplementedException();
        public VMInfo SelectedVm => throw new NotImplementedException();
        public Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync() => throw new NotImplementedException();
        public void UpdateVmList(VmListChangedEventArgs e) => throw new NotImplementedException();
        public VMInfo UpdateVm(VMInfo vmInfo) => throw new NotImplementedException();
    }

    /// <summary>
    /// A plug-in tab as the Manager has it: the type ProductInfo names, loaded from its assembly
    /// file beside the program and made on a UI thread of its own (with its message loop), on a
    /// shown form; Init and the selection calls come from the pool, as MainForm makes them.
    /// </summary>
    internal sealed class PluginTab : IDisposable
    {
        private readonly Thread _thread;
        private readonly bool _autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
        private Form _form;

        public PluginTab(string assemblyFile, IManagerObjectView view, IHyperVManager manager)
        {
            var shown = new ManualResetEventSlim();
            Exception error = null;
            _thread = new Thread(() =>
            {
                try
                {
                    // Mono's WindowsFormsSynchronizationContext posts to the first thread of the
                    // process that made a control, which in a test run is not this one; the
                    // thread gets a context that posts to its own form instead, kept while the
                    // tab lives (Mono installs its own with every control made otherwise).
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    _form = new Form { Width = 1000, Height = 700 };
                    SynchronizationContext.SetSynchronizationContext(new FormContext(_form));

                    var info = ProductInfo.GetPluginsInfo().Single(p => p.Item1 == assemblyFile);
                    var folder = Path.GetDirectoryName(new Uri(typeof(EmptyPlugin).Assembly.CodeBase).LocalPath);
                    Plugin = (IPlugin)Activator.CreateInstance(Assembly.LoadFrom(Path.Combine(folder, info.Item1)).GetType(info.Item2, true));
                    ((Control)Plugin).Dock = DockStyle.Fill;
                    _form.Controls.Add((Control)Plugin);
                    _form.Shown += (sender, e) => shown.Set();
                    Application.Run(_form);
                }
                catch (Exception ex)
                {
                    error = ex;
                    shown.Set();
                }
            });
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.IsBackground = true;
            _thread.Start();
            Assert.True(shown.Wait(TimeSpan.FromMinutes(1)));
            if (error != null)
                throw error;

            Task.Run(() => Plugin.Init(view, manager, null)).Wait();
        }

        private sealed class FormContext : SynchronizationContext
        {
            private readonly Form _form;

            public FormContext(Form form)
            {
                _form = form;
                _form.CreateControl();
            }

            public override void Post(SendOrPostCallback d, object state) => _form.BeginInvoke(d, state);
            public override void Send(SendOrPostCallback d, object state) => _form.Invoke(d, state);
            public override SynchronizationContext CreateCopy() => this;
        }

        public IPlugin Plugin { get; private set; }

        public void Select(TestObjectView view, object selected)
        {
            view.SelectedObject = selected;
            Task.Run(() => Plugin.OnObjectChanged(true)).Wait();
        }

        public T OnUi<T>(Func<T> read) => (T)_form.Invoke(read);

        /// <summary>
        /// A control of the plug-in (a designer field).
        /// </summary>
        public T Get<T>(string field) => (T)Plugin.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Plugin);

        /// <summary>
        /// The rows of a list of the plug-in, each as its columns' texts joined by "|".
        /// </summary>
        public string[] Rows(string listView) => OnUi(() => Get<ListView>(listView).Items.Cast<ListViewItem>()
            .Select(item => string.Join("|", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(s => s.Text))).ToArray());

        /// <summary>
        /// Waits until the condition, read on the UI thread, holds (at most two minutes).
        /// </summary>
        public void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now + TimeSpan.FromMinutes(2);
            while (!OnUi(condition))
            {
                Assert.True(DateTime.Now < until, "The plug-in did not show it in time.");
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            Plugin.OnUnload();
            _form.Invoke(new Action(_form.Close));
            _thread.Join(TimeSpan.FromMinutes(1));
            WindowsFormsSynchronizationContext.AutoInstall = _autoInstall;
        }
    }

    /// <summary>
    /// The Summary tab (LorreTro.Summary.Plugin) on the engine over the stand-in host HVHOST01 (web01
    /// running, db01 off, test01 saved).
    /// </summary>
    [Collection("WMI host")]
    public class SummaryPluginTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        /// <summary>
        /// The Manager's watcher of the host (VmUpdateManager): it reports the host up and keeps
        /// the listed VMs' states; it is running once it has read the VM list again.
        /// </summary>
        private static async Task<VmUpdateManager> StartWatcher(ManagerOnStandIn setup)
        {
            var listed = new ManualResetEventSlim();
            setup.Manager.VmListChanged += (sender, e) => listed.Set();
            var updates = new VmUpdateManager(setup.Manager, setup.Info);
            await updates.StartWatcher(setup.Host);
            Assert.True(listed.Wait(TimeSpan.FromMinutes(1)));
            return updates;
        }

        private static async Task<VMInfo> ListedVm(ManagerOnStandIn setup, Guid vmId)
        {
            return (await setup.Manager.ListAllVmInfoAsync(setup.Host)).VmInfoList.Single(v => v.VmId == vmId);
        }

        [Fact]
        public async Task VmPageShowsTheVmsSummaryAndItsCommands()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var view = new TestObjectView();
                var web01 = await ListedVm(setup, Web01);
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    Assert.Equal(CommonNames.SummaryPluginName, tab.Plugin.GetName());

                    tab.Select(view, web01);
                    tab.WaitFor(() => tab.Get<ListView>("listViewVmGeneralInfo").Items.Count > 1);

                    var general = tab.Rows("listViewVmGeneralInfo");
                    Assert.Contains("VM ID|" + Web01.ToString("B"), general);
                    Assert.Contains("Host|hvhost01 (hvhost01.lab.local)", general);
                    Assert.Contains("State|Running", general);
                    Assert.Contains("Generation|2", general);
                    Assert.Equal(3, tab.OnUi(() => tab.Get<WizardPages>("wizardPagesSummary").SelectedIndex));

                    // A command button asks the Hyper-V Manager tab to run its action on the VM.
                    var commands = tab.OnUi(() => tab.Get<Panel>("panelVmCommands").Controls.OfType<Button>().Skip(1).ToArray());
                    Assert.Contains(commands, b => (VmAction)b.Tag == VmAction.TurnOff);
                    Assert.DoesNotContain(commands, b => (VmAction)b.Tag == VmAction.Start);
                    tab.OnUi(() => { commands.First(b => (VmAction)b.Tag == VmAction.TurnOff).PerformClick(); return true; });
                    tab.WaitFor(() => view.Actions.Count > 0);
                    var action = view.Actions.Single();
                    Assert.Equal(CommonNames.HyperVPluginName, action.Item1);
                    Assert.Equal(PluginActionName.ExecVmAction, action.Item2);
                    Assert.Equal(Tuple.Create(VmAction.TurnOff, web01), action.Item3);
                }
            }
        }

        [Fact]
        public async Task VmPageSumsTheVmsFilesPerVolume()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var disk = Path.Combine(setup.HostsFolder, "localhost.files", "D", "Hyper-V", "Virtual Hard Disks", "web01.vhdx");
                Directory.CreateDirectory(Path.GetDirectoryName(disk));
                File.WriteAllBytes(disk, new byte[3 * 1024 * 1024]);

                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, await ListedVm(setup, Web01));
                    tab.WaitFor(() => tab.Get<ListView>("listViewVmDataStorageInfo").Items.Count > 0
                                      && tab.Get<ListView>("listViewVmDataStorageInfo").Items[0].Text != "Loading");

                    Assert.Equal(new[] { "D:|3 MB" }, tab.Rows("listViewVmDataStorageInfo"));
                }
            }
        }

        [Fact]
        public async Task VmPageFollowsTheVmsStateWhenTheManagerIsIdle()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, await ListedVm(setup, Db01));
                    tab.WaitFor(() => tab.Get<ListView>("listViewVmGeneralInfo").Items.Count > 1);
                    Assert.Contains("State|Off", tab.Rows("listViewVmGeneralInfo"));

                    var updates = await StartWatcher(setup);
                    try
                    {
                        Assert.True(await setup.Manager.StartVmAsync(setup.Host, Db01));

                        // MainForm calls OnIdle on the UI thread whenever it is idle.
                        tab.WaitFor(() =>
                        {
                            tab.Plugin.OnIdle();
                            return tab.Get<ListView>("listViewVmGeneralInfo").Items.Cast<ListViewItem>()
                                .Any(item => item.Text == "State" && item.SubItems[1].Text == "Running");
                        });
                        Assert.Contains(tab.OnUi(() => tab.Get<Panel>("panelVmCommands").Controls.OfType<Button>().ToArray()),
                            b => b.Tag is VmAction && (VmAction)b.Tag == VmAction.TurnOff);
                    }
                    finally
                    {
                        updates.Dispose();
                    }
                }
            }
        }

        [Fact]
        public void ClusterPageShowsTheClustersInformationDisksAndNodes()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var cluster = new Cluster { Id = Guid.NewGuid(), Address = "HVCLU01", DatacenterId = setup.Host.DatacenterId.Value };
                setup.Info.AddCluster(cluster);
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, cluster);
                    tab.WaitFor(() => tab.Get<ListView>("listViewClusterGeneralInfo").Items.Count > 0 && tab.Get<ListView>("listClusterDiskVolumes").Items.Count > 0);

                    Assert.Equal(new[]
                    {
                        "Cluster name|HVCLU01", "Roles and nodes|1 clustered roles, 2 nodes", "Current host server|HVNODE01",
                        "Networks|Cluster Network 1, Cluster Network 2", "Subnets|2 IPv4, 1 IPv6"
                    }, tab.Rows("listViewClusterGeneralInfo"));
                    // The shared volume with its cluster disk; the first disk is selected, which
                    // lists its volumes.
                    Assert.Equal(new[] { @"C:\ClusterStorage\Volume1|Online|HVNODE01|768 GB free of 1024 GB|Cluster Disk 1" }, tab.Rows("listClusterDisks"));
                    Assert.Equal(new[] { @"CSV1|C:\ClusterStorage\Volume1 (C:\ClusterStorage\Volume1)|CSVFS 768 GB free of 1024 GB" }, tab.Rows("listClusterDiskVolumes"));
                    Assert.Equal(1, tab.OnUi(() => tab.Get<WizardPages>("wizardPagesSummary").SelectedIndex));
                    Assert.Equal(new[] { 0.0, 2.0, 0.0 }, tab.OnUi(() => tab.Get<ChartControl>("chartControlClusterNodesHealth").Series[0].Points.Select(p => p.Values[0]).ToArray()));
                }
            }
        }

        [Fact]
        public async Task HostPageShowsTheHostsDetails()
        {
            using (var setup = new ManagerOnStandIn())
            {
                var view = new TestObjectView();
                var updates = await StartWatcher(setup);
                try
                {
                    using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                    {
                        tab.Select(view, setup.Host);
                        tab.WaitFor(() => tab.Get<ListView>("listViewHostDetailed").Items.Count > 0);

                        var general = tab.Rows("listViewHostGeneralInfo");
                        Assert.Contains("Host FQDN|hvhost01.lab.local", general);
                        Assert.Contains("Operating system|Microsoft Windows Server 2016 Datacenter (10.0.14393)", general);
                        Assert.Contains("CPU|2 (32 logical processors)", general);
                        Assert.Contains("Total RAM|131072 MB", general);
                        Assert.Equal(new[] { "C:|175 GB free of 279 GB", "D:|2.5 TB free of 4 TB" }, tab.Rows("listViewHostDisks"));
                        Assert.Contains("Model|PowerEdge R730", tab.Rows("listViewHostDetailed"));
                        Assert.Equal("192.0.2.10", tab.OnUi(() => tab.Get<Label>("labelIPAddresses").Text));
                        Assert.Equal(2, tab.OnUi(() => tab.Get<WizardPages>("wizardPagesSummary").SelectedIndex));

                        // The remote desktop button asks the Hyper-V Manager tab to connect to the host.
                        tab.OnUi(() => { tab.Get<Button>("buttonRdpConnect").PerformClick(); return true; });
                        Assert.Equal(Tuple.Create<string, string, object>(CommonNames.HyperVPluginName, PluginActionName.RdpConnect, setup.Host), view.Actions.Single());
                    }
                }
                finally
                {
                    updates.Dispose();
                }
            }
        }

        private static void RaiseAlarm(ManagerOnStandIn setup, Guid vmId)
        {
            setup.Manager.NotifyMonitoring(new[]
            {
                new MonitorNotification(DateTime.Now)
                {
                    HostUuid = setup.Host.Uuid,
                    CustomAlarm = new CustomAlarmInfo(EventLevels.Error, vmId, "Test", "Disk failing", "Disk 1 of the host is failing")
                }
            });
        }

        private static double[] Health(PluginTab tab, string chart) =>
            tab.OnUi(() => tab.Get<ChartControl>(chart).Series[0].Points.Select(p => p.Values[0]).ToArray());

        [Fact]
        public async Task DatacenterPageCountsTheAlarmsOfItsHosts()
        {
            using (var setup = new ManagerOnStandIn())
            {
                await ListedVm(setup, Web01);
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, setup.Info.ListDatacenter().Single());
                    tab.WaitFor(() => tab.Get<ChartControl>("chartControlDcVmsHealth").Series[0].Points.Count == 3);
                    // Error, healthy, warning: one healthy host, three healthy VMs.
                    Assert.Equal(new[] { 0.0, 1.0, 0.0 }, Health(tab, "chartControlDcHostsHealth"));
                    Assert.Equal(new[] { 0.0, 3.0, 0.0 }, Health(tab, "chartControlDcVmsHealth"));
                    Assert.Equal(0, tab.OnUi(() => tab.Get<WizardPages>("wizardPagesSummary").SelectedIndex));

                    RaiseAlarm(setup, Guid.Empty);

                    tab.WaitFor(() => tab.Get<ListView>("listViewDcAlarms").Items.Count == 1
                                      && tab.Get<ChartControl>("chartControlDcHostsHealth").Series[0].Points.Count == 3);
                    Assert.EndsWith("|Error|hvhost01 (hvhost01.lab.local)|Test|Disk failing (Disk 1 of the host is failing)|0", tab.Rows("listViewDcAlarms").Single());
                    Assert.Equal(new[] { 1.0, 0.0, 0.0 }, Health(tab, "chartControlDcHostsHealth"));
                }
            }
        }

        [Theory]
        [InlineData("pictureBoxDcError", true)]
        [InlineData("pictureBoxDcHostAlerts", true)]
        [InlineData("pictureBoxDcWarning", false)]
        [InlineData("pictureBoxDcVmAlerts", false)]
        public async Task FilterButtonHidesItsKindOfAlarm(string button, bool hidesHostError)
        {
            using (var setup = new ManagerOnStandIn())
            {
                await ListedVm(setup, Web01);
                var view = new TestObjectView();
                using (var tab = new PluginTab("LorreTro.Summary.Plugin.dll", view, setup.Manager))
                {
                    tab.Select(view, setup.Info.ListDatacenter().Single());
                    RaiseAlarm(setup, Guid.Empty);
                    tab.WaitFor(() => tab.Get<ListView>("listViewDcAlarms").Items.Count == 1);

                    tab.OnUi(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab.Get<PictureBox>(button), new object[] { EventArgs.Empty }));
                    Assert.Equal(hidesHostError ? 0 : 1, tab.Rows("listViewDcAlarms").Length);

                    tab.OnUi(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tab.Get<PictureBox>(button), new object[] { EventArgs.Empty }));
                    Assert.Single(tab.Rows("listViewDcAlarms"));
                }
            }
        }
    }
}
