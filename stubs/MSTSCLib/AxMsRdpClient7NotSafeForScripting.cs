// Stands in for the Remote Desktop ActiveX control (AxMSTSCLib.AxMsRdpClient7NotSafeForScripting)
// as a plain control. It speaks no RDP and shows no remote screen: Connect opens a TCP connection
// to Server on AdvancedSettings8.RDPPort in the background, sends the pre-connection blob (PCB) as
// its first line, then reports Connected or a disconnect with the reason the real control gives
// for the socket error. Connected, it sends the keys given to SendKeys as a line of scan codes, and
// when the server ends the connection it reports a disconnect by the server with the reason the
// server sends (a line; the host's console service of the WMI stand-in serves this), or a lost
// connection when the socket just closes. Its inner windows are child controls of the window
// classes the ActiveX control has (UIMainClass holding UIContainerClass, which shows the session),
// and GetOcx gives its COM object. Full screen maximises the owning form without borders;
// Ctrl+Alt+Break leaves it.
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using MSTSCLib;

namespace AxMSTSCLib
{
    public class AxMsRdpClient7NotSafeForScripting : Control, ISupportInitialize
    {
        // Disconnect reasons of the real control: local disconnect, remote disconnect by the
        // server, DNS lookup failed, socket connect failed, connection timed out, connection lost.
        private const int LocalDisconnect = 1;
        private const int RemoteByServer = 3;
        private const int DnsLookupFailed = 260;
        private const int SocketConnectFailed = 516;
        private const int ConnectionTimedOut = 264;
        private const int ConnectionLost = 2308;

        private TcpClient _tcp;
        private object _ocx;
        private readonly Control _container = new InnerWindow("UIContainerClass");
        private bool _fullScreen;
        private FormBorderStyle _savedBorder;
        private FormWindowState _savedState;

        public event EventHandler OnConnecting;
        public event EventHandler OnConnected;
        public event EventHandler OnLoginComplete;
        public event EventHandler OnEnterFullScreenMode;
        public event EventHandler OnLeaveFullScreenMode;
        public event IMsTscAxEvents_OnDisconnectedEventHandler OnDisconnected;
        public event IMsTscAxEvents_OnRemoteDesktopSizeChangeEventHandler OnRemoteDesktopSizeChange;

        public string Server { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public int ColorDepth { get; set; } = 32;
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public string FullScreenTitle { get; set; }
        public string ConnectingText { get; set; }
        public string ConnectedStatusText { get; set; }
        public short Connected { get; private set; }
        public ExtendedDisconnectReasonCode ExtendedDisconnectReason { get; private set; }
        public IMsRdpClientAdvancedSettings7 AdvancedSettings8 { get; } = new IMsRdpClientAdvancedSettings7();
        public IMsRdpClientSecuredSettings SecuredSettings2 { get; } = new IMsRdpClientSecuredSettings();

        public AxMsRdpClient7NotSafeForScripting()
        {
            var main = new InnerWindow("UIMainClass");
            main.Controls.Add(_container);
            Controls.Add(main);
            _container.Paint += (s, e) =>
            {
                if (Connected == 1)
                    TextRenderer.DrawText(e.Graphics, $"{Server}:{AdvancedSettings8.RDPPort} {AdvancedSettings8.PCB}\n(no remote display in this Remote Desktop stand-in)",
                        Font, _container.ClientRectangle, Color.Gray, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            };
        }

        public bool FullScreen
        {
            get { return _fullScreen; }
            set
            {
                var form = FindForm();
                if (value == _fullScreen || form == null)
                {
                    _fullScreen = value;
                    return;
                }
                _fullScreen = value;
                if (value)
                {
                    _savedBorder = form.FormBorderStyle;
                    _savedState = form.WindowState;
                    form.FormBorderStyle = FormBorderStyle.None;
                    form.WindowState = FormWindowState.Maximized;
                    OnEnterFullScreenMode?.Invoke(this, EventArgs.Empty);
                }
                else
                {
                    form.FormBorderStyle = _savedBorder;
                    form.WindowState = _savedState;
                    OnLeaveFullScreenMode?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        public void BeginInit() { }

        public void EndInit() { }

        /// <summary>
        /// The control's COM object, as the ActiveX host gives it: a cast to one of its interfaces
        /// asks the object (QueryInterface). Its IUnknown is a native block [vtable, the COM wrapper
        /// of its Ocx], kept for the process; every other interface comes from that wrapper.
        /// </summary>
        public object GetOcx()
        {
            if (_ocx == null)
            {
                var unknown = Marshal.AllocHGlobal(2 * IntPtr.Size);
                Marshal.WriteIntPtr(unknown, Com.VTable);
                Marshal.WriteIntPtr(unknown, IntPtr.Size, Marshal.GetIUnknownForObject(new Ocx(this)));
                _ocx = Marshal.GetObjectForIUnknown(unknown);
            }
            return _ocx;
        }

        public void Connect()
        {
            if (Connected != 0)
                return;
            Connected = 2;
            OnConnecting?.Invoke(this, EventArgs.Empty);
            var server = Server;
            var port = AdvancedSettings8.RDPPort;
            var pcb = Encoding.ASCII.GetBytes(AdvancedSettings8.PCB + "\n");
            Task.Run(() =>
            {
                var tcp = new TcpClient();
                try
                {
                    if (!tcp.ConnectAsync(server, port).Wait(TimeSpan.FromSeconds(10)))
                        throw new SocketException((int)SocketError.TimedOut);
                    tcp.GetStream().Write(pcb, 0, pcb.Length);
                    return Tuple.Create(tcp, 0);
                }
                catch (Exception ex)
                {
                    tcp.Close();
                    var socketError = (ex.GetBaseException() as SocketException)?.SocketErrorCode;
                    return Tuple.Create((TcpClient)null,
                        socketError == SocketError.HostNotFound || socketError == SocketError.NoData || socketError == SocketError.TryAgain ? DnsLookupFailed
                        : socketError == SocketError.TimedOut ? ConnectionTimedOut : SocketConnectFailed);
                }
            }).ContinueWith(t =>
            {
                if (IsDisposed)
                {
                    t.Result.Item1?.Close();
                    return;
                }
                if (t.Result.Item1 != null)
                {
                    _tcp = t.Result.Item1;
                    Connected = 1;
                    OnConnected?.Invoke(this, EventArgs.Empty);
                    OnLoginComplete?.Invoke(this, EventArgs.Empty);
                    _container.Invalidate();
                    WatchServer(_tcp);
                }
                else
                {
                    Connected = 0;
                    ExtendedDisconnectReason = ExtendedDisconnectReasonCode.exDiscReasonNoInfo;
                    OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(t.Result.Item2));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void Disconnect()
        {
            if (Connected == 0)
                return;
            _tcp?.Close();
            _tcp = null;
            Connected = 0;
            ExtendedDisconnectReason = ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect;
            _container.Invalidate();
            OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(LocalDisconnect));
        }

        /// <summary>
        /// Until the connection ends (on the UI thread): when the server ends it rather than
        /// Disconnect, a disconnect by the server with the reason it sent, or a lost connection.
        /// </summary>
        private async void WatchServer(TcpClient tcp)
        {
            string reason = null;
            try
            {
                reason = await new StreamReader(tcp.GetStream(), Encoding.ASCII).ReadLineAsync();
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is SocketException)
            {
            }
            if (tcp != _tcp || IsDisposed)
                return;
            _tcp.Close();
            _tcp = null;
            Connected = 0;
            var byServer = int.TryParse(reason, out var extendedReason);
            ExtendedDisconnectReason = (ExtendedDisconnectReasonCode)(byServer ? extendedReason : 0);
            // Raised last: a handler may close the window and dispose the control.
            _container.Invalidate();
            OnDisconnected?.Invoke(this, new IMsTscAxEvents_OnDisconnectedEvent(byServer ? RemoteByServer : ConnectionLost));
        }

        /// <summary>The keys go to the session as a line of scan codes, a release with 0x80 added.</summary>
        private void SendKeys(int[] keyUp, int[] keyData)
        {
            if (_tcp == null)
                return;
            var line = Encoding.ASCII.GetBytes(string.Join(" ", keyData.Select((code, i) => ((code & 0x7F) | (keyUp[i] != 0 ? 0x80 : 0)).ToString("X2"))) + "\n");
            _tcp.GetStream().Write(line, 0, line.Length);
        }

        public string GetErrorDescription(uint disconnectReason, uint extendedDisconnectReason)
        {
            switch (disconnectReason)
            {
                case LocalDisconnect:
                    return "The connection was ended locally.";
                case DnsLookupFailed:
                    return $"The computer '{Server}' could not be found.\nCheck the name of the remote computer.";
                case ConnectionTimedOut:
                    return $"The connection to '{Server}' timed out.";
                case SocketConnectFailed:
                    return $"The remote computer '{Server}' could not be reached on port {AdvancedSettings8.RDPPort}.\nCheck that remote access is enabled and the computer is turned on.";
                case ConnectionLost:
                    return $"The connection to '{Server}' was lost.";
                case RemoteByServer:
                    switch ((ExtendedDisconnectReasonCode)extendedDisconnectReason)
                    {
                        case ExtendedDisconnectReasonCode.exDiscReasonServerDeniedConnection:
                            return $"The remote computer '{Server}' denied the connection.";
                        case ExtendedDisconnectReasonCode.exDiscReasonRpcInitiatedDisconnectByUser:
                            return $"The session on '{Server}' was ended through the server.";
                        default:
                            return $"The remote computer '{Server}' ended the session.";
                    }
                default:
                    return $"The connection was ended (reason {disconnectReason}, {extendedDisconnectReason}).";
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_fullScreen && e.KeyData == (Keys.Control | Keys.Alt | Keys.Pause))
                FullScreen = false;
            base.OnKeyDown(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _tcp?.Close();
                // As the ActiveX host releases the control's object: Mono would otherwise post the
                // release to this UI thread from the finalizer, after the thread has ended.
                if (_ocx != null)
                {
                    Marshal.FinalReleaseComObject(_ocx);
                    GC.SuppressFinalize(_ocx);
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>An inner window of the control, created with the window class it is given.</summary>
        private sealed class InnerWindow : Control
        {
            private readonly string _className;

            public InnerWindow(string className)
            {
                _className = className;
                Dock = DockStyle.Fill;
                SetStyle(ControlStyles.Selectable, false);
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    var cp = base.CreateParams;
                    cp.ClassName = _className;
                    return cp;
                }
            }
        }

        /// <summary>The control's COM object behind GetOcx: its non-scriptable interfaces.</summary>
        private sealed class Ocx : IMsRdpClientNonScriptable, IMsRdpClientNonScriptable3
        {
            private readonly AxMsRdpClient7NotSafeForScripting _control;

            public Ocx(AxMsRdpClient7NotSafeForScripting control)
            {
                _control = control;
            }

            public string ClearTextPassword
            {
                set { _control.AdvancedSettings8.ClearTextPassword = value; }
            }

            public string PortablePassword { get; set; }
            public string PortableSalt { get; set; }
            public string BinaryPassword { get; set; }
            public string BinarySalt { get; set; }

            public void ResetPassword() => _control.AdvancedSettings8.ClearTextPassword = null;

            // No device is redirected, so a change of this machine's devices concerns no session.
            public void NotifyRedirectDeviceChange(uint wParam, int lParam)
            {
            }

            public void SendKeys(int numKeys, int[] pbArrayKeyUp, int[] plKeyData) => _control.SendKeys(pbArrayKeyUp, plKeyData);

            public IMsRdpDriveCollection DriveCollection { get; } = new DriveCollection();
            public bool RedirectDynamicDevices { get; set; }
            public bool RedirectDynamicDrives { get; set; }
        }

        /// <summary>The IUnknown of the COM object: itself for IUnknown, else the wrapper's answer.</summary>
        private static class Com
        {
            private delegate int QueryInterfaceFunc(IntPtr self, ref Guid iid, out IntPtr result);

            private delegate uint AddRefFunc(IntPtr self);

            private static readonly Guid Unknown = new Guid("00000000-0000-0000-C000-000000000046");

            private static readonly QueryInterfaceFunc QueryInterface = (IntPtr self, ref Guid iid, out IntPtr result) =>
            {
                if (iid != Unknown)
                    return Marshal.QueryInterface(Marshal.ReadIntPtr(self, IntPtr.Size), ref iid, out result);
                result = self;
                return 0;
            };

            // The block is never freed, so counting its references is not needed.
            private static readonly AddRefFunc AddRefOrRelease = self => 1;

            public static readonly IntPtr VTable = MakeVTable();

            private static IntPtr MakeVTable()
            {
                var table = Marshal.AllocHGlobal(3 * IntPtr.Size);
                Marshal.WriteIntPtr(table, Marshal.GetFunctionPointerForDelegate(QueryInterface));
                Marshal.WriteIntPtr(table, IntPtr.Size, Marshal.GetFunctionPointerForDelegate(AddRefOrRelease));
                Marshal.WriteIntPtr(table, 2 * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(AddRefOrRelease));
                return table;
            }
        }
    }
}
