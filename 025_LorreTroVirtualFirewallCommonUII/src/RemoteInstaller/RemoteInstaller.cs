using Microsoft.Win32;
using System.Management;
using System.Security.AccessControl;

using LorreTro.VirtualFirewall.CommonHelper;
namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Stored as explicit values 0 to 4; Complete, Failed and Canceled are final states.
    /// </summary>
    public enum InstallState
    {
        Idle = 0,
        Processing = 1,
        Complete = 2,
        Failed = 3,
        Canceled = 4
    }

    /// <summary>
    /// Raised with the installer whose state has changed.
    /// </summary>
    public delegate void InstallStateChangedDelegate(RemoteInstaller installer);
}
