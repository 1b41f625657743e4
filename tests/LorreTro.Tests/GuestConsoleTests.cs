using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.VmConsole.Plugin;
using LorreTro.WMI;
using Xunit;

namespace LorreTro.Tests
{
    /// <summary>
    /// The guest console's Hyper-V back end (LorreTro.VmConsole.Plugin) as the console program
    /// (galtavex.GuestConsole) drives it: created with new HyperVPlugin(), found by host and VM
    /// name (/console HVHOST01 web01), initialized as the console window does, its events followed
    /// as the window follows them, over the stand-in host HVHOST01 (web01 running, db01 off, test01
    /// saved). Confirmations are turned off in the settings, as "don't ask again" leaves them;
    /// other dialogs are answered.
    /// </summary>
    [Collection("WMI host")]
    public class GuestConsoleTests
    {
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private static readonly Guid Db01 = new Guid("8B9D4C3F-5A6E-4F7B-8C9D-2E3F4A5B6C7D");

        [Fact]
        public void StartRunsTheVmAndConnects()
        {
            ConsoleOnUi.Run("db01", async c =>
            {
                Assert.True(c.Plugin.CanStart());

                c.Plugin.Start();

                await c.WaitForAsync(() => c.State == VmComputerSystemState.Running && c.Events.Contains("Connect"));
                await c.WaitForAsync(() => c.Plugin.CanConnect() && !c.Plugin.CanStart());
            });
        }

        [Theory]
        [InlineData("TurnOff", VmComputerSystemState.Off)]
        [InlineData("Shutdown", VmComputerSystemState.Off)]
        [InlineData("Save", VmComputerSystemState.Saved)]
        [InlineData("Pause", VmComputerSystemState.Paused)]
        public void ActionChangesTheRunningVmsState(string action, VmComputerSystemState expected)
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                typeof(HyperVPlugin).GetMethod(action).Invoke(c.Plugin, null);

                await c.WaitForAsync(() => c.State == expected && c.Events.Contains("Disconnect") == (expected != VmComputerSystemState.Paused));
            });
        }

        [Fact]
        public void ResumeRunsThePausedVm()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                await c.Manager.PauseVmAsync(c.Host, Web01);
                await c.WaitForAsync(() => c.Plugin.CanResume());

                c.Plugin.Resume();

                await c.WaitForAsync(() => c.State == VmComputerSystemState.Running);
            });
        }

        [Fact]
        public void ResetRestartsTheVm()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                c.Plugin.Reset();

                await c.WaitForAsync(() => c.Plugin.GetStatus() == "Reseted");
                Assert.Equal(VmComputerSystemState.Running, c.State);
            });
        }

        [Fact]
        public void CheckpointIsTakenAndBecomesTheRevertTarget()
        {
            ConsoleOnUi.Run("db01", async c =>
            {
                c.Plugin.Snapshot();

                await c.WaitForAsync(() => c.Plugin.GetStatus() == "Checkpoint created");
                var checkpoint = c.Manager.GetSnapshots(c.Host, Db01).Single(s => s.IsSnapshot);
                Assert.Equal(checkpoint.Id, c.Manager.GetSnapshots(c.Host, Db01).Single(s => !s.IsSnapshot).ParentId);
                Assert.True(c.Plugin.CanRevert());
            });
        }

        [Fact]
        public void RevertGoesBackToTheCheckpointAndRestartsTheVm()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                c.Plugin.Snapshot();
                await c.WaitForAsync(() => c.Plugin.CanRevert() && c.Plugin.GetStatus() == "Checkpoint created");
                await c.Manager.ChangeNotesAsync(c.Vm, "changed after the checkpoint", c.Manager.GetVmNotes(c.Vm));

                c.Plugin.Revert();

                await c.WaitForAsync(() => c.Plugin.GetStatus() == "Reverted");
                await c.WaitForAsync(() => c.State == VmComputerSystemState.Running);
                Assert.NotEqual("changed after the checkpoint", c.Manager.GetVmNotes(c.Vm));
            });
        }

        /// <summary>Declining the revert confirmation reverts nothing, and the status does not say it did.</summary>
        [Fact]
        public void DecliningTheRevertSaysNothingWasReverted()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                c.Plugin.Snapshot();
                await c.WaitForAsync(() => c.Plugin.CanRevert() && c.Plugin.GetStatus() == "Checkpoint created");
                ApplicationData.Current.RoamingSettings.Values["Confirmation.RevertDontAsk"] = false;

                c.Plugin.Revert();

                Assert.Equal("ConfirmationDialog", c.Dialogs.Single());
                Assert.NotEqual("Reverted", c.Plugin.GetStatus());
            });
        }

        /// <summary>The host's integration services setup disc takes the place of the disc in web01's DVD drive.</summary>
        [Fact]
        public void IntegrationDiscGoesIntoTheVmsDvdDrive()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                c.Plugin.InsertIntegrationDisc();

                await c.WaitForAsync(() => c.DvdMedia() == @"C:\Windows\system32\vmguest.iso");
                await c.DvdMenuItemAsync("Eject vmguest.iso");
            });
        }

        [Fact]
        public void SettingsDialogChangesTheVm()
        {
            ConsoleOnUi.Run("db01", async c =>
            {
                c.Answer = form =>
                {
                    ConsoleOnUi.Find<NumericUpDown>(form, "numericUpDownProcessors").Value = 3;
                    ConsoleOnUi.Find<Button>(form, "buttonOk").PerformClick();
                };

                c.Plugin.OpenVmSettings(c.Window);

                Assert.Equal("EditVm", c.Dialogs.Single());
                await c.WaitForAsync(() => c.Processors() == 3ul);
            });
        }

        [Fact]
        public void AboutShowsTheProductDialog()
        {
            ConsoleOnUi.Run("web01", c =>
            {
                c.Plugin.About(c.Window);

                Assert.Equal("AboutDialog", c.Dialogs.Single());
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// The VM's screen (mid grey 0x8410 in RGB565 while it runs) is captured at the size the
        /// window asks and put on the clipboard. (Mono's clipboard gives no image back in-process,
        /// so the captured bitmap is read before it is handed over.)
        /// </summary>
        [Fact]
        public void ScreenshotGoesToTheClipboard()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                Clipboard.Clear();
                var field = typeof(HyperVPlugin).GetField("_vmThumbnail", BindingFlags.NonPublic | BindingFlags.Instance);

                c.Plugin.CaptureScreen(64, 48);

                await c.WaitForAsync(() => c.Events.Contains("Screenshot"));
                var image = (System.Drawing.Bitmap)field.GetValue(c.Plugin);
                Assert.Equal(new System.Drawing.Size(64, 48), image.Size);
                Assert.Equal(System.Drawing.Color.FromArgb(131, 129, 131).ToArgb(), image.GetPixel(10, 10).ToArgb());
                c.Plugin.StoreScreenshot();
                Assert.True(Clipboard.ContainsImage());
            });
        }

        [Fact]
        public void ClipboardTextIsTypedIntoTheGuest()
        {
            ConsoleOnUi.Run("web01", c =>
            {
                Clipboard.SetText("dir c:\\\r\nexit");

                c.Plugin.SendClipboardText();

                Assert.Equal("dir c:\\\nexit", c.TypedText());
                Assert.Empty(c.Messages);
                return Task.CompletedTask;
            });
        }

        /// <summary>A VM that is off takes no keys: the user is told, and the guest gets nothing.</summary>
        [Fact]
        public void ClipboardTextIsNotTypedIntoAVmThatIsOff()
        {
            ConsoleOnUi.Run("db01", async c =>
            {
                Clipboard.SetText("dir");

                c.Plugin.SendClipboardText();

                await c.WaitForAsync(() => c.Messages.Any());
                Assert.Null(c.TypedText());
            });
        }

        [Fact]
        public void DvdMenuInsertsAnIsoAndEjectsIt()
        {
            ConsoleOnUi.Run("dvd01", async c =>
            {
                c.HostFile(@"C:\ISO\setup.iso");
                c.Answer = form =>
                {
                    var list = ConsoleOnUi.Find<ListView>(form, null);
                    var path = ConsoleOnUi.Find<TextBox>(form, null);
                    if (path.Text != @"C:\ISO\")
                    {
                        path.Text = @"C:\ISO\";
                        path.Focus();
                        SendKeysTo(path, Keys.Enter);
                        return;
                    }
                    list.Items.Cast<ListViewItem>().Single(i => i.Text == "setup.iso").Selected = true;
                    form.AcceptButton.PerformClick();
                };

                var insert = await c.DvdMenuItemAsync("Insert Disk...");
                insert.PerformClick();
                await c.WaitForAsync(() => c.DvdMedia() == @"C:\ISO\setup.iso");

                var eject = await c.DvdMenuItemAsync("Eject setup.iso");
                eject.PerformClick();
                await c.WaitForAsync(() => c.DvdMedia() == string.Empty);
                await c.WaitForAsync(() => c.MediaMenu.Items.OfType<ToolStripMenuItem>()
                    .Any(i => i.DropDownItems.OfType<ToolStripMenuItem>().Any(e => e.Text == "Eject" && !e.Enabled)));
            }, ConsoleOnUi.CreateVmWithDvdDrive);
        }

        private static void SendKeysTo(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        [Fact]
        public void RdpConnectionUsesTheHostsConsolePort()
        {
            ConsoleOnUi.Run("web01", c =>
            {
                Assert.Equal(2179u, c.Plugin.GetPort());
                Assert.Equal("web01", c.Plugin.GetVmName());
                return Task.CompletedTask;
            });
        }

        [Fact]
        public void LicenceStatusIsTheFreeEditionWithoutALicence()
        {
            ConsoleOnUi.Run("web01", c =>
            {
                Assert.Equal("Free version", c.Plugin.GetLicenceStatus());
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// The native console's COM helper (GuestConsole.DotNetHelper) loads the plug-in named by
        /// its assembly's HyperVPlugin attribute and starts it by server, VM id and host id
        /// (galtavex.GuestConsole's other argument form).
        /// </summary>
        [Fact]
        public void ComHelperLoadsThePluginItsAssemblyNames()
        {
            ConsoleOnUi.Run("web01", async c =>
            {
                var helper = new LorreTro.VmConsole.DotNetHelper.HyperVHelper();

                Assert.True(helper.Initialize(0, "LorreTro.VmConsole.Plugin.dll", c.Host.ObjectName, c.VmId.ToString(), c.HostId.ToString()));
                await c.WaitForMenuAsync((HyperVPlugin)typeof(LorreTro.VmConsole.DotNetHelper.HyperVHelper)
                    .GetField("_hv", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(helper));

                Assert.Equal("web01", helper.GetVmName());
                Assert.True(helper.CanTurnOff());
                helper.Close();
            });
        }

        [Fact]
        public void WatcherFollowsChangesMadeOutsideTheConsole()
        {
            ConsoleOnUi.Run("db01", async c =>
            {
                await c.Manager.StartVmAsync(c.Host, Db01);
                await c.WaitForAsync(() => c.Plugin.CanConnect() && c.Events.Contains("Connect"));

                await c.Manager.RenameVmAsync(c.Vm, "db02", null, null);
                await c.WaitForAsync(() => c.Plugin.GetVmName() == "db02" && c.Events.Contains("VmName"));

                await c.Manager.StopVmAsync(c.Host, Db01);
                await c.Manager.DeleteVmAsync(c.Host, Db01, "db02", false);
                await c.WaitForAsync(() => c.Events.Contains("Exit"));
            });
        }

        /// <summary>Both launch forms (the Manager's, and the README's /console form) open web01's console and connect.</summary>
        [Theory]
        [InlineData("localhost 6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C {hostId}")]
        [InlineData("/console localhost web01")]
        public void ConsoleOpensTheVmAndConnects(string arguments)
        {
            using (var console = new ConsoleRun(arguments))
                Assert.StartsWith("web01 on localhost", console.Ui.Title());
        }

        /// <summary>Ctrl+Alt+Del goes to the VM's keyboard as its scan codes: three presses, three releases.</summary>
        [Fact]
        public void CtrlAltDelReachesTheVm()
        {
            using (var console = new ConsoleRun("/console localhost web01"))
            {
                console.Ui.Click("ctrlAltDelToolStripMenuItem");

                console.Ui.WaitForScancodes("1D 38 53 D3 B8 9D");
            }
        }

        [Fact]
        public void ScreenshotOfTheConsolesSizeGoesToTheClipboard()
        {
            using (var console = new ConsoleRun("/console localhost web01"))
            {
                var size = console.Ui.ConsoleSize();
                Assert.False(size.IsEmpty);
                Assert.Equal(size, console.Ui.CaptureSize());
                console.Ui.ClearClipboard();

                console.Ui.Click("captureScreenToolStripMenuItem");

                console.Ui.WaitForClipboardImage();
            }
        }

        /// <summary>The VM stopped from outside (as the Manager does) ends the session: the console asks to reconnect.</summary>
        [Fact]
        public void StoppingTheVmBringsTheReconnectPrompt()
        {
            using (var console = new ConsoleRun("/console localhost web01"))
            {
                console.Ui.StopVm();

                Assert.Contains("Do you want to reconnect?", console.Ui.AnswerNo());
            }
        }
    }

    /// <summary>
    /// The console program as a user starts it (Program.Main with the given arguments, {hostId}
    /// standing for the host's id) in an application domain of its own, as the Manager's tests
    /// run the Manager, until it is connected. The inventory holds the host "localhost" as the
    /// Manager adds it; the host's console service listens on a free port of its own.
    /// </summary>
    internal sealed class ConsoleRun : ProgramRun<ConsoleUi>
    {
        private readonly PrivateWmiHosts _hosts = new PrivateWmiHosts();
        private readonly string _root;

        public ConsoleRun(string arguments) : this(Path.Combine(Path.GetTempPath(), "p028-" + Guid.NewGuid().ToString("N")), arguments)
        {
        }

        private ConsoleRun(string root, string arguments) : base(root, "galtavex.GuestConsole.exe")
        {
            _root = root;
            var localhost = Path.Combine(_hosts.Folder, "localhost.xml");
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            File.WriteAllText(localhost, File.ReadAllText(localhost).Replace("<PROPERTY NAME=\"ListenerPort\"><VALUE>2179<", $"<PROPERTY NAME=\"ListenerPort\"><VALUE>{port}<"));
            Ui.Start(root, arguments);
        }

        public override void Dispose()
        {
            try
            {
                base.Dispose();
            }
            finally
            {
                _hosts.Dispose();
                Directory.Delete(_root, true);
            }
        }
    }

    /// <summary>Drives the console window from the test's thread; each step runs on the window's thread.</summary>
    internal sealed class ConsoleUi : MarshalByRefObject, IProgramUi
    {
        private const BindingFlags Private = BindingFlags.NonPublic | BindingFlags.Instance;
        private static readonly Guid Web01 = new Guid("6A7C2B1E-3F4D-4E5A-9B8C-1D2E3F4A5B6C");
        private readonly Type _program = typeof(VmConsole.RdpClient).Assembly.GetType("LorreTro.VmConsole.Program", true);
        private Host _host;
        private Thread _thread;

        public override object InitializeLifetimeService() => null;

        private Form Window => (Form)_program.GetField("_vmRdpclient", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private T Ui<T>(Func<T> func) => (T)Window.Invoke(func);

        private T Field<T>(string name) => (T)Window.GetType().GetField(name, Private).GetValue(Window);

        public void Start(string root, string arguments)
        {
            ProductInfo.ProgramDataPath = Path.Combine(root, "data");
            var info = DCInfoHelper.Create();
            var dc = new Datacenter { Id = Guid.NewGuid(), Name = "Lab" };
            info.AddDatacenter(dc);
            _host = new Host("localhost", "localhost") { Id = Guid.NewGuid(), DatacenterId = dc.Id };
            info.AddHost(_host);
            var args = arguments.Replace("{hostId}", _host.Id.ToString()).Split(' ');
            _thread = new Thread(() => _program.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { args })) { Name = "Console" };
            _thread.SetApartmentState(ApartmentState.STA);
            _thread.Start();
            WaitFor(() => Window != null && Window.IsHandleCreated && Ui(() => Field<bool>("_rdpConnected")), "the console to connect");
        }

        public void Close()
        {
            if (_thread.IsAlive && Window != null && Window.IsHandleCreated)
                Window.BeginInvoke(new Action(Window.Close));
            if (!_thread.Join(TimeSpan.FromSeconds(60)))
                throw new TimeoutException("The console did not close.");
        }

        private void WaitFor(Func<bool> condition, string what)
        {
            var deadline = DateTime.Now.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.Now > deadline)
                    throw new TimeoutException("Waiting for " + what);
                Thread.Sleep(100);
            }
        }

        public string Title() => Ui(() => Window.Text);

        /// <summary>Clicks a menu item once it is enabled; the click runs after this returns.</summary>
        public void Click(string item)
        {
            var menuItem = Field<ToolStripItem>(item);
            WaitFor(() => Ui(() => menuItem.Enabled), item + " enabled");
            Window.BeginInvoke(new Action(menuItem.PerformClick));
        }

        /// <summary>Until web01's keyboard has received these scan codes (the stand-in keeps them; in hex).</summary>
        public void WaitForScancodes(string scancodes) => WaitFor(() => TypedScancodes() == scancodes, scancodes + " in the VM");

        private string TypedScancodes()
        {
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(@"root\virtualization\v2"),
                new ObjectQuery($"SELECT * FROM Msvm_Keyboard WHERE SystemName = '{Web01.ToString().ToUpperInvariant()}'")))
            using (var keyboard = searcher.Get().Cast<ManagementObject>().Single())
                return string.Join(" ", ((byte[])keyboard["TypedScancodes"] ?? new byte[0]).Select(b => b.ToString("X2")));
        }

        /// <summary>The size of the console's display (its remote desktop control).</summary>
        public System.Drawing.Size ConsoleSize() => Ui(() => Field<Control>("_rdpClient").ClientSize);

        /// <summary>The size the window asks the screenshot at.</summary>
        public System.Drawing.Size CaptureSize() => Ui(() => (System.Drawing.Size)Window.GetType().GetMethod("GetContainerSize", Private).Invoke(Window, null));

        /// <summary>Empties the clipboard; the window's process then holds it, so an earlier holder is not asked.</summary>
        public void ClearClipboard() => Ui(() => { Clipboard.Clear(); return 0; });

        public void WaitForClipboardImage() => WaitFor(() => Ui(() => Clipboard.ContainsImage()), "an image on the clipboard");

        /// <summary>Stops web01 as the Manager does, through its engine over the same host.</summary>
        public void StopVm()
        {
            using (var manager = new HyperVManager.HyperVManager(DCInfoHelper.Create(),
                new ProductInfo.LicenseStatusHelper(ProductInfo.GetProductName(), ProductInfo.GetManagerPlusProductName(), ProductInfo.GetProductConstants())))
            {
                manager.Initialize();
                Assert.True(manager.StopVmAsync(DCInfoHelper.Create().GetHost(_host.Id), Web01).Result);
            }
        }

        /// <summary>Answers the console's message with No, which ends the program, and gives the message's text.</summary>
        public string AnswerNo()
        {
            Form box = null;
            WaitFor(() => (box = Ui(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.GetType().Name == "MessageBoxForm"))) != null, "a message");
            var text = Ui(() => (string)box.GetType().GetField("msgbox_text", Private).GetValue(box));
            var no = Ui(() => box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == "No"));
            Window.BeginInvoke(new Action(no.PerformClick));
            WaitFor(() => !_thread.IsAlive, "the console to end");
            return text;
        }
    }

    /// <summary>
    /// The console program's start over the engine's stand-in setup, on a UI thread of its own: a
    /// form stands for the console window; what the plug-in raises is recorded, its dialogs are
    /// answered and its message boxes recorded and closed.
    /// </summary>
    internal sealed class ConsoleOnUi
    {
        private readonly ManagerOnStandIn _setup;
        private bool _answering;

        private ConsoleOnUi(ManagerOnStandIn setup, Form window)
        {
            _setup = setup;
            Window = window;
        }

        public HyperVPlugin Plugin { get; private set; }

        public Form Window { get; }

        public IHyperVManager Manager => _setup.Manager;

        public Host Host => _setup.Host;

        public Guid VmId { get; private set; }

        /// <summary>The host's id as the console passes it on (Program.Main, /console form).</summary>
        public Guid HostId { get; private set; }

        public VMInfo Vm => Manager.GetVmInfo(Host, VmId);

        public VmComputerSystemState State => Vm.State;

        private readonly List<string> _events = new List<string>();

        private readonly List<HyperVPlugin> _plugins = new List<HyperVPlugin>();

        /// <summary>The plug-in's events so far, by name (Connect, Disconnect, Exit, VmName, Screenshot...).</summary>
        public List<string> Events
        {
            get { lock (_events) return _events.ToList(); }
        }

        public List<string> Messages { get; } = new List<string>();

        /// <summary>The type names of the dialogs the plug-in opened.</summary>
        public List<string> Dialogs { get; } = new List<string>();

        /// <summary>Fills and closes a dialog the job opened; by default it is cancelled.</summary>
        public Action<Form> Answer { get; set; } = form => form.DialogResult = DialogResult.Cancel;

        public static void Run(string vmName, Func<ConsoleOnUi, Task> body, Func<ManagerOnStandIn, Task> prepare = null)
        {
            Exception failure = null;
            var log = new log4net.Appender.MemoryAppender { Threshold = log4net.Core.Level.Warn };
            var repository = (log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository();
            repository.Root.AddAppender(log);
            repository.Configured = true;
            using (var setup = new ManagerOnStandIn())
            {
                prepare?.Invoke(setup).Wait();
                // The plug-in keeps the inventory it read when first loaded; it reads this one.
                ((IDCInfo)typeof(HyperVPlugin).GetField("Info", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Reload();
                ApplicationData.Init(Path.Combine(ProductInfo.ProgramDataPath, "roaming"));
                var settings = ApplicationData.Current.RoamingSettings;
                foreach (var key in new[] { "TurnOff", "Shutdown", "Reset", "Revert" })
                    settings.Values["Confirmation." + key + "DontAsk"] = true;
                settings.Save();

                var thread = new Thread(() =>
                {
                    var autoInstall = WindowsFormsSynchronizationContext.AutoInstall;
                    WindowsFormsSynchronizationContext.AutoInstall = false;
                    try
                    {
                        using (var form = new Form { ShowInTaskbar = false })
                        {
                            form.CreateControl();
                            SynchronizationContext.SetSynchronizationContext(new FormContext(form));
                            Application.ThreadException += (s, e) => failure = failure ?? e.Exception;
                            var ui = new ConsoleOnUi(setup, form);
                            // Mono hands a later thread with this one's id the same application
                            // context; it must not keep the closed form as its main form.
                            var context = new ApplicationContext(form);
                            var timer = new System.Windows.Forms.Timer { Interval = 100 };
                            timer.Tick += (s, e) => ui.AnswerDialogs();
                            form.Load += async (s, e) =>
                            {
                                try
                                {
                                    timer.Start();
                                    ui.Start(vmName);
                                    await ui.WaitForMenuAsync(ui.Plugin);
                                    await body(ui);
                                }
                                catch (Exception ex)
                                {
                                    failure = failure == null ? ex : new AggregateException(failure, ex);
                                }
                                finally
                                {
                                    timer.Stop();
                                    ui.Plugin?.Close();
                                    // The console's process would end here; the menus it made
                                    // go with this thread, not later from the finalizer.
                                    foreach (var plugin in ui._plugins)
                                        MediaMenuOf(plugin)?.Dispose();
                                    form.Close();
                                }
                            };
                            Application.Run(context);
                            context.MainForm = null;
                        }
                    }
                    finally
                    {
                        WindowsFormsSynchronizationContext.AutoInstall = autoInstall;
                    }
                });
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                if (!thread.Join(TimeSpan.FromMinutes(2)))
                    throw new Xunit.Sdk.XunitException("The UI thread did not end. Failure: " + failure + Environment.NewLine +
                        string.Join(Environment.NewLine, log.GetEvents().Select(e => e.RenderedMessage + " " + e.ExceptionObject)));
            }
            repository.Root.RemoveAppender(log);
            if (failure != null)
                throw new Xunit.Sdk.XunitException("The test failed on the UI thread: " + failure + Environment.NewLine +
                    string.Join(Environment.NewLine, log.GetEvents().Select(e => e.RenderedMessage + " " + e.ExceptionObject)));
        }

        /// <summary>As Program.Main (/console host vm) and the console window's constructor do.</summary>
        private void Start(string vmName)
        {
            Plugin = new HyperVPlugin();
            var vmInfo = Plugin.RunGuestConsole("HVHOST01", vmName);
            VmId = vmInfo.VmId;
            HostId = vmInfo.Host.Id;
            Plugin.StatusUpdated += () => Record("Status");
            Plugin.ActionItemsStateUpdated += () => Record("ActionItems");
            Plugin.ConnectRequested += () => Record("Connect");
            Plugin.DisconnectRequested += () => Record("Disconnect");
            Plugin.ExitRequested += () => Record("Exit");
            Plugin.VmNameUpdated += () => Record("VmName");
            Plugin.ScreenshotGenerated += () => Record("Screenshot");
            Assert.True(Plugin.Initialize(vmInfo.Host.ObjectName, vmInfo.VmId.ToString(), vmInfo.Host.Id.ToString()));
        }

        private void Record(string name)
        {
            lock (_events)
                _events.Add(name);
        }

        private void AnswerDialogs()
        {
            if (_answering)
                return;
            _answering = true;
            try
            {
                foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f != Window && f.Visible && f.Modal).ToList())
                {
                    if (dialog.GetType().Name.Contains("MessageBox"))
                    {
                        Messages.Add(string.Join(" ", dialog.Controls.Cast<Control>().Select(c => c.Text)));
                        dialog.Close();
                    }
                    else
                    {
                        if (dialog.Tag == null)
                            Dialogs.Add(dialog.GetType().Name);
                        dialog.Tag = "seen";
                        Answer(dialog);
                    }
                }
            }
            finally
            {
                _answering = false;
            }
        }

        private sealed class FormContext : SynchronizationContext
        {
            private readonly Control _control;

            public FormContext(Control control)
            {
                _control = control;
            }

            public override void Post(SendOrPostCallback d, object state) => _control.BeginInvoke(d, state);

            public override void Send(SendOrPostCallback d, object state) => _control.Invoke(d, state);

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>The control of the type (and name, when given) in the form.</summary>
        public static T Find<T>(Control parent, string name) where T : Control
        {
            return AllControls(parent).OfType<T>().Single(c => name == null || c.Name == name);
        }

        private static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (var grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        public async Task WaitForAsync(Func<bool> condition, [System.Runtime.CompilerServices.CallerLineNumber] int line = 0)
        {
            var end = DateTime.UtcNow.AddSeconds(60);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException("The condition of line " + line + " was not met. Events: " + string.Join(",", Events) +
                        " Messages: " + string.Join(" | ", Messages) + " Status: " + Plugin.GetStatus());
                await Task.Delay(50);
            }
        }

        /// <summary>The text the guest received through its keyboard (the stand-in keeps it).</summary>
        public string TypedText()
        {
            using (var vm = VirtCommonHelper.GetVmById(Host.GetScope(WmiConnectionType.RootVirtualDefault), VmId, "Msvm_ComputerSystem"))
            using (var keyboard = VirtCommonHelper.GetComputerKeyboard(vm))
                return keyboard["TypedText"] as string;
        }

        /// <summary>A generation 2 VM "dvd01" with a DVD drive on its SCSI controller, off.</summary>
        public static async Task CreateVmWithDvdDrive(ManagerOnStandIn setup)
        {
            var memory = new MemorySettings(1024, false, 512, 2048, 20, 5000);
            var newVm = new NewVmSettings("dvd01", @"D:\Hyper-V", new VMSettings(null, VirtualSystemSubType.Generation2, new ProcessorSettings { NumberOfProccesors = 1 }, memory),
                null, null, false);
            newVm.AddDvd(new DvdDriveInfo(ControllerType.SCSI));
            await setup.Manager.CreateVmAsync(setup.Host, newVm);
        }

        /// <summary>The media in the VM's (only) DVD drive; empty when none (read off the UI thread).</summary>
        public string DvdMedia()
        {
            return Task.Run(() => Manager.GetVmDvdDrivesAsync(Host, VmId)).Result.Single().Connection ?? string.Empty;
        }

        public ulong? Processors()
        {
            return ((ProcessorSettings)Task.Run(() => Manager.GetEditVmData(Vm)).Result.Resources.Single(r => r.Resource == ResourceType.ProcessorSettings).AdditionalInfo).NumberOfProccesors;
        }

        /// <summary>Makes a file on the host (its stand-in files).</summary>
        public void HostFile(string windowsPath)
        {
            var local = Path.Combine(_setup.HostsFolder, "localhost.files", windowsPath.Substring(0, 1), windowsPath.Substring(3).Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, new byte[2048]);
        }

        /// <summary>The console's Media menu as OpenMedia shows it.</summary>
        public ContextMenuStrip MediaMenu => MediaMenuOf(Plugin);

        private static ContextMenuStrip MediaMenuOf(HyperVPlugin plugin) =>
            (ContextMenuStrip)typeof(HyperVPlugin).GetField("_mediaMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(plugin);

        /// <summary>Until the plug-in has built its Media menu (it starts doing so when initialized).</summary>
        public Task WaitForMenuAsync(HyperVPlugin plugin)
        {
            _plugins.Add(plugin);
            return WaitForAsync(() => MediaMenuOf(plugin).Items.Count == 0 || MediaMenuOf(plugin).Items[0].Text != "Loading...");
        }

        /// <summary>The item of the console's Media menu once it is built.</summary>
        public async Task<ToolStripMenuItem> DvdMenuItemAsync(string text)
        {
            ToolStripMenuItem found = null;
            await WaitForAsync(() =>
            {
                found = MediaMenu.Items.OfType<ToolStripMenuItem>().Where(i => i.Text == "DVD Drive")
                    .SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()).FirstOrDefault(i => i.Text == text && i.Enabled);
                return found != null;
            });
            return found;
        }
    }
}
