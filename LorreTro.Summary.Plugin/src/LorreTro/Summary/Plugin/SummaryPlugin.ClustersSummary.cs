/*
 * Builds one summary record per cluster by grouping the plugin's hosts by cluster and, for each
 * host, awaiting its cluster summary, physical disks and disk drives in turn. Figures from every
 * host in a cluster are merged into one ClusterInformation: some are added across hosts, and
 * others are overwritten so the last reporting host wins. Disk details become StorageItem rows. A
 * host whose fetch throws is logged and recorded as a failed entry without stopping the remaining
 * hosts. The caller supplies and owns all three result lists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;
using System.Reflection;

using SummaryObjects = LorreTro.Clustering.ClusterObjects.Summary;

using ChartControl = DevExpress.XtraCharts.ChartControl;
using XtraChartControl = DevExpress.XtraCharts.ChartControl;
using DevExpress.XtraCharts;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Virtualization;
using LorreTro.WMI;
using LorreTro.Manager.Tools;

namespace LorreTro.Summary.Plugin
{
    #region PluginAppliesToAttribute

    // Tags the plugin with the cluster, data center, host and VM object types.
    [PluginAppliesTo(typeof(Cluster), typeof(Datacenter), typeof(Host), typeof(VMInfo))]

    #endregion
    public partial class SummaryPlugin : EmptyPlugin
    {
        #region GetClustersSummaryInfo (utilized because can't use dynamic objects with async / await pattern)

        /// <summary>
        /// Fills the caller's lists instead of returning results. The token is checked once per
        /// cluster and is also passed into every host fetch.
        /// </summary>
        private async Task GetClustersSummaryInfo (CancellationToken ct, List<ClusterInformation> items, List<StorageItem> clusterStorageItems, 
            List<ClusterInformation> failedClusters)
        {

            // Each group's key is the hosts' Cluster object, which supplies the record's name and
            // Uuid.
            IEnumerable<IGrouping<Cluster, Host>> allHostsGrouped = hosts.GroupBy(p => p.Cluster);
            foreach (var hostsInCluster in allHostsGrouped)
            {
                ct.ThrowIfCancellationRequested();
                ClusterInformation clusterInfo = new ClusterInformation();
                // The name comes from the cluster's data center. For the standalone group, it is
                // replaced below by a host name.
                clusterInfo.ClusterName = hostsInCluster.Key.DataCenter.Name;
                clusterInfo.ClusterGuid = hostsInCluster.Key.Uuid;



                // Per-host tallies, recomputed for each host that has a VM list before they are
                // added into the cluster totals.
                int activeVMs = 0;
                int offVMs = 0;
                int suspendedVMs = 0;
                int failedVMs = 0;

                // Counts every host in the group, including hosts whose fetch later fails.
                clusterInfo.HostCount = hostsInCluster.Count();
                clusterInfo.VMsCount = 0;



                foreach (var host in hostsInCluster)
                {
                    // The first host with a non-empty domain name sets DomainName, and later hosts
                    // leave it unchanged.
                    if(string.IsNullOrEmpty(clusterInfo.DomainName))
                        clusterInfo.DomainName = host.DomainName;








                    IReadOnlyList<VMInfo> vmList = null;

                    ClusterSummaryInformation clusterInformation = null;
                    IEnumerable<PhysicalDiskInfo> physicalClusterDisks = null;
                    DiskInfo[] clusterDisks = null;

                    // The reads run one after another. If any of them throws, the rest of this
                    // host is skipped, and data it already fetched is not used.
                    try
                    {
                        vmList = host.Vms.Items;
                        clusterInformation = await host.GetClusterSummaryAsync(ct);
                        physicalClusterDisks = await host.GetPhysicalDisksAsync(ct);
                        clusterDisks = await host.GetDiskPhysicalDrivesAsync(ct);
                    }
                    catch (Exception exc)
                    {
                        // If a fetch throws OperationCanceledException, it is also caught here and
                        // recorded as a failed host. The cluster's record is still added after the
                        // loop, built from the other hosts' data.
                        Log.Error($"Error during Summary info collection for Host '{host.Name}' ({host.Uuid},{host.IPAddress}) ({host.DomainName}):", exc);
                        host.RefreshDetails();
                        ClusterInformation failedClusterInfo = new ClusterInformation();
                        failedClusterInfo.ClusterName = host.Cluster.DataCenter.Name;
                        failedClusterInfo.ClusterGuid = host.Cluster.Uuid;
                        failedClusterInfo.HostName = host.Name;
                        failedClusterInfo.HostGuid = host.Uuid;
                        failedClusterInfo.DomainName = host.DomainName;
                        failedClusterInfo.ErrorException = exc;
                        failedClusters.Add(failedClusterInfo);

                        continue;
                    }
                    if (clusterInformation != null && clusterInformation.ClusterStatus != null)
                    {
                        // Node and CSV counts come from the last host in the group that returns a
                        // cluster status.
                        clusterInfo.NodeCount = clusterInformation.ClusterStatus.CurrentNodes;

                        // Active and down nodes are assigned like the node count, so hosts
                        // reporting the same cluster do not add the same nodes again.
                        clusterInfo.NodesActiveCount = clusterInformation.ClusterStatus.ActiveNodes;
                        clusterInfo.NodesDownCount = clusterInformation.ClusterStatus.DownNodes;

                        clusterInfo.CSVCount = clusterInformation.ClusterStatus.CSVCount;
                    }
                    // Unlike node counts, switch counts are added across hosts, so two hosts
                    // reporting 3 switches each give 6.
                    if (clusterInformation != null && clusterInformation.Switches != null)
                        clusterInfo.SwitchesCount += clusterInformation.Switches.Count;
                    // For the standalone group, both names become the host name. With several
                    // hosts, the last one processed wins.
                    if (hostsInCluster.Key.Name == "Standalone Host")
                    {
                        clusterInfo.HostName = host.Name;
                        clusterInfo.ClusterName = host.Name;
                    }
                    if (physicalClusterDisks != null)
                    {
                        // AddRange enumerates the projection at once, so each row uses FreeSpace
                        // as it stands now. With FreeSpace 200 and presize 50, Details is 25.0 and
                        // Free is 150. With presize 300, Details is 150.0 and Free is clamped to
                        // 0. When FreeSpace is 0, Details is null.
                        clusterStorageItems.AddRange(physicalClusterDisks.Select(k =>
                            {
                                var presizeInBytes = k.PresizeInBytes;
                                var percentsFR = clusterInfo.FreeSpace > 0
                                    ? (100.0*presizeInBytes)/clusterInfo.FreeSpace
                                    : (double?) null;
                                return new StorageItem
                                           {
                                               Key = k.ClusterName,
                                               Used = presizeInBytes,
                                               Details = percentsFR,
                                               Free = clusterInfo.FreeSpace - presizeInBytes < 0
                                                          ? 0
                                                          : clusterInfo.FreeSpace - presizeInBytes,

                                           };
                            }));
                        // Physical disk counts are added across hosts.
                        clusterInfo.PhysicalDisksCount += physicalClusterDisks.Count();
                    }

                    if (clusterDisks != null)
                    {
                        // Overwritten rather than added, so this reflects the pool drives of the
                        // last host that returned drives.
                        clusterInfo.PhysicalDisksInPool = clusterDisks.Count(x => x.IsPool);
                    }



                    if (vmList != null)
                    {
                        // Added whenever the list exists, even if the cluster summary is null.
                        clusterInfo.VMsCount += vmList.Count;

                        activeVMs = vmList.Count(p => p.State == VMState.Active);
                        offVMs = vmList.Count(p => p.State == VMState.Off);
                        suspendedVMs = vmList.Count(p => p.State == VMState.Suspended);
                        failedVMs = vmList.Count(p => p.State == VMState.Failed);
                    }
                    if (clusterInformation != null)
                    {
                        if (clusterInformation.CurrentClusterMemory != null)
                        {
                            // TotalPhysicalMemory receives the same per-host TotalMemory figure,
                            // so it adds up the same values as TotalMemory.
                            clusterInfo.FreeMemory += clusterInformation.CurrentClusterMemory.FreeMemory;
                            clusterInfo.TotalMemory += clusterInformation.CurrentClusterMemory.TotalMemory;
                            clusterInfo.UsedMemory += clusterInformation.CurrentClusterMemory.UsedMemory;
                            clusterInfo.TotalPhysicalMemory += clusterInformation.CurrentClusterMemory.TotalMemory;
                        }

                        if (clusterInformation.CPUStatus != null)
                        {
                            // Count, usage and average are overwritten by the last host. Only
                            // reserved CPU is added into AssignedvCPU.
                            clusterInfo.CpuCount = clusterInformation.CPUStatus.CPUCount;
                            clusterInfo.CPUUsage = clusterInformation.CPUStatus.CPUUsage;
                            clusterInfo.CPUAverage = clusterInformation.CPUStatus.CPUAverage;
                            clusterInfo.AssignedvCPU += clusterInformation.CPUStatus.ReservedCPU;
                        }

                        if (clusterInformation.CurrentClusterStorage != null)
                        {
                            // Total storage is added across hosts.
                            clusterInfo.StorageTotal += clusterInformation.CurrentClusterStorage.TotalStorage;
                        }

                        // VM state counts are added whenever the VM list exists, matching how
                        // VMsCount above is added.
                        if (vmList != null)
                        {

                            // Because this sits inside the cluster-summary check, the state counts
                            // are added only when that summary is non-null, which VMsCount does
                            // not require.
                            clusterInfo.VMsActiveCount += activeVMs;
                            clusterInfo.VMsInactiveCount += offVMs;
                            clusterInfo.VMsSuspendedCount += suspendedVMs;
                            clusterInfo.VMsFailedCount += failedVMs;
                        }
                    }
                }

                // One record per cluster group is appended after all its hosts, even if every host
                // failed. In that case it holds little more than the name, guid and host count.
                items.Add(clusterInfo);
            }
        }

        #endregion
    }
}
