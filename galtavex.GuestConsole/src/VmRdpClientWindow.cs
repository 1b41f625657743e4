using AxMSTSCLib;
using LorreTro.VmConsole.DotNetHelper;
using LorreTro.Helpers;
using LorreTro.UI;
using LorreTro.Manager.Tools;
using LorreTro.VmConsole.Properties;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using log4net;
using Microsoft.Win32;
using MSTSCLib;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace LorreTro.VmConsole
{
    internal sealed partial class VmRdpClientWindow : Form
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ServerDetails _sd;
        private RdpClient _rdpClient;
        private bool _rdpConnecting;
        private bool _rdpConnected;
        private bool _rdpClosing;
        private readonly IHyperVPlugin _hvp;
        private readonly bool _isEnhancedMode;

        public event Connected Connected;
        public event Connecting Connecting;
        public event LoginComplete LoginComplete;
        public event Disconnected Disconnected;
        public delegate void AsyncInvokeTypeClipboardText(ManagementScope scope, string text);

        private IContainer components = null;
        private MenuStrip vmRdpConsoleMenuStrip;
        private ToolStrip vmRdpConsoleToolStrip;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnFullscreen;
        private StatusStrip vmRdpConsoleStatusStrip;
        private ToolStripStatusLabel lblStatus;
        private Panel vmRdpConsolePanel;
        private ToolStripMenuItem actionToolStripMenuItem;
        private ToolStripMenuItem ctrlAltDelToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem fullscreenToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        private ToolStripMenuItem startToolStripMenuItem;
        private ToolStripMenuItem shutdownToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem saveToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem pauseToolStripMenuItem;
        private ToolStripMenuItem resetToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripMenuItem snapshotToolStripMenuItem;
        private ToolStripMenuItem revertToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripMenuItem insertIntegrationDiscToolStripMenuItem;
        private ToolStripMenuItem turnOffToolStripMenuItem;
        private ToolStripButton btnStart;
        private ToolStripButton btnTurnOff;
        private ToolStripButton btnShutdown;
        private ToolStripButton btnSave;
        private ToolStripButton btnPause;
        private ToolStripButton btnReset;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton btnSnapshot;
        private ToolStripButton btnRevert;
        private ToolStripButton btnResume;
        private ToolStripMenuItem resumeToolStripMenuItem;
        private ToolStripMenuItem mediaToolStripMenuItem;
        private ToolStripButton btnCtrlAltDel;
        private Label labelStatus;

        private ToolStripMenuItem clipboardToolStripMenuItem;
        private ToolStripMenuItem typeClipboardTextToolStripMenuItem;
        private ToolStripMenuItem captureScreenToolStripMenuItem;

        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton btnSettings;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem settingsToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripMenuItem exitToolStripMenuItem;
        private TextBox textBoxTooltip;

        public VmRdpClientWindow(ServerDetails sd, IHyperVPlugin hvp)
        {
            try
            {
                using (new TimeMeter("VmRdpClientWindow initialize"))
                {
                    InitializeComponent();
                    
                    Text = GetWindowTitle();
                    aboutToolStripMenuItem.Text = string.Concat("About ", ProductInfo.GetGuestConsoleTitle());

                    btnCtrlAltDel.Image = Images.GetToolbarImage(Images.IconToolbar.CTRLATLDeL);
                    btnStart.Image = Images.GetToolbarImage(Images.IconToolbar.Start);
                    btnTurnOff.Image = Images.GetToolbarImage(Images.IconToolbar.Stop);
                    btnShutdown.Image = Images.GetToolbarImage(Images.IconToolbar.Shut);
                    btnSave.Image = Images.GetToolbarImage(Images.IconToolbar.Save);
                    btnPause.Image = Images.GetToolbarImage(Images.IconToolbar.Pause);
                    btnResume.Image = Images.GetToolbarImage(Images.IconToolbar.Resume);
                    btnReset.Image = Images.GetToolbarImage(Images.IconToolbar.Reset);
                    btnSnapshot.Image = Images.GetToolbarImage(Images.IconToolbar.CheckPoint);
                    btnRevert.Image = Images.GetToolbarImage(Images.IconToolbar.Revert);
                    btnFullscreen.Image = Images.GetToolbarImage(Images.IconToolbar.Fullscreen);

                    btnSettings.Image = Images.GetToolbarImage(Images.IconToolbar.Settings);

                    _sd = sd;
                }
                _hvp = hvp;
                using (new TimeMeter("Initialize plugin"))
                {
                    InitializePluginEvents();

                    var vmId = _sd.VmId;
                    // A VmId containing ';' selects enhanced mode. Only the part before the first
                    // ';' is the VM id given to the plugin, while the full string is still passed
                    // to the control as PCB in SetSettings.
                    var token = _sd.VmId.IndexOf(';');
                    if (-1 != token)
                    {
                        vmId = _sd.VmId.Substring(0, token);
                        _isEnhancedMode = true;
                        // Enhanced mode needs an explicit desktop size. When neither dimension was
                        // given it defaults to 1024x768; a single zero dimension is left as it is.
                        if (0 == _sd.DesktopWidth && 0 == _sd.DesktopHeight)
                        {
                            _sd.DesktopWidth = 1024;
                            _sd.DesktopHeight = 768;
                        }
                    }
                    _hvp.Initialize(_sd.Server, vmId, _sd.HostId);
                    var login = _hvp.GetLogin();
                    var res = LogonHelper.GetDomainAndUserName(login, null);
                    // A domain of "." is treated as "no domain", so SetAuthOptions leaves the
                    // control's Domain unset.
                    _sd.Domain = (res.Item1 == ".") ? null : res.Item1;
                    _sd.Username = login;
                    _sd.Password = _hvp.GetPassword();
                    _sd.Port = (int)_hvp.GetPort();

                    Text = GetWindowTitle();
                }
                toolStripSeparator5.Visible = insertIntegrationDiscToolStripMenuItem.Visible = _hvp.SupportInsertIntegrationDisc();
            }
            catch (Exception ex)
            {
                if (ex is VmNotFoundException || ex is COMException)
                    Log.ErrorFormat("VM window initialization failed: {0}", ex.Message);
                else
                    Log.Error("VM window initialization failed", ex);
                // Any initialization failure shuts the application down and still rethrows, so the
                // caller sees the original exception.
                ApplicationExit();
                throw;
            }
        }

        public string WindowTitle
        {
            get { return ProductInfo.GetGuestConsoleTitle(); }
        }

        private bool IsRunning()
        {
            return _hvp.CanConnect();
        }

        private void InitializePluginEvents()
        {
            _hvp.StatusUpdated += () => SetStatus(_hvp.GetStatus());
            _hvp.ActionItemsStateUpdated += UpdateActionItemsState;
            _hvp.BackgroundStatusUpdated += () => SetBackgroundStatusText(_hvp.GetBackgroundStatus(), _hvp.GetBackgroundTooltip());
            _hvp.DisconnectRequested += Disconnect;
            _hvp.ConnectRequested += Connect;
            _hvp.ExitRequested += ApplicationExit;
            _hvp.ScreenshotGenerated += CaptureScreen;
            _hvp.VmNameUpdated += () => { Text = GetWindowTitle(); };
        }

        void InitializeControlEvents()
        {
            FormClosing += RdpClientWindowFormClosing;

            _rdpClient.OnConnecting += RdpClientOnConnecting;
            _rdpClient.OnConnected += RdpClientOnConnected;
            _rdpClient.OnLoginComplete += RdpClientOnLoginComplete;
            _rdpClient.OnDisconnected += RdpClientOnDisconnected;

            _rdpClient.OnEnterFullScreenMode += RdpClientOnEnterFullScreenMode;

            _rdpClient.OnLeaveFullScreenMode += RdpClientOnLeaveFullScreenMode;
            _rdpClient.SizeChanged += RdpClientSizeChanged;
            _rdpClient.PreviewKeyDown += (sender, e) => OnKeyDown(new KeyEventArgs(e.KeyCode));
            _rdpClient.OnRemoteDesktopSizeChange += RdpClientOnRemoteDesktopSizeChange;
        }

        private void RdpClientOnRemoteDesktopSizeChange(object sender, IMsTscAxEvents_OnRemoteDesktopSizeChangeEvent e)
        {
            ResizeToOptimalSize(true);
        }

        private void RdpClientSizeChanged(object sender, EventArgs e)
        {
        }

        private void RdpClientOnEnterFullScreenMode(object sender, EventArgs e)
        {
        }

        private void RdpClientOnLeaveFullScreenMode(object sender, EventArgs e)
        {
            ResizeToOptimalSize();
        }

        private void SetDeviceRedirectionOptions()
        {
            if (_isEnhancedMode)
            {
                // The drive list is read before dynamic drive redirection is switched on. The
                // result is not used afterwards.
                var scriptableOcx = _rdpClient.GetOcx() as IMsRdpClientNonScriptable3;
                if (null != scriptableOcx)
                {
                    IMsRdpDriveCollection drives = scriptableOcx.DriveCollection;
                    var tmpDrivesNames = Enumerable.Range(0, (int)drives.DriveCount)
                        .Select(idx => drives.get_DriveByIndex((uint)idx)).ToList();
                    scriptableOcx.RedirectDynamicDevices = true;
                    scriptableOcx.RedirectDynamicDrives = true;
                }

                _rdpClient.AdvancedSettings8.RedirectPOSDevices = true;
                _rdpClient.AdvancedSettings8.RedirectPorts = true;
                _rdpClient.AdvancedSettings8.RedirectDrives = true;
                _rdpClient.AdvancedSettings8.RedirectPrinters = true;
                _rdpClient.AdvancedSettings8.RedirectSmartCards = true;
                _rdpClient.AdvancedSettings8.RedirectClipboard = true;
            }
            else
            {
                _rdpClient.AdvancedSettings8.RedirectDrives = false;
                _rdpClient.AdvancedSettings8.RedirectPrinters = false;
                _rdpClient.AdvancedSettings8.RedirectSmartCards = false;
                _rdpClient.AdvancedSettings8.RedirectClipboard = true;
            }
        }

        private void SetAuthOptions()
        {
            if (!string.IsNullOrEmpty(_sd.Domain)) _rdpClient.Domain = _sd.Domain;
            if (!string.IsNullOrEmpty(_sd.Username))
            {
                _rdpClient.UserName = _sd.Username;
                if (!string.IsNullOrEmpty(_sd.Password))
                {
                    _rdpClient.AdvancedSettings8.ClearTextPassword = _sd.Password;
                    // The authentication level is raised only when a password is actually supplied
                    // along with a user name.
                    _rdpClient.AdvancedSettings8.AuthenticationLevel = 2;
                }
            }

            // There can be cases when SecurityProviders doesn't include CredSsp. An attempt to set it
            // leads to error "Client doesn't support requested security...". Changing SecurityProviders
            // in Hyper-V Manager requires host reboot and is impractical.
            // So let's just write to log a warning when this is the case - just to help solving any
            // possible issues.
            try
            {
                _rdpClient.AdvancedSettings8.EnableCredSspSupport = true;
                _rdpClient.AdvancedSettings8.NegotiateSecurityLayer = false;
            }
            catch (ArgumentException ex)
            {
                Log.WarnFormat("Set NegotiateSecurityLayer failed. Possible CredSsp is not supported in SecurityProviders. Error: {0}", ex.Message);
            }
        }

        internal class MsRdpClientNonScriptableWrapper
        {
            /// <summary>
            /// Hand-declared COM view of the control's non-scriptable interface. The member order
            /// defines the vtable layout, so methods must not be reordered, removed or inserted;
            /// SendKeys is reached by its slot position, not by name.
            /// </summary>
            [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("2F079C4C-87B2-4AFD-97AB-20CDB43038AE")]
            private interface IMsRdpClientNonScriptableSendkeys
            {
                [DispId(1)]
                string ClearTextPassword { set; }

                [DispId(2)]
                string PortablePassword { set; get; }

                [DispId(3)]
                string PortableSalt { set; get; }

                [DispId(4)]
                string BinaryPassword { get; set; }

                [DispId(5)]
                string BinarySalt { get; set; }

                void ResetPassword();

                void NotifyRedirectDeviceChange(uint wParam, int lParam);

                unsafe void SendKeys(int numKeys, int* pbArrayKeyUp, int* plKeyData);
            };

            private readonly IMsRdpClientNonScriptableSendkeys _comInterface;

            public MsRdpClientNonScriptableWrapper(object ocx)
            {
                _comInterface = (IMsRdpClientNonScriptableSendkeys)ocx;
            }

            public unsafe void SendKeys(int[] keyScanCodes, int[] keyReleased)
            {
                // Both arrays are pinned and passed as raw pointers with one shared count, so
                // unequal lengths would let the native side read past the shorter array.
                if (keyScanCodes.Length != keyReleased.Length) throw new ArgumentException("MsRdpClientNonScriptableWrapper.SendKeys: Array size must match");
                fixed (int* pScanCodes = keyScanCodes)
                    fixed (int* pKeyReleased = keyReleased)
                    {
                        // The wrapper's own parameter order is (scan codes, released flags), but
                        // the COM slot takes the released-flag array second and the key data
                        // third, so the pointers are passed crossed here. Keep this order in step
                        // with the interface declaration above; swapping either one alone changes
                        // which array the control reads as key data.
                        _comInterface.SendKeys(keyScanCodes.Length, pKeyReleased, pScanCodes);
                    }
            }

            private static int GetScanCode(Keys key)
            {
                return Utils.GetScanCode((uint)key);
            }

            public void SendKeys(Keys[] keys)
            {
                // Each key is sent twice, once pressed and once released, so the arrays hold 2 *
                // keys.Length entries. For Ctrl, Alt, Del that is 6: three presses in the given
                // order, then three releases in reverse order (Del, Alt, Ctrl), so modifiers stay
                // held until the main key is let go.
                var keyCount = keys.Length * 2;
                var keyCodes = new int[keyCount];
                var keyReleased = new int[keyCount];
                int i = 0;
                // keyReleased entries for the press half stay 0 from array initialization; only
                // the release half is set to 1 below.
                foreach (var key in keys) keyCodes[i++] = GetScanCode(key);

                for (var j = keys.Length - 1; j >= 0; j--)
                {
                    keyCodes[i] = GetScanCode(keys[j]);
                    keyReleased[i++] = 1;
                }
                SendKeys(keyCodes, keyReleased);
            }
        }

        private void SetSettings()
        {
            _rdpClient.Server = _sd.Server;
            if (0 < _sd.ColorDepth) _rdpClient.ColorDepth = _sd.ColorDepth;
            if (0 < _sd.DesktopWidth) _rdpClient.DesktopWidth = _sd.DesktopWidth;
            if (0 < _sd.DesktopHeight) _rdpClient.DesktopHeight = _sd.DesktopHeight;
            _rdpClient.FullScreen = _sd.FullScreen;
            _rdpClient.BackColor = Color.Black;

            _rdpClient.AdvancedSettings8.allowBackgroundInput = -1;
            _rdpClient.AdvancedSettings8.AcceleratorPassthrough = -1;
            _rdpClient.AdvancedSettings8.Compress = -1;
            _rdpClient.AdvancedSettings8.BitmapPersistence = -1;
            _rdpClient.AdvancedSettings8.BitmapPeristence = -1;
            _rdpClient.AdvancedSettings8.BitmapCacheSize = 32;
            _rdpClient.AdvancedSettings8.BitmapVirtualCacheSize = 32;
            _rdpClient.AdvancedSettings8.CachePersistenceActive = -1;

            // The port from the plugin is used when nonzero; 0 falls back to 2179.
            _rdpClient.AdvancedSettings8.RDPPort = _sd.Port != 0 ? _sd.Port : 2179;

            SetDeviceRedirectionOptions();

            _rdpClient.AdvancedSettings8.SmartSizing = _hvp.GetSmartSizing();

            // EnableWindowsKey below relies on this keyboard hook mode.
            _rdpClient.SecuredSettings2.KeyboardHookMode = 1;

            // The full VmId, including any ';' suffix, is sent as the pre-connection blob that
            // picks the target VM on the host.
            _rdpClient.AdvancedSettings8.PCB = _sd.VmId;

            _rdpClient.AdvancedSettings8.AuthenticationServiceClass = "Microsoft Virtual Console Service";

            SetAuthOptions();

            // These settings are set in their own try so that a failure only gets logged; the
            // panel text after it and the connect in Load still happen.
            try
            {
                _rdpClient.AdvancedSettings8.EnableAutoReconnect = true;
                _rdpClient.AdvancedSettings8.GrabFocusOnConnect = true;
                _rdpClient.AdvancedSettings8.DisplayConnectionBar = true;
                _rdpClient.AdvancedSettings8.EnableWindowsKey = 1; //Depends on the keyboard hook mode
                _rdpClient.AdvancedSettings8.ContainerHandledFullScreen = 0;
                _rdpClient.FullScreenTitle = GetFullVmName();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            vmRdpConsolePanel.Text = GetFullVmName();
        }

        private string GetWindowTitle()
        {
            var title = ProductInfo.GetGuestConsoleTitle();
            if (_hvp == null || (_sd == null))
                return title;

            var name = GetFullVmName();
            return string.IsNullOrEmpty(name) ? title : name + " - " + title;
        }

        string GetFullVmName()
        {
            return string.Format("{0} on {1}", _hvp.GetVmName(), _sd.Server);
        }

        private void ResizeToOptimalSize(bool initial = false)
        {
            if (InvokeRequired)
            {
                // Plugin events can arrive on other threads, so UI work is marshalled to the UI
                // thread. This call is asynchronous, so the resize happens after the caller
                // returns.
                BeginInvoke(new Action<bool>(ResizeToOptimalSize), initial);
                return;
            }

            using (new WaitCursor())
            {
                try
                {
                    // On a remote size change the requested desktop size is used; otherwise the
                    // size of the control's inner container window is measured. That measurement
                    // can be 0x0 when the window is not found.
                    var containerSize = initial ?
                        new Size(_rdpClient.DesktopWidth, _rdpClient.DesktopHeight)
                        : GetContainerSize();

                    // The window height is the content height plus each visible strip, so hidden
                    // menu, tool or status strips add nothing.
                    ClientSize = new Size(
                        containerSize.Width,
                        containerSize.Height +
                        (vmRdpConsoleMenuStrip.Visible ? vmRdpConsoleMenuStrip.Height : 0) +
                        (vmRdpConsoleToolStrip.Visible ? vmRdpConsoleToolStrip.Height : 0) +
                        (vmRdpConsoleStatusStrip.Visible ? vmRdpConsoleStatusStrip.Height : 0)
                        );
                }
                catch (Exception ex)
                {
                    Log.Error("ResizeToOptimalSize failed", ex);
                }
            }
        }

        private void RdpClientOnConnecting(object sender, EventArgs e)
        {
            _rdpClient.ConnectingText = "Connecting to " + GetFullVmName();
            SetStatus(_rdpClient.ConnectingText);
            _rdpConnecting = true;

            if (null != Connecting) Connecting(this, e);
        }
        private void RdpClientOnConnected(object sender, EventArgs e)
        {
            _rdpConnecting = false;
            _rdpConnected = true;

            _rdpClient.ConnectedStatusText = "Connected to " + GetFullVmName();
            Log.Info(_rdpClient.ConnectedStatusText);
            SetStatus(_rdpClient.ConnectedStatusText);
            Text = string.Format("{0} - {1}", GetFullVmName(), WindowTitle);

            UpdateActionItemsState();

            if (null != Connected) Connected(this, e);

            ShowRdpControl(true);
        }

        private void RdpClientOnDisconnected(object sender, IMsTscAxEvents_OnDisconnectedEvent e)
        {
            _rdpConnecting = false;
            _rdpConnected = false;
            UpdateActionItemsState();

            ShowRdpControl(false);

            var reasonCode = (ExtendedDisconnectReasonCode)e.discReason;
            var extendedReasonCode = _rdpClient.ExtendedDisconnectReason;

            // Disconnects started through the API are only logged. A logoff reason reconnects at
            // once, while every other reason shows the error text and raises Disconnected.
            if ((ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect == reasonCode) ||
                (ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff == reasonCode))
            {
                Log.InfoFormat("Disconnected from '{0}'. Reason Codes: {1}{2}", GetFullVmName(), reasonCode,
                    ExtendedDisconnectReasonCode.exDiscReasonNoInfo != extendedReasonCode ? " " + extendedReasonCode : string.Empty);
                if (ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedLogoff == reasonCode)
                    Connect();
            }
            else
            {
                // check disconnect reason
                var disconnectReason = _rdpClient.GetErrorDescription((uint)e.discReason, (uint)extendedReasonCode);
                Log.InfoFormat("Disconnected from '{0}'. Reason: {1}", GetFullVmName(), disconnectReason);

                // The error description uses "\n", and the multiline TextBox needs "\r\n" to break
                // lines.
                SetBackgroundStatusText("Disconnected from " + GetFullVmName(), disconnectReason.Replace("\n", "\r\n"));
                SetStatus("Disconnected");
                Text = WindowTitle;

                if (null != Disconnected) Disconnected(this, _rdpClient.ExtendedDisconnectReason, disconnectReason);
            }
        }

        private void RdpClientOnLoginComplete(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(_sd.Username)) SetStatus("Logged in using " + _sd.Username + " user account");
            if (null != LoginComplete) LoginComplete(this, e);
        }

        private void UpdateActionItemsState()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(UpdateActionItemsState));
                return;
            }
            using (new WaitCursor())
            {
                btnSettings.Enabled = true;

                // These items need both a live connection and a VM the plugin can connect to; the
                // Clipboard menu itself depends only on the connection.
                ctrlAltDelToolStripMenuItem.Enabled =
                    typeClipboardTextToolStripMenuItem.Enabled =
                    captureScreenToolStripMenuItem.Enabled =
                    btnCtrlAltDel.Enabled = _rdpConnected && IsRunning();
                ctrlAltDelToolStripMenuItem.Enabled = _rdpConnected && IsRunning();

                clipboardToolStripMenuItem.Enabled = _rdpConnected;

                btnStart.Enabled = startToolStripMenuItem.Enabled = startToolStripMenuItem.Visible = _hvp.CanStart();
                btnTurnOff.Enabled = turnOffToolStripMenuItem.Enabled = _hvp.CanTurnOff();

                btnShutdown.Enabled = shutdownToolStripMenuItem.Enabled = _hvp.CanShutdown();

                btnReset.Enabled = resetToolStripMenuItem.Enabled = _hvp.CanReset();
                btnFullscreen.Enabled = fullscreenToolStripMenuItem.Enabled = _hvp.CanFullscreen();
                insertIntegrationDiscToolStripMenuItem.Enabled = _hvp.CanInsertIntegrationDisc();
                btnSave.Enabled = saveToolStripMenuItem.Enabled = _hvp.CanSave();
                // Pause and Resume are hidden as well as disabled, so only the applicable one of
                // the pair shows.
                btnPause.Enabled = btnPause.Visible = pauseToolStripMenuItem.Enabled = pauseToolStripMenuItem.Visible = _hvp.CanPause();
                btnResume.Enabled = btnResume.Visible = resumeToolStripMenuItem.Enabled = resumeToolStripMenuItem.Visible = _hvp.CanResume();
                btnSnapshot.Enabled = snapshotToolStripMenuItem.Enabled = _hvp.CanSnapshot();
                btnRevert.Enabled = revertToolStripMenuItem.Enabled = _hvp.CanRevert();
            }
        }

        private void RdpClientWindowFormClosing(object sender, FormClosingEventArgs e)
        {
            // _rdpClosing keeps a second FormClosing from disconnecting and disposing the control
            // twice. A close that was already cancelled leaves the session alone.
            if (e.Cancel || _rdpClosing) return;
            _rdpClosing = true;
            Disconnect();
            _rdpClient.Dispose();
        }

        private void SetBackgroundStatusText(string statusText, string tooltipText)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string, string>(SetBackgroundStatusText), statusText, tooltipText);
                return;
            }
            labelStatus.Text = statusText;
            textBoxTooltip.Text = tooltipText;
        }

        private void ShowRdpControl(bool show)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<bool>(ShowRdpControl), show);
                return;
            }
            _rdpClient.Visible = show;
            labelStatus.Visible = !show;
            textBoxTooltip.Visible = !show;
        }
        public void Connect()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Connect));
                return;
            }

            try
            {
                // Guards against double connects while a connect is still pending or the session
                // is up; OnConnecting and OnConnected maintain these flags.
                if (_rdpConnected || _rdpConnecting) return;
                if (!_hvp.CanConnect()) return;
                
                SetBackgroundStatusText(string.Format("Connecting to the virtual machine '{0}'", _hvp.GetVmName()), string.Empty);
                
                SetStatus("Connecting ...");
                _rdpClient.Connect();
            }
            catch (Exception ex)
            {
                if (ex is COMException || ex is UnauthorizedAccessException)
                    Log.Error(ex.Message);
                else
                    Log.Error(ex);
            }
        }

        private void Disconnect()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(Disconnect));
                return;
            }
            try
            {
                // Connected is an integer state here, and 0 means not connected.
                if (_rdpClient.Connected == 0) return;

                SetBackgroundStatusText(string.Format("Disconnecting from the virtual machine '{0}'", _hvp.GetVmName()), string.Empty);
                SetStatus("Disconnecting ...");
                ShowRdpControl(false);
                _rdpClient.Disconnect();
                // Waits for the disconnect to finish while pumping messages, so the control's
                // events keep firing. The loop has no timeout.
                while (_rdpClient.Connected != 0)
                {
                    Thread.Sleep(100);
                    Application.DoEvents();
                }
            }
            catch (InvalidComObjectException)
            {
            }
        }

        private void SetStatus(string statusText)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<string>(SetStatus), statusText);
                return;
            }
            // Empty or null status shows "Idle ..."; any other text gets the resource prefix.
            lblStatus.Text = string.IsNullOrEmpty(statusText) ? "Idle ..." : Resources.VmRdpClientWindow_Status_Status + statusText;
        }

        private void ApplicationExit()
        {
            _hvp.Close();
            Application.Exit();
        }

        private void VmRdpClientWindowLoad(object sender, EventArgs e)
        {
            try
            {
                using (new TimeMeter("VmRdpClientWindowLoad"))
                {
                    // The control is created in Load rather than the constructor, and the order
                    // matters: it must be in the panel and initialized before events are attached,
                    // and settings must be applied before Connect.
                    _rdpClient = new RdpClient();
                    vmRdpConsolePanel.Controls.Add(_rdpClient);

                    ((ISupportInitialize)(_rdpClient)).BeginInit();
                    _rdpClient.Enabled = true;
                    _rdpClient.Location = new Point(10, 10);
                    _rdpClient.Name = "rdpClient";
                    _rdpClient.Dock = DockStyle.Fill;
                    _rdpClient.TabIndex = 0;
                    ((ISupportInitialize)(_rdpClient)).EndInit();

                    ShowRdpControl(false);
                    UpdateActionItemsState();
                    InitializeControlEvents();
                    SetSettings();
                    Connect();
                }
            }
            catch (Exception ex)
            {
                _hvp.Close();

                var exception = ex as COMException;
                if (null != exception)
                {
                    // These two COM errors mean the Remote Desktop ActiveX control cannot be
                    // created on this machine, so the user is told and the application exits.
                    if (
                        (exception.ErrorCode == unchecked((int)0x80040154)) // 0x80040154 - Class not registered
                        ||
                        (exception.ErrorCode == unchecked((int)0x8007007E)) // 0x8007007E - The specified module could not be found
                        )
                    {
                        var message = string.Format("{0} can't work on this system. Switch in options to use {1}.", "Microsoft VM connection", "FreeRDP VM connection");
                        Log.Error(message);
                        MessageBox.Show(message, WindowTitle);
                        ApplicationExit();
                        return;
                    }
                    Log.Error(exception.Message);
                }
                else if (ex is UnauthorizedAccessException || ex is InvalidOperationException)
                    Log.Error(ex.Message);
                else
                    Log.Error(ex);

                MessageBox.Show(ex.Message, WindowTitle);
            }
        }

        private void VmRdpClientWindowActivated(object sender, EventArgs e)
        {
            // Activated can fire before Load creates the control, hence the null check.
            _rdpClient?.Focus();
        }

        private void VmRdpClientWindowFormClosed(object sender, FormClosedEventArgs e)
        {
            _hvp.Close();
        }


        private void SendCtrlAltDelKeys()
        {
            _rdpClient.Focus();
            var wrapper = new MsRdpClientNonScriptableWrapper(_rdpClient.GetOcx());
            wrapper.SendKeys(new[] { Keys.ControlKey, Keys.Menu, Keys.Delete });
        }

        /// <summary>
        /// Process action taken by a user (via action menu or toolbar clicks)
        /// </summary>
        private void ProcessAction(string actionName)
        {
            try
            {
                switch (actionName)
                {

                    case "About":
                        using (var dlgAbout = new AboutDialog(null, -1))
                        {
                            dlgAbout.ShowDialog();
                        }
                        break;

                    case "CtrlAltDel":
                        {
                            SendCtrlAltDelKeys();
                        }
                        break;

                    case "Fullscreen":
                        // Only entering full screen is set here; leaving it is handled by the
                        // control, and OnLeaveFullScreenMode then resizes the window.
                        _rdpClient.FullScreen = true;
                        break;

                    case "Start": _hvp.Start();
                        break;

                    case "TurnOff": _hvp.TurnOff(); break;

                    case "Shutdown": _hvp.Shutdown(); break;

                    case "Save": _hvp.Save(); break;

                    case "Pause": _hvp.Pause(); break;

                    case "Resume": _hvp.Resume(); break;

                    case "Reset": _hvp.Reset(); break;

                    case "Checkpoint": _hvp.Snapshot(); break;

                    case "Revert": _hvp.Revert(); break;

                    case "InsertSetupDisk": _hvp.InsertIntegrationDisc(); break;

                    case "Settings": _hvp.OpenVmSettings(this);
                        break;
                    case "Exit": ApplicationExit();
                        break;
                }
            }
            catch (HyperVException ex)
            {
                Log.Warn(ex.Message);
                MessageBox.Show(ex.Message, WindowTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (VmNotFoundException ex)
            {
                Log.Error(ex.Message);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void ToolbarButtonsClick(object sender, EventArgs e)
        {
            var item = sender as ToolStripButton;
            // The clicked button's Tag string selects the action in ProcessAction.
            var tag = item.Tag as string;
            ProcessAction(tag);
        }
        private void ToolStripMenuItemClick(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            if (null != item) ProcessAction(item.Tag as string);
        }

        private void MediaToolStripMenuItemDropDownOpening(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;
            // The media menu is drawn by the plugin at screen coordinates just below this menu
            // item, instead of using the item's own drop-down.
            var pos = item.GetCurrentParent().PointToScreen(new Point(0, item.Height));
            _hvp.OpenMedia((pos.X) + item.Bounds.X, pos.Y);
        }

        private void typeClipboardTextToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _hvp.SendClipboardText();
        }

        private Size GetContainerSize()
        {
            // Finds the control's inner UIMainClass window and then its UIContainerClass child. If
            // either is missing the result is an empty Size.
            using (var wudRDPClientHandle = Utils.FindWindow(new HandleRef(_rdpClient, _rdpClient.Handle), new HandleRef(),
                  "UIMainClass", null))
            {
                if (!wudRDPClientHandle.IsInvalid)
                    using (var wudContainerHandle = Utils.FindWindow(new HandleRef(wudRDPClientHandle, wudRDPClientHandle.DangerousGetHandle()), new HandleRef(),
                          "UIContainerClass", null))
                    {
                        if (!wudContainerHandle.IsInvalid)
                        {
                            var rt = new NativeMethods.RECT();
                            Utils.GetWindowRect(wudContainerHandle, ref rt);
                            var width = rt.right - rt.left;
                            var height = rt.bottom - rt.top;
                            return new Size(width, height);
                        }
                    }
            }
            return new Size();
        }

        /// <summary>
        /// The plug-in has a new screenshot (its ScreenshotGenerated, raised on any thread): it is
        /// put on the clipboard from the UI thread.
        /// </summary>
        private void CaptureScreen()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(CaptureScreen));
                return;
            }
            _hvp.StoreScreenshot();
        }

        private void captureScreenToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var size = GetContainerSize();
            _hvp.CaptureScreen(size.Width, size.Height);
        }

        private void VmRdpClientWindowKeyDown(object sender, KeyEventArgs e)
        {
            // Shortcuts are only honoured while the menu is visible; the control's PreviewKeyDown
            // is routed here through OnKeyDown.
            if (!vmRdpConsoleMenuStrip.Visible) return;
            Action<ToolStripMenuItem> checkShortcut = null;
            // Recursive walk through menu items. The first enabled item whose ShortcutKeys equal
            // the pressed keys is clicked, and e.Handled stops any further matches.
            checkShortcut = node =>
            {
                if (e.Handled) return;

                // Execute action item if keys was pressed by user
                if (node.Enabled && (node.ShortcutKeys == e.KeyData))
                {
                    e.Handled = true;
                    node.PerformClick();
                    return;
                }
                // Lookup child menu items (1- and 2-nd level)
                foreach (var res in node.DropDownItems.OfType<ToolStripMenuItem>())
                {
                    checkShortcut(res);
                }
            };
            // Pass through all action menu items with predefined shortcut keys (declared at designer)
            // and fire action when keypress is matching any.
            foreach (
                var toolStripMenuItem in
                    new[] { fileToolStripMenuItem, actionToolStripMenuItem, mediaToolStripMenuItem, viewToolStripMenuItem, clipboardToolStripMenuItem, helpToolStripMenuItem }
                    .SelectMany(toolStrip => toolStrip.DropDownItems.OfType<ToolStripMenuItem>()))
            {
                checkShortcut(toolStripMenuItem);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            // Exceptions thrown while the base form disposes, with the ActiveX control already
            // disposed in FormClosing, are swallowed.
            try
            {
                base.Dispose(disposing);
            }
            catch (Exception)
            { }
        }

        private void InitializeComponent()
        {
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(VmRdpClientWindow));
            vmRdpConsoleMenuStrip = new MenuStrip();
            fileToolStripMenuItem = new ToolStripMenuItem();
            settingsToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator9 = new ToolStripSeparator();
            exitToolStripMenuItem = new ToolStripMenuItem();
            actionToolStripMenuItem = new ToolStripMenuItem();
            ctrlAltDelToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            startToolStripMenuItem = new ToolStripMenuItem();
            turnOffToolStripMenuItem = new ToolStripMenuItem();
            shutdownToolStripMenuItem = new ToolStripMenuItem();
            saveToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator3 = new ToolStripSeparator();
            pauseToolStripMenuItem = new ToolStripMenuItem();
            resumeToolStripMenuItem = new ToolStripMenuItem();
            resetToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator4 = new ToolStripSeparator();
            snapshotToolStripMenuItem = new ToolStripMenuItem();
            revertToolStripMenuItem = new ToolStripMenuItem();
            toolStripSeparator5 = new ToolStripSeparator();
            insertIntegrationDiscToolStripMenuItem = new ToolStripMenuItem();
            mediaToolStripMenuItem = new ToolStripMenuItem();
            viewToolStripMenuItem = new ToolStripMenuItem();
            fullscreenToolStripMenuItem = new ToolStripMenuItem();
            clipboardToolStripMenuItem = new ToolStripMenuItem();
            typeClipboardTextToolStripMenuItem = new ToolStripMenuItem();
            captureScreenToolStripMenuItem = new ToolStripMenuItem();
            helpToolStripMenuItem = new ToolStripMenuItem();
            aboutToolStripMenuItem = new ToolStripMenuItem();
            vmRdpConsoleToolStrip = new ToolStrip();
            btnCtrlAltDel = new ToolStripButton();
            btnStart = new ToolStripButton();
            btnTurnOff = new ToolStripButton();
            btnShutdown = new ToolStripButton();
            btnSave = new ToolStripButton();
            toolStripSeparator1 = new ToolStripSeparator();
            btnPause = new ToolStripButton();
            btnResume = new ToolStripButton();
            btnReset = new ToolStripButton();
            toolStripSeparator7 = new ToolStripSeparator();
            btnSnapshot = new ToolStripButton();
            btnRevert = new ToolStripButton();
            toolStripSeparator6 = new ToolStripSeparator();
            btnFullscreen = new ToolStripButton();
            toolStripSeparator8 = new ToolStripSeparator();
            btnSettings = new ToolStripButton();
            vmRdpConsoleStatusStrip = new StatusStrip();
            lblStatus = new ToolStripStatusLabel();
            vmRdpConsolePanel = new Panel();
            textBoxTooltip = new System.Windows.Forms.TextBox();
            labelStatus = new Label();
            vmRdpConsoleMenuStrip.SuspendLayout();
            vmRdpConsoleToolStrip.SuspendLayout();
            vmRdpConsoleStatusStrip.SuspendLayout();
            vmRdpConsolePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // vmRdpConsoleMenuStrip
            // 
            vmRdpConsoleMenuStrip.Items.AddRange(new ToolStripItem[] {
            fileToolStripMenuItem,
            actionToolStripMenuItem,
            mediaToolStripMenuItem,
            viewToolStripMenuItem,
            clipboardToolStripMenuItem,
            helpToolStripMenuItem});
            vmRdpConsoleMenuStrip.Location = new System.Drawing.Point(0, 0);
            vmRdpConsoleMenuStrip.Name = "vmRdpConsoleMenuStrip";
            vmRdpConsoleMenuStrip.Size = new System.Drawing.Size(632, 24);
            vmRdpConsoleMenuStrip.TabIndex = 6;
            vmRdpConsoleMenuStrip.Text = "vmRdpConsoleMenuStrip";
            // 
            // fileToolStripMenuItem
            // 
            fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            settingsToolStripMenuItem,
            toolStripSeparator9,
            exitToolStripMenuItem});
            fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            fileToolStripMenuItem.Size = new System.Drawing.Size(37, 20);
            fileToolStripMenuItem.Tag = "";
            fileToolStripMenuItem.Text = "File";
            // 
            // settingsToolStripMenuItem
            // 
            settingsToolStripMenuItem.Name = "settingsToolStripMenuItem";
            settingsToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            settingsToolStripMenuItem.Tag = "Settings";
            settingsToolStripMenuItem.Text = "Settings";
            settingsToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // toolStripSeparator9
            // 
            toolStripSeparator9.Name = "toolStripSeparator9";
            toolStripSeparator9.Size = new System.Drawing.Size(113, 6);
            // 
            // exitToolStripMenuItem
            // 
            exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            exitToolStripMenuItem.Size = new System.Drawing.Size(116, 22);
            exitToolStripMenuItem.Tag = "Exit";
            exitToolStripMenuItem.Text = "Exit";
            exitToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // actionToolStripMenuItem
            // 
            actionToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            ctrlAltDelToolStripMenuItem,
            toolStripSeparator2,
            startToolStripMenuItem,
            turnOffToolStripMenuItem,
            shutdownToolStripMenuItem,
            saveToolStripMenuItem,
            toolStripSeparator3,
            pauseToolStripMenuItem,
            resumeToolStripMenuItem,
            resetToolStripMenuItem,
            toolStripSeparator4,
            snapshotToolStripMenuItem,
            revertToolStripMenuItem,
            toolStripSeparator5,
            insertIntegrationDiscToolStripMenuItem});
            actionToolStripMenuItem.Name = "actionToolStripMenuItem";
            actionToolStripMenuItem.Size = new System.Drawing.Size(54, 20);
            actionToolStripMenuItem.Text = "Action";
            // 
            // ctrlAltDelToolStripMenuItem
            // 
            ctrlAltDelToolStripMenuItem.Name = "ctrlAltDelToolStripMenuItem";
            ctrlAltDelToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt) | System.Windows.Forms.Keys.End)));
            ctrlAltDelToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            ctrlAltDelToolStripMenuItem.Tag = "CtrlAltDel";
            ctrlAltDelToolStripMenuItem.Text = "Ctrl+Alt+Del";
            ctrlAltDelToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(264, 6);
            // 
            // startToolStripMenuItem
            // 
            startToolStripMenuItem.Name = "startToolStripMenuItem";
            startToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            startToolStripMenuItem.Tag = "Start";
            startToolStripMenuItem.Text = "Start";
            startToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // turnOffToolStripMenuItem
            // 
            turnOffToolStripMenuItem.Name = "turnOffToolStripMenuItem";
            turnOffToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            turnOffToolStripMenuItem.Tag = "TurnOff";
            turnOffToolStripMenuItem.Text = "Turn Off...";
            turnOffToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // shutdownToolStripMenuItem
            // 
            shutdownToolStripMenuItem.Name = "shutdownToolStripMenuItem";
            shutdownToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            shutdownToolStripMenuItem.Tag = "Shutdown";
            shutdownToolStripMenuItem.Text = "Shut Down...";
            shutdownToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // saveToolStripMenuItem
            // 
            saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            saveToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            saveToolStripMenuItem.Tag = "Save";
            saveToolStripMenuItem.Text = "Save";
            saveToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(264, 6);
            // 
            // pauseToolStripMenuItem
            // 
            pauseToolStripMenuItem.Name = "pauseToolStripMenuItem";
            pauseToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            pauseToolStripMenuItem.Tag = "Pause";
            pauseToolStripMenuItem.Text = "Pause";
            pauseToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // resumeToolStripMenuItem
            // 
            resumeToolStripMenuItem.Name = "resumeToolStripMenuItem";
            resumeToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            resumeToolStripMenuItem.Tag = "Resume";
            resumeToolStripMenuItem.Text = "Resume";
            resumeToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // resetToolStripMenuItem
            // 
            resetToolStripMenuItem.Name = "resetToolStripMenuItem";
            resetToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            resetToolStripMenuItem.Tag = "Reset";
            resetToolStripMenuItem.Text = "Reset...";
            resetToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(264, 6);
            // 
            // snapshotToolStripMenuItem
            // 
            snapshotToolStripMenuItem.Name = "snapshotToolStripMenuItem";
            snapshotToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            snapshotToolStripMenuItem.Tag = "Checkpoint";
            snapshotToolStripMenuItem.Text = "Checkpoint...";
            snapshotToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // revertToolStripMenuItem
            // 
            revertToolStripMenuItem.Name = "revertToolStripMenuItem";
            revertToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            revertToolStripMenuItem.Tag = "Revert";
            revertToolStripMenuItem.Text = "Revert...";
            revertToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(264, 6);
            // 
            // insertIntegrationDiscToolStripMenuItem
            // 
            insertIntegrationDiscToolStripMenuItem.Name = "insertIntegrationDiscToolStripMenuItem";
            insertIntegrationDiscToolStripMenuItem.Size = new System.Drawing.Size(267, 22);
            insertIntegrationDiscToolStripMenuItem.Tag = "InsertSetupDisk";
            insertIntegrationDiscToolStripMenuItem.Text = "Insert Integration Services Setup Disc";
            insertIntegrationDiscToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // mediaToolStripMenuItem
            // 
            mediaToolStripMenuItem.Name = "mediaToolStripMenuItem";
            mediaToolStripMenuItem.Size = new System.Drawing.Size(52, 20);
            mediaToolStripMenuItem.Text = "Media";
            mediaToolStripMenuItem.DropDownOpening += new EventHandler(MediaToolStripMenuItemDropDownOpening);
            // 
            // viewToolStripMenuItem
            // 
            viewToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            fullscreenToolStripMenuItem});
            viewToolStripMenuItem.Name = "viewToolStripMenuItem";
            viewToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            viewToolStripMenuItem.Text = "View";
            // 
            // fullscreenToolStripMenuItem
            // 
            fullscreenToolStripMenuItem.Name = "fullscreenToolStripMenuItem";
            fullscreenToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+Alt+Break";
            fullscreenToolStripMenuItem.ShortcutKeys = ((System.Windows.Forms.Keys)(((System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.Alt) | System.Windows.Forms.Keys.Pause)));
            fullscreenToolStripMenuItem.Size = new System.Drawing.Size(251, 22);
            fullscreenToolStripMenuItem.Tag = "Fullscreen";
            fullscreenToolStripMenuItem.Text = "Full Screen Mode";
            fullscreenToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // clipboardToolStripMenuItem
            // 
            clipboardToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            typeClipboardTextToolStripMenuItem,
            captureScreenToolStripMenuItem});
            clipboardToolStripMenuItem.Name = "clipboardToolStripMenuItem";
            clipboardToolStripMenuItem.Size = new System.Drawing.Size(71, 20);
            clipboardToolStripMenuItem.Text = "Clipboard";
            // 
            // typeClipboardTextToolStripMenuItem
            // 
            typeClipboardTextToolStripMenuItem.Name = "typeClipboardTextToolStripMenuItem";
            typeClipboardTextToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            typeClipboardTextToolStripMenuItem.Text = "Paste v-Clipboard text";
            typeClipboardTextToolStripMenuItem.Click += new EventHandler(typeClipboardTextToolStripMenuItem_Click);
            // 
            // captureScreenToolStripMenuItem
            // 
            captureScreenToolStripMenuItem.Name = "captureScreenToolStripMenuItem";
            captureScreenToolStripMenuItem.Size = new System.Drawing.Size(190, 22);
            captureScreenToolStripMenuItem.Text = "Capture screen";
            captureScreenToolStripMenuItem.Click += new EventHandler(captureScreenToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem
            // 
            helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            aboutToolStripMenuItem});
            helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            helpToolStripMenuItem.Text = "Help";
            // 
            // aboutToolStripMenuItem
            // 
            aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
            aboutToolStripMenuItem.Size = new System.Drawing.Size(107, 22);
            aboutToolStripMenuItem.Tag = "About";
            aboutToolStripMenuItem.Text = "About";
            aboutToolStripMenuItem.Click += new EventHandler(ToolStripMenuItemClick);
            // 
            // vmRdpConsoleToolStrip
            // 
            vmRdpConsoleToolStrip.GripStyle = ToolStripGripStyle.Hidden;
            vmRdpConsoleToolStrip.Items.AddRange(new ToolStripItem[] {
            btnCtrlAltDel,
            btnStart,
            btnTurnOff,
            btnShutdown,
            btnSave,
            toolStripSeparator1,
            btnPause,
            btnResume,
            btnReset,
            toolStripSeparator7,
            btnSnapshot,
            btnRevert,
            toolStripSeparator6,
            btnFullscreen,
            toolStripSeparator8,
            btnSettings});
            vmRdpConsoleToolStrip.Location = new System.Drawing.Point(0, 24);
            vmRdpConsoleToolStrip.Name = "vmRdpConsoleToolStrip";
            vmRdpConsoleToolStrip.Size = new System.Drawing.Size(632, 25);
            vmRdpConsoleToolStrip.TabIndex = 6;
            vmRdpConsoleToolStrip.Text = "vmRdpConsoleToolStrip";
            // 
            // btnCtrlAltDel
            // 
            btnCtrlAltDel.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnCtrlAltDel.Name = "btnCtrlAltDel";
            btnCtrlAltDel.Size = new System.Drawing.Size(23, 22);
            btnCtrlAltDel.Tag = "CtrlAltDel";
            btnCtrlAltDel.Text = "Ctrl+Alt+Del";
            btnCtrlAltDel.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnStart
            // 
            btnStart.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnStart.Name = "btnStart";
            btnStart.Size = new System.Drawing.Size(23, 22);
            btnStart.Tag = "Start";
            btnStart.Text = "Start";
            btnStart.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnTurnOff
            // 
            btnTurnOff.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnTurnOff.Name = "btnTurnOff";
            btnTurnOff.Size = new System.Drawing.Size(23, 22);
            btnTurnOff.Tag = "TurnOff";
            btnTurnOff.Text = "Turn Off";
            btnTurnOff.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnShutdown
            // 
            btnShutdown.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnShutdown.Name = "btnShutdown";
            btnShutdown.Size = new System.Drawing.Size(23, 22);
            btnShutdown.Tag = "Shutdown";
            btnShutdown.Text = "Shut Down";
            btnShutdown.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(23, 22);
            btnSave.Tag = "Save";
            btnSave.Text = "Save";
            btnSave.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // btnPause
            // 
            btnPause.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnPause.Name = "btnPause";
            btnPause.Size = new System.Drawing.Size(23, 22);
            btnPause.Tag = "Pause";
            btnPause.Text = "Pause";
            btnPause.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnResume
            // 
            btnResume.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnResume.Name = "btnResume";
            btnResume.Size = new System.Drawing.Size(23, 22);
            btnResume.Tag = "Resume";
            btnResume.Text = "Resume";
            btnResume.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnReset
            // 
            btnReset.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnReset.Name = "btnReset";
            btnReset.Size = new System.Drawing.Size(23, 22);
            btnReset.Tag = "Reset";
            btnReset.Text = "Reset";
            btnReset.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSnapshot
            // 
            btnSnapshot.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSnapshot.Name = "btnSnapshot";
            btnSnapshot.Size = new System.Drawing.Size(23, 22);
            btnSnapshot.Tag = "Checkpoint";
            btnSnapshot.Text = "Checkpoint";
            btnSnapshot.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // btnRevert
            // 
            btnRevert.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnRevert.Name = "btnRevert";
            btnRevert.Size = new System.Drawing.Size(23, 22);
            btnRevert.Tag = "Revert";
            btnRevert.Text = "Revert";
            btnRevert.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new System.Drawing.Size(6, 25);
            // 
            // btnFullscreen
            // 
            btnFullscreen.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnFullscreen.Name = "btnFullscreen";
            btnFullscreen.Size = new System.Drawing.Size(23, 22);
            btnFullscreen.Tag = "Fullscreen";
            btnFullscreen.Text = "Full Screen";
            btnFullscreen.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // toolStripSeparator8
            // 
            toolStripSeparator8.Name = "toolStripSeparator8";
            toolStripSeparator8.Size = new System.Drawing.Size(6, 25);
            // 
            // btnSettings
            // 
            btnSettings.DisplayStyle = ToolStripItemDisplayStyle.Image;
            btnSettings.Name = "btnSettings";
            btnSettings.Size = new System.Drawing.Size(23, 22);
            btnSettings.Tag = "Settings";
            btnSettings.Text = "Settings";
            btnSettings.Click += new EventHandler(ToolbarButtonsClick);
            // 
            // vmRdpConsoleStatusStrip
            // 
            vmRdpConsoleStatusStrip.Items.AddRange(new ToolStripItem[] {
            lblStatus});
            vmRdpConsoleStatusStrip.Location = new System.Drawing.Point(0, 431);
            vmRdpConsoleStatusStrip.Name = "vmRdpConsoleStatusStrip";
            vmRdpConsoleStatusStrip.Size = new System.Drawing.Size(632, 22);
            vmRdpConsoleStatusStrip.TabIndex = 7;
            vmRdpConsoleStatusStrip.Text = "vmRdpConsoleStatusStrip";
            // 
            // lblStatus
            // 
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new System.Drawing.Size(38, 17);
            lblStatus.Text = "Idle ...";
            // 
            // vmRdpConsolePanel
            // 
            vmRdpConsolePanel.BackColor = System.Drawing.Color.Black;
            vmRdpConsolePanel.Controls.Add(textBoxTooltip);
            vmRdpConsolePanel.Controls.Add(labelStatus);
            vmRdpConsolePanel.Dock = DockStyle.Fill;
            vmRdpConsolePanel.Location = new System.Drawing.Point(0, 49);
            vmRdpConsolePanel.Name = "vmRdpConsolePanel";
            vmRdpConsolePanel.Size = new System.Drawing.Size(632, 382);
            vmRdpConsolePanel.TabIndex = 8;
            // 
            // textBoxTooltip
            // 
            textBoxTooltip.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            textBoxTooltip.BackColor = System.Drawing.Color.Black;
            textBoxTooltip.BorderStyle = System.Windows.Forms.BorderStyle.None;
            textBoxTooltip.Enabled = false;
            textBoxTooltip.ForeColor = System.Drawing.Color.White;
            textBoxTooltip.Location = new System.Drawing.Point(17, 221);
            textBoxTooltip.Multiline = true;
            textBoxTooltip.Name = "textBoxTooltip";
            textBoxTooltip.ReadOnly = true;
            textBoxTooltip.Size = new System.Drawing.Size(603, 141);
            textBoxTooltip.TabIndex = 2;
            textBoxTooltip.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // labelStatus
            // 
            labelStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            labelStatus.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            labelStatus.ForeColor = System.Drawing.Color.White;
            labelStatus.Location = new System.Drawing.Point(12, 131);
            labelStatus.Name = "labelStatus";
            labelStatus.Size = new System.Drawing.Size(608, 74);
            labelStatus.TabIndex = 0;
            labelStatus.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // VmRdpClientWindow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.Add(vmRdpConsolePanel);
            this.Controls.Add(vmRdpConsoleStatusStrip);
            this.Controls.Add(vmRdpConsoleToolStrip);
            this.Controls.Add(vmRdpConsoleMenuStrip);
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.Name = "VmRdpClientWindow";
            this.Text = "galtavex Guest Console";
            Activated += new EventHandler(VmRdpClientWindowActivated);
            FormClosed += new FormClosedEventHandler(VmRdpClientWindowFormClosed);
            Load += new EventHandler(VmRdpClientWindowLoad);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VmRdpClientWindowKeyDown);
            vmRdpConsoleMenuStrip.ResumeLayout(false);
            vmRdpConsoleMenuStrip.PerformLayout();
            vmRdpConsoleToolStrip.ResumeLayout(false);
            vmRdpConsoleToolStrip.PerformLayout();
            vmRdpConsoleStatusStrip.ResumeLayout(false);
            vmRdpConsoleStatusStrip.PerformLayout();
            vmRdpConsolePanel.ResumeLayout(false);
            vmRdpConsolePanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
