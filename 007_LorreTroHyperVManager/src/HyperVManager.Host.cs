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
    /// Host operations and state (reboot, shutdown and the service check are in
    /// HyperVManager.4.cs), VMMS, server information, FC/SAN, log categories, antivirus scan
    /// objects and physical disks.
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<HostStateChangedEventArgs> HostStateChanged;

        public WmiOperatingSystem LocalOperatingSystem => throw new NotImplementedException("phase 2: host");

        public void UpdateHostState(Host host, bool up)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public void UpdateHostState(Host host, NodeState state)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task UpdateVmmsServiceStateAsync(Host host, bool isRunning)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public ManagementScope GetManagementScope(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan))
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<ManagementScope> GetManagementScopeAsync(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan))
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<HostMemorySettings> GetHostMemorySettingsAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<ServerInfo> GetServerInfoAsync(Host host, bool onlyBasic = false, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: host");
        }

        public void UpdateServerInfoParameters(ServerInfo serverInfo, ManagementScope scope)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task UpdateServerInfoFreeSpaceAsync(ServerInfo serverInfo, ManagementScope scope, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task ToggleVmms(Host host, bool turnOn)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<VmmsSettings> GetVmmsSettingsAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task ModifyVmmsSettingsAsync(Host host, VmmsSettings vmmsSettings)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public ManagementServices GetServices(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<FibreChannel> GetFibreChannelConfigAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<List<string>> GetSanNamesAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task CheckVsmsServiceStateAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<LogCategory[]> GetLogCategoriesAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public ScanObjects GetScanObject(string objectsPath)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public ScanObjects GetScanObject(string objectsPath, out AggregateException ex)
        {
            throw new NotImplementedException("phase 2: host");
        }

        public Task<List<DiskDrive>> GetPhysicalDiskDrivesAsync(Host host)
        {
            throw new NotImplementedException("phase 2: host");
        }

        /// <summary>
        /// The service CheckVmmsServiceStateAsync (HyperVManager.4.cs) names in its messages.
        /// </summary>
        private const string VmmServiceName = "Virtual Machine Management service";
    }
}
