using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.WMI;
using Microsoft.Win32;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Host operations and state (reboot, shutdown and the service check are in
    /// HyperVManager.HostPowerAndEventLogs.cs), VMMS, server information, FC/SAN, log categories,
    /// antivirus scan objects and physical disks.
    /// </summary>
    public partial class HyperVManager
    {
        /// <summary>
        /// Where the host's event log channels are registered; Hyper-V's are named
        /// Microsoft-Windows-Hyper-V-&lt;component&gt;-&lt;kind&gt;.
        /// </summary>
        private const string EventChannelsKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WINEVT\Channels";
        private const string HyperVChannelPrefix = "Microsoft-Windows-Hyper-V-";

        private readonly Lazy<WmiOperatingSystem> _localOperatingSystem = new Lazy<WmiOperatingSystem>(() => new WmiOperatingSystem());

        public event EventHandler<HostStateChangedEventArgs> HostStateChanged;

        /// <summary>
        /// The operating system of this machine, read once.
        /// </summary>
        public WmiOperatingSystem LocalOperatingSystem => _localOperatingSystem.Value;

        /// <summary>
        /// A host that answers is up, unless its cluster holds it in another state that still
        /// answers (paused, in maintenance); one that does not is not reachable.
        /// </summary>
        public void UpdateHostState(Host host, bool up)
        {
            if (!up)
                UpdateHostState(host, NodeState.NotReachable);
            else if (host.State == NodeState.Unknown || host.State == NodeState.NotReachable || host.State == NodeState.Down)
                UpdateHostState(host, NodeState.Up);
        }

        public void UpdateHostState(Host host, NodeState state)
        {
            if (host.State == state)
                return;

            host.State = state;
            HostStateChanged?.Invoke(this, new HostStateChangedEventArgs(host));
        }

        /// <summary>
        /// Takes the state of the host's Virtual Machine Management service and tells of it each
        /// time (the watcher has already set the flag when it connects); once it runs, the host's
        /// VM list is read again.
        /// </summary>
        public async Task UpdateVmmsServiceStateAsync(Host host, bool isRunning)
        {
            host.IsVmmsRunning = isRunning;

            HostStateChanged?.Invoke(this, new HostStateChangedEventArgs(host));
            if (isRunning)
                await UpdateHostVmListAsync(host).ConfigureAwait(false);
        }

        public ManagementScope GetManagementScope(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan))
        {
            return host.GetScope(connectionType, timeout);
        }

        public Task<ManagementScope> GetManagementScopeAsync(Host host, WmiConnectionType connectionType = WmiConnectionType.Cimv2, TimeSpan timeout = default(TimeSpan))
        {
            return host.GetScopeAsync(connectionType, timeout);
        }

        public async Task<HostMemorySettings> GetHostMemorySettingsAsync(Host host)
        {
            return new HostMemorySettings(await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false));
        }

        /// <summary>
        /// The host's processors, memory and up time, and unless onlyBasic the free space of
        /// its fixed disks.
        /// </summary>
        public async Task<ServerInfo> GetServerInfoAsync(Host host, bool onlyBasic = false, CancellationToken ct = default(CancellationToken))
        {
            var scope = await host.GetScopeAsync().ConfigureAwait(false);
            ct.ThrowIfCancellationRequested();

            var hostInfo = host.GetHostInfo() ?? new HostInfo(scope);
            var serverInfo = new ServerInfo
            {
                ServerProcessors = (int)hostInfo.NumberOfLogicalProcessors,
                ServerPhysicalProcessors = (int)hostInfo.NumberOfProcessors,
                ServerTotalMemory = hostInfo.TotalPhysicalMemory
            };
            UpdateServerInfoParameters(serverInfo, scope);

            if (!onlyBasic)
                await UpdateServerInfoFreeSpaceAsync(serverInfo, scope, ct).ConfigureAwait(false);
            return serverInfo;
        }

        /// <summary>
        /// What changes while the host runs: its free memory (KB) and up time.
        /// </summary>
        public void UpdateServerInfoParameters(ServerInfo serverInfo, ManagementScope scope)
        {
            using (var os = scope.GetScope(WmiConnectionType.CimV2).GetFirstWmiObject("Win32_OperatingSystem"))
            {
                serverInfo.ServerAvailableMemory = os.TryGetPropertyValue<ulong>("FreePhysicalMemory");
                serverInfo.ServerUpTime = DateTime.Now - ManagementDateTimeConverter.ToDateTime(os.TryGetPropertyValue<string>("LastBootUpTime"));
            }
        }

        public async Task UpdateServerInfoFreeSpaceAsync(ServerInfo serverInfo, ManagementScope scope, CancellationToken ct = default(CancellationToken))
        {
            var disks = await scope.GetFixedServerLogicalDisksAsync(ct).ConfigureAwait(false);
            serverInfo.ServerFreeSpace.Clear();
            foreach (var disk in disks)
                serverInfo.ServerFreeSpace[disk.Key] = disk.Value;
        }

        /// <summary>
        /// Starts or stops the host's Virtual Machine Management service.
        /// </summary>
        public async Task ToggleVmms(Host host, bool turnOn)
        {
            var scope = await host.GetScopeAsync().ConfigureAwait(false);
            var method = turnOn ? "StartService" : "StopService";
            using (var service = scope.GetFirstWmiObject("Win32_Service", "Name = 'vmms'"))
            using (var outParams = service.RetryInvokeMethod(method))
            {
                var returnValue = outParams.GetReturnValue();
                if (returnValue != 0)
                    throw new InvalidOperationException($"{method} of the {VmmServiceName} on '{host}' failed with error {returnValue}.");
            }

            await UpdateVmmsServiceStateAsync(host, turnOn).ConfigureAwait(false);
        }

        public async Task<VmmsSettings> GetVmmsSettingsAsync(Host host)
        {
            return new VmmsSettings(await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false));
        }

        public async Task ModifyVmmsSettingsAsync(Host host, VmmsSettings vmmsSettings)
        {
            await vmmsSettings.ModifyVmmsSettingsAsync(await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false)).ConfigureAwait(false);
        }

        public ManagementServices GetServices(Host host)
        {
            return new ManagementServices(host.GetScope(WmiConnectionType.RootVirtualDefault));
        }

        public async Task<FibreChannel> GetFibreChannelConfigAsync(Host host)
        {
            return new FibreChannel(await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false));
        }

        /// <summary>
        /// The names of the host's virtual SANs.
        /// </summary>
        public async Task<List<string>> GetSanNamesAsync(Host host)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            return VirtualSwitchManagementService.GetSanInfo(scope).Select(s => s.SanName).ToList();
        }

        /// <summary>
        /// Throws InvalidOperationException when the host's Virtual System Management service
        /// does not run (the host's state is left as it is).
        /// </summary>
        public Task CheckVsmsServiceStateAsync(Host host, CancellationToken ct = default(CancellationToken))
        {
            return CheckVirtualManagementServiceStateAsync<VirtualSystemManagementService>(host, "Virtual System Management service",
                host.GetVirtualSystemManagementServiceAsync, ct);
        }

        /// <summary>
        /// The host's Hyper-V event log channels, one category per component, whose subgroups are
        /// the kinds of its channels (Admin, Operational...): a channel is named caption,
        /// separator, subgroup.
        /// </summary>
        public async Task<LogCategory[]> GetLogCategoriesAsync(Host host)
        {
            var scope = await host.GetScopeAsync().ConfigureAwait(false);
            var channels = new StdRegProv(scope, RegistryHive.LocalMachine).EnumKey(EventChannelsKey);

            return channels.Where(c => c.StartsWith(HyperVChannelPrefix, StringComparison.OrdinalIgnoreCase) && c.LastIndexOf('-') >= HyperVChannelPrefix.Length)
                .GroupBy(c => c.Substring(0, c.LastIndexOf('-')), StringComparer.OrdinalIgnoreCase)
                .OrderBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .Select(g => new LogCategory(g.Key, "-", g.Select(c => c.Substring(g.Key.Length + 1)).ToArray()))
                .ToArray();
        }

        public ScanObjects GetScanObject(string objectsPath)
        {
            AggregateException ex;
            return GetScanObject(objectsPath, out ex);
        }

        /// <summary>
        /// Every exception collected while listing machines goes into ex, which is never null and
        /// may hold no inner exceptions; only an empty objectsPath throws. The inventory is taken
        /// as the licence allows (hosts past its number are left out, with the licence error in
        /// ex).
        /// </summary>
        public ScanObjects GetScanObject(string objectsPath, out AggregateException ex)
        {
            var listEx = new List<Exception>();
            var result = new ScanObjects();

            if (String.IsNullOrEmpty(objectsPath))
            {
                throw new ArgumentException("objectsPath parameter should not be empty");
            }

            var datacenters = Info.ListDatacenter().LicenseLimiting(LicenseHelper, out var loadException);
            if (loadException != null)
            {
                Log.Warn(loadException.Message);
                listEx.Add(loadException);
            }

            // Each comma-separated chunk is one backslash path; empty chunks are dropped, and a
            // path whose first part names no datacenter is skipped.
            var chunks = objectsPath.Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);
            var listVm = new List<VMInfo>();
            var listDc = new List<Datacenter>();
            var listHost = new List<Host>();
            foreach (var path in chunks)
            {
                Log.DebugFormat("path {0}", path);
                var innerPath = path.Split('\\');
                for (var i = 0; i < innerPath.Length; i++)
                {
                    innerPath[i] = innerPath[i].Trim();
                }
                var dc = datacenters.FirstOrDefault(p => String.Compare(p.Name, innerPath[0], StringComparison.OrdinalIgnoreCase) == 0);
                if (dc == null)
                {
                    Log.Debug("dc not found");
                    continue;
                }
                // A path of just the datacenter name, or ending in "*", takes every standalone
                // host in it; clusters are not added here.
                if ((innerPath.Length == 1) || innerPath[1] == "*")
                {
                    listDc.Add(dc);
                    foreach (var host in dc.Hosts)
                    {
                        host.Datacenter = dc;
                        listHost.Add(host);
                        try
                        {
                            listVm.AddRange(ListAllVmInfo(host, CancellationToken.None).VmInfoList);
                        }
                        catch (Exception exception)
                        {
                            listEx.Add(exception);
                        }
                    }
                    continue;
                }
                //dc[0]\host[1]\vm[2]
                //dc[0]\cluster[1]\node[2]\vm[3]
                var cs = dc.Clusters;
                foreach (var host in cs)
                {
                    Log.DebugFormat("cluster {0}, nodes {1}", host.Address, host.Hosts.Count);
                }
                // The second part is first matched against cluster addresses; if no cluster
                // matches, it is tried as a host name further down.
                var cluster = cs.FirstOrDefault(p =>
                    String.Compare(p.Address, innerPath[1], StringComparison.OrdinalIgnoreCase) == 0
                    );
                if (cluster != null)
                {
                    try
                    {
                        // Cluster nodes are fetched live and added to the cluster.
                        var hosts = GetClusterHosts(cluster);
                        foreach (var host in hosts)
                        {
                            host.Datacenter = dc;
                            cluster.AddHost(host);
                            Log.DebugFormat("node {0} {1}", host.Address, host.ObjectName);
                        }
                        if ((innerPath.Length == 2) || innerPath[2] == "*")
                        {
                            //server
                            listHost.AddRange(cluster.Hosts.Where(a => !listHost.Contains(a)));
                            foreach (var host in cluster.Hosts)
                            {
                                try
                                {
                                    var listVmInfo = ListAllVmInfo(host, CancellationToken.None).VmInfoList;
                                    // Where is deferred, so this filter is evaluated as AddRange
                                    // enumerates, against listVm as it stands then.
                                    var intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
                                    listVm.AddRange(intersectedList);
                                }
                                catch (Exception exception)
                                {
                                    listEx.Add(exception);
                                }
                            }
                            continue;
                        }
                        var host2 = cluster.Hosts.FirstOrDefault(p => String.Compare(p.ObjectName, innerPath[2], StringComparison.OrdinalIgnoreCase) == 0);
                        if (host2 != null)
                        {
                            var listVmInfo = ListAllVmInfo(host2, CancellationToken.None).VmInfoList;
                            // This filter is deferred and is evaluated again each time it is
                            // enumerated below.
                            var intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
                            foreach (var vmInfo in intersectedList)
                            {
                                Log.DebugFormat("vm {0}, {1}", vmInfo.VmName, vmInfo.VmId);
                            }
                            if ((innerPath.Length == 3) || innerPath[3] == "*")
                            {
                                //server[2]\vm
                                if (!listHost.Contains(host2))
                                    listHost.Add(host2);
                                foreach (var vmInfo in intersectedList)
                                {
                                    vmInfo.Host = host2;
                                    listVm.Add(vmInfo);
                                }
                                continue;
                            }
                            // A machine is named as "Name[Id]", e.g. "web01[guid]", compared
                            // without regard to case.
                            var vmInfo2 = intersectedList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[3], StringComparison.OrdinalIgnoreCase) == 0);
                            if (vmInfo2 != null)
                            {
                                if (!listVm.Contains(vmInfo2))
                                {
                                    vmInfo2.Host = host2;
                                    listVm.Add(vmInfo2);
                                }
                            }
                            else
                            {
                                // If the machine is not on the named node, every node of the
                                // cluster is searched, and the first match wins.
                                foreach (var hclusterHost in cluster.Hosts)
                                {
                                    try
                                    {
                                        listVmInfo = ListAllVmInfo(hclusterHost, CancellationToken.None).VmInfoList;
                                        intersectedList = listVmInfo.Where(a => !listVm.Contains(a));
                                    }
                                    catch (Exception exception)
                                    {
                                        listEx.Add(exception);
                                        continue;
                                    }

                                    var vmFound = intersectedList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[3], StringComparison.OrdinalIgnoreCase) == 0);
                                    if (vmFound != null)
                                    {
                                        if (!listVm.Contains(vmFound))
                                        {
                                            vmFound.Host = hclusterHost;
                                            listVm.Add(vmFound);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception vmException)
                    {
                        listEx.Add(vmException);
                        // Only moves on to the next chunk after a cluster failure, so the host
                        // lookup below is skipped.
                        continue;
                    }

                }
                //dc[0]\server[1]\vm[2]
                // 3 level nav
                var host3 = dc.Hosts.FirstOrDefault(p => String.Compare(p.ObjectName, innerPath[1], StringComparison.OrdinalIgnoreCase) == 0);
                if (host3 != null)
                {
                    host3.Datacenter = dc;
                    try
                    {
                        var vmList = ListAllVmInfoAsync(host3).GetResult().VmInfoList;
                        listHost.Add(host3);
                        if ((innerPath.Length == 2) || innerPath[2] == "*")
                        {
                            listVm.AddRange(vmList);
                            continue;
                        }
                        var vmInfo = vmList.FirstOrDefault(p => String.Compare(string.Format("{0}[{1}]", p.VmName, p.VmId), innerPath[2], StringComparison.OrdinalIgnoreCase) == 0);
                        if (vmInfo != null)
                            listVm.Add(vmInfo);
                    }
                    catch (Exception vmException)
                    {
                        listEx.Add(vmException);
                        continue;
                    }
                }
            }
            result.VmList = listVm;
            // Hosts and datacenters of selected machines are added, so the lists cover every
            // parent of a selected machine.
            result.HostList = listHost.Concat(listVm.Select(p => p.Host)).Distinct().ToList();
            result.DCList = listDc.Concat(result.HostList.Select(p => p.Datacenter)).Distinct().ToList();
            ex = new AggregateException(listEx);
            Log.DebugFormat("DCs {0}, Hosts {1}, VMs {2}", result.DCList.Count, result.HostList.Count, result.VmList.Count);
            return result;
        }

        /// <summary>
        /// The host's physical disks a VM can take directly (pass-through): the Msvm_DiskDrive of
        /// its physical disk pool.
        /// </summary>
        public async Task<List<DiskDrive>> GetPhysicalDiskDrivesAsync(Host host)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false);
            var result = new List<DiskDrive>();
            using (var pool = scope.GetFirstOrDefaultWmiObject("Msvm_ResourcePool", "ResourceSubType = 'Microsoft:Hyper-V:Physical Disk Drive' AND Primordial = TRUE"))
            {
                if (pool == null)
                    return result;
                using (var disks = pool.RetryGetRelated("Msvm_DiskDrive"))
                    foreach (ManagementObject disk in disks)
                        using (disk)
                            result.Add(new DiskDrive(disk.Path.Path));
            }
            return result;
        }

        /// <summary>
        /// The service CheckVmmsServiceStateAsync (HyperVManager.HostPowerAndEventLogs.cs) names in its
        /// messages.
        /// </summary>
        private const string VmmServiceName = "Virtual Machine Management service";
    }
}
