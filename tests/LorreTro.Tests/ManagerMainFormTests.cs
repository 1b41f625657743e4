using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using LorreTro.Helpers;
using LorreTro.Manager;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The Manager as its Program starts it (Program.Main with galtavex.Manager.exe.config), in an
    /// application domain of its own: on Mono every WinForms synchronization context posts to the
    /// thread that made the first one, so each run needs fresh WinForms statics. Its data folders
    /// are under the given folder; the caller points LORRETRO_WMI_HOSTS at a copy of the host files.
    /// </summary>
    internal sealed class ManagerRun : ProgramRun<ManagerUi>
    {
        public ManagerRun(string root, params string[] inventory) : base(root, "galtavex.Manager.exe")
        {
            Ui.Start(root, inventory);
        }
    }

    /// <summary>A program's window, driven from the test's thread; closed at the end of a run.</summary>
    internal interface IProgramUi
    {
        void Close();
    }

    /// <summary>
    /// A program run in an application domain of its own with the program's config file, its
    /// roaming folder (settings, splash screen progress) under the given folder; the driver of its
    /// window made in that domain.
    /// </summary>
    internal abstract class ProgramRun<TUi> : IDisposable where TUi : MarshalByRefObject, IProgramUi
    {
        private readonly AppDomain _domain;
        private readonly string _previousConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        protected ProgramRun(string root, string program)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            var setup = AppDomain.CurrentDomain.SetupInformation;
            setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, program + ".config");
            _domain = AppDomain.CreateDomain(program + " " + Guid.NewGuid().ToString("N"), null, setup);
            Ui = (TUi)_domain.CreateInstanceAndUnwrap(typeof(TUi).Assembly.FullName, typeof(TUi).FullName);
        }

        public TUi Ui { get; }

        public virtual void Dispose()
        {
            try
            {
                Ui.Close();
            }
            finally
            {
                AppDomain.Unload(_domain);
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _previousConfigHome);
            }
        }
    }

    /// <summary>
    /// Drives the main window from the test's thread: each step runs on the window's thread, modal
    /// dialogs are found among the open forms and answered.
    /// </summary>
    internal sealed class ManagerUi : MarshalByRefObject, IProgramUi
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(90);
        private readonly Type _program = typeof(MainForm).Assembly.GetType("LorreTro.Manager.Program", true);
        private Thread _thread;

        public override object InitializeLifetimeService() => null;

        private MainForm Form => (MainForm)_program.GetField("_mainForm", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private ObjectTreeView Tree => Field<ObjectTreeView>(Form, "treeView");

        private static T Field<T>(object owner, string name) => (T)owner.GetType().GetField(name, Private).GetValue(owner);

        /// <summary>Starts Program.Main on a thread of its own over an inventory of entries
        /// "datacenter" or "datacenter/host".</summary>
        public void Start(string root, string[] inventory)
        {
            ProductInfo.ProgramDataPath = Path.Combine(root, "data");
            var info = DCInfoHelper.Create();
            foreach (var entry in inventory.Select(e => e.Split('/')))
            {
                var dc = info.ListDatacenter().FirstOrDefault(d => d.Name == entry[0]);
                if (dc == null)
                    info.AddDatacenter(dc = new Datacenter { Id = Guid.NewGuid(), Name = entry[0] });
                if (entry.Length > 1)
                    info.AddHost(new Host(entry[1], entry[1]) { Id = Guid.NewGuid(), DatacenterId = dc.Id });
            }

            _thread = new Thread(() => _program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null)) { Name = "Manager" };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            // The first reload shows the window in the task bar when the tree is in place.
            WaitFor(() => Form != null && Form.IsHandleCreated && Form.Visible && Form.ShowInTaskbar, "the main window");
        }

        public void Close()
        {
            if (Form != null && Form.IsHandleCreated)
                Form.BeginInvoke(new Action(Form.Close));
            if (!_thread.Join(Timeout))
                throw new TimeoutException("The Manager did not close.");
        }

        private T Ui<T>(Func<T> func) => (T)Form.Invoke(func);

        private void WaitFor(Func<bool> condition, string what, TimeSpan? within = null)
        {
            var deadline = DateTime.Now + (within ?? Timeout);
            Exception error = null;
            while (true)
            {
                try
                {
                    if (condition())
                        return;
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                if (DateTime.Now > deadline)
                    throw new TimeoutException("Waiting for " + what + (error != null ? ": " + error : string.Empty));
                Thread.Sleep(100);
            }
        }

        /// <summary>Every node of the tree, each before its children (the order of TreeLines).</summary>
        IEnumerable<TreeNode> TreeNodes() => Tree.Nodes.Cast<TreeNode>().Traverse(n => n.Nodes.Cast<TreeNode>());

        /// <summary>The tree as "indent + text [image key]" lines.</summary>
        public string[] TreeLines()
        {
            return Ui(() => TreeNodes()
                .Select(n => new string(' ', 2 * n.Level) + n.Text + " [" + n.ImageKey + "]").ToArray());
        }

        /// <summary>Waits for a tree line at the level (indent) that holds the text.</summary>
        public void WaitForLine(int level, string text)
        {
            var indent = new string(' ', 2 * level);
            try
            {
                WaitFor(() => TreeLines().Any(l => l.StartsWith(indent) && l[indent.Length] != ' ' && l.Contains(text)), "'" + text + "' in the tree");
            }
            catch (TimeoutException ex)
            {
                throw new TimeoutException(ex.Message + ", which holds " + string.Join(" | ", TreeLines()));
            }
        }

        public void WaitForLineCount(int count)
        {
            WaitFor(() => TreeLines().Length == count, count + " tree lines");
        }

        public void WaitForTab(string name)
        {
            WaitFor(() => Tabs().Contains(name), "tab " + name);
        }

        public string[] Tabs() => Ui(() => Field<TabControl>(Form, "tabPlugins").TabPages.Cast<TabPage>().Select(p => p.Text).ToArray());

        public void Select(string text)
        {
            Ui(() => Tree.SelectedNode = TreeNodes().First(n => n.Text == text));
        }

        /// <summary>Selects the node of the given line of TreeLines.</summary>
        public void SelectAt(int line)
        {
            Ui(() => Tree.SelectedNode = TreeNodes().ElementAt(line));
        }

        /// <summary>Selects the node of the given line and, at once, asks the tree for the VMs of the
        /// selection, as a plug-in does; gives their names.</summary>
        public string[] SelectAtAndListVms(int line)
        {
            return Ui(() =>
            {
                Tree.SelectedNode = TreeNodes().ElementAt(line);
                var list = Tree.GetSelectedVmInfoListAsync();
                return list.Wait(Timeout) ? list.Result.Select(vm => vm.VmName).ToArray() : null;
            });
        }

        /// <summary>The hosts the inventory file holds.</summary>
        public int StoredHosts() => DCInfoHelper.Create().GetTotalHostCount();

        /// <summary>Clicks a menu item of the window; the click runs after this returns, so a
        /// modal dialog it opens does not block the caller.</summary>
        public void Click(string item)
        {
            var menuItem = Field<ToolStripItem>(Form, item);
            // Showing the window in the task bar recreates its handle; the click waits for it.
            WaitFor(() => Form.BeginInvoke(new Action(menuItem.PerformClick)) != null, item);
        }

        private T OpenForm<T>() where T : Form
        {
            T form = null;
            WaitFor(() => (form = Ui(() => Application.OpenForms.OfType<T>().FirstOrDefault())) != null, typeof(T).Name);
            return form;
        }

        /// <summary>Answers the add/edit dialog with a name.</summary>
        public void EnterName(string name)
        {
            var dialog = OpenForm<AddEditObjectDialog>();
            Ui(() => { dialog.ObjectName = name; dialog.AcceptButton.PerformClick(); return 0; });
        }

        /// <summary>Answers the next message (message box or message with a link) with Yes/OK and
        /// gives its title and text.</summary>
        public string Answer()
        {
            Form box = null;
            WaitFor(() => (box = Ui(() => Application.OpenForms.Cast<Form>()
                .FirstOrDefault(f => f.Visible && (f is MessageLinkForm || f.GetType().Name == "MessageBoxForm")))) != null, "a message");
            var text = Ui(() => box.Text + ": " + box.GetType().GetField("msgbox_text", Private)?.GetValue(box) + " "
                + string.Join(" ", box.Controls.Cast<Control>().Traverse(c => c.Controls.Cast<Control>()).Select(c => c.Text)));
            // Answered again until it is gone: an answer that comes before its message loop runs
            // is lost.
            WaitFor(() => Ui(() =>
            {
                if (!Application.OpenForms.Cast<Form>().Contains(box))
                    return true;
                var yes = box.Controls.Cast<Control>().Traverse(c => c.Controls.Cast<Control>()).OfType<Button>()
                    .FirstOrDefault(b => b.Text.Replace("&", "") == "Yes");
                box.BeginInvoke(new Action(() => { if (yes != null) yes.PerformClick(); else box.Close(); }));
                return false;
            }), "the message to close");
            return text;
        }

        /// <summary>Waits, a few seconds at most, for the first datacenter connected, its first host
        /// up and the host's VMs listed, all at once.</summary>
        public void WaitForHostUp()
        {
            WaitFor(() =>
            {
                var lines = TreeLines();
                return lines[0].EndsWith("[DatacenterConnected]") && lines[1].EndsWith("[Host]") && lines.Any(l => l.EndsWith("Running]"));
            }, "the host up with its VMs", TimeSpan.FromSeconds(15));
        }

        /// <summary>Clicks Refresh on the toolbar and waits until the tree is built again.</summary>
        public void RefreshAll()
        {
            Ui(() => { Field<ToolStripItem>(Form, "toolStripButtonRefresh").PerformClick(); return 0; });
            WaitFor(() => !Ui(() => Field<bool>(Form, "_refreshingList")), "the refresh");
        }

        public void WaitForEnabled(string item, bool enabled)
        {
            WaitFor(() => Ui(() => Field<ToolStripItem>(Form, item).Enabled) == enabled, item + (enabled ? " enabled" : " disabled"));
        }

        /// <summary>Waits for a warning in the status bar and gives the message its link shows (in
        /// the free edition the link itself is refused).</summary>
        public string WaitForStatus()
        {
            WaitFor(() => Ui(() => Field<ToolStripItem>(Form, "toolStripStatusLabel").Text) != string.Empty, "a warning in the status bar");
            return Ui(() => Field<string>(Form, "_status"));
        }

        public void WaitForSelected(string text)
        {
            WaitFor(() => Ui(() => Tree.SelectedNode?.Text) == text, text + " selected");
        }

        /// <summary>
        /// Collects the support information and saves it as the given zip: the save-as dialog is
        /// answered by the name already chosen, and the notice that follows is closed.
        /// </summary>
        public void SaveSupportInformation(string zip)
        {
            Click("supportInformationToolStripMenuItem");
            var dialog = OpenForm<SupportInformationProgressDialog>();
            WaitFor(() => Ui(() => Field<Button>(dialog, "btnSaveAs").Visible), "the collected information");
            Ui(() =>
            {
                dialog.GetType().GetField("_zipFileName", Private).SetValue(dialog, zip);
                // As on a server without the desktop: a message tells where the zip is (there
                // is no explorer to show it on this machine).
                dialog.GetType().GetField("_isFullGui", Private).SetValue(dialog, false);
                dialog.BeginInvoke(new Action(Field<Button>(dialog, "btnSaveAs").PerformClick));
                return 0;
            });
            // The save-as dialog is cancelled, so the name chosen is kept; the message telling
            // where the zip is is closed, and once the zip is written the dialog too (on Mono its
            // own queued close is lost while the message is open).
            WaitFor(() => Ui(() =>
            {
                var written = File.Exists(zip);
                var open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && (written || !(f is SupportInformationProgressDialog))).ToList();
                foreach (var form in open)
                    form.BeginInvoke(new Action(form.Close));
                return written && open.Count == 0;
            }), "the zip");
        }
    }

    [Collection("WMI host")]
    public class ManagerMainFormTests : IDisposable
    {
        private readonly PrivateWmiHosts _hosts = new PrivateWmiHosts();
        private readonly string _root = Path.Combine(Path.GetTempPath(), "p011-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            _hosts.Dispose();
            Directory.Delete(_root, true);
        }

        [Fact]
        public void TheWindowLoadsItsPlugInsAndTheTreeOfTheHostAndItsVms()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var ui = manager.Ui;
                ui.WaitForLine(0, "Lab [DatacenterConnected]");
                // The first refresh expands the host, so its VMs are listed with their states.
                ui.WaitForLine(2, "Running]");

                // The plug-ins of the product's list, and the free edition's placeholders for the
                // paid modules.
                ui.SelectAt(1);
                ui.WaitForTab("Monitor");
                Assert.Contains("Summary", ui.Tabs());
                Assert.Contains("Optimizer", ui.Tabs());
            }

            // The plug-in loading made the monitor database's tables.
            using (var db = new Mono.Data.Sqlite.SqliteConnection("Data Source=" + Path.Combine(_root, "data", "Monitor.sqlite")))
            {
                db.Open();
                using (var command = new Mono.Data.Sqlite.SqliteCommand("SELECT count(*) FROM sqlite_master WHERE name = 'MonitorHistory'", db))
                    Assert.Equal(1L, command.ExecuteScalar());
            }
        }

        /// <summary>File → Add: the datacenter Lab, then the host localhost into it.</summary>
        private static void AddLabWithLocalhost(ManagerUi ui)
        {
            ui.Click("addDataCenterToolStripMenuItem");
            ui.EnterName("Lab");
            ui.WaitForLine(0, "Lab [DatacenterOffline]");
            ui.Select("Lab");
            ui.Click("addHostToolStripMenuItem");
            ui.EnterName("localhost");
        }

        [Fact]
        public void AddedDatacenterAndHostAreShownAndKeptAfterARestart()
        {
            using (var manager = new ManagerRun(_root))
            {
                var ui = manager.Ui;
                AddLabWithLocalhost(ui);
                ui.WaitForLine(1, "hvhost01");
            }

            using (var manager = new ManagerRun(_root))
            {
                manager.Ui.WaitForLine(2, "Running]");
                Assert.StartsWith("Lab ", manager.Ui.TreeLines()[0]);
            }
        }

        [Fact]
        public void DeletingAHostRemovesIt()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var ui = manager.Ui;
                ui.WaitForLine(2, "Running]");
                ui.SelectAt(1);
                ui.Click("deleteToolStripMenuItem");
                Assert.Contains("remove", ui.Answer());
                ui.WaitForLineCount(1);
                Assert.Equal(0, ui.StoredHosts());
            }
        }

        [Fact]
        public void TheFreeEditionRefusesASecondHostAndClusterManagement()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var ui = manager.Ui;
                ui.WaitForLine(2, "Running]");
                ui.Select("Lab");

                ui.Click("addHostToolStripMenuItem");
                Assert.Contains("Maximum of 1 Hyper-V hosts", ui.Answer());

                ui.Click("addClusterToolStripMenuItem");
                Assert.Contains("only available in full version", ui.Answer());

                ui.Click("newClusterToolStripMenuItem");
                Assert.Contains("only available in full version", ui.Answer());
            }
        }

        [Fact]
        public void MoreHostsThanTheLicenceAllowsAreLeftOutWithALicenceViolationNotice()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost", "Lab/hvhost02"))
            {
                var ui = manager.Ui;
                Assert.StartsWith("License violation: ", ui.Answer());
                Assert.Single(ui.TreeLines(), l => l.StartsWith("  ") && l[2] != ' ');
            }
        }

        [Fact]
        public void SwitchingDatacenterSelectsTheOtherRootDatacenter()
        {
            // Datacenters are the tree's root nodes; the hosts under the first are no datacenters.
            using (var manager = new ManagerRun(_root, "Lab/localhost", "Branch"))
            {
                var ui = manager.Ui;
                ui.WaitForLine(2, "Running]");
                ui.Select("Lab");
                ui.Click("switchDatacenterToolStripMenuItem");
                ui.WaitForSelected("Branch");
            }
        }

        [Fact]
        public void AfterAddingAHostAndAfterARefreshTheHostStateIsRightWithinSeconds()
        {
            using (var manager = new ManagerRun(_root))
            {
                var ui = manager.Ui;
                AddLabWithLocalhost(ui);
                ui.WaitForHostUp();

                // The refresh reads the inventory again: new host objects. The host stays
                // selected, and its VM commands come back with its state.
                ui.SelectAt(1);
                ui.RefreshAll();
                ui.WaitForHostUp();
                ui.WaitForEnabled("toolStripButtonCreateVM", true);
            }
        }

        [Fact]
        public void TheVmmsToggleStopsTheServiceAndStartsItAgain()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var ui = manager.Ui;
                ui.WaitForHostUp();
                ui.SelectAt(1);
                // Importing a VM needs the service running.
                ui.WaitForEnabled("toolStripImport", true);

                ui.Click("vmmsToolStripMenuItem");
                ui.WaitForEnabled("toolStripImport", false);

                ui.Click("toolStripVmms");
                ui.WaitForEnabled("toolStripImport", true);
            }
        }

        [Fact]
        public void TheCheckAtTheStartWarnsOfAHostDiskWithLittleSpaceLeft()
        {
            // The host's D: keeps 1% of its capacity free; the warning is for under 10%.
            var file = Path.Combine(_hosts.Folder, "localhost.xml");
            var host = XDocument.Load(file);
            Func<XElement, string, XElement> value = (instance, name) =>
                instance.Elements("PROPERTY").Single(p => (string)p.Attribute("NAME") == name).Element("VALUE");
            var volume = host.Descendants("INSTANCE").Single(i => (string)i.Attribute("CLASSNAME") == "Win32_Volume" && value(i, "DriveLetter").Value == "D:");
            value(volume, "FreeSpace").Value = (ulong.Parse(value(volume, "Capacity").Value) / 100).ToString();
            host.Save(file);

            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var status = manager.Ui.WaitForStatus();
                Assert.Contains("localhost", status);
                Assert.Contains("on disk D:", status);
                Assert.DoesNotContain("disk C:", status);
            }
        }

        [Fact]
        public void TheUpdateCheckAtTheStartAsksOnceAndTellsOfTheNewVersionOnce()
        {
            using (var service = new VersionService())
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                Assert.StartsWith("New version", manager.Ui.Answer());
                Thread.Sleep(2000);
                Assert.Equal(1, service.Calls);
            }
        }

        /// <summary>
        /// The version service the Manager's configuration names, on this machine: it answers the
        /// SOAP call UpdateCheck, with a newer version on the first call only (a second call shows
        /// no second notice). A plain HTTP listener: Mono's WCF service host left a finished
        /// transaction scope on a pool thread, which broke later database tests.
        /// </summary>
        private sealed class VersionService : IDisposable
        {
            private const string Answer = "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>"
                + "<UpdateCheckResponse xmlns=\"http://tempuri.org/\"><UpdateCheckResult><check xmlns=\"\"><status>1</status>"
                + "<isNewVersion>{0}</isNewVersion><updateUrl>http://localhost/download</updateUrl></check></UpdateCheckResult>"
                + "</UpdateCheckResponse></s:Body></s:Envelope>";
            private readonly HttpListener _listener = new HttpListener();
            public int Calls;

            public VersionService()
            {
                _listener.Prefixes.Add("http://localhost:8731/galtavex/VersionService/");
                _listener.Start();
                new Thread(Serve) { IsBackground = true }.Start();
            }

            private void Serve()
            {
                try
                {
                    while (true)
                    {
                        var context = _listener.GetContext();
                        var answer = Encoding.UTF8.GetBytes(string.Format(Answer, Interlocked.Increment(ref Calls) == 1 ? 1 : 0));
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.OutputStream.Write(answer, 0, answer.Length);
                        context.Response.Close();
                    }
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException)
                {
                    // Closed.
                }
            }

            public void Dispose() => _listener.Close();
        }

        [Fact]
        public void SupportInformationIsAZipHoldingTheHostReport()
        {
            var zip = Path.Combine(_root, "support.zip");
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                manager.Ui.WaitForLine(2, "Running]");
                manager.Ui.SaveSupportInformation(zip);
            }

            using (var archive = ZipFile.OpenRead(zip))
            {
                var report = archive.Entries.Single(e => e.FullName.StartsWith("Lab/Hosts/"));
                using (var reader = new StreamReader(report.Open()))
                    Assert.Contains("hvhost01", reader.ReadToEnd());
                Assert.Contains(archive.Entries, e => e.FullName == "galtavex.Manager.exe.config");
            }
        }

        [Fact]
        public void ClusterValidationLeavesOutATestUncheckedInACheckedGroup()
        {
            // The form is made past the licence check, without a Manager run to make the folder.
            Directory.CreateDirectory(_root);
            PluginOnUi.Run(async ui =>
            {
                using (var form = new TestClusterForm(ui.Manager, "HVCLU01"))
                {
                    form.Show();
                    var tree = PluginOnUi.Find<StateTreeView>(form, "treeViewTests");
                    var run = PluginOnUi.Find<Button>(form, "buttonRunTests");
                    await PluginOnUi.WaitForAsync(() => run.Enabled && tree.Nodes.Count > 0);

                    // Every group checked, then one test of a group unchecked.
                    foreach (TreeNode group in tree.Nodes)
                        group.Checked = true;
                    tree.Nodes.Cast<TreeNode>().SelectMany(g => g.Nodes.Cast<TreeNode>()).Single(t => t.Text == "Validate Software Update Levels").Checked = false;
                    run.PerformClick();
                    await PluginOnUi.WaitForAsync(() => run.Enabled);

                    var report = (string)typeof(TestClusterForm).GetField("_reportFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    try
                    {
                        var text = File.ReadAllText(report);
                        Assert.Contains("Validate Same Processor Architecture", text);
                        Assert.DoesNotContain("Validate Software Update Levels", text);
                    }
                    finally
                    {
                        File.Delete(report);
                        File.Delete(Path.ChangeExtension(report, "xml"));
                    }
                }
            });
        }

        [Fact]
        public void TheVmListAskedForRightAfterSelectingAVmHoldsThatVm()
        {
            using (var manager = new ManagerRun(_root, "Lab/localhost"))
            {
                var ui = manager.Ui;
                ui.WaitForHostUp();
                ui.SelectAt(1);
                var vm = ui.TreeLines()[2].Trim();

                Assert.Equal(new[] { vm.Substring(0, vm.LastIndexOf(" [")) }, ui.SelectAtAndListVms(2));
            }
        }
    }
}
