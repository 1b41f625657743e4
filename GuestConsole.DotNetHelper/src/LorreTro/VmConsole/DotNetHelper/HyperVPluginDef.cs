/*
 * The default IHyperVPlugin used when no plugin assembly name is given. Queries report empty
 * strings, zero, null or fixed flags, and VM actions and dialogs throw NotSupportedException. The
 * media menu shows a single disabled item. Its events are declared but never raised, so a
 * subscribed HyperVHelper posts no notifications while it is in use. It keeps no state beyond that
 * menu.
 */
using System.Windows.Forms;
namespace LorreTro.VmConsole.DotNetHelper {
    class HyperVPluginDef : IHyperVPlugin {
        /// <summary>
        /// Built once in the constructor and reused on every OpenMedia call.
        /// </summary>
        readonly ContextMenuStrip _menu;

        public HyperVPluginDef() {
            _menu = new ContextMenuStrip();
            // Add returns the created item; disabling it leaves it as a non-clickable label.
            _menu.Items.Add("Not supported").Enabled = false;
        }

        #region IHyperVPlugin Members

        /// <summary>
        /// None of these events is raised anywhere in this class.
        /// </summary>
        public event System.Action StatusUpdated;

        public event System.Action BackgroundStatusUpdated;

        public event System.Action ActionItemsStateUpdated;

        public event System.Action ConnectRequested;

        public event System.Action DisconnectRequested;

        public event System.Action ExitRequested;

        public event System.Action VmNameUpdated;

        public event System.Action ScreenshotGenerated;

        /// <summary>
        /// Nothing is connected or stored; the false result is not checked by GetHyperV.
        /// </summary>
        public bool Initialize(string hostname, string vmid, string hostid) {
            return false; //not supported.
        }

        public void Close() {}

        public string GetVersion() {
            return string.Empty;
        }
        public string GetLicenceStatus() {
            return string.Empty;
        }
        public string GetVmName() {
            return string.Empty;
        }

        public string GetLogin() {
            // HyperVHelper turns this null into an empty string before it reaches COM callers.
            return null;
        }

        public string GetPassword() {
            return null;
        }

        public uint GetPort() {
            // Zero is returned as the port value; nothing here connects.
            return 0;
        }

        /// <summary>
        /// These throws pass through HyperVHelper unchanged and reach the COM caller as a failed
        /// call.
        /// </summary>
        public void CaptureScreen(int cx, int cy) {
            throw new System.NotSupportedException();
        }

        public void StoreScreenshot() {
            throw new System.NotSupportedException();
        }

        public void SendClipboardText() {
            throw new System.NotSupportedException();
        }

        public string GetStatus() {
            return string.Empty;
        }

        public string GetBackgroundStatus() {
            return string.Empty;
        }

        public string GetBackgroundTooltip() {
            return string.Empty;
        }

        /// <summary>
        /// Every VM power and snapshot action throws. The matching Can* queries below all return
        /// false.
        /// </summary>
        public void Start() {
            throw new System.NotSupportedException();
        }

        public void TurnOff() {
            throw new System.NotSupportedException();
        }

        public void Shutdown() {
            throw new System.NotSupportedException();
        }

        public void Save() {
            throw new System.NotSupportedException();
        }

        public void Pause() {
            throw new System.NotSupportedException();
        }

        public void Reset() {
            throw new System.NotSupportedException();
        }

        public void Resume() {
            throw new System.NotSupportedException();
        }

        public void Snapshot() {
            throw new System.NotSupportedException();
        }

        public void Revert() {
            throw new System.NotSupportedException();
        }

        public void InsertIntegrationDisc() {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// CanCtrlAltDel, CanFullscreen and CanConnect return true here, while every power and
        /// snapshot Can* returns false.
        /// </summary>
        public bool CanCtrlAltDel() {
            return true;
        }

        public bool CanStart() {
            return false;
        }

        public bool CanTurnOff() {
            return false;
        }

        public bool CanShutdown() {
            return false;
        }

        public bool CanSave() {
            return false;
        }

        public bool CanPause() {
            return false;
        }

        public bool CanReset() {
            return false;
        }

        public bool CanFullscreen() {
            return true;
        }

        public bool CanResume() {
            return false;
        }

        public bool CanSnapshot() {
            return false;
        }

        public bool CanRevert() {
            return false;
        }

        public bool CanSendClipboardText() {
            // Returns true even though SendClipboardText and CaptureScreen throw in this class.
            // SupportSendClipboardText and SupportCaptureScreen are the queries that return false.
            return true;
        }

        public bool CanCaptureScreen() {
            return true;
        }

        public bool SupportInsertIntegrationDisc() {
            return false;
        }

        public bool CanInsertIntegrationDisc() {
            return false;
        }

        public bool CanConnect() {
            return true;
        }

        public bool CanOpenVmSetting() {
            return false;
        }

        public bool SupportSendClipboardText() {
            return false;
        }

        public bool SupportCaptureScreen() {
            return false;
        }

        /// <summary>
        /// Both dialogs throw; CanOpenVmSetting returns false for the settings one.
        /// </summary>
        public void About(System.Windows.Forms.IWin32Window owner) {
            throw new System.NotSupportedException();
        }

        public void OpenVmSettings(System.Windows.Forms.IWin32Window owner) {
            throw new System.NotSupportedException();
        }

        public bool SupportMedia() {
            // True so a host can open the media menu, which only shows the disabled placeholder
            // item.
            return true;
        }

        public void OpenMedia(int x, int y) {
            // ContextMenuStrip.Show with two ints places the menu at those screen coordinates.
            _menu.Show(x, y);
        }

        public bool GetSmartSizing() {
            return false;
        }

        /// <summary>
        /// The text is discarded.
        /// </summary>
        public void LogInfo(string info) {}

        #endregion
    }
}
