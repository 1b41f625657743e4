namespace LorreTro.Virtualization.Replication
{
    using System;
    using System.Management;
    using System.Threading.Tasks;
    using WMI;

    /// <summary>
    /// Msvm_ReplicationService: Hyper-V Replica relationships of the host's VMs (create, start,
    /// change, remove, statistics, failover).
    /// </summary>
    public class ReplicationService : ManagementServiceBase
    {
        /// <summary>
        /// InitialReplicationType of StartReplication: the initial copy goes over the network.
        /// </summary>
        private const ushort InitialReplicationOverNetwork = 1;

        public ReplicationService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, VirtualClassName.ReplicationService))
        {
        }

        /// <summary>
        /// The host's Replica server settings.
        /// </summary>
        public ReplicationSettings GetReplicationSettings()
        {
            using (var settings = ManagementServiceInstance.RetryGetFirstRelated(VirtualClassName.ReplicationServiceSettingData, VirtualClassName.ElementSettingData))
            {
                return new ReplicationSettings(settings);
            }
        }

        /// <summary>
        /// Writes the host's Replica server settings.
        /// </summary>
        public async Task<InvokeResult> ModifyServiceSettingsAsync(ReplicationSettings replicationSettings)
        {
            using (var settings = ManagementServiceInstance.RetryGetFirstRelated(VirtualClassName.ReplicationServiceSettingData, VirtualClassName.ElementSettingData))
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ModifyServiceSettings"))
            {
                settings["RecoveryServerEnabled"] = replicationSettings.RecoveryServerEnabled;
                settings["AllowedAuthenticationType"] = (ushort)replicationSettings.AllowedAuthenticationType;
                settings["HttpPort"] = replicationSettings.HttpPort;
                settings["HttpsPort"] = replicationSettings.HttpsPort;
                settings["DefaultStorageLocation"] = replicationSettings.DefaultStorageLocation;
                inParams["SettingData"] = settings.GetCimText();
                return await InvokeMethodAsync("ModifyServiceSettings", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Enables replication of the VM with <paramref name="data"/>, written into the VM's
        /// replication settings.
        /// </summary>
        public async Task<InvokeResult> CreateReplicationRelationshipAsync(ManagementObject vm, ReplicationSettingData data)
        {
            using (var settings = vm.RetryGetFirstRelated(VirtualClassName.ReplicationSettingData))
            {
                return await CreateReplicationRelationshipAsync(settings, vm.Path.Path, data).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Enables the relationship whose settings are <paramref name="replicationSettingData"/>
        /// (the VM's own or, on a replica, the extended one) with <paramref name="data"/>.
        /// </summary>
        public Task<InvokeResult> CreateReplicationRelationshipAsync(ManagementObject replicationSettingData, string vmPath, ReplicationSettingData data)
        {
            return InvokeWithSettingsAsync("CreateReplicationRelationship", vmPath, replicationSettingData, data);
        }

        public async Task<InvokeResult> ModifyReplicationSettingsAsync(string vmPath, ReplicationSettingData data)
        {
            using (var vm = CreateManagementObject(vmPath))
            using (var settings = vm.RetryGetFirstRelated(VirtualClassName.ReplicationSettingData))
            {
                return await InvokeWithSettingsAsync("ModifyReplicationSettings", vmPath, settings, data).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// On a failed-over replica: replicates back to the former primary with <paramref name="data"/>.
        /// </summary>
        public async Task<InvokeResult> ReverseReplicationRelationshipAsync(string vmPath, ReplicationSettingData data)
        {
            using (var vm = CreateManagementObject(vmPath))
            using (var settings = vm.RetryGetFirstRelated(VirtualClassName.ReplicationSettingData))
            {
                return await InvokeWithSettingsAsync("ReverseReplicationRelationship", vmPath, settings, data).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Starts the initial replication over the network, at <paramref name="startTime"/> or at
        /// once for the default.
        /// </summary>
        public async Task<InvokeResult> StartReplicationAsync(string vmPath, DateTime startTime = default(DateTime))
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("StartReplication"))
            {
                inParams["ComputerSystem"] = vmPath;
                inParams["InitialReplicationType"] = InitialReplicationOverNetwork;
                if (startTime != default(DateTime))
                    inParams["StartTime"] = ManagementDateTimeConverter.ToDmtfDateTime(startTime);
                return await InvokeMethodAsync("StartReplication", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Removes the VM's replication; from 2012 R2 the relationship given (the VM's own or the
        /// extended one).
        /// </summary>
        public Task<InvokeResult> RemoveReplicationRelationshipAsync(string vmPath, ManagementObject relationship)
        {
            return InvokeWithRelationshipAsync("RemoveReplicationRelationship", vmPath, relationship);
        }

        /// <summary>
        /// Out-parameters ReplicationStatistics and ReplicationHealthIssues are CIM-XML texts.
        /// </summary>
        public Task<InvokeResult> GetReplicationStatisticsAsync(string vmPath, ManagementObject relationship)
        {
            return InvokeWithRelationshipAsync("GetReplicationStatistics", vmPath, relationship);
        }

        /// <summary>
        /// The IP settings the VM's adapters take on failover (Msvm_FailoverNetworkAdapterSettingData
        /// texts).
        /// </summary>
        public async Task<InvokeResult> SetFailoverNetworkAdapterSettings(string vmPath, string[] networkSettings)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("SetFailoverNetworkAdapterSettings"))
            {
                inParams["ComputerSystem"] = vmPath;
                inParams["NetworkSettings"] = networkSettings;
                return await InvokeMethodAsync("SetFailoverNetworkAdapterSettings", inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Fails the replica over to the recovery point at <paramref name="snapshotPath"/>, the
        /// latest for null.
        /// </summary>
        public Task<InvokeResult> InitiateFailoverAsync(string vmPath, string snapshotPath = null)
        {
            return InvokeWithSnapshotAsync("InitiateFailover", vmPath, snapshotPath);
        }

        /// <summary>
        /// Starts a test VM of the replica at the recovery point (the latest for null); the result
        /// names it in ResultingSystem.
        /// </summary>
        public Task<InvokeResult> TestReplicaSystemAsync(string vmPath, string snapshotPath = null)
        {
            return InvokeWithSnapshotAsync("TestReplicaSystem", vmPath, snapshotPath);
        }

        public Task<InvokeResult> CommitFailoverAsync(string vmPath)
        {
            return InvokeOnVmAsync("CommitFailover", vmPath);
        }

        public Task<InvokeResult> RevertFailoverAsync(string vmPath)
        {
            return InvokeOnVmAsync("RevertFailover", vmPath);
        }

        private async Task<InvokeResult> InvokeOnVmAsync(string methodName, string vmPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ComputerSystem"] = vmPath;
                return await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
            }
        }

        private async Task<InvokeResult> InvokeWithSnapshotAsync(string methodName, string vmPath, string snapshotPath)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ComputerSystem"] = vmPath;
                if (!string.IsNullOrEmpty(snapshotPath)) inParams["SnapshotSettingData"] = snapshotPath;
                return await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
            }
        }

        private async Task<InvokeResult> InvokeWithSettingsAsync(string methodName, string vmPath, ManagementObject settings, ReplicationSettingData data)
        {
            data.Fill(settings);
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ComputerSystem"] = vmPath;
                inParams["ReplicationSettingData"] = settings.GetCimText();
                return await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// The Ex form of the method, which names the relationship, where there is one (2012 R2
        /// and later).
        /// </summary>
        private async Task<InvokeResult> InvokeWithRelationshipAsync(string methodName, string vmPath, ManagementObject relationship)
        {
            if (relationship != null) methodName += "Ex";
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ComputerSystem"] = vmPath;
                if (relationship != null) inParams["ReplicationRelationship"] = relationship.GetCimText();
                return await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);
            }
        }
    }
}
