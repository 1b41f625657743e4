using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;
using System;
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Operations on a failover cluster; Init is expected before other calls, and Close or Dispose
    /// ends the connections.
    /// </summary>
    public interface IClusterManager : IDisposable
    {
        /// <summary>
        /// Creates an instance of ClusterHelper and ClusterManagement services
        /// </summary>
        void Init(UpdateHostVmListDelegate updateHostVmList, UpdateHostStateDelegate updateHostState);

        /// <summary>
        /// Closes all connections
        /// </summary>
        void Close();

        /// <summary>
        /// Gets a list of Hosts that are member of a cluster.
        /// ClusterProxyName is also returned if the cluster has one.
        /// </summary>
        Task<IReadOnlyList<Host>> GetHostsAsync(Cluster cluster);

        /// <summary>
        /// Gets a list of VM Info for the host supplied. This does not get the state.
        /// </summary>
        Task<IReadOnlyList<VMInfo>> ListAllVmInfoAsync(Host host);

        /// <summary>
        /// Gets a list of ClusterPhysicalDiks for the cluster.
        /// First, Quorum Disk and then other disks (in order) are added to the list.        
        /// </summary>
        /// <returns>List of ClusterPhysicalDisk</returns>
        Task<IReadOnlyList<PhysicalDiskInfo>> GetClusterDisksAsync(Cluster cluster);

        /// <summary>
        /// Found the path of the first cluster shared volume and sets as default path.
        /// </summary>
        Task<string> GetDefaultCsvPathAsync(Host host);

        /// <summary>
        /// Adds a new VM to Cluster
        /// </summary>
        Task AddVmToClusterAsync(Guid vmId, Host host);

        /// <summary>
        /// Deletes a virtual machine.
        /// </summary>
        Task DeleteVmAsync(string nodeName, Guid clusterId, Guid vmId);

        /// <summary>
        /// The machine is identified by its id, so renaming does not change which machine later
        /// calls refer to.
        /// </summary>
        Task RenameVmAsync(Guid vmId, string newName, Host host);

        /// <summary>
        /// Progress is optional; a null reporter means no progress is sent.
        /// </summary>
        Task LiveMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null);

        Task QuickMigrateAsync(VMInfo vm, Host host, IProgress<int> progress = null);

        Task<NodeState> GetNodeStateAsync(Host host);

        /// <summary>
        /// With drain true, roles are moved off the node before pausing; targetNode may stay null
        /// to leave the choice of destination open.
        /// </summary>
        Task PauseAsync(Host host, bool drain, string targetNode = null);

        Task ResumeAsync(Host host, ClusterNodeResumeFailbackType failbackType);

        Task AddNodeAsync(Cluster cluster, string nodeName);

        Task RemoveNodeAsync(Host host);

        Task MigrateStorage(VMInfo vm, VirtualMachineStorageMoveParameters machineStorageMoveParameters);

        Task<IReadOnlyList<CsvInfo>> GetCsvInfoAsync(Cluster cluster);

        /// <summary>
        /// Returns a flag callers can check before using features that need Windows Server 2012 or
        /// later.
        /// </summary>
        Task<bool> IsAtLeastWindows2012Async(Guid clusterId);

        /// <summary>
        /// Returns a pair of a string and a Guid for the cluster.
        /// </summary>
        Task<Tuple<string, Guid>> CheckOpenAsync(Cluster cluster);

        Task UpdateVirtualMachineAsync(Guid vmId, Host host);

        /// <summary>
        /// Synchronous, unlike most members here.
        /// </summary>
        void Refresh();

        Task<ReplicaBroker> GetReplicaBroker(Cluster cluster);

        Task<ManagementScope> GetClusterScope(Cluster cluster);

        Task BringOnline(Guid clusterId, Guid vmId);

        Task TakeOffline(Guid clusterId, Guid vmId);

        /// <summary>
        /// Whether the node is a node of the cluster a clustered machine of the list runs on
        /// (one of its possible owners), as the cluster's nodes were last listed.
        /// </summary>
        bool OwnerNodeExists(IEnumerable<VMInfo> vmList, Host node);
    }
}
