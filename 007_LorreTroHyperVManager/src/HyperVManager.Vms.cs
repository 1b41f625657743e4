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
    /// VMs: lists and state per host, cluster and datacenter, the update callbacks of
    /// VmUpdateManager, power, the console's VM watcher, report data and thumbnails, guest IP.
    /// May implement the RefreshVms and CloseVms hooks (HyperVManager.Core.cs).
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<VmListChangedEventArgs> VmListChanged;

        public event EventHandler<VmStatusChangedEventArgs> VmStatusChanged;

        public event EventHandler<VmKvpGuestItemsChangedEventArgs> VmKvpGuestItemsChanged;

        public event EventHandler<VmStateChangedEventArgs> VmStateChanged;

        public bool UseVmConsole => throw new NotImplementedException("phase 2: VMs");

        public VmList ListAllVmInfo(Host host, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<IReadOnlyList<VMInfo>> GetAllVmListAsync(Datacenter dc, Cluster cluster, Host host, VMInfo vmInfo, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<VmList> ListAllVmInfoAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task UpdateHostVmListAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public void UpdateVmStatus(Host host, Guid vmId, string status, string jobPath = null)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public void UpdateState(VMInfo vmInfo, WmiOperation operation)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public void UpdateSettings(Host host, Guid vmId, string settingsPath)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public ComputerSystem GetVmComputerSystem(Host host, Guid vmId)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task UpdateGuestIntrinsicItems(Host host, VMInfo[] vmInfos)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task GetVmStatusesAsync(IReadOnlyList<VMInfo> vms, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public bool StartVm(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> StartVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public bool StopVm(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> StopVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> ShutdownVmAsync(Host host, Guid id, string reason, TimeSpan timeout = default(TimeSpan), CancellationToken ct = default(CancellationToken), IProgress<int> progress = null)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> ShutdownVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> SaveVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> PauseVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> ResetVmAsync(Host host, Guid id)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public List<NetworkAdapterId> GetEthernetSynthetic(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public IReadOnlyList<GuestNetworkAdapterConfiguration> GetNetworkAdapterConfiguration(VMInfo vmInfo, NetworkAdapterId adapterId)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<bool> SetNetworkAdapterConfiguration(VMInfo vmInfo, GuestNetworkAdapterConfiguration adapterConfiguration)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Guid StartVmWatcher(Host host, VmComputerSystemUpdated eventArrivedCallback, VmWatcherStopped stoppedCallback = null)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public void StopVmWatcher(Guid watcherId)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<Byte[]> GetVirtualSystemThumbnailImageAsync(Host host, Guid id, uint widthPixels, uint heightPixels)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public Task<VmReportInfo> GetVmReportInfoAsync(ManagementServices services, VMInfo vmInfo, ShowReportParameters reportParameters)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public VMInfo GetVmInfo(Host host, Guid vmId)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        public void RemoveVmSavedStateFiles(VMInfo vmInfo, VmManagementOptions vmOptions)
        {
            throw new NotImplementedException("phase 2: VMs");
        }

        /// <summary>
        /// The VMs of the hosts given, all in one list (used by the optimizer moves).
        /// </summary>
        private Task<IList<VMInfo>> GetHostsVmListAsync(Host[] hosts, CancellationToken ct)
        {
            throw new NotImplementedException("phase 2: VMs");
        }
    }
}
