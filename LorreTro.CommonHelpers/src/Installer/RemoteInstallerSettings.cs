using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.CommonHelpers.Installer
{
    /// <summary>
    /// What RemoteInstaller needs for one target server: the account used to copy and install the
    /// package there, the account and database the installed services will use, and the WFP audit
    /// switch passed to the package.
    /// </summary>
    public class RemoteInstallerSettings
    {
        public string ServerName { get; set; }

        /// <summary>
        /// Account for the admin share and WMI on the target; null uses the current identity.
        /// </summary>
        public ServerCredentials ConnectionSettings { get; set; }

        public ServerCredentials ManagementServiceCredentials { get; set; }

        public DatabaseConnectionSettings DBConnectionSettings { get; set; }

        public bool EnableWFPAudit { get; set; }
    }
}
