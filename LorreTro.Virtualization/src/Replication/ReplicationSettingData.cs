namespace LorreTro.Virtualization.Replication
{
    using System;
    using System.Linq;
    using System.Management;
    using System.Net;
    using WMI;

    /// <summary>
    /// The replication settings of a VM (Msvm_ReplicationSettingData, InstanceID
    /// "Microsoft:{vm id}\HVR" and from 2012 R2 "...\HVR\0" for the relationship with the VM's
    /// replica, "...\HVR\1" for the extended one), or the settings to enable, extend or reverse
    /// replication with.
    /// </summary>
    public class ReplicationSettingData
    {
        private const string ExtendedRelationshipSuffix = @"\1";

        /// <summary>
        /// Settings read from the host <paramref name="hostFqdn"/> ("." for this machine): the VM
        /// is Primary there when the host is the relationship's primary, Replica when not, and
        /// the second relationship of a replica is its Extended one.
        /// </summary>
        public ReplicationSettingData(ManagementBaseObject settings, string hostFqdn)
        {
            InstanceId = settings.TryGetPropertyValue<string>("InstanceID") ?? string.Empty;
            VmId = VirtCommonHelper.GetMicrosoftInstanceId(InstanceId);
            PrimaryConnectionPoint = settings.TryGetPropertyValue<string>("PrimaryConnectionPoint");
            PrimaryHostSystem = settings.TryGetPropertyValue<string>("PrimaryHostSystem");
            RecoveryConnectionPoint = settings.TryGetPropertyValue<string>("RecoveryConnectionPoint");
            RecoveryHostSystem = settings.TryGetPropertyValue<string>("RecoveryHostSystem");
            RecoveryServerPortNumber = settings.TryGetPropertyValue<ushort>("RecoveryServerPortNumber");
            AuthenticationType = (ReplicationAuthenticationType)settings.TryGetPropertyValue<ushort>("AuthenticationType");
            CertificateThumbPrint = settings.TryGetPropertyValue<string>("CertificateThumbPrint");
            IncludedDisks = settings.TryGetPropertyValue<string[]>("IncludedDisks") ?? new string[0];
            CompressionEnabled = settings.TryGetPropertyValue<bool>("CompressionEnabled");
            RecoveryHistory = settings.TryGetPropertyValue<ushort>("RecoveryHistory");
            ApplicationConsistentSnapshotInterval = settings.TryGetPropertyValue<ushort>("ApplicationConsistentSnapshotInterval");
            ReplicationInterval = settings.ContainProperty("ReplicationInterval")
                ? (ReplicationInterval)settings.TryGetPropertyValue<ushort>("ReplicationInterval")
                : ReplicationInterval.FiveMinutes;
            AutoResynchronizeEnabled = settings.TryGetPropertyValue<bool>("AutoResynchronizeEnabled");
            AutoResynchronizeIntervalStart = GetInterval(settings, "AutoResynchronizeIntervalStart");
            AutoResynchronizeIntervalEnd = GetInterval(settings, "AutoResynchronizeIntervalEnd");

            if (AuthenticationType == ReplicationAuthenticationType.NotDefined)
                Mode = ReplicationSettingsMode.NotDefined;
            else if (!IsPrimaryRelationship)
                Mode = ReplicationSettingsMode.Extended;
            else if (IsHost(PrimaryHostSystem, hostFqdn) || IsHost(PrimaryConnectionPoint, hostFqdn))
                Mode = ReplicationSettingsMode.Primary;
            else
                Mode = ReplicationSettingsMode.Replica;
        }

        /// <summary>
        /// Settings to send: the replica server and how to reach it, the VM's disks to replicate,
        /// compression, recovery points kept, hours between application-consistent points (0: none)
        /// and the replication frequency.
        /// </summary>
        public ReplicationSettingData(string recoveryConnectionPoint, ReplicationAuthenticationType authenticationType,
            string certificateThumbPrint, ushort recoveryServerPortNumber, string[] includedDisks, bool compressionEnabled,
            ushort recoveryHistory, ushort applicationConsistentSnapshotInterval, ReplicationInterval replicationInterval)
        {
            InstanceId = string.Empty;
            RecoveryConnectionPoint = recoveryConnectionPoint;
            AuthenticationType = authenticationType;
            CertificateThumbPrint = certificateThumbPrint;
            RecoveryServerPortNumber = recoveryServerPortNumber;
            IncludedDisks = includedDisks ?? new string[0];
            CompressionEnabled = compressionEnabled;
            RecoveryHistory = recoveryHistory;
            ApplicationConsistentSnapshotInterval = applicationConsistentSnapshotInterval;
            ReplicationInterval = replicationInterval;
            Mode = ReplicationSettingsMode.Primary;
        }

        public string InstanceId { get; }

        public Guid VmId { get; }

        public ReplicationSettingsMode Mode { get; }

        /// <summary>
        /// Whether these are the settings of the VM's own relationship rather than of the one a
        /// replica extends to.
        /// </summary>
        public bool IsPrimaryRelationship => !InstanceId.EndsWith(ExtendedRelationshipSuffix, StringComparison.Ordinal);

        public string PrimaryConnectionPoint { get; }

        public string PrimaryHostSystem { get; }

        public string RecoveryConnectionPoint { get; }

        public string RecoveryHostSystem { get; }

        public ushort RecoveryServerPortNumber { get; }

        public ReplicationAuthenticationType AuthenticationType { get; }

        public string CertificateThumbPrint { get; }

        /// <summary>
        /// Paths of the VM's disk settings that are replicated.
        /// </summary>
        public string[] IncludedDisks { get; }

        public bool CompressionEnabled { get; }

        public ushort RecoveryHistory { get; }

        public ushort ApplicationConsistentSnapshotInterval { get; }

        public ReplicationInterval ReplicationInterval { get; }

        public bool AutoResynchronizeEnabled { get; set; }

        public TimeSpan AutoResynchronizeIntervalStart { get; set; }

        public TimeSpan AutoResynchronizeIntervalEnd { get; set; }

        /// <summary>
        /// Writes these settings into a Msvm_ReplicationSettingData instance to send.
        /// </summary>
        internal void Fill(ManagementBaseObject settings)
        {
            settings["RecoveryConnectionPoint"] = RecoveryConnectionPoint;
            settings["AuthenticationType"] = (ushort)AuthenticationType;
            if (!string.IsNullOrEmpty(CertificateThumbPrint)) settings["CertificateThumbPrint"] = CertificateThumbPrint;
            settings["RecoveryServerPortNumber"] = RecoveryServerPortNumber;
            settings["IncludedDisks"] = IncludedDisks;
            settings["CompressionEnabled"] = CompressionEnabled;
            settings["RecoveryHistory"] = (byte)RecoveryHistory;
            settings["ApplicationConsistentSnapshotInterval"] = (byte)ApplicationConsistentSnapshotInterval;
            if (settings.ContainProperty("ReplicationInterval")) settings["ReplicationInterval"] = (ushort)ReplicationInterval;
            settings["AutoResynchronizeEnabled"] = AutoResynchronizeEnabled;
            settings["AutoResynchronizeIntervalStart"] = ManagementDateTimeConverter.ToDmtfTimeInterval(AutoResynchronizeIntervalStart);
            settings["AutoResynchronizeIntervalEnd"] = ManagementDateTimeConverter.ToDmtfTimeInterval(AutoResynchronizeIntervalEnd);
        }

        private static TimeSpan GetInterval(ManagementBaseObject settings, string propertyName)
        {
            var value = settings.TryGetPropertyValue<string>(propertyName);
            if (string.IsNullOrEmpty(value)) return TimeSpan.Zero;
            try
            {
                return ManagementDateTimeConverter.ToTimeSpan(value);
            }
            catch (ArgumentException)
            {
                return TimeSpan.Zero;
            }
        }

        /// <summary>
        /// Whether the name is the host's, in full or by its first label; "." and no name stand
        /// for this machine.
        /// </summary>
        private static bool IsHost(string name, string hostFqdn)
        {
            if (string.IsNullOrEmpty(name)) return false;
            var host = string.IsNullOrEmpty(hostFqdn) || hostFqdn == "." ? Dns.GetHostName() : hostFqdn;
            if (string.Equals(name, host, StringComparison.OrdinalIgnoreCase)) return true;
            return !IPAddress.TryParse(name, out _) && !IPAddress.TryParse(host, out _) &&
                   string.Equals(name.Split('.').First(), host.Split('.').First(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
