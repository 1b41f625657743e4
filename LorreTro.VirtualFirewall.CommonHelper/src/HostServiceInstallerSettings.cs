using LorreTro.VirtualFirewall.CommonDataTypes;

namespace LorreTro.VirtualFirewall.CommonHelper.RemoteInstaller
{
    /// <summary>
    /// What a remote installation of the Host Management Service needs for one target host: the
    /// connection (and account) to install with, the management server the service will report
    /// to, the account the service will run under, and whether the host may be restarted.
    /// </summary>
    public class HostServiceInstallerSettings
    {
        public HostServiceInstallerSettings(HostConnectionSettings targetServerConnectionSettings,
            HostConnectionSettings managementServerConnectionSettings, ServerCredentials serviceCredentials)
        {
            TargetServerConnectionSettings = targetServerConnectionSettings;
            ManagementServerConnectionSettings = managementServerConnectionSettings;
            ServiceCredentials = serviceCredentials;
        }

        /// <summary>
        /// Host name, and the account for its admin share and WMI; no user name uses the current
        /// identity.
        /// </summary>
        public HostConnectionSettings TargetServerConnectionSettings { get; set; }

        public HostConnectionSettings ManagementServerConnectionSettings { get; private set; }

        public ServerCredentials ServiceCredentials { get; set; }

        public bool RebootAllowed { get; set; }
    }
}
