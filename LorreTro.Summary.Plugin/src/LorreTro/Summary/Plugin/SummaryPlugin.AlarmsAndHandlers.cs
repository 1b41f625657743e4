using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.Summary.Plugin.Properties;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Summary.Plugin
{
    /// <summary>
    /// The selection, the loading and drawing around DoUpdate, the alarm lists and the handlers of
    /// the page's buttons and menus.
    /// </summary>
    public partial class SummaryPlugin : EmptyPlugin
    {
        // The columns of _imageButtonState and the Tags of the filter picture boxes (the index of
        // their image in imageListButtons): the kinds of alarm a page shows or hides.
        private const int HostAlarms = 0;
        private const int VmAlarms = 1;
        private const int ErrorAlarms = 2;
        private const int WarningAlarms = 3;
        private const int InformationAlarms = 4;
        private const int ClusterAlarms = 5;

        // What UpdateHostInfoAsync last read for the selected object; DoUpdate draws it.
        private IReadOnlyList<VMInfo> vmList;
        private ClusterSummaryInformation clusterInformation;
        private IEnumerable<PhysicalDiskInfo> physicalClusterDisks;
        private DiskInfo[] clusterDisks;

        public override string GetName()
        {
            return CommonNames.SummaryPluginName;
        }

        /// <summary>
        /// Takes the object selected in the tree (a datacenter, cluster, host or VM) and loads its
        /// page while the tab is the active one.
        /// </summary>
        public override void OnObjectChanged(bool isActive)
        {
            base.OnObjectChanged(isActive);

            if (!isActive)
                return;

            _dc = View.GetSelected<Datacenter>();
            _cluster = View.GetSelected<Manager.Interfaces.Cluster>();
            _host = View.GetSelected<Manager.Interfaces.Host>();
            _vm = View.GetSelected<VMInfo>();
            _mode = _dc != null ? Mode.Dc : _cluster != null ? Mode.Cluster : _host != null ? Mode.Host : _vm != null ? Mode.Vm : Mode.Unknown;

            Reload();
        }

        /// <summary>
        /// Stops the loads under way, forgets what was read for the object and loads its page
        /// again (SummaryPlugin_Reload runs on by itself).
        /// </summary>
        private Task Reload()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();

            _vmSummaryInfo = null;
            _serverInfo = null;
            _hostInfo = null;
            vmList = null;
            clusterInformation = null;
            physicalClusterDisks = null;
            clusterDisks = null;

            if (_mode != Mode.Unknown)
                SummaryPlugin_Reload(_cts.Token);

            return Task.CompletedTask;
        }

        /// <summary>
        /// Draws the page of the mode on the UI thread from what was last read; the VM page reads
        /// the VM's summary again first (the idle and state-change refreshes). Failures are only
        /// logged.
        /// </summary>
        private async void UpdateAlerts(CancellationToken ct)
        {
            _lastUpdate = DateTime.Now;
            try
            {
                if (_mode == Mode.Vm && _vmSummaryInfo != null)
                    await UpdateHostInfoAsync(ct).ConfigureAwait(false);

                await _uiFactory.StartNew(() => DoUpdate(vmList, clusterInformation, physicalClusterDisks, clusterDisks), ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error($"{nameof(UpdateAlerts)} failed", ex);
            }
        }

        /// <summary>
        /// The alarm list of the datacenter, cluster or host page: the alarms of the hosts it
        /// covers and of their VMs. The VM page has its own (UpdateAlarms).
        /// </summary>
        private void UpdateAlarmList()
        {
            Guid[] hostIds;
            ListView listView;
            switch (_mode)
            {
                case Mode.Dc:
                    listView = listViewDcAlarms;
                    hostIds = _dc.Clusters.SelectMany(p => p.Hosts).Concat(_dc.Hosts).Select(p => p.Uuid).ToArray();
                    break;
                case Mode.Cluster:
                    listView = listViewClusterAlarms;
                    hostIds = _cluster.Hosts.Select(p => p.Uuid).ToArray();
                    break;
                case Mode.Host:
                    listView = listViewHostAlarms;
                    hostIds = new[] { _host.Uuid };
                    break;
                default:
                    return;
            }

            FillAlarmList(listView, p => hostIds.Contains(p.Notification.Source.Uuid), true);
        }

        /// <summary>
        /// The alarm list of the VM page: the VM's alarms from its host.
        /// </summary>
        private void UpdateAlarms()
        {
            var vmId = _vm.VmId;
            var hostId = _vm.Host.Uuid;
            FillAlarmList(listViewVmAlarms, p => p.IsVm && p.VmId == vmId && p.Notification.Source.Uuid == hostId, false);
        }

        private void FillAlarmList(ListView listView, Func<AlarmContainer, bool> covered, bool withHost)
        {
            listView.BeginUpdate();
            try
            {
                listView.Items.Clear();
                lock (HyperVManager.SyncNotificationList)
                {
                    listView.Items.AddRange(HyperVManager.NotificationList
                        .Where(p => p.Notification.Source != null && covered(p) && IsAlarmShown(p))
                        .Select(p => p.ToListViewItem(withHost))
                        .ToArray());
                }
            }
            finally
            {
                listView.EndUpdate();
            }
        }

        /// <summary>
        /// Whether the page's filter buttons let the alarm through: neither its source (a VM, a
        /// cluster node or a host) nor its level (errors and critical, warnings, the rest) is
        /// switched off.
        /// </summary>
        private bool IsAlarmShown(AlarmContainer alarm)
        {
            var row = (int)_mode;
            var source = alarm.IsVm ? VmAlarms
                : _mode == Mode.Cluster || _mode == Mode.Dc && alarm.Notification.Source.Cluster != null ? ClusterAlarms
                : HostAlarms;
            var level = alarm.Level < EventLevels.Warning ? ErrorAlarms
                : alarm.Level == EventLevels.Warning ? WarningAlarms
                : InformationAlarms;
            return !_imageButtonState[row, source] && !_imageButtonState[row, level];
        }

        private void RefreshStorageInfo()
        {
            FillStorageList(listViewVmDataStorageInfo, _vmSummaryInfo.DataStorageInfo);
            FillStorageList(listViewVmConfigStorageInfo, _vmSummaryInfo.ConfigStorageInfo);
        }

        /// <summary>
        /// One row per volume: its name (a cluster shared volume marked so) and the size of the
        /// VM's files on it. Nothing while the sizes are not read.
        /// </summary>
        private static void FillStorageList(ListView listView, Dictionary<StorageInfo, ulong> storageInfo)
        {
            listView.Items.Clear();
            if (storageInfo == null)
                return;

            foreach (var storage in storageInfo)
            {
                var name = storage.Key.IsCsv ? string.Format(Resources.CSVFormat, storage.Key.Caption) : storage.Key.Caption;
                listView.Items.Add(new ListViewItem(new[] { name, storage.Value.ToPrettySize(1) }));
            }
        }

        /// <summary>
        /// One row per network adapter: the switch it is connected to and the kind of switch.
        /// </summary>
        private void RefreshNetworkInfo()
        {
            listViewVmNetworkInfo.Items.Clear();
            if (_vmSummaryInfo.NetworkInfo == null)
                return;

            foreach (var adapter in _vmSummaryInfo.NetworkInfo)
            {
                var connection = adapter.Value.Item2 == SwitchConnectionType.NotConnected
                    ? adapter.Value.Item1.ToString()
                    : $"{adapter.Value.Item1} ({adapter.Value.Item2})";
                listViewVmNetworkInfo.Items.Add(new ListViewItem(new[] { adapter.Key.ToString(), connection }));
            }
        }

        /// <summary>
        /// A VM command button: the Hyper-V Manager plug-in runs the action on the VM.
        /// </summary>
        private async void ButtonVmCommandClick(object sender, EventArgs e)
        {
            var action = (VmAction)((Button)sender).Tag;
            try
            {
                await View.ProcessActionAsync(CommonNames.HyperVPluginName, PluginActionName.ExecVmAction, new Tuple<VmAction, VMInfo>(action, _vm));
            }
            catch (Exception ex)
            {
                Log.Error($"VM command '{action}' failed", ex);
            }
        }

        /// <summary>
        /// Opens a remote desktop session to the host through the Hyper-V Manager plug-in.
        /// </summary>
        private async void ButtonRdpConnectClick(object sender, EventArgs e)
        {
            try
            {
                await View.ProcessActionAsync(CommonNames.HyperVPluginName, PluginActionName.RdpConnect, _host);
            }
            catch (Exception ex)
            {
                Log.Error("Remote desktop connection to the host failed", ex);
            }
        }

        /// <summary>
        /// Reads the sizes of the VM's files on its volumes again.
        /// </summary>
        private async void ButtonRefreshStorageUsageClick(object sender, EventArgs e)
        {
            var vmSummaryInfo = _vmSummaryInfo;
            if (vmSummaryInfo == null)
                return;

            var ct = _cts.Token;
            buttonRefreshStorageUsage.Enabled = false;
            SetLoadingState(listViewVmDataStorageInfo);
            SetLoadingState(listViewVmConfigStorageInfo);
            await Task.Run(() => vmSummaryInfo.GetVmStorageInfo(ct));
            buttonRefreshStorageUsage.Enabled = true;
            if (!ct.IsCancellationRequested)
                RefreshStorageInfo();
        }

        /// <summary>
        /// The volumes of the selected cluster disk.
        /// </summary>
        private void ListClusterDisksSelectedIndexChanged(object sender, EventArgs e)
        {
            if (listClusterDisks.SelectedItems.Count > 0)
            {
                listClusterDiskVolumes.Items.Clear();

                // An item whose Tag is not a PhysicalDiskInfo leaves the volume list empty.
                var disk = listClusterDisks.SelectedItems[0].Tag as PhysicalDiskInfo;
                if (disk != null)
                {
                    foreach (var volume in disk.Volumes)
                    {
                        var idx = listClusterDiskVolumes.Items.Add(new ListViewItem { Text = volume.ToString(), Tag = volume });
                        // Gives "Friendly (path)" when a friendly name exists, otherwise the bare
                        // path. A null path becomes empty.
                        var pathCol = new ListViewItem.ListViewSubItem { Name = "VolumePath", Text = !string.IsNullOrEmpty(volume.FriendlyVolumeName) ? string.Format("{0} ({1})", volume.FriendlyVolumeName, volume.Path ?? string.Empty) : volume.Path ?? string.Empty };
                        idx.SubItems.Add(pathCol);
                        // The volume's sizes are in MB.
                        var infoCol = new ListViewItem.ListViewSubItem { Name = "DiskInfo", Text = string.Format("{0} {1} free of {2}", volume.FileSystem, (volume.FreeSpace * 1048576).ToPrettySize(0), (volume.Size * 1048576).ToPrettySize(0)) };
                        idx.SubItems.Add(infoCol);
                    }
                }
            }
        }

        /// <summary>
        /// A filter picture box: switches its kind of alarm off or on in the page's alarm list.
        /// </summary>
        private void PictureBoxFilterClick(object sender, EventArgs e)
        {
            var pictureBox = (PictureBox)sender;
            var row = (int)_mode;
            var column = int.Parse((string)pictureBox.Tag);
            _imageButtonState[row, column] = !_imageButtonState[row, column];
            pictureBox.BorderStyle = _imageButtonState[row, column] ? BorderStyle.None : BorderStyle.FixedSingle;

            if (_mode == Mode.Vm)
                UpdateAlarms();
            else
                UpdateAlarmList();
        }

        /// <summary>
        /// Copies the selected rows of the list the menu was opened on, a row a line and the
        /// columns separated by tabs.
        /// </summary>
        private void CopyToolStripMenuItemClick(object sender, EventArgs e)
        {
            var listView = contextMenuStripListView.SourceControl as ListView;
            if (listView == null || listView.SelectedItems.Count == 0)
                return;

            Clipboard.SetText(string.Join(Environment.NewLine, listView.SelectedItems.Cast<ListViewItem>()
                .Select(item => string.Join("\t", item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(p => p.Text)))));
        }

        private void SelectAllToolStripMenuItemClick(object sender, EventArgs e)
        {
            var listView = contextMenuStripListView.SourceControl as ListView;
            if (listView == null)
                return;

            foreach (ListViewItem item in listView.Items)
                item.Selected = true;
        }
    }
}
