/*
 * A COM-visible bridge between a native console window and a pluggable virtual machine back end.
 * The native host calls Initialize with its window handle and an optional plugin assembly file
 * name. GetHyperV then loads the plugin type named by that assembly's HyperVPluginAttribute, or
 * uses the HyperVPluginDef stub when no name is given. The helper subscribes to the plugin's eight
 * events and turns each into a message posted to the host window. Every other IHyperVHelper member
 * delegates straight to the plugin, so Initialize must succeed before any of them is called, or
 * _hv is null.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace LorreTro.VmConsole.DotNetHelper {
    /// <summary>
    /// A plugin assembly carries exactly one of these, read by GetHyperV to find which type to
    /// create. AllowMultiple is false, yet GetHyperV still counts the attributes it finds and
    /// rejects zero or more than one.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public sealed class HyperVPluginAttribute : Attribute {
        /// <summary>
        /// Stored as given without validation. GetHyperV creates an instance and fails if the type
        /// does not implement IHyperVPlugin.
        /// </summary>
        readonly Type m_hyperVPluginType;

        public HyperVPluginAttribute(Type hyperVPluginType) {
            m_hyperVPluginType = hyperVPluginType;
        }

        public Type GetHyperVPluginType() {
            return m_hyperVPluginType;
        }
    }

    /// <summary>
    /// Native clients bind to this Guid and to the member layout. Reordering, removing or changing
    /// members alters what existing callers see.
    /// </summary>
    [Guid("4FA57A2F-1C82-4376-B274-B5B685D503AA")]
    [ComVisible(true)]
    public interface IHyperVHelper {
        /// <summary>
        /// The window handle arrives as an int and is widened into an IntPtr in
        /// HyperVHelper.Initialize. The hypervasm argument is a file name resolved next to this
        /// helper's assembly; if it is null or empty, the default stub is used.
        /// </summary>
        bool Initialize(int hwnd, string hypervasm, string hostname, string vmid, string hostid);
        void Close();
        string GetVersion();
        string GetLicenceStatus();
        string GetVmName();
        void About();
        void OpenVmSettings();
        string GetLogin();
        string GetPassword();
        uint GetPort();
        bool SupportSendClipboardText();
        bool SupportCaptureScreen();
        void CaptureScreen(int cx, int cy);
        void StoreScreenshot();
        void SendClipboardText();
        string GetStatus();
        string GetBackgroundStatus();
        string GetBackgroundTooltip();
        void Start();
        void TurnOff();
        void Shutdown();
        void Save();
        void Pause();
        void Reset();
        void Resume();
        void Snapshot();
        void Revert();
        void InsertIntegrationDisc();
        bool SupportMedia();
        void OpenMedia(int x, int y);
        bool GetSmartSizing();
        bool CanCtrlAltDel();
        bool CanStart();
        bool CanTurnOff();
        bool CanShutdown();
        bool CanSave();
        bool CanPause();
        bool CanReset();
        bool CanFullscreen();
        bool CanResume();
        bool CanSnapshot();
        bool CanRevert();
        bool CanSendClipboardText();
        bool CanCaptureScreen();
        bool SupportInsertIntegrationDisc();
        bool CanInsertIntegrationDisc();
        bool CanOpenVmSetting();
        bool CanConnect();
        void LogInfo(string info);
    }

    /// <summary>
    /// The contract plugin assemblies implement. Unlike IHyperVHelper, it reports changes through
    /// events instead of posting messages, takes owner windows for its dialogs, and is not given
    /// the host window handle in Initialize.
    /// </summary>
    public interface IHyperVPlugin {
        /// <summary>
        /// HyperVHelper forwards each event as a posted window message. PostMessage only queues the
        /// message, so the host window handles it later on its own thread.
        /// </summary>
        event System.Action StatusUpdated;

        event System.Action BackgroundStatusUpdated;

        event System.Action ActionItemsStateUpdated;

        event System.Action ConnectRequested;

        event System.Action DisconnectRequested;

        event System.Action ExitRequested;

        event System.Action VmNameUpdated;

        event System.Action ScreenshotGenerated;

        /// <summary>
        /// The bool result is not looked at by GetHyperV; only an exception makes helper
        /// initialization fail.
        /// </summary>
        bool Initialize(string hostname, string vmid, string hostid);

        void Close();

        string GetVersion();

        string GetLicenceStatus();

        string GetVmName();

        string GetLogin();

        string GetPassword();

        uint GetPort();

        bool SupportSendClipboardText();

        bool SupportCaptureScreen();

        void CaptureScreen(int cx, int cy);

        void StoreScreenshot();

        void SendClipboardText();

        string GetStatus();

        string GetBackgroundStatus();

        string GetBackgroundTooltip();

        void Start();

        void TurnOff();

        void Shutdown();

        void Save();

        void Pause();

        void Reset();

        void Resume();

        void Snapshot();

        void Revert();

        void InsertIntegrationDisc();

        void About(IWin32Window owner);

        void OpenVmSettings(IWin32Window owner);

        bool SupportMedia();

        void OpenMedia(int x, int y);

        bool GetSmartSizing();

        bool CanCtrlAltDel();

        bool CanStart();

        bool CanTurnOff();

        bool CanShutdown();

        bool CanSave();

        bool CanPause();

        bool CanReset();

        bool CanFullscreen();

        bool CanResume();

        bool CanSnapshot();

        bool CanRevert();

        bool CanSendClipboardText();

        bool CanCaptureScreen();

        bool SupportInsertIntegrationDisc();

        bool CanInsertIntegrationDisc();

        bool CanOpenVmSetting();

        bool CanConnect();

        void LogInfo(string info);
    }

    /// <summary>
    /// The fixed class Guid is what native code uses to create this helper through COM.
    /// </summary>
    [Guid("A0807438-C291-488E-96BF-78F11D5315C9")]
    [ComVisible(true)]
    public class HyperVHelper : IHyperVHelper {
        /// <summary>
        /// WM_USER (0x0400) starts the range of window messages free for private use. The eight
        /// notifications below are 0x0401 through 0x0408, and the host window must use the same
        /// numbers.
        /// </summary>
        const uint WM_USER = 0x0400;

        const uint WM_UPDATE_STATUS_MESSAGE = WM_USER + 1;
        const uint WM_UPDATE_ACTION_ITEMS_MESSAGE = WM_USER + 2;
        const uint WM_CONNECT_MESSAGE = WM_USER + 3;
        const uint WM_DISCONNECT_MESSAGE = WM_USER + 4;
        const uint WM_EXIT_MESSAGE = WM_USER + 5;
        const uint WM_UPDATE_BACKGROUND_STATUS_MESSAGE = WM_USER + 6;
        const uint WM_VMNAMEUPDATED_MESSAGE = WM_USER + 7;
        const uint WM_SCREENSHOT_GENERATED_MESSAGE = WM_USER + 8;

        [DllImport("user32.dll")]
        static extern IntPtr PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Wraps the raw host handle as an IWin32Window so WinForms dialogs and message boxes can
        /// be owned by the native host window.
        /// </summary>
        class MainWindow : IWin32Window {
            public MainWindow(IntPtr hwnd) {
                Handle = hwnd;
            }

            #region IWin32Window Members

            public IntPtr Handle { get; private set; }

            #endregion
        }

        /// <summary>
        /// Target for every posted notification; set at the start of Initialize.
        /// </summary>
        IntPtr _hwnd;
        IWin32Window _mainWindow;
        /// <summary>
        /// The loaded plugin or the default stub; null until GetHyperV returns successfully.
        /// </summary>
        IHyperVPlugin _hv;

        #region IHyperVHelper Members

        public bool Initialize(int hwnd,
                               string hypervasm,
                               string hostname,
                               string vmid,
                               string hostid) {
            // The handle and owner wrapper are set before loading, so an error message box from
            // GetHyperV is already parented to the host window.
            _hwnd = new IntPtr(hwnd);
            _mainWindow = new MainWindow(_hwnd);

            try {
                // The plugin's own Initialize runs inside GetHyperV, before any handler below is
                // attached. Events it raises during that call therefore post nothing.
                _hv = GetHyperV(hypervasm, hostname, vmid, hostid);

                // Each lambda captures this helper and posts to whatever _hwnd holds when the
                // event fires.
                _hv.StatusUpdated += () => PostMessage(WM_UPDATE_STATUS_MESSAGE);
                _hv.BackgroundStatusUpdated += () => PostMessage(WM_UPDATE_BACKGROUND_STATUS_MESSAGE);
                _hv.ActionItemsStateUpdated += () => PostMessage(WM_UPDATE_ACTION_ITEMS_MESSAGE);
                _hv.ConnectRequested += () => PostMessage(WM_CONNECT_MESSAGE);
                _hv.DisconnectRequested += () => PostMessage(WM_DISCONNECT_MESSAGE);
                _hv.ExitRequested += () => PostMessage(WM_EXIT_MESSAGE);
                _hv.VmNameUpdated += () => PostMessage(WM_VMNAMEUPDATED_MESSAGE);
                _hv.ScreenshotGenerated += () => PostMessage(WM_SCREENSHOT_GENERATED_MESSAGE);
            } catch(Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Forwards to the plugin without detaching the event handlers, so a plugin that raises
        /// events after Close still posts messages.
        /// </summary>
        public void Close() {
            _hv.Close();
        }

        public string GetVersion() {
            return _hv.GetVersion();
        }

        public string GetLicenceStatus() {
            return _hv.GetLicenceStatus();
        }

        public string GetVmName() {
            return _hv.GetVmName();
        }

        public string GetLogin() {
            // A null from the plugin becomes an empty string for COM callers; the default stub
            // returns null here.
            return _hv.GetLogin() ?? string.Empty;
        }

        public string GetPassword() {
            return _hv.GetPassword() ?? string.Empty;
        }

        public uint GetPort() {
            return _hv.GetPort();
        }

        public bool SupportSendClipboardText() {
            return _hv.SupportSendClipboardText();
        }

        public bool SupportCaptureScreen() {
            return _hv.SupportCaptureScreen();
        }

        public void CaptureScreen(int cx, int cy) {
            _hv.CaptureScreen(cx, cy);
        }

        public void StoreScreenshot() {
            _hv.StoreScreenshot();
        }

        public void SendClipboardText() {
            _hv.SendClipboardText();
        }

        public string GetStatus() {
            return _hv.GetStatus();
        }

        public string GetBackgroundStatus() {
            return _hv.GetBackgroundStatus();
        }

        public string GetBackgroundTooltip() {
            return _hv.GetBackgroundTooltip();
        }

        public void Start() {
            _hv.Start();
        }

        public void TurnOff() {
            _hv.TurnOff();
        }

        public void Shutdown() {
            _hv.Shutdown();
        }

        public void Save() {
            _hv.Save();
        }

        public void Pause() {
            _hv.Pause();
        }

        public void Reset() {
            _hv.Reset();
        }

        public void Resume() {
            _hv.Resume();
        }

        public void Snapshot() {
            _hv.Snapshot();
        }

        public void Revert() {
            _hv.Revert();
        }

        public void InsertIntegrationDisc() {
            _hv.InsertIntegrationDisc();
        }

        public void About() {
            // Passes the host window wrapper so the plugin's dialog is owned by the native window.
            _hv.About(_mainWindow);
        }

        public void OpenVmSettings() {
            _hv.OpenVmSettings(_mainWindow);
        }

        public bool SupportMedia() {
            return _hv.SupportMedia();
        }

        public void OpenMedia(int x, int y) {
            _hv.OpenMedia(x, y);
        }

        public bool CanCtrlAltDel() {
            return _hv.CanCtrlAltDel();
        }

        public bool GetSmartSizing() {
            return _hv.GetSmartSizing();
        }

        public bool CanStart() {
            return _hv.CanStart();
        }

        public bool CanTurnOff() {
            return _hv.CanTurnOff();
        }

        public bool CanShutdown() {
            return _hv.CanShutdown();
        }

        public bool CanSave() {
            return _hv.CanSave();
        }

        public bool CanPause() {
            return _hv.CanPause();
        }

        public bool CanReset() {
            return _hv.CanReset();
        }

        public bool CanFullscreen() {
            return _hv.CanFullscreen();
        }

        public bool CanResume() {
            return _hv.CanResume();
        }

        public bool CanSnapshot() {
            return _hv.CanSnapshot();
        }

        public bool CanRevert() {
            return _hv.CanRevert();
        }

        public bool CanSendClipboardText() {
            return _hv.CanSendClipboardText();
        }

        public bool CanCaptureScreen() {
            return _hv.CanCaptureScreen();
        }

        public bool SupportInsertIntegrationDisc() {
            return _hv.SupportInsertIntegrationDisc();
        }

        public bool CanInsertIntegrationDisc() {
            return _hv.CanInsertIntegrationDisc();
        }

        public bool CanConnect() {
            return _hv.CanConnect();
        }

        public void LogInfo(string info) {
            _hv.LogInfo(info);
        }

        public bool CanOpenVmSetting() {
            return _hv.CanOpenVmSetting();
        }

        #endregion

        /// <summary>
        /// Resolves hypervasm against the folder of the executing helper assembly. For example, a
        /// helper in dir with hypervasm "Plugin.dll" loads dir\Plugin.dll; if hypervasm is a rooted
        /// path, Path.Combine returns it unchanged.
        /// </summary>
        IHyperVPlugin GetHyperV(string hypervasm,
                                string hostname,
                                string vmid,
                                string hostid) {
            if(!string.IsNullOrEmpty(hypervasm)) {
                try {
                    // GetDirectoryName returns null for a root path; the fallback empty string
                    // makes Path.Combine yield hypervasm alone, which then resolves against the
                    // current directory.
                    string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ??
                                  string.Empty;
                    Assembly asm = Assembly.LoadFrom(Path.Combine(path, hypervasm));

                    // Only attributes declared on the loaded assembly itself are examined, and the
                    // count must be exactly one.
                    Attribute[] attributes = Attribute.GetCustomAttributes(asm,
                                                                           typeof(
                                                                                   HyperVPluginAttribute),
                                                                           false);
                    if(attributes.Length == 0) {
                        throw new Exception("error: there is no HyperVPluginAttribute attribute in specified assembly");
                    } else if(attributes.Length > 1) {
                        throw new Exception("specified assembly contains more than 1 attribute");
                    } else {
                        HyperVPluginAttribute attr = (HyperVPluginAttribute) attributes[0];
                        Type hvType = attr.GetHyperVPluginType();
                        // Activator.CreateInstance needs a public parameterless constructor. The
                        // as cast yields null when the type does not implement IHyperVPlugin,
                        // which is reported below by name.
                        IHyperVPlugin hv = Activator.CreateInstance(hvType) as IHyperVPlugin;
                        if(null == hv) {
                            throw new Exception(string.Format("Type {0} doesn't inherit {1}",
                                                              hvType.FullName,
                                                              typeof(IHyperVPlugin).FullName));
                        } else {
                            // The plugin's Initialize result is ignored; a plugin that returns
                            // false is still used.
                            hv.Initialize(hostname, vmid, hostid);
                            return hv;
                        }
                    }
                } catch(Exception e) {
                    // Any failure in this branch, including one thrown from the plugin's
                    // Initialize, is shown in full to the user. It is then rethrown so helper
                    // initialization returns false.
                    MessageBox.Show(_mainWindow, e.ToString());
                    throw;
                }
            } else {
                // With no assembly name, the stub is used; its Initialize always returns false,
                // which is not checked.
                HyperVPluginDef def = new HyperVPluginDef();
                def.Initialize(hostname, vmid, hostid);
                return def;
            }
        }

        /// <summary>
        /// Queues the message with zero wParam and lParam and returns without waiting for the host
        /// window to process it.
        /// </summary>
        void PostMessage(uint msg) {
            PostMessage(_hwnd, msg, IntPtr.Zero, IntPtr.Zero);
        }
    }
}
