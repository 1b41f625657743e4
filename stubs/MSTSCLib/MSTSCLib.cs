// Stands in for the Remote Desktop ActiveX control's type library (MSTSCLib): the settings
// interfaces, event argument types and disconnect reason codes the guest console uses, and the
// control's non-scriptable COM interfaces (reached through GetOcx). Codes and interface ids keep
// the values of the real library.
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace MSTSCLib
{
    public enum ExtendedDisconnectReasonCode
    {
        exDiscReasonNoInfo = 0,
        exDiscReasonAPIInitiatedDisconnect = 1,
        exDiscReasonAPIInitiatedLogoff = 2,
        exDiscReasonServerDeniedConnection = 7,
        exDiscReasonRpcInitiatedDisconnectByUser = 11,
    }

    public class IMsTscAxEvents_OnDisconnectedEvent
    {
        public int discReason;

        public IMsTscAxEvents_OnDisconnectedEvent(int discReason)
        {
            this.discReason = discReason;
        }
    }

    public class IMsTscAxEvents_OnRemoteDesktopSizeChangeEvent
    {
        public int width;
        public int height;

        public IMsTscAxEvents_OnRemoteDesktopSizeChangeEvent(int width, int height)
        {
            this.width = width;
            this.height = height;
        }
    }

    public delegate void IMsTscAxEvents_OnDisconnectedEventHandler(object sender, IMsTscAxEvents_OnDisconnectedEvent e);

    public delegate void IMsTscAxEvents_OnRemoteDesktopSizeChangeEventHandler(object sender, IMsTscAxEvents_OnRemoteDesktopSizeChangeEvent e);

    /// <summary>The advanced settings the console sets; the control keeps them as given.</summary>
    public class IMsRdpClientAdvancedSettings7
    {
        public int allowBackgroundInput { get; set; }
        public int AcceleratorPassthrough { get; set; }
        public int Compress { get; set; }
        public int BitmapPersistence { get; set; }
        public int BitmapPeristence { get; set; }
        public int BitmapCacheSize { get; set; }
        public int BitmapVirtualCacheSize { get; set; }
        public int CachePersistenceActive { get; set; }
        public int RDPPort { get; set; } = 3389;
        public int EnableWindowsKey { get; set; }
        public int ContainerHandledFullScreen { get; set; }
        public uint AuthenticationLevel { get; set; }
        public bool SmartSizing { get; set; }
        public bool EnableCredSspSupport { get; set; }
        public bool NegotiateSecurityLayer { get; set; } = true;
        public bool EnableAutoReconnect { get; set; }
        public bool GrabFocusOnConnect { get; set; }
        public bool DisplayConnectionBar { get; set; }
        public bool RedirectDrives { get; set; }
        public bool RedirectPrinters { get; set; }
        public bool RedirectPorts { get; set; }
        public bool RedirectSmartCards { get; set; }
        public bool RedirectClipboard { get; set; }
        public bool RedirectPOSDevices { get; set; }
        public string PCB { get; set; }
        public string AuthenticationServiceClass { get; set; }
        public string ClearTextPassword { internal get; set; }
    }

    public class IMsRdpClientSecuredSettings
    {
        public int KeyboardHookMode { get; set; }
    }

    public interface IMsRdpDrive
    {
        string Name { get; }
    }

    public interface IMsRdpDriveCollection
    {
        uint DriveCount { get; }

        IMsRdpDrive get_DriveByIndex(uint index);
    }

    /// <summary>
    /// The control's non-scriptable interface. Its members keep their order (the COM slots the
    /// guest console's own declaration of it calls by position); SendKeys takes a release flag and
    /// a scan code per key.
    /// </summary>
    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("2F079C4C-87B2-4AFD-97AB-20CDB43038AE")]
    public interface IMsRdpClientNonScriptable
    {
        string ClearTextPassword { set; }
        string PortablePassword { set; get; }
        string PortableSalt { set; get; }
        string BinaryPassword { get; set; }
        string BinarySalt { get; set; }

        void ResetPassword();

        void NotifyRedirectDeviceChange(uint wParam, int lParam);

        void SendKeys(int numKeys, [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] pbArrayKeyUp,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] plKeyData);
    }

    [ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("B3378D90-0728-45C7-8ED7-B6159FB92219")]
    public interface IMsRdpClientNonScriptable3
    {
        IMsRdpDriveCollection DriveCollection { get; }
        bool RedirectDynamicDevices { get; set; }
        bool RedirectDynamicDrives { get; set; }
    }

    /// <summary>The drives of this machine that a session could redirect.</summary>
    internal class DriveCollection : IMsRdpDriveCollection
    {
        private class Drive : IMsRdpDrive
        {
            public string Name { get; set; }
        }

        private readonly Drive[] _drives = DriveInfo.GetDrives().Select(d => new Drive { Name = d.Name }).ToArray();

        public uint DriveCount => (uint)_drives.Length;

        public IMsRdpDrive get_DriveByIndex(uint index) => _drives[index];
    }
}
