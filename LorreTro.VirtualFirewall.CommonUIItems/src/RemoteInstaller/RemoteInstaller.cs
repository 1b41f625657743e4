using Microsoft.Win32;
using System.Management;
using System.Security.AccessControl;

using LorreTro.VirtualFirewall.CommonHelper;
using LorreTro.CommonHelpers.Installer;
using LorreTro.VirtualFirewall.CommonDataTypes;
using LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller;
using InstallerBase = LorreTro.CommonHelpers.Installer.RemoteInstaller;
using InstallerCredentials = LorreTro.CommonHelpers.CommonData.ServerCredentials;
namespace LorreTro.VirtualFirewall.CommonUIItems.RemoteInstaller
{
    /// <summary>
    /// Stored as explicit values 0 to 4; Completed, Failed and Stopped are final states. The order
    /// is that of the base installer's states, which are read as these by value.
    /// </summary>
    public enum InstallState
    {
        Available = 0,
        Processing = 1,
        Completed = 2,
        Failed = 3,
        Stopped = 4
    }

    /// <summary>
    /// Raised with the installer whose state has changed.
    /// </summary>
    public delegate void InstallStateChangedDelegate(RemoteInstaller installer);

    /// <summary>
    /// Installs the Host Management Service package on one host. The base installer copies the
    /// package to the host's admin share and runs Win32_Product.Install there on a worker thread;
    /// this one gives it the host service's properties and reports in the states above.
    /// </summary>
    public class RemoteInstaller : InstallerBase
    {
        public RemoteInstaller(HostServiceInstallerSettings installerSettings, string packagePath)
            : base(new RemoteInstallerSettings
                   {
                       ServerName = installerSettings.TargetServerConnectionSettings.HostName,
                       ConnectionSettings = new InstallerCredentials(installerSettings.TargetServerConnectionSettings.UserName,
                           installerSettings.TargetServerConnectionSettings.Password)
                   }, packagePath)
        {
            InstallerSettings = installerSettings;
            base.StateChanged += installer => StateChanged?.Invoke(this);
        }

        public new HostServiceInstallerSettings InstallerSettings { get; private set; }

        public new InstallState CurrentState
        {
            get { return (InstallState)base.CurrentState; }
        }

        public new event InstallStateChangedDelegate StateChanged;

        /// <summary>
        /// The service account (SrvUserName, SrvPassword, as this product's service packages take
        /// it), the management server as the service keeps it in its managementService section
        /// (ManagementServicePath, ManagementServiceSettings), and REBOOT=ReallySuppress unless the
        /// host may be restarted.
        /// </summary>
        protected override string GetInstallOptions()
        {
            ManagementServiceConfigSection managementService = HostConnectionSettings.SaveToXMLNode(InstallerSettings.ManagementServerConnectionSettings);
            string options = string.Format(@"{0}=""{1}"" ", "SrvUserName", EscapeMsiValue(InstallerSettings.ServiceCredentials.UserName));
            options += string.Format(@"{0}=""{1}"" ", "SrvPassword", EscapeMsiValue(InstallerSettings.ServiceCredentials.Password));
            options += string.Format(@"{0}=""{1}"" ", "ManagementServicePath", EscapeMsiValue(managementService.Path));
            options += string.Format(@"{0}=""{1}"" ", "ManagementServiceSettings", EscapeMsiValue(managementService.Settings));
            if (!InstallerSettings.RebootAllowed)
            {
                options += string.Format(@"{0}=""{1}"" ", "REBOOT", "ReallySuppress");
            }
            return options;
        }
    }
}
