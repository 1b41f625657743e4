/*
 * Refreshes the summary page for whichever object the plugin is showing (cluster, datacenter, host
 * or VM) from data gathered elsewhere. DoUpdate branches on _mode and rebuilds that mode's list
 * views and health pie charts. Each chart counts objects as error, warning or healthy from alarm
 * notifications raised in the last hour, read from the shared HyperVManager.NotificationList under
 * its lock. Controls are wrapped in BeginInit/BeginUpdate and EndInit/EndUpdate pairs in finally
 * blocks, so they are released even when filling them throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraCharts;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Plugins;
using LorreTro.Summary.Plugin.Properties;
using LorreTro.WMI;

namespace LorreTro.Summary.Plugin
{
    public partial class SummaryPlugin : EmptyPlugin
    {                                

        #region Update
                                        
        /// <summary>
        /// Takes the VM list and the cluster summary and disk data as arguments. Host, datacenter
        /// and VM data come from the plugin's fields (_cluster, _dc, _host, _hostInfo, _serverInfo,
        /// _vm, _vmSummaryInfo), and only the branch for the current _mode reads them.
        /// </summary>
        private void DoUpdate(IReadOnlyList<VMInfo> vmList, ClusterSummaryInformation clusterInformation,
            IEnumerable<PhysicalDiskInfo> physicalClusterDisks, DiskInfo[] clusterDisks)
        {
            // Runs before the mode switch, so alarms are refreshed in every mode, even when a
            // branch later returns early.
            UpdateAlarmList();
            // Cutoff for "recent" alarms: anything at or before one hour ago is ignored. If it is
            // 14:30 now, an event at 13:45 counts and one at 13:15 does not.
            var errCrit = DateTime.Now - TimeSpan.FromHours(1);
            // Both filters share the same one-hour window. A level below Warning counts as an
            // error and a level equal to Warning counts as a warning. Callers test the error
            // filter first, so an object with both kinds of alarm is counted once, as an error.
            Func<AlarmContainer, bool> errorCondition = p => p.Notification.EventTime > errCrit && p.Level < EventLevels.Warning,
                warnCondition = p => p.Notification.EventTime > errCrit && p.Level == EventLevels.Warning;
            switch (_mode)
            {
                case Mode.Cluster:
                    // Series[0] of both charts is used without further checks, so the cluster page
                    // does nothing until both charts have a series. The early return comes before
                    // any BeginInit, so no End call is left unpaired.
                    if(!chartControlClusterNodesHealth.Series.Any() || !chartControlClusterVmsHealth.Series.Any()) 
                        return;
                    // Suspends chart and list repainting while they are cleared and refilled. The
                    // matching finally block ends all five, even if a lookup below throws.
                    chartControlClusterNodesHealth.BeginInit();
                    chartControlClusterVmsHealth.BeginInit();
                    listViewClusterGeneralInfo.BeginUpdate();
                    listClusterDisks.BeginUpdate();
                    listClusterDiskVolumes.BeginUpdate();
                    try
                    {
                        chartControlClusterNodesHealth.Series[0].Points.Clear();
                        chartControlClusterVmsHealth.Series[0].Points.Clear();
                        // When no cluster summary is supplied, the general-info list is left as it
                        // was rather than cleared.
                        if (clusterInformation != null)
                        {
                            listViewClusterGeneralInfo.Items.Clear();
                            listViewClusterGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.ClusterName, clusterInformation.Name }));
                            listViewClusterGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.RoleNodeCount, string.Format(Resources.ClusteredRolesAndNodesFormat, clusterInformation.RoleCount, clusterInformation.NodeCount) }));
                            listViewClusterGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.CurrentHostServer, clusterInformation.CurrentHostServer }));
                            listViewClusterGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.Networks, clusterInformation.ClusterNetworks }));
                            listViewClusterGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.Subnets, string.Format(Resources.IPv4AndIPv6Format, clusterInformation.Ipv4SubnetCount, clusterInformation.Ipv6SubnetCount) }));
                        }

                        // Both disk lists are always cleared. If either disk input is null they
                        // stay empty instead of showing stale rows.
                        listClusterDisks.Items.Clear();
                        listClusterDiskVolumes.Items.Clear();
                        if (clusterDisks != null && physicalClusterDisks != null)
                        {
                            // Enumerates the physical disks once, because the lookup below scans
                            // them again for every cluster disk.
                            var physicalDisks = physicalClusterDisks.ToArray();
                            foreach (var csv in clusterDisks)
                            {
                                // A cluster disk is matched to the first physical disk that has a
                                // volume whose Id equals the disk's VolumeGuid. With no match,
                                // physicalDisk is null, and the Tag and the sub-items below fall
                                // back accordingly.
                                var physicalDisk = physicalDisks.FirstOrDefault(d => d.Volumes.Select(v => v.Id).Contains(csv.VolumeGuid));
                                var item = listClusterDisks.Items.Add(new ListViewItem
                                {
                                    Text = csv.ToString(),
                                    Tag = physicalDisk
                                });
                                // Sub-items are named so they can be looked up by name. State and
                                // owner show "Unknown" when no physical disk matched.
                                item.SubItems.Add(new ListViewItem.ListViewSubItem {Name = "State", Text = (physicalDisk != null ? physicalDisk.State.ToString() : null) ?? "Unknown"});
                                item.SubItems.Add(new ListViewItem.ListViewSubItem { Name = "OwnerNode", Text = physicalDisk != null ? physicalDisk.OwnerNode : "Unknown" });
                                // Free space is formatted with one decimal and no unit flag. Size
                                // uses zero decimals and true for the second argument of
                                // ToPrettySize.
                                item.SubItems.Add(new ListViewItem.ListViewSubItem { Name = "Capacity", Text = string.Format(Resources.DiskFreeSpaceFormat, csv.FreeSpace.ToPrettySize(1, false), csv.Size.ToPrettySize(0, true)) });
                                // Left null when there is no matching physical disk.
                                item.SubItems.Add(new ListViewItem.ListViewSubItem { Name = "Cluster Resource", Text = physicalDisk?.Name });
                            }
                            // Selects the first disk row whenever at least one disk was listed.
                            if (listClusterDisks.Items.Count > 0)
                                listClusterDisks.Items[0].Selected = true;
                        }

                        // Tallies for the node-health chart. Each host adds exactly one to one of
                        // the three counters.
                        int warLevel = 0, errLevel = 0, succLevel = 0;
                        if (_cluster != null)
                        {
                            // NotificationList is shared, so it is only enumerated while
                            // SyncNotificationList is held. The lock covers the whole host loop.
                            lock (HyperVManager.SyncNotificationList)
                            { // Hosts
                                // Iterates a snapshot of the hosts collection rather than the live
                                // collection.
                                foreach (var host in _cluster.Hosts.ToArray())
                                {
                                    // Copies the Uuid into a local for use in the lambdas below.
                                    var temp = host.Uuid;
                                    // A host is an error if any recent error-level notification
                                    // has it as the source. Otherwise it is a warning if a recent
                                    // warning exists, otherwise it is healthy. For example, 3
                                    // hosts with one error host and one warning host give 1/1/1.
                                    if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && p.Notification.Source.Uuid == temp && errorCondition(p)))
                                        errLevel++;
                                    else if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && p.Notification.Source.Uuid == temp && warnCondition(p)))
                                        warLevel++;
                                    else
                                        succLevel++;
                                }
                            }
                        }

                        // Points are added in the order Error, Healthy, Warning. Every chart in
                        // this method uses the same order.
                        chartControlClusterNodesHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                        chartControlClusterNodesHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                        chartControlClusterNodesHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));

                        // The same counters are reused for the VM chart, so they must be zeroed
                        // first.
                        warLevel = 0;
                        errLevel = 0;
                        succLevel = 0;
                        // A null VM list leaves all counters at zero, so the VM chart shows three
                        // zero points.
                        if (vmList != null)
                        {
                            lock (HyperVManager.SyncNotificationList) //VM
                            {
                                // Iterates a copy of the VM list taken under the notification
                                // lock.
                                foreach (var vmInfo in vmList.ToArray())
                                {
                                    // A VM notification must match both the VM's id and the Uuid
                                    // of the VM's host. A notification for the same VmId raised by
                                    // a different host does not count.
                                    var sourceId = vmInfo.Host.Uuid;
                                    var vmId = vmInfo.VmId;
                                    // The VM's own IsCritical flag makes it an error without
                                    // consulting alarms. IsWarning likewise forces a warning, but
                                    // only if no error applies, because the error test runs first.
                                    if (vmInfo.IsCritical || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId == vmId && p.Notification.Source != null && p.Notification.Source.Uuid == sourceId && errorCondition(p)))
                                        errLevel++;
                                    else if (vmInfo.IsWarning || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId == vmId && p.Notification.Source != null && p.Notification.Source.Uuid == sourceId && warnCondition(p)))
                                        warLevel++;
                                    else
                                        succLevel++;
                                }
                            }
                        }

                        // Same Error, Healthy, Warning point order as the node chart.
                        chartControlClusterVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                        chartControlClusterVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                        chartControlClusterVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));
                    }
                    finally
                    {
                        // Ends every Begin call made above, in the same order.
                        chartControlClusterNodesHealth.EndInit();
                        chartControlClusterVmsHealth.EndInit();
                        listViewClusterGeneralInfo.EndUpdate();
                        listClusterDisks.EndUpdate();
                        listClusterDiskVolumes.EndUpdate();
                    }
                    break;
                // The datacenter page is left untouched when no datacenter is set.
                case Mode.Dc:
                    if (_dc != null)
                    {                 
                        // The three datacenter charts are suspended together and released in the
                        // finally block below.
                        chartControlDcHostsHealth.BeginInit();
                        chartControlDcClustersHealth.BeginInit();
                        chartControlDcVmsHealth.BeginInit();
                        try
                        {
                            int warLevel = 0, errLevel = 0, succLevel = 0;
                            // All three series are cleared only when the hosts chart has a series.
                            // Series[0] of the other two charts is assumed to exist whenever that
                            // one does.
                            if (chartControlDcHostsHealth.Series.Count > 0)
                            {
                                chartControlDcHostsHealth.Series[0].Points.Clear();
                                chartControlDcClustersHealth.Series[0].Points.Clear();
                                chartControlDcVmsHealth.Series[0].Points.Clear();
                            }

                            // Hosts inside clusters and standalone hosts are merged and
                            // deduplicated by Uuid, so a host reachable both ways is counted once.
                            // Two clusters of 2 hosts plus 1 standalone host give 5 points in
                            // total.
                            foreach (var host in _dc.Clusters.SelectMany(p => p.Hosts).Concat(_dc.Hosts).Select(p => p.Uuid).Distinct().ToArray())
                            {
                                var temp = host;
                                // Here the lock is taken once per host, not around the whole loop.
                                lock (HyperVManager.SyncNotificationList)
                                {
                                    if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && p.Notification.Source.Uuid == temp && errorCondition(p)))
                                        errLevel++;
                                    else
                                        if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && p.Notification.Source.Uuid == temp && warnCondition(p)))
                                        warLevel++;
                                    else
                                        succLevel++;
                                }
                            }
                            // Points are only written when the chart has a series. The counts are
                            // still computed either way.
                            if (chartControlDcHostsHealth.Series.Count > 0)
                            {
                                chartControlDcHostsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                                chartControlDcHostsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                                chartControlDcHostsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));
                            }
                            warLevel = 0;
                            errLevel = 0;
                            succLevel = 0;                            

                            // The cluster chart is hidden in a datacenter that has no clusters.
                            // Its counts then stay at zero.
                            chartControlDcClustersHealth.Visible = _dc.Clusters.Any();
                            // Each cluster counts once, whatever its number of hosts.
                            foreach (var cluster in _dc.Clusters)
                            {
                                // Snapshots the cluster's hosts before the notification lock is
                                // taken.
                                var clusterHosts = cluster.Hosts.ToArray();
                                lock (HyperVManager.SyncNotificationList)
                                {
                                    // A cluster is an error if any recent error notification comes
                                    // from any of its hosts, and a warning under the same rule for
                                    // warnings. One failing node out of four marks the whole
                                    // cluster as an error.
                                    if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && clusterHosts.Any(o => o.Uuid == p.Notification.Source.Uuid && errorCondition(p))))
                                        errLevel++;
                                    else
                                        if (HyperVManager.NotificationList.Any(p => p.Notification.Source != null && clusterHosts.Any(o => o.Uuid == p.Notification.Source.Uuid && warnCondition(p))))
                                        warLevel++;
                                    else
                                        succLevel++;
                                }
                            }
                            // Same point order as the other charts, guarded by this chart's own
                            // series check.
                            if (chartControlDcClustersHealth.Series.Count > 0)
                            {
                                chartControlDcClustersHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                                chartControlDcClustersHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                                chartControlDcClustersHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));
                            }
                            // Counters are reset before counting VMs.
                            warLevel = 0;
                            errLevel = 0;
                            succLevel = 0;
                            // Without a VM list, the VM chart receives three zero points.
                            if (vmList != null)
                            {
                                //VM
                            foreach (var vmInfo in vmList)
                            {
                                // Locks per VM while its notifications are searched. The
                                // classification is the same as on the cluster page.
                                lock (HyperVManager.SyncNotificationList)
                                {
                                    var sourceId = vmInfo.Host.Uuid;
                                    var vmId = vmInfo.VmId;
                                    // Error wins over warning. IsCritical or a recent error alarm
                                    // matching both VmId and host Uuid makes the VM an error.
                                    if (vmInfo.IsCritical || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId == vmId && p.Notification.Source != null && p.Notification.Source.Uuid == sourceId && errorCondition(p)))
                                        errLevel++;
                                    else
                                        if (vmInfo.IsWarning || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId == vmId && p.Notification.Source != null && p.Notification.Source.Uuid == sourceId && warnCondition(p)))
                                        warLevel++;
                                    else
                                        succLevel++;
                                }
                            }
                            }
                            // Writes the VM counts only when the chart has a series to hold them.
                            if (chartControlDcVmsHealth.Series.Count > 0)
                            {
                                chartControlDcVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                                chartControlDcVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                                chartControlDcVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));
                            }
                        }
                        finally
                        {
                            // Releases the charts whether or not counting threw.
                            chartControlDcHostsHealth.EndInit();
                            chartControlDcClustersHealth.EndInit();
                            chartControlDcVmsHealth.EndInit();
                        }
                    }
                    break;
                case Mode.Host:
                    // The RDP button is shown only for a host that is not Nano Server and reports
                    // itself as available.
                    buttonRdpConnect.Visible =  !_host.IsNanoServer && _host.IsAvailable();
                    // The outer try/finally guarantees the End calls. The inner try decides which
                    // exceptions escape.
                    chartControlHostVmsHealth.BeginInit();
                    listViewHostGeneralInfo.BeginUpdate();
                    listViewHostDisks.BeginUpdate();
                    listViewHostDetailed.BeginUpdate();
                    try
                    {
                        try
                        {
                            if (chartControlHostVmsHealth.Series.Count > 0)
                            {
                                chartControlHostVmsHealth.Series[0].Points.Clear();
                            }
                            // Same three-way VM classification as the other modes, here with
                            // Equals instead of ==.
                            int warLevel = 0, errLevel = 0, succLevel = 0;
                            if (vmList != null)
                            {
                                foreach (var vmInfo in vmList)
                                {
                                    lock (HyperVManager.SyncNotificationList)
                                    {
                                        var sourceId = vmInfo.Host.Uuid;
                                        var vmId = vmInfo.VmId;
                                        // Same error rule as on the cluster page: the critical
                                        // flag, or a recent error alarm whose VmId and host Uuid
                                        // both match.
                                        if (vmInfo.IsCritical || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId.Equals(vmId) && p.Notification.Source != null && p.Notification.Source.Uuid.Equals(sourceId) && errorCondition(p)))
                                            errLevel++;
                                        else if (vmInfo.IsWarning || HyperVManager.NotificationList.Any(p => p.IsVm && p.VmId.Equals(vmId) && p.Notification.Source != null && p.Notification.Source.Uuid.Equals(sourceId) && warnCondition(p)))
                                            warLevel++;
                                        else
                                            succLevel++;
                                    }
                                }
                            }
                            // Draws the counts only if the chart has a series.
                            if (chartControlHostVmsHealth.Series.Count > 0)
                            {
                                chartControlHostVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Error, new double[] { errLevel }));
                                chartControlHostVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Healthy, new double[] { succLevel }));
                                chartControlHostVmsHealth.Series[0].Points.Add(new SeriesPoint(Resources.Warning, new double[] { warLevel }));
                            }

                            // Host details are rebuilt only when both host info and server info
                            // are present. Otherwise the host lists keep their previous contents.
                            if (_hostInfo != null && _serverInfo != null)
                            {
                                listViewHostGeneralInfo.Items.Clear();
                                listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.HostFQDN, _host.FqdnName }));
                                // Uptime is a TimeSpan formatted with a format string taken from
                                // resources.
                                listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.UpTime, _serverInfo.ServerUpTime.ToString(Resources.UpTimeFormat) }));
                                // The cluster row is added only for clustered hosts, so the row
                                // count varies.
                                if(_host.Cluster != null)
                                    listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.Cluster, _host.Cluster.ToString() }));
                                if (_host.OperatingSystem != null)
                                {
                                    // The OS row shows the caption followed by the major, minor
                                    // and build numbers of the version.
                                    listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] {Resources.OperatingSystem,
                                        string.Format(Resources.OperatingSystemFormat, _host.OperatingSystem.Caption, 
                                        _host.OperatingSystem.Version.Major, _host.OperatingSystem.Version.Minor, _host.OperatingSystem.Version.Build)}));
                                }
                                if (_serverInfo != null)
                                {
                                    // The CPU text is the physical processor count, with the
                                    // logical count appended only when it differs. 2 physical and
                                    // 2 logical give just "2". 2 physical and 16 logical give "2"
                                    // followed by the formatted 16.
                                    listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] {Resources.CPU,
                                                                        _serverInfo.ServerPhysicalProcessors + (_serverInfo.ServerProcessors == _serverInfo.ServerPhysicalProcessors ? string.Empty
                                                                        : string.Format(Resources.LogicalProcessorsFormat, _serverInfo.ServerProcessors))
                                            }));
                                    // Integer division by 1048576 (1024 × 1024) truncates:
                                    // 17179869184 / 1048576 gives 16384 before the MB suffix.
                                    listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.TotalRAM, (_serverInfo.ServerTotalMemory / 1048576) + Resources.MBSuffix }));
                                    // Divides by 1024 with integer truncation. 8388608 / 1024
                                    // gives 8192.
                                    listViewHostGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.AvailableRAM, (_serverInfo.ServerAvailableMemory / 1024) + Resources.MBSuffix }));
                                }
                                listViewHostDisks.Items.Clear();
                                // Adds one row per entry of ServerFreeSpace, with the key in the
                                // first column and free space of size in the second.
                                foreach (var item in _serverInfo.ServerFreeSpace)
                                    listViewHostDisks.Items.Add(new ListViewItem(new[] { item.Key, string.Format(Resources.DiskFreeSpaceFormat, item.Value.FreeSpace.ToPrettySize(1, false), item.Value.Size.ToPrettySize(0, true)) }));
                                if (_hostInfo != null)
                                {
                                    listViewHostDetailed.Items.Clear();
                                    // Prepared detail rows are copied in as an array. When
                                    // _hostItems is null the list stays empty after the clear.
                                    if (_hostItems != null)
                                        listViewHostDetailed.Items.AddRange(_hostItems.ToArray());
                                    labelHypervisorPresent.Text = _hostInfo.HypervisorPresent.ToString();
                                    labelIsVm.Text = _hostInfo.IsVM.ToString();
                                    labelPartOfDomain.Text = _hostInfo.PartOfDomain.ToString();
                                    // The same IP text is set as the label's tooltip, so hovering
                                    // the label shows it too.
                                    labelIPAddresses.Text = _ipsText;
                                    toolTipIpAddresses.SetToolTip(labelIPAddresses, _ipsText);
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            // Cancellation is rethrown so it reaches the caller. The outer finally
                            // still ends the control updates.
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // Any other failure while filling host details is logged and
                            // swallowed. Lists may be left partly filled, and the method continues
                            // to the break.
                            Log.Error("Get host information failed", ex);
                        }
                    }
                    finally
                    {
                        chartControlHostVmsHealth.EndInit();
                        listViewHostGeneralInfo.EndUpdate();
                        listViewHostDisks.EndUpdate();
                        listViewHostDetailed.EndUpdate();
                    }
                    break;
                case Mode.Vm:
                    // Returns before touching any control when there is no summary, which also
                    // skips the storage, network and alarm refreshes below.
                    if(_vmSummaryInfo == null) 
                        return;
                    listViewVmGeneralInfo.BeginUpdate();
                    try
                    {
                        listViewVmGeneralInfo.Items.Clear();
                        // The "B" format prints the GUID in braces, for example
                        // {00000000-0000-0000-0000-000000000000}.
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[]{Resources.VmId, _vm.VmId.ToString("B")}));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.Host, _vmSummaryInfo.Host }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.State, _vmSummaryInfo.State }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.GuestOSVersion, _vmSummaryInfo.GuestVersion }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.Generation, _vmSummaryInfo.Generation }));
                        // The integration services row appears only when the VM's host is not at
                        // least Windows Server 2016.
                        if (!_vm.Host.IsAtLeastWin2016)
                            listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.IntegrationServices, _vmSummaryInfo.IntegrationServicesInfo }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.DNSName, _vmSummaryInfo.DnsName }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.IPAddresses, _vmSummaryInfo.IpAddresses }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.ProcessorLoad, _vmSummaryInfo.ProcessorLoad }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.MemoryLoad, _vmSummaryInfo.MemoryUsage }));
                        listViewVmGeneralInfo.Items.Add(new ListViewItem(new[] { Resources.ActiveTasks, _vmSummaryInfo.ActiveTasks }));
                    }
                    finally
                    {
                        listViewVmGeneralInfo.EndUpdate();                        
                    }
                    // These refreshes run after the general list is released and outside its
                    // try/finally, so an exception while filling the list skips them.
                    RefreshStorageInfo();                    
                    RefreshNetworkInfo();
                    UpdateAlarms();
                    break;
            }
        #endregion

        }        
    }
}
