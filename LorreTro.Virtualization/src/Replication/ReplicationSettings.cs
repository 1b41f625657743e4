namespace LorreTro.Virtualization.Replication
{
    using System.Management;
    using WMI;

    /// <summary>
    /// The host's Replica server settings (Msvm_ReplicationServiceSettingData): whether it takes
    /// replicas, with which authentication and on which ports. Changed values are written by
    /// ReplicationService.ModifyServiceSettingsAsync.
    /// </summary>
    public class ReplicationSettings
    {
        public ReplicationSettings(ManagementBaseObject settings)
        {
            RecoveryServerEnabled = settings.TryGetPropertyValue<bool>("RecoveryServerEnabled");
            AllowedAuthenticationType = (ReplicationAuthenticationType)settings.TryGetPropertyValue<ushort>("AllowedAuthenticationType");
            HttpPort = settings.TryGetPropertyValue<ushort>("HttpPort");
            HttpsPort = settings.TryGetPropertyValue<ushort>("HttpsPort");
            DefaultStorageLocation = settings.TryGetPropertyValue<string>("DefaultStorageLocation");
        }

        public bool RecoveryServerEnabled { get; set; }

        public ReplicationAuthenticationType AllowedAuthenticationType { get; set; }

        public ushort HttpPort { get; set; }

        public ushort HttpsPort { get; set; }

        public string DefaultStorageLocation { get; set; }
    }
}
