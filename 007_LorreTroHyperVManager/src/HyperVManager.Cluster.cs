using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Failover cluster nodes and VMs (through _clusterManager), migration; replication is in
    /// HyperVManager.3.cs, the optimizer moves in HyperVManager.2.cs and .3.cs.
    /// May implement the InitializeCluster hook (HyperVManager.Core.cs), which makes
    /// _clusterManager.
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<ClusterNodesUpdatedEventArgs> ClusterNodeChanged;

        public bool IgnoreDefaultPathOnClusterNode => throw new NotImplementedException("phase 2: cluster");

        public IList<Host> GetClusterHosts(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<ICollection<Host>> GetClusterHostsAsync(Cluster cluster, bool ignoreErrors = false)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public IEnumerable<PhysicalDiskInfo> GetClusterDisks(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task MigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null, ClusterVmMigrationType migrationType = ClusterVmMigrationType.QuickMigration)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<NodeState> GetHostState(Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task PauseAsync(Host host, bool drainRoles = false)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task ResumeAsync(Host host, ClusterNodeResumeFailbackType failbackType = ClusterNodeResumeFailbackType.NoFailback)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task AddNodeAsync(Cluster cluster, string nodeName)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task RemoveNodeAsync(Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task MigrateStorageAsync(VMInfo vm, string storageSrcPath, string storageDestPath)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<Tuple<string, Guid>> CheckClusterNameAsync(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<Tuple<string, Guid>> GetClusterNameAsync(Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public bool ClusterIsWindows2012(Guid clusterId)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task AddVmToClusterAsync(Guid vmId, Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task RemoveVmFromClusterAsync(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task UpdateVmFromClusterAsync(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<VmMigrationData> GetVmMigrationDataAsync(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<InvokeResult> MigrateVmAsync(VMInfo vmInfo, VmMigrationParameters migrationParams, Host destinationHost, CancellationToken ct, IProgress<int> progress, Func<CancellationToken, Task<bool>> forPlannedVm)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public string CheckIfMigrationePossible(Host sourceHost, Host destinationHost)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public IReadOnlyList<CsvInfo> GetCsvInfo(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<MigrationMappingData> GetMigrationMappingData(VMInfo vmInfo, Host destination)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public MigrationMappingData GetMigrationMappingData(System.Management.ManagementObject vm, System.Management.ManagementScope destinationScope)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task RemapAdaptersInPlanned(MigrationMappingData mappingData, Host destinationHost)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<MigrationSettings> GetMigrationSettings(Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task CommitReplicationChangesAsync(Host host, ReplicationSettings settings)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task CommitMigrationChanges(Host host, MigrationSettings settings)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task SetMigrationDelegatesAsync(Host source, Host destination, WmiCredentials credentials)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<ReplicaBroker> GetReplicaBrokerAsync(Host host)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public Task<ReplicaBroker> GetReplicaBrokerAsync(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        public ManagementScope GetClusterScope(Cluster cluster)
        {
            throw new NotImplementedException("phase 2: cluster");
        }

        /// <summary>
        /// Whether <paramref name="path"/> lies under <paramref name="root"/> (optimizer moves to
        /// shared storage).
        /// </summary>
        private static bool PathIsEmbeddedCheck(string path, string root)
        {
            throw new NotImplementedException("phase 2: cluster");
        }
    }
}
