/*
 * Drives a guest console for one Hyper-V virtual machine. It finds the host and the VM through WMI
 * and the Hyper-V manager, answers the console's queries (credentials, port, capability checks,
 * status texts) and carries out its power, checkpoint, clipboard, screenshot and DVD actions.
 * RunGuestConsole or Initialize must run first, on the UI thread; they set _host, _vm, _vmId and
 * VmInfo, which later members read. Initialize also starts a WMI watcher whose callback keeps _vm
 * current. State changes reach the console through events, and ActionItemsStateUpdated tells it to
 * re-query the Can methods, which test the cached _vm state. Host and VM DVD drive lists are
 * loaded by shared tasks under locks and turned into the media context menu, which is rebuilt
 * after each DVD action.
 */
namespace LorreTro.VmConsole.Plugin {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Management;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using System.Security.Principal;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using DotNetHelper;
    using LorreTro.HyperVManager;
    using Helpers;
    using Helpers.Storage;
    using License.Tools;
    using Manager.Interfaces;
    using Manager.Tools;
    using Virtualization;
    using Virtualization.Enums;
    using Virtualization.Exceptions;
    using WMI;
    using HyperVManager.Plugin;

    /// <summary>
    /// One instance serves one VM. The instance fields hold that VM's resolved host, its WMI state,
    /// cached DVD data and status texts, and are filled during RunGuestConsole or Initialize.
    /// </summary>
    public class HyperVPlugin : IHyperVPlugin
    {
        /// <summary>
        /// Set in the static constructor before anything that can fail, so logging works even when
        /// the rest of that constructor throws.
        /// </summary>
        static readonly log4net.ILog Log;
        /// <summary>
        /// Shared by all instances and created in the static constructor. Static initialization
        /// finishes before any instance field initializer runs, so the _hvManager initializer below
        /// receives a non-null value.
        /// </summary>
        private static readonly IDCInfo Info;
        /// <summary>
        /// Comes from the vmid string in Initialize, or from the VM found by name in
        /// RunGuestConsole. Every manager call and the watcher's event filter use it.
        /// </summary>
        private Guid _vmId;
        private Host _host;
        private ComputerSystem _vm;
        /// <summary>
        /// Revert target; Guid.Empty means there is none and CanRevert returns false. Snapshot sets
        /// it from the new checkpoint and UpdateParentSnapshotId refreshes it.
        /// </summary>
        private Guid _parentSnapshotId;
        /// <summary>
        /// Stays Guid.Empty until StartVmWatcher returns. Close and the failure path in Initialize
        /// stop the watcher only when it is set.
        /// </summary>
        private Guid _vmWatcherId;
        private string _statusText;
        private string _backgroundStatusText;
        private string _backgroundTooltipText;
        /// <summary>
        /// Host DVD drives, keyed by the label shown in menu texts and tags. Each value is compared
        /// with DvdDriveInfo.Connection to tell which VM drive holds which host drive. It is empty
        /// for Generation 2 VMs.
        /// </summary>
        private IDictionary<string, string> _dvdDrives;
        /// <summary>
        /// The VM's own DVD drives, replaced whenever the VM drive task reloads them.
        /// </summary>
        private IList<DvdDriveInfo> _vmDvdDrives;
        /// <summary>
        /// Single load shared by concurrent callers. ResetVmDvdDrives clears it so the next
        /// BuildMediaMenu reloads the VM drives.
        /// </summary>
        private Task _getVmDvdTask;
        private object _syncGetVmDvdTask;
        /// <summary>
        /// Guards writes to _dvdDrives and _vmDvdDrives and the menu build that reads both, so a
        /// menu never mixes a half-replaced pair.
        /// </summary>
        readonly object _syncDvdDriveInformation = new object();
        /// <summary>
        /// The lock object is created on first use; LazyInitializer.EnsureInitialized makes the
        /// creation race-free.
        /// </summary>
        private object SyncGetVmDvdTask => LazyInitializer.EnsureInitialized(ref _syncGetVmDvdTask);
        private Task _getHostDvdTask;
        private object _syncGetHostDvdTask;

        /// <summary>
        /// Same lazy lock pattern for the host drive task. That task is never reset, so host drives
        /// are read once per instance.
        /// </summary>
        private object SyncGetHostDvdTask => LazyInitializer.EnsureInitialized(ref _syncGetHostDvdTask);
        /// <summary>
        /// Exchanged only with Interlocked.Exchange. CaptureScreen disposes the old bitmap and
        /// publishes a new one, and StoreScreenshot takes it out.
        /// </summary>
        private Bitmap _vmThumbnail;
        /// <summary>
        /// Holds the menu OpenMedia shows. It starts as a "Loading..." placeholder and is swapped
        /// by UpdateDvdMenuItems.
        /// </summary>
        private ContextMenuStrip _mediaMenu;
        /// <summary>
        /// Schedules work on the synchronization context captured in HvManagerInitialize.
        /// ProcessActionError uses it to show message boxes from thread-pool continuations. It is
        /// null until initialization.
        /// </summary>
        private TaskFactory _uiFactory;
        /// <summary>
        /// Created per instance with the static Info and a license helper built from product
        /// constants. All host, VM, snapshot and DVD operations go through it.
        /// </summary>
        readonly IHyperVManager _hvManager = new HyperVManager(
            Info,
            new ProductInfo.LicenseStatusHelper(
                ProductInfo.GetProductName(),
                ProductInfo.GetManagerPlusProductName(),
                ProductInfo.GetProductConstants()));

        public void LogInfo(string info)
        {
            Log.Info(info);
        }

        /// <summary>
        /// All events are raised through the private helpers at the end of the class, which catch
        /// and log subscriber exceptions. Handlers raised after an await with ConfigureAwait(false)
        /// may run on a thread-pool thread.
        /// </summary>
        public event Action StatusUpdated;

        public event Action BackgroundStatusUpdated;

        public event Action ActionItemsStateUpdated;

        public event Action ConnectRequested;

        public event Action DisconnectRequested;

        public event Action ExitRequested;

        public event Action VmNameUpdated;

        public event Action ScreenshotGenerated;

        /// <summary>
        /// Everything after Log and Info sits in a try with an empty catch, so failures in settings
        /// or log setup never stop the type from loading.
        /// </summary>
        static HyperVPlugin()
        {
            Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
            Info = DCInfoHelper.Create(false);
            try {
                ApplicationData.Init(ProductInfo.GetProductFolderName());
                // With no entry assembly, the log file name is the fixed executable name with .exe
                // replaced by .txt; otherwise null is passed.
                ProductInfo.ConfigureLogFileName(Assembly.GetEntryAssembly() == null
                    ? Path.GetFileNameWithoutExtension("galtavex.GuestConsole.exe") + ".txt"
                    : null);
                Log.InfoFormat("Start logging session. Product: '{0}'. Version: '{1}'. Host: {2}", ProductInfo.GetProductName(), ProductInfo.GetVersionString(), Environment.MachineName);
            }
            catch { }
        }

        /// <summary>
        /// Stays null until a VM is resolved. Initialize uses null here to decide whether host and
        /// VM still need resolving, so a call after RunGuestConsole skips that part.
        /// </summary>
        private VMInfo VmInfo
        {
            get; set;
        }

        /// <summary>
        /// Подключает не запуская гостевую консоль
        /// </summary>
        /// <param name="hostName"></param>
        /// <param name="vmName"></param>
        public VMInfo RunGuestConsole(string hostName, string vmName)
        {
            // Resolves the host by name and the VM by name. It returns VmInfo only when this
            // console is to show the VM; otherwise it calls VmInfo.RunGuestConsole(false) and
            // returns null.
            VMInfo vmInfo;

            try
            {
                HvManagerInitialize();

                // Get all datacenters
                Exception dcError;
                // A licensing error is only logged, and resolution goes on with whatever
                // datacenter list came back.
                var datacenters = DCInfoHelper.LicenseLimiting(Info.ListDatacenter(), _hvManager.LicenseHelper, out dcError);
                if (dcError != null)
                    Log.Error(dcError.Message);

                // Get all hosts which standalone or contained in clusters
                var hosts = datacenters.SelectMany(dc => dc.Hosts).Union(datacenters.SelectMany(dc => dc.Clusters.SelectMany(c => c.Hosts)));
                // Find host with same name as specified
                Host currentHost = hosts.FirstOrDefault(h => string.Compare(h.ObjectName, hostName, StringComparison.OrdinalIgnoreCase) == 0);
                // The host pool is the union of standalone hosts and the hosts cached in clusters,
                // matched by name ignoring case, so "hv01" matches "HV01". If none matches, each
                // cluster's hosts are queried live from the manager, and the first match wins.
                if (currentHost == null)
                {
                    foreach (Cluster cl in datacenters.SelectMany(d => d.Clusters))
                    {
                        hosts = _hvManager.GetClusterHosts(cl);
                        currentHost = hosts.FirstOrDefault(h => string.Compare(h.ObjectName, hostName, StringComparison.OrdinalIgnoreCase) == 0);
                        if (currentHost != null)
                        {
                            break;
                        }
                    }
                }

                _host = currentHost;
                // This exception goes to the catch below, which wraps it with the host and VM
                // names.
                if (_host == null)
                    throw new InvalidOperationException($"Host with name '{hostName}' not found");

                // Get VM by name, get vm guid
                GetVmInfo(vmName);

                // Both conditions must hold for the plugin's own console to be used; otherwise the
                // console is run through VmInfo and the caller gets null.
                bool runConsole = _hvManager.LocalOperatingSystem.IsFullGui && _hvManager.UseVmConsole;
                if (!runConsole)
                {
                    VmInfo.RunGuestConsole(false);
                    vmInfo = null;
                }
                else
                {
                    vmInfo = VmInfo;
                }
            }
            catch (Exception ex)
            {
                var str = $"Run Guest Console on host '{hostName}' with name: '{vmName}' failed";
                // For the listed exception types the inner message is appended. For example, a
                // missing host yields "Run Guest Console on host 'h' with name: 'v' failed. Error:
                // Host with name 'h' not found". Other types get the bare text, and the inner
                // exception is kept either way.
                if (ex is VmNotFoundException
                    || ex is COMException
                    || ex is UnauthorizedAccessException
                    || ex is InvalidOperationException
                    || ex is Win32Exception)
                    throw new InvalidOperationException($"{str}. Error: {ex.Message}", ex);
                throw new InvalidOperationException(str, ex);
            }
            return vmInfo;
        }

        /// <summary>
        /// Must run on the UI thread. TaskScheduler.FromCurrentSynchronizationContext throws
        /// InvalidOperationException when the calling thread has no synchronization context, so
        /// UiContext.Initialize is called before it.
        /// </summary>
        private void HvManagerInitialize()
        {
            UiContext.Initialize();

            _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());

            // Force skip licensing check for Guest Console
            _hvManager.LoadVmTemplates = false;
            using (new TimeMeter($"_hvManager.Initialize"))
                _hvManager.Initialize();
        }

        /// <summary>
        /// Two phases. The first resolves host and VM only when VmInfo is null; its failures
        /// request exit and are rethrown. The second starts the watcher and prepares status and
        /// menu; its failures are logged, stop the watcher and return false.
        /// </summary>
        public bool Initialize(string hostname, string vmid, string strHostId)
        {
            if (VmInfo == null)
            {
                try
                {
                    HvManagerInitialize();

                    // A malformed vmid or strHostId throws FormatException. That lands in the
                    // catch's else branch, which logs it with the stack trace, requests exit and
                    // rethrows.
                    _vmId = new Guid(vmid);

                    using (new TimeMeter("Get host object"))
                    {
                        // Get host object
                        Guid hostId = Guid.Parse(strHostId);
                        try {
                            // Errors from GetHost are rewrapped as InvalidOperationException so
                            // the catch below logs only their message.
                            _host = Info.GetHost(hostId);
                        }
                        catch (Exception ex) {
                            throw new InvalidOperationException($"Resolve host failed for VM with id: '{_vmId}'", ex);
                        }
                        
                        // Same fallback as in RunGuestConsole, but matched by host Id against each
                        // cluster's live host list.
                        if (_host == null)
                        {
                            // Try to resolve from Datacenters and Clusters
                            Exception dcError;
                            var datacenters = DCInfoHelper.LicenseLimiting(Info.ListDatacenter(), _hvManager.LicenseHelper, out dcError);
                            if (dcError != null)
                                Log.Error(dcError.Message);
                            foreach (Cluster cluster in datacenters.SelectMany(dc => dc.Clusters))
                            {
                                var hosts = _hvManager.GetClusterHosts(cluster);
                                _host = hosts.FirstOrDefault(p => p.Id == hostId);
                                if (_host != null)
                                {
                                    break;
                                }
                            }
                        }
                        if (_host == null)
                            throw new InvalidOperationException($"Host not found for VM with id: '{_vmId}'");
                    }

                    _hvManager.CheckVmmsServiceStateAsync(_host, CancellationToken.None);

                    // Get VM object
                    using (new TimeMeter("Get VM object"))
                        GetVmInfo();
                }
                catch (Exception ex)
                {
                    // Expected failure types are logged by message only; anything else is logged
                    // with the full exception.
                    if (ex is VmNotFoundException || ex is COMException
                        || ex is UnauthorizedAccessException || ex is InvalidOperationException)
                        Log.ErrorFormat("VM plugin initialization failed: {0}", ex.Message);
                    else
                        Log.Error("VM plugin initialization failed", ex);
                    // Exit is requested before rethrowing, so subscribers close the console even
                    // if the caller swallows the exception.
                    RequestExit();
                    throw;
                }
            }

            // Reached both after fresh resolution and when VmInfo was already set by
            // RunGuestConsole.
            try
            {
                // The host's VM console port (GetPort) comes with its management service's state.
                Task.Run(() => _host.UpdateVmmsService()).Wait();

                // Start WMI VM watcher
                using (new TimeMeter("StartVmWatcher"))
                    _vmWatcherId = _hvManager.StartVmWatcher(_host, VmWatcherCallback, null);

                // Prepare initialize context menu
                _mediaMenu = new ContextMenuStrip();
                // The disabled placeholder keeps OpenMedia usable while UpdateDvdMenuItems,
                // started below without being awaited, builds the real menu and swaps it in.
                _mediaMenu.Items.Add("Loading...").Enabled = false;
                // Update status
                UpdateBackgroundStatus();
                // Update Parent Snapshot Id
                UpdateParentSnapshotId();

                // Start update DVD list
                UpdateDvdMenuItems();

                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The watcher is stopped only if StartVmWatcher had returned an id; a failure
                // while stopping is logged so false is still returned.
                try
                {
                    // Stop watcher
                    if (Guid.Empty != _vmWatcherId)
                        _hvManager.StopVmWatcher(_vmWatcherId);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
                return false;
            }
        }

        /// <summary>
        /// Stops the WMI watcher before closing the manager it belongs to.
        /// </summary>
        public void Close()
        {
            if (Guid.Empty != _vmWatcherId)
                _hvManager.StopVmWatcher(_vmWatcherId);
            _hvManager.Close();
        }

        public string GetVersion()
        {
            return $"Version {ProductInfo.GetVersionString()}";
        }

        /// <summary>
        /// status receives the text the helper chooses from the literal strings passed in.
        /// </summary>
        public string GetLicenceStatus()
        {
            string status;

            PerHostLicensingHelper.GetLicenseStatus(
                ProductInfo.GetLicenseManagerDir(), ProductInfo.ManagerAndManagerPlus,
                out status,
                "Free version", "Full version", "Free version", "Invalid", "Need to activate", "Expired",
                "Expires in {0} days", "not activated", true, ProductInfo.TrialValidation);

            return status;
        }

        /// <summary>
        /// Returns the placeholder name before any VM is resolved.
        /// </summary>
        public string GetVmName()
        {
            return _vm != null ? _vm.Name : "<<Unknown>>";
        }

        public string GetLogin()
        {
            var login = _host.GetLoginPass().Key;
            if (!string.IsNullOrEmpty(login)
                && login.StartsWith(".\\")
                && !string.IsNullOrEmpty(_host.HostObjectName))
                return _host.HostObjectName + login.Substring(1);
            else
                return login;
        }

        /// <summary>
        /// Converts the stored password to a plain string for the console.
        /// </summary>
        public string GetPassword()
        {
            return _host.GetLoginPass().Value.ToUnsecureString();
        }

        public uint GetPort()
        {
            return _host.TerminalServiceListenerPort;
        }

        public bool SupportSendClipboardText()
        {
            return true;
        }

        public bool SupportCaptureScreen()
        {
            return true;
        }

        /// <summary>
        /// async void, so every failure must be caught here. The old thumbnail is disposed first,
        /// so a failed or skipped capture leaves nothing for StoreScreenshot.
        /// </summary>
        public async void CaptureScreen(int cx, int cy)
        {
            try
            {
                // Dispose existing image
                var vmThumbnailOld = Interlocked.Exchange(ref _vmThumbnail, null);
                if (vmThumbnailOld != null)
                    vmThumbnailOld.Dispose();

                // Capture new image
                var containerSize = new Size(cx, cy);
                // Size.IsEmpty is true only when both width and height are zero.
                if (!containerSize.IsEmpty)
                {
                    // ConfigureAwait(false) lets the conversion and the ScreenshotGenerated event
                    // run on a thread-pool thread.
                    var thumbnailImage = await _hvManager.GetVirtualSystemThumbnailImageAsync(_host, _vmId, (uint)containerSize.Width, (uint)containerSize.Height)
                        .ConfigureAwait(false);
                    if (thumbnailImage != null)
                    {
                        var vmThumbnail = new Bitmap(containerSize.Width, containerSize.Height, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                        var r = new Rectangle(new Point(0, 0), containerSize);
                        var vmThumbnailBitmapData = vmThumbnail.LockBits(r, System.Drawing.Imaging.ImageLockMode.WriteOnly, System.Drawing.Imaging.PixelFormat.Format32bppRgb);
                        // The thumbnail holds width * height 16bpp RGB565 pixels, 2 bytes each (a
                        // 640x480 capture is 614400 bytes); each becomes one 32bpp pixel, its 5, 6
                        // and 5 bits widened to 8 (Mono's GDI+ cannot lock or draw RGB565
                        // bitmaps). The bitmap's stride is width * 4. A shorter thumbnail array
                        // throws here, and the catch below only logs it.
                        var pixels = new int[containerSize.Width * containerSize.Height];
                        for (var i = 0; i < pixels.Length; i++)
                        {
                            // Pixels are read little-endian: the low byte comes first and the high
                            // byte is shifted left by 8.
                            var pixel = thumbnailImage[2 * i] | thumbnailImage[2 * i + 1] << 8;
                            // Each channel is scaled to 0..255. For example, pixel 0xF800 gives
                            // red 31*255/31=255 and green and blue 0, so the result is 0xFF0000;
                            // 0x07E0 gives green 63*255/63=255, or 0x00FF00. The top byte stays
                            // zero, and Format32bppRgb ignores it.
                            pixels[i] = (pixel >> 11 & 0x1F) * 255 / 31 << 16 | (pixel >> 5 & 0x3F) * 255 / 63 << 8 | (pixel & 0x1F) * 255 / 31;
                        }
                        Marshal.Copy(pixels, 0, vmThumbnailBitmapData.Scan0, pixels.Length);
                        vmThumbnail.UnlockBits(vmThumbnailBitmapData);
                        // The bitmap is published only after UnlockBits, so a reader never sees
                        // locked pixel data.
                        Interlocked.Exchange(ref _vmThumbnail, vmThumbnail);
                        OnScreenshotGenerated();
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }


        /// <summary>
        /// Copies the last captured thumbnail to the clipboard.
        /// </summary>
        public void StoreScreenshot()
        {
            // Taking the bitmap out of the field hands it to the clipboard, which keeps it (Mono's
            // clipboard reads the image only when it is pasted), so it is not disposed here. A
            // second call without a new capture does nothing.
            var thumbnail = Interlocked.Exchange(ref _vmThumbnail, null);
            if (thumbnail != null)
            {
                try
                {
                    // Clipboard access needs an STA thread. A failure here, that included, is only
                    // logged.
                    Clipboard.SetImage(thumbnail);
                }
                catch (Exception exc)
                {
                    Log.Error(exc);
                }
            }
        }

        /// <summary>
        /// Types the clipboard text into the VM through its virtual keyboard. Failures are logged
        /// and shown in a message box on the calling thread.
        /// </summary>
        public void SendClipboardText()
        {
            try
            {
                // http://stackoverflow.com/questions/205233/clipboard-gettext-not-returning-any-data-even-though-i-used-setdata-before
                // http://msdn.microsoft.com/ru-ru/library/ms649016.aspx http://support.microsoft.com/kb/814527
                var copeidText = Clipboard.GetText(_host.IsAtLeastWin2012 ? TextDataFormat.UnicodeText : TextDataFormat.Text).Replace("\r\n", "\n");
                // CRLF pairs are collapsed before typing, so "a\r\nb" reaches TypeText as "a\nb".
                TypeClipboardText(copeidText);
            }
            catch (Exception ex)
            {
                Log.Error(ex);

                MessageBox.Show(ex.Message, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        public string GetStatus()
        {
            return _statusText;
        }

        public string GetBackgroundStatus()
        {
            return _backgroundStatusText;
        }

        public string GetBackgroundTooltip()
        {
            return _backgroundTooltipText;
        }

        /// <summary>
        /// Central handler for action failures. Expected kinds are logged as warnings with just the
        /// message, and others as errors with the stack trace.
        /// </summary>
        void ProcessActionError(Exception ex)
        {
            if (ex is HyperVException || ex is InvalidOperationException
                || ex is COMException || ex is VmNotFoundException
                || ex is NotSupportedException)
                Log.Warn(ex.Message);
            else
                Log.Error(ex);

            // Runs through _uiFactory because callers are often continuations on thread-pool
            // threads. The status is cleared and the message shown on the UI thread.
            _uiFactory.StartNew(() =>
            {
                SetStatus(string.Empty);
                MessageBox.Show(ex.Message, ProductInfo.GetGuestConsoleTitle(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
            });
        }

        /// <summary>
        /// Power actions share one shape: set a progress status, await the manager, set a result
        /// status, raise connect or disconnect requests, then ActionItemsStateUpdated. Any
        /// exception goes to ProcessActionError.
        /// </summary>
        public async void Start()
        {
            try
            {
                SetStatus("Starting");
                // After this await the status events and the connect request may fire on a
                // thread-pool thread. The watcher also requests Connect when it sees the state
                // change to running.
                await _hvManager.StartVmAsync(_host, _vmId)
                    .ConfigureAwait(false);
                SetStatus("Started");
                Connect();
                UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        public async void TurnOff()
        {
            try
            {
                // Nothing happens unless ConfirmAction returns true.
                if (HyperVManagerPlugin.ConfirmAction(VmAction.TurnOff, new List<VMInfo>() { VmInfo }, "Confirmation.TurnOffDontAsk"))
                {
                    SetStatus("Turning off");
                    var res = await _hvManager.StopVmAsync(_host, _vmId)
                        .ConfigureAwait(false);
                    // The console session is dropped only when the manager reports the VM stopped.
                    if (res) Disconnect();
                    SetStatus("Turned off");
                    UpdateActionItemsState();
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        public async void Shutdown()
        {
            try
            {
                if (HyperVManagerPlugin.ConfirmAction(VmAction.Shutdown, new List<VMInfo>() { VmInfo }, "Confirmation.ShutdownDontAsk"))
                {
                    SetStatus("Shut downing");
                    var res = await _hvManager.ShutdownVmAsync(_host, _vmId)
                        .ConfigureAwait(false);
                    // The result decides both the disconnect and which of the two status texts is
                    // shown.
                    if (res) Disconnect();
                    SetStatus("Shut down " + (res ? "completed" : "failed"));
                    UpdateActionItemsState();
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        public async void Save()
        {
            try
            {
                SetStatus("Saving");
                // The session is dropped before saving starts. A false result clears the status
                // text instead of showing "Saved".
                Disconnect();
                var res = await _hvManager.SaveVmAsync(_host, _vmId)
                    .ConfigureAwait(false);
                SetStatus(res ? "Saved" : string.Empty);
                UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        /// <summary>
        /// Pausing leaves the console connected.
        /// </summary>
        public async void Pause()
        {
            try
            {
                SetStatus("Pausing");
                var res = await _hvManager.PauseVmAsync(_host, _vmId).ConfigureAwait(false);
                SetStatus(res ? "Paused" : string.Empty);
                UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        /// <summary>
        /// Reset keeps the console connected; only the status and action states change.
        /// </summary>
        public async void Reset()
        {
            try
            {
                if (HyperVManagerPlugin.ConfirmAction(VmAction.Reset, new List<VMInfo>() { VmInfo }, "Confirmation.ResetDontAsk"))
                {
                    SetStatus("Reseting");
                    var res = await _hvManager.ResetVmAsync(_host, _vmId)
                        .ConfigureAwait(false);
                    SetStatus(res ? "Reseted" : string.Empty);
                    UpdateActionItemsState();
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }
        public async void Resume()
        {
            try
            {
                SetStatus("Resuming");
                // Resuming uses the same StartVmAsync call as Start. Connect is requested whatever
                // the result.
                var res = await _hvManager.StartVmAsync(_host, _vmId)
                    .ConfigureAwait(false);
                SetStatus(res ? "Resumed" : string.Empty);

                Connect();

                UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }

        public async void Snapshot()
        {
            try
            {
                SetStatus("Creating Checkpoint");
                // The returned id becomes the revert target at once, so CanRevert turns true
                // without waiting for the watcher.
                _parentSnapshotId = await _hvManager.SnapshotVmAsync(_host, _vmId)
                    .ConfigureAwait(false);
                SetStatus("Checkpoint created");
                UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }

        /// <summary>
        /// While true, UpdateBackgroundStatus does nothing, so the off and on state changes the
        /// watcher reports during a revert keep the "reverting" text.
        /// </summary>
        private bool _ignoreUpdateBackgroundStatus = false;
        /// <summary>
        /// Disconnects, stops the VM if it was running or paused, reverts to _parentSnapshotId and
        /// starts the VM again only if it had been running or paused.
        /// </summary>
        public async void Revert()
        {
            try
            {
                if (HyperVManagerPlugin.ConfirmAction(VmAction.Revert, new List<VMInfo>() { VmInfo }, "Confirmation.RevertDontAsk"))
                {
                    _ignoreUpdateBackgroundStatus = true;
                    SetStatus("Reverting");
                    Disconnect();

                    // Read from the cached _vm state before the stop, because the stop changes it.
                    var wasRunning = IsRunning() || IsPaused();

                    if (wasRunning)
                    {
                        try
                        {
                            var stoped = await _hvManager.StopVmAsync(_host, _vmId)
                                .ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            // Try to revert even when VM not stopped
                            Log.Error(ex);
                        }
                    }

                    // Set directly, since the flag above blocks UpdateBackgroundStatus.
                    SetBackgroundStatus($"The virtual machine '{GetVmName()}' reverting", "");

                    // Runs even if the stop failed, as the catch above only logs.
                    var res = await _hvManager.RevertVmAsync(_host, _vmId, _parentSnapshotId)
                        .ConfigureAwait(false);

                    if (wasRunning)
                    {
                        var started = await _hvManager.StartVmAsync(_host, _vmId)
                            .ConfigureAwait(false);
                    }
                    SetStatus(res ? "Reverted" : string.Empty);
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
            finally
            {
                _ignoreUpdateBackgroundStatus = false;
            }
            // These two steps run after the try/finally, also when the user declines the
            // confirmation or the revert throws: the session closed above is connected again.
            Connect();
            UpdateActionItemsState();
        }

        /// <summary>
        /// Awaited without ConfigureAwait, so the continuation resumes on the calling context if
        /// there is one. The VM drive cache is then cleared so the rebuilt menu shows the inserted
        /// disc.
        /// </summary>
        public async void InsertIntegrationDisc()
        {
            try
            {
                await _hvManager.InsertIntegrationServicesDiscAsync(_host, _vmId, GetVmName());

                ResetVmDvdDrives();
                await UpdateDvdMenuItems()
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }

        public void About(IWin32Window owner)
        {
            try
            {
                using (var form = new AboutDialog(ProductInfo.GetGuestConsoleTitle(), -1))
                {
                    form.ShowDialog(owner);
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }

        /// <summary>
        /// With no argument, loads the VM by _vmId through the Wmi2 scope and stores it in _vm.
        /// With an argument, as the watcher does, _vm is already set by the caller and only VmInfo
        /// is rebuilt.
        /// </summary>
        private void GetVmInfo(ComputerSystem vmSystem = null)
        {
            if (null == vmSystem)
            {
                using (var vm = _host.GetVmById(_hvManager.GetManagementScope(_host, WmiConnectionType.Wmi2), _vmId))
                {
                    vmSystem = new ComputerSystem(vm);
                }
                _vm = vmSystem;
            }

            // Rebuilt on every call, so VmInfo always wraps the latest ComputerSystem.
            VmInfo = new VMInfo(_host, vmSystem);
        }

        /// <summary>
        /// Name-based lookup used by RunGuestConsole. It sets _vm and VmInfo and copies the VM's id
        /// into _vmId, so later id-based calls work as they do after Initialize.
        /// </summary>
        private void GetVmInfo(String vmName)
        {
            using (var vm = VirtCommonHelper.GetVmByName(_hvManager.GetManagementScope(_host, WmiConnectionType.Wmi2), vmName, "Msvm_ComputerSystem", true))
            {
                var vmSystem = new ComputerSystem(vm);

                _vm = vmSystem;

                VmInfo = new VMInfo(_host, vmSystem);

                _vmId = VmInfo.VmId;
            }
        }

        /// <summary>
        /// Shows the settings dialog modally. Exceptions go through ProcessActionError, which
        /// clears the status and shows the message.
        /// </summary>
        public void OpenVmSettings(IWin32Window owner)
        {
            try
            {
                using (var form = new EditVm(VmInfo, _hvManager))
                {
                    form.ShowDialog(owner);
                }
            }
            catch (Exception ex)
            {
                ProcessActionError(ex);
            }
        }

        public bool SupportMedia()
        {
            return true;
        }

        /// <summary>
        /// Shows whatever menu is current, the placeholder until rebuilt. It does nothing before
        /// Initialize has created one.
        /// </summary>
        public void OpenMedia(int x, int y)
        {
            _mediaMenu?.Show(x, y);
        }

        public bool GetSmartSizing()
        {
            var settings = ApplicationData.Current.RoamingSettings;
            // Read from roaming settings, falling back to false when the key is missing.
            var smartSizing = settings.GetValueOrDefault("GuestConsoleSmartSizing", defaultValue: false);

            Log.DebugFormat("Smart sizing {0}enabled", smartSizing ? string.Empty : "not ");

            return smartSizing;
        }

        public bool CanCtrlAltDel()
        {
            // Sending Ctrl+Alt+Del always enabled but TypeText does not support it
            return CanConnect();
        }

        /// <summary>
        /// Start is offered only for a powered-off or saved VM that is not in a transitional state.
        /// </summary>
        public bool CanStart()
        {
            return !IsPerformingOperation()
                && (IsPowerOff()
                    || IsSaved());
        }

        /// <summary>
        /// Exact inverse of CanStart. It is also true while the VM is in a transitional state,
        /// because CanStart is false then.
        /// </summary>
        public bool CanTurnOff()
        {
            return !CanStart();
        }

        public bool CanShutdown()
        {
            return !IsPerformingOperation()
                && IsRunning()
                ;
        }

        public bool CanSave()
        {
            return !IsPerformingOperation()
                && IsRunning();
        }

        public bool CanPause()
        {
            return !IsPerformingOperation()
                && IsRunning()
                ;
        }

        public bool CanReset()
        {
            return !IsPerformingOperation()
                && IsRunning();
        }

        public bool CanFullscreen()
        {
            return CanConnect()
                && !IsPerformingOperation()
                && IsRunning();
        }

        public bool CanResume()
        {
            return !IsPerformingOperation()
                && IsPaused();
        }

        /// <summary>
        /// Allowed in any settled state except paused, and not while the operational statuses show
        /// a checkpoint in progress.
        /// </summary>
        public bool CanSnapshot()
        {
            return !IsPerformingOperation()
                && !IsSnapshotting()
                && !IsPaused();
        }

        /// <summary>
        /// Depends only on a known revert target, not on power state, since Revert stops and
        /// restarts the VM itself.
        /// </summary>
        public bool CanRevert()
        {
            return !IsPerformingOperation()
                && _parentSnapshotId != Guid.Empty
                ;
        }

        public bool CanSendClipboardText()
        {
            return CanConnect()
                && !IsPerformingOperation();
        }

        public bool CanCaptureScreen()
        {
            return CanConnect()
                && !IsPerformingOperation();
        }

        /// <summary>
        /// False until a host is resolved, and for hosts where IsAtLeastWin2016 is true.
        /// </summary>
        public bool SupportInsertIntegrationDisc()
        {
            return _host != null && !_host.IsAtLeastWin2016;
        }

        public bool CanInsertIntegrationDisc()
        {
            return SupportInsertIntegrationDisc()
                && !IsPerformingOperation();
        }

        /// <summary>
        /// CanCtrlAltDel, CanFullscreen, CanSendClipboardText and CanCaptureScreen all build on
        /// this, so they all need a running VM.
        /// </summary>
        public bool CanConnect()
        {
            return IsRunning();
        }

        public bool CanOpenVmSetting()
        {
            return !IsPerformingOperation();
        }

        /// <summary>
        /// These state helpers read the cached _vm and need it set, which means RunGuestConsole or
        /// Initialize must have resolved the VM.
        /// </summary>
        private bool IsRunning()
        {
            return VmComputerSystemStateExt.IsRunning(_vm.State);
        }

        private bool IsPowerOff()
        {
            return _vm.State.IsPowerOff();
        }

        private bool IsSaved()
        {
            return VmComputerSystemStateExt.IsSaved(_vm.State);
        }

        private bool IsPaused()
        {
            return VmComputerSystemStateExt.IsPaused(_vm.State);
        }

        private bool IsPerformingOperation()
        {
            return VmComputerSystemStateExt.IsTemporaryState(_vm.State);
        }

        private bool IsSnapshotting()
        {
            return IsSnapshotting(_vm.Statuses);
        }

        /// <summary>
        /// A null status array counts as not snapshotting; any one of the three statuses counts as
        /// snapshotting.
        /// </summary>
        private static bool IsSnapshotting(VmComputerSystemOperationalStatus[] statuses)
        {
            return statuses != null && (statuses.Contains(VmComputerSystemOperationalStatus.MethodCodeInProgress) || statuses.Contains(VmComputerSystemOperationalStatus.SavedState) ||
                   statuses.Contains(VmComputerSystemOperationalStatus.SnapshottingInProcess));
        }

        /// <summary>
        /// Called for WMI changes on the host. Only instances whose Name parses to _vmId are
        /// handled. Modify refreshes the cached VM and raises the matching updates; Delete requests
        /// exit; other operations are ignored.
        /// </summary>
        private void VmWatcherCallback(WmiChangeInfo changeInfo)
        {
            using (var managementBaseObject = changeInfo.TargetInstance)
            {
                Guid guid;
                if (!Guid.TryParse(managementBaseObject["Name"].ToString(), out guid) || guid != _vmId)
                    return;
                switch (changeInfo.Operation)
                {
                    case WmiOperation.Modify:
                        // The new object reuses the scope of the previous _vm.
                        var newVm = new ComputerSystem(_vm.Scope, managementBaseObject);
                        var updateName = newVm.Name != GetVmName();

                        // When a checkpoint operation has just ended (old statuses snapshotting,
                        // new not), the revert target is reloaded.
                        if (IsSnapshotting(_vm.Statuses) && !IsSnapshotting(newVm.Statuses))
                            UpdateParentSnapshotId();

                        // Name and state are compared before _vm is replaced, because both
                        // comparisons need the previous instance.
                        var updateState = !(newVm.State == _vm.State);

                        _vm = newVm;

                        // Passing the new object skips the WMI lookup and only rebuilds VmInfo.
                        GetVmInfo(_vm);

                        // The background text contains the VM name, so a rename refreshes it.
                        if (updateName)
                        {
                            OnVmNameUpdated();
                            SetStatus(string.Empty);
                            UpdateBackgroundStatus();
                        }

                        UpdateActionItemsState();

                        if (updateState)
                        {
                            UpdateBackgroundStatus();

                            // Any change into a running state requests a connect, covering starts
                            // made outside this console.
                            if (VmComputerSystemStateExt.IsRunning(_vm.State))
                                Connect();
                        }
                        break;

                    // The VM was removed from the host, so the console is asked to close.
                    case WmiOperation.Delete:
                        RequestExit();
                        break;
                }
            }
        }

        /// <summary>
        /// Failures are logged and rethrown with a fixed message, which is the text
        /// SendClipboardText shows. A nonzero code first becomes "WMI Return code: n".
        /// </summary>
        private void TypeClipboardText(string text)
        {
            try
            {
                // The VM object is fetched fresh by id in the cached scope for each send and
                // disposed afterwards.
                using (var vm = VirtCommonHelper.GetVmById(_vm.Scope, _vm.VmId, "Msvm_ComputerSystem"))
                {
                    var result = TypeText(vm, text);
                    if (result != 0U)
                        throw new InvalidOperationException($"WMI Return code: {result}");
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                throw new Exception("Could not send keys to virtual machine.", ex);
            }
        }

        /// <summary>
        /// Passes the whole string to the VM keyboard's WMI TypeText method as asciiText and
        /// returns its ReturnValue.
        /// </summary>
        private static uint TypeText(ManagementObject vm, string text)
        {
            using (var keyboard = VirtCommonHelper.GetComputerKeyboard(vm))
            {
                if (keyboard != null)
                {
                    using (var typeTextMethodParameters = keyboard.RetryGetMethodParameters("TypeText"))
                    {
                        typeTextMethodParameters["asciiText"] = text;
                        using (var inParams = keyboard.RetryInvokeMethod("TypeText", typeTextMethodParameters))
                        {
                            if (inParams != null)
                            {
                                var returnValue = inParams["ReturnValue"];
                                return (uint)returnValue != 0U
                                    ? (uint)returnValue
                                    : 0U;
                            }
                        }
                    }
                }
            }
            // Reached when there is no keyboard object or no output parameters. The nonzero value
            // makes TypeClipboardText throw.
            return 0xFFFF;
        }

        /// <summary>
        /// Skipped during a revert and while the VM is in a transitional state, so the text changes
        /// only once the state settles. Any state IsRunning rejects shows the turned-off text; a
        /// running VM clears it.
        /// </summary>
        private void UpdateBackgroundStatus()
        {
            if (_ignoreUpdateBackgroundStatus)
                return;

            if (IsPerformingOperation())
                return;

            if (!IsRunning())
                SetBackgroundStatus($"The virtual machine '{GetVmName()}' is turned off", "To start the vritual machine, select 'Start' from Action menu");
            else
                SetBackgroundStatus(string.Empty, "");
        }

        private void UpdateParentSnapshotId()
        {
            // Takes the first entry from GetSnapshots whose IsSnapshot is false and uses its
            // ParentId.
            var parentSnapshot = _hvManager.GetSnapshots(_host, _vmId).FirstOrDefault(s => !s.IsSnapshot);
            // ActionItemsStateUpdated is raised only on a real change. No matching entry keeps the
            // old target.
            if (parentSnapshot != null && _parentSnapshotId != parentSnapshot.ParentId)
            {
                _parentSnapshotId = parentSnapshot.ParentId;
                UpdateActionItemsState();
            }
        }

        /// <summary>
        /// Waits for both drive lists, then builds a fresh menu under the data lock. If either list
        /// is null the menu is empty. No VM drives gives a disabled "No DVD Drives" item, and a
        /// saved VM a disabled "DVD Drive" item. Otherwise there is one submenu per VM drive.
        /// </summary>
        private async Task<ContextMenuStrip> BuildMediaMenu()
        {
            // The lock is taken only after these awaits, because a C# lock block cannot contain an
            // await.
            await this.GetHostDvdDrives();
            await this.GetVmDvdDrives();

            lock (_syncDvdDriveInformation)
            {
                var mediaMenu = new ContextMenuStrip();

                var captureItems = new List<Tuple<string, bool>>();
                if (_vmDvdDrives != null && _dvdDrives != null)
                {
                    if (!_vmDvdDrives.Any())
                    {
                        mediaMenu.Items.Add("No DVD Drives").Enabled = false;
                        return mediaMenu;
                    }
                    if (IsSaved())
                    {
                        mediaMenu.Items.Add("DVD Drive").Enabled = false;
                        return mediaMenu;
                    }

                    // Find captured drive for each host dvd drive
                    foreach (var dvdDrive in _dvdDrives)
                    {
                        // Marks each host drive as taken when any VM drive's Connection equals its
                        // value, regardless of which VM drive holds it.
                        try
                        {
                            captureItems.Add(_vmDvdDrives.Any(di => di.Connection == dvdDrive.Value)
                                ? new Tuple<string, bool>(dvdDrive.Key, true)
                                : new Tuple<string, bool>(dvdDrive.Key, false));
                        }
                        catch (Exception ex)
                        {
                            Log.Error(ex);
                        }
                    }

                    foreach (var vmDvdDrive in _vmDvdDrives)
                    {
                        var dvdMenuItem = (ToolStripMenuItem)mediaMenu.Items.Add("DVD Drive");
                        // DvdMenuItemClick finds the drive a clicked subitem belongs to through
                        // this Tag on the parent item.
                        dvdMenuItem.Tag = vmDvdDrive;

                        string capturedDrive = null;

                        // Add Eject menu item
                        ToolStripMenuItem captureMenuItem;
                        if (!string.IsNullOrEmpty(vmDvdDrive.Connection))
                        {
                            // A connection matching a host drive shows "Uncapture D:". Any other
                            // connection is treated as an image and shows its file name, for
                            // example "Eject win.iso" for "C:\iso\win.iso".
                            capturedDrive = _dvdDrives.FirstOrDefault(d => d.Value == vmDvdDrive.Connection).Key;
                            if (!string.IsNullOrEmpty(capturedDrive))
                            {
                                captureMenuItem = new ToolStripMenuItem($"Uncapture {capturedDrive}")
                                { Tag = $"Eject" };
                            }
                            else
                            {
                                captureMenuItem = new ToolStripMenuItem($"Eject {Path.GetFileName(vmDvdDrive.Connection)}")
                                { Tag = $"Eject" };
                            }
                        }
                        else
                        {
                            // An empty connection gives a disabled Eject item with no Tag, which
                            // the click handler ignores.
                            captureMenuItem = new ToolStripMenuItem("Eject") { Enabled = false };
                        }
                        captureMenuItem.Click += this.DvdMenuItemClick;
                        dvdMenuItem.DropDownItems.Add(captureMenuItem);

                        dvdMenuItem.DropDownItems.Add(new ToolStripSeparator());

                        // Add Insert menu item
                        var insertMenuItem = new ToolStripMenuItem("Insert Disk...")
                        { Tag = "InsertDVDDisk" };
                        insertMenuItem.Click += this.DvdMenuItemClick;
                        dvdMenuItem.DropDownItems.Add(insertMenuItem);

                        // Add Capture menu items only when has available drives
                        if (_dvdDrives.Any())
                        {
                            dvdMenuItem.DropDownItems.Add(new ToolStripSeparator());

                            // Each capture item is checked when this drive holds that host drive,
                            // and disabled when any VM drive holds it. With host drives D: and E:
                            // and this drive holding D:, "Capture D:" is checked and disabled and
                            // "Capture E:" is enabled.
                            var captureMenuItems = captureItems.Select(tuple => new ToolStripMenuItem("Capture " + tuple.Item1)
                            {
                                Tag = "Capture " + tuple.Item1,
                                Checked = tuple.Item1 == capturedDrive,
                                Enabled = !tuple.Item2,
                            }).OfType<ToolStripItem>().ToList();

                            captureMenuItems.ForEach(m => m.Click += this.DvdMenuItemClick);

                            dvdMenuItem.DropDownItems.AddRange(captureMenuItems.ToArray());
                        }
                    }
                }

                return mediaMenu;
            }
        }

        /// <summary>
        /// Builds the new menu before touching the old one, so a failed build keeps the current
        /// menu. Errors closing or disposing the old menu are logged and the swap still happens.
        /// </summary>
        private async Task UpdateDvdMenuItems()
        {
            try
            {
                var mediaMenu = await this.BuildMediaMenu();

                try
                {
                    if (_mediaMenu != null)
                    {
                        _mediaMenu.Close();
                        _mediaMenu.Dispose();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
                _mediaMenu = mediaMenu;
            }
            catch (VmNotFoundException exc)
            {
                Log.Error(exc.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// async void click handler for all DVD subitems; errors are only logged. It dispatches on
        /// the item's string Tag and works on the DvdDriveInfo held by the parent item.
        /// </summary>
        private async void DvdMenuItemClick(object sender, EventArgs eventArgs)
        {
            try
            {
                var item = sender as ToolStripMenuItem;
                if (item != null)
                {
                    var vmDvdDrive = item.OwnerItem.Tag as DvdDriveInfo;
                    var tag = item.Tag as string;
                    if (vmDvdDrive != null && tag != null)
                    {
                        // A cancelled dialog returns an empty path, and nothing is changed.
                        if (tag == "InsertDVDDisk")
                        {
                            var isoPath = UI.IsoFileDialog.ShowDialog(item.Owner,
                                _hvManager.GetManagementScope(_host, WmiConnectionType.Wmi1), null);
                            if (!string.IsNullOrEmpty(isoPath))
                            {
                                vmDvdDrive.SetConnection(isoPath);
                                await this.ProcessAction(tag, new[] { vmDvdDrive });
                            }
                        }
                        else if (tag.StartsWith("Capture"))
                        {
                            // A capture tag has the form "Capture <key>", and the second part is
                            // looked up among the host drives.
                            var tagParams = tag.Split(' ');
                            if (tagParams.Length > 1)
                            {
                                vmDvdDrive.SetConnection(_dvdDrives.FirstOrDefault(di => di.Key == tagParams[1]).Value);
                                // An unknown key yields a null connection, and the capture is
                                // skipped.
                                if (!string.IsNullOrEmpty(vmDvdDrive.Connection))
                                {
                                    await this.ProcessAction("Capture", new[] { vmDvdDrive });
                                }
                            }
                        }
                        else if (tag.StartsWith("Eject"))
                        {
                            await this.ProcessAction("Eject", new[] { vmDvdDrive });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Insert and Capture both call ConnectDvdDiskAsync, using the connection already set on
        /// the drive by the click handler. Null or empty parameters, a first parameter that is not
        /// a DvdDriveInfo or an unknown action name skip straight to the state update.
        /// </summary>
        private async Task ProcessAction(string actionName, object[] parameters = null)
        {
            try
            {
                if (parameters != null && parameters.Any())
                {
                    var driveInfo = parameters[0] as DvdDriveInfo;
                    if (driveInfo != null)
                    {
                        switch (actionName)
                        {
                            case "InsertDVDDisk":
                                await this._hvManager.ConnectDvdDiskAsync(this._host, this._vmId, driveInfo);
                                break;

                            case "Eject":
                                await this._hvManager.EjectDvdAsync(this._host, this._vmId, driveInfo);
                                break;

                            case "Capture":
                                await this._hvManager.ConnectDvdDiskAsync(this._host, this._vmId, driveInfo);
                                break;
                        }
                    }
                }
                this.UpdateActionItemsState();
            }
            catch (Exception ex)
            {
                this.ProcessActionError(ex);
            }

            // Runs whether or not the action failed, so the menu is rebuilt from freshly loaded VM
            // drive data.
            try
            {
                ResetVmDvdDrives();
                await this.UpdateDvdMenuItems()
                    .ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Creates the shared host drive task once under its lock, and concurrent callers await the
        /// same task. It is never reset, so a fault is rethrown to every later caller.
        /// </summary>
        private async Task GetHostDvdDrives()
        {
            lock (SyncGetHostDvdTask)
            {
                if (_getHostDvdTask == null)
                    _getHostDvdTask = Task.Run(async () =>
                    {
                        // Generation 2 VMs get an empty host drive dictionary, so their menus
                        // offer no capture items.
                        if (this.VmInfo.GetGeneration() == VirtualSystemSubType.Generation2)
                        {
                            lock (_syncDvdDriveInformation)
                            {
                                _dvdDrives = new Dictionary<string, string>();
                            }
                        }
                        else
                        {
                            var dvdDrives = await _hvManager.GetHostDvdRomDrivesAsync(_host)
                                .ConfigureAwait(false);
                            lock (_syncDvdDriveInformation)
                            {
                                _dvdDrives = dvdDrives;
                            }
                        }
                    });
            }
            await _getHostDvdTask;
        }

        /// <summary>
        /// Same shared-task pattern for the VM's drives, except ResetVmDvdDrives can clear the task
        /// so the next call reloads.
        /// </summary>
        private async Task GetVmDvdDrives()
        {
            lock (SyncGetVmDvdTask)
            {
                if (_getVmDvdTask == null)
                    _getVmDvdTask = Task.Run(async () =>
                    {
                        var vmDvdDrives = await _hvManager.GetVmDvdDrivesAsync(_host, _vmId)
                            .ConfigureAwait(false);
                        lock (_syncDvdDriveInformation)
                        {
                            _vmDvdDrives = vmDvdDrives;
                        }
                    });
            }
            await _getVmDvdTask;
        }

        /// <summary>
        /// Clearing takes the same lock as creation. A task already running still finishes and
        /// writes its result.
        /// </summary>
        private void ResetVmDvdDrives()
        {
            lock (SyncGetVmDvdTask)
            {
                _getVmDvdTask = null;
            }
        }

        /// <summary>
        /// This and the other raise helpers below catch and log subscriber exceptions, so a failing
        /// handler never aborts the action that raised the event.
        /// </summary>
        private void UpdateActionItemsState()
        {
            try
            {
                ActionItemsStateUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// The text is stored before the event fires, so a handler calling GetStatus sees the new
        /// value.
        /// </summary>
        private void SetStatus(string statusText)
        {
            try
            {
                _statusText = statusText;
                StatusUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Both texts are stored before the event, so GetBackgroundStatus and GetBackgroundTooltip
        /// return a matching pair inside the handler.
        /// </summary>
        private void SetBackgroundStatus(string statusText, string tooltipText = "")
        {
            try
            {
                _backgroundStatusText = statusText;
                _backgroundTooltipText = tooltipText;
                BackgroundStatusUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void RequestExit()
        {
            try
            {
                ExitRequested?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void Connect()
        {
            try
            {
                ConnectRequested?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void Disconnect()
        {
            try
            {
                DisconnectRequested?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void OnVmNameUpdated()
        {
            try
            {
                VmNameUpdated?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("OnVmNameUpdated failed", ex);
            }
        }

        private void OnScreenshotGenerated()
        {
            try
            {
                ScreenshotGenerated?.Invoke();
            }
            catch (Exception ex)
            {
                Log.Error("OnScreenshotGenerated failed", ex);
            }
        }
    }
}
