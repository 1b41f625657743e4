/*
 * Runs the single-VM actions behind this plugin's menu items and toolbar buttons: moving VM
 * storage between cluster shared volumes, adding, removing and updating a VM in a cluster, the
 * clone, export and move dialogs, and Hyper-V replication management. Most handlers follow the
 * same sequence: a license gate through BlockInFreeVersion, resolving the target VMs from the
 * sender with GetVmInfosFromSender, requiring exactly one VM, then calling HyperVManager or
 * opening a modal dialog. The replication handlers read VmReplicationInfo and refresh the
 * replication panel through UpdateReplicationInfoPanelAsync, using the token of the shared
 * _cancellationTokenSourceObjectChanged. The drop-down opening handler shows or hides each
 * replication menu item from the VM's current replication mode and state.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.WMI;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.UI;
using LorreTro.Virtualization.Replication;
using log4net;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Finds the cluster shared volume that holds the VM's disks, lets the user pick a
        /// different volume from the rest, and asks HyperVManager to migrate the storage from the
        /// old volume name to the new one.
        /// </summary>
        private async Task MoveStorageAsync(object sender)
        {
            // The license gate runs before the selection is resolved, so a blocked feature ends
            // the action even when nothing usable is selected.
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.MoveStorage))
                return; // terminate action

            var vms = GetVmInfosFromSender(sender);
            // A null result, an empty selection or a multi-VM selection all end the action without
            // any message.
            if (vms == null || vms.Count != 1)
                return;
            var vmInfo = vms.Single();

            // Clusters that fail this check raise NotSupportedException, which travels through the
            // returned task to whichever click handler awaited it.
            if (!HyperVManager.ClusterIsWindows2012(vmInfo.Host.Cluster.Id))
                throw new NotSupportedException();

            string firstClusterStorage = null;
            IReadOnlyList<CsvInfo> csvVolumes;
            using (new WaitCursor())
            {
                csvVolumes = HyperVManager.GetCsvInfo(vmInfo.Host.Cluster);
                var vhdDisks = HyperVManager.GetVirtualDiskPaths(vmInfo.Host, vmInfo.VmId);

                // CSV friendly names are compared as path prefixes of the VM's disk paths, so only
                // their text is kept here.
                List<string> csvVolumeNames = csvVolumes
                    .Select(v => v.FriendlyName)
                    .ToList();

                // Both sides are lowercased before StartsWith, so the match ignores case; for
                // example, a disk path beginning "C:\ClusterStorage\Volume1\..." matches a
                // friendly name "c:\clusterstorage\volume1".
                foreach (var vhdDisk in vhdDisks.Select(vhdDisk => vhdDisk.ToLower()))
                {
                    // The lowercased path is copied into a local that the Where lambda below
                    // captures.
                    string disk = vhdDisk;

                    foreach (var csvVolumeName in csvVolumeNames
                        .Where(csvVolumeName => disk.StartsWith(csvVolumeName.ToLower())))
                    {
                        // The first volume whose name prefixes this disk becomes the source
                        // volume, and the inner loop stops.
                        firstClusterStorage = csvVolumeName;
                        break;
                    }
                    // After the first disk that sits on a CSV, the outer loop stops, so only that
                    // disk decides which volume counts as the current storage.
                    if (!string.IsNullOrEmpty(firstClusterStorage))
                    {
                        break;
                    }
                }
            }

            // Null here means none of the VM's disk paths starts with any CSV name, either because
            // the disks are local or because the VM has no disks.
            if (firstClusterStorage == null)
            {
                ShowMessageBox("Nothing to migrate, current VM does not have disk(s) " +
                    "on clustered storage", "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);

                return;
            }
            // The lookup uses an exact, case-sensitive comparison, and it succeeds because
            // firstClusterStorage was taken unchanged from this same list.
            var currentStorage = csvVolumes.FirstOrDefault(v => v.FriendlyName == firstClusterStorage);
            if (currentStorage == null)
                throw new NoNullAllowedException("Current storage should be not empty");

            // Except compares items with CsvInfo's own equality and also removes duplicates,
            // leaving only the volumes that can be targets.
            var possibleStorages = csvVolumes.Except(new[] { currentStorage }).ToList();
            if (!possibleStorages.Any())
            {
                // The volume appears in the message through CsvInfo's ToString, not through its
                // FriendlyName.
                ShowMessageBox($"There is not available storage(s) " +
                    $"for migration of storage: '{currentStorage}'", "Information", MessageBoxButtons.OK,
                    MessageBoxIcon.Information);
                return;
            }

            var dlgStorage = new SelectStorage(possibleStorages);
            if (dlgStorage.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Migration is addressed by friendly names on both sides, not by CsvInfo
                    // objects.
                    await HyperVManager.MigrateStorageAsync(vmInfo, currentStorage.FriendlyName,
                        dlgStorage.SelectedStorage.FriendlyName)
                        .ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // Any failure is logged with its full exception, and the user sees only a
                    // generic error message.
                    Log.Error(ex);
                    ShowMessageBox($"Storage migration failed", "Error",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Registers the selected VM with its host's cluster through HyperVManager.
        /// </summary>
        private async Task AddVmToClusterAsync(object sender)
        {
            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms == null || vms.Count != 1)
                return;
            var vmInfo = vms.Single();

            // Unlike MoveStorageAsync, the VM is resolved before the license gate here, so a wrong
            // selection returns before any license check runs.
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.AddVmToCluster))
                return; // terminate action

            if (!HyperVManager.ClusterIsWindows2012(vmInfo.Host.Cluster.Id))
                throw new NotSupportedException();

            try
            {
                using (new WaitCursor())
                {
                    await HyperVManager.AddVmToClusterAsync(vmInfo.VmId, vmInfo.Host)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The exception is written to the log first, so the details are there when this
                // error message is shown.
                ProductInfo.MsgBoxErrorDetailsInLog("Add VM to cluster failed.");
            }
        }

        /// <summary>
        /// Removes the selected VM from its cluster, with the same selection, license and version
        /// checks as AddVmToClusterAsync.
        /// </summary>
        private async Task RemoveVmFromClusterAsync(object sender)
        {
            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms == null || vms.Count != 1)
                return;
            var vmInfo = vms.Single();

            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.RemoveVmFromCluster))
                return; // terminate action

            if (!HyperVManager.ClusterIsWindows2012(vmInfo.Host.Cluster.Id))
                throw new NotSupportedException();

            try
            {
                using (new WaitCursor())
                {
                    await HyperVManager.RemoveVmFromClusterAsync(vmInfo)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog("Remove VM from cluster failed.");
            }
        }

        /// <summary>
        /// Being async void, this method hands no task to its caller, so the NotSupportedException
        /// and any exception escaping the try block are raised on the synchronization context that
        /// was current when the method started.
        /// </summary>
        private async void UpdateVmFromCluster(object sender)
        {
            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms == null || vms.Count != 1)
                return;
            var vmInfo = vms.Single();

            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.UpdateVmFromCluster))
                return; // terminate action

            if (!HyperVManager.ClusterIsWindows2012(vmInfo.Host.Cluster.Id))
                throw new NotSupportedException();

            try
            {
                using (new WaitCursor())
                {
                    await HyperVManager.UpdateVmFromClusterAsync(vmInfo)
                        .ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog("Update VM from cluster failed.");
            }
        }

        private void cloneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Clone(sender);
        }

        /// <summary>
        /// Opens the export dialog for one VM; the dialog result is not used, and any exception
        /// from building or showing the dialog is shown with its own message.
        /// </summary>
        private void Export(object sender)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.CloneAndExport))
                return; // terminate action

            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms != null && vms.Count == 1)
            {
                var vmInfo = vms.Single();
                try
                {
                    using (var dlg = new ExportVm(HyperVManager, vmInfo))
                    {
                        dlg.ShowDialog();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Export failed", ex);
                    MessageBox.Show(ex.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        /// <summary>
        /// Opens the clone dialog for one VM, and only an OK result calls OnObjectChanged(true), so
        /// a cancelled clone leaves the view unchanged.
        /// </summary>
        private void Clone(object sender)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.CloneAndExport))
                return; // terminate action

            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms != null && vms.Count == 1)
            {
                var vmInfo = vms.Single();
                try
                {
                    using (var dlg = new CloneVm(HyperVManager, vmInfo))
                    {
                        if (dlg.ShowDialog() == DialogResult.OK)
                            OnObjectChanged(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Clone failed", ex);
                    MessageBox.Show(ex.Message, ProductInfo.GetProductName(), MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private void toolStripButtonClone_Click(object sender, EventArgs e)
        {
            Clone(sender);
        }

        /// <summary>
        /// Awaiting the task-returning method here lets exceptions from MoveStorageAsync reach this
        /// async void handler.
        /// </summary>
        private async void toolStripButtonMoveStorage_Click(object sender, EventArgs e)
        {
            await MoveStorageAsync(sender).ConfigureAwait(false);
        }

        private async void moveVMStorageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await MoveStorageAsync(sender).ConfigureAwait(false);
        }

        private async void addVMToClusterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await AddVmToClusterAsync(sender);
        }

        private async void removeVMFromClusterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await RemoveVmFromClusterAsync(sender);
        }

        /// <summary>
        /// No await is possible here because UpdateVmFromCluster returns void.
        /// </summary>
        private void updateVMToolStripMenuItem_Click(object sender, EventArgs e)
        {
            UpdateVmFromCluster(sender);
        }

        private void toolStripButtonMoveWizard_Click(object sender, EventArgs e)
        {
            MoveWizard(sender);
        }

        /// <summary>
        /// Opens the move wizard for one VM; unlike Clone and Export, this method does not catch
        /// exceptions from the dialog.
        /// </summary>
        private void MoveWizard(object sender)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.MoveWizard))
                return; // terminate action

            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            if (vms != null && vms.Count == 1)
            {
                var vmInfo = vms.Single();
                using (var dlg = new Move(HyperVManager, vmInfo))
                {
                    dlg.ShowDialog();
                }
            }
        }

        private void moveWizardToolStripMenuItem_Click(object sender, EventArgs e)
        {
            MoveWizard(sender);
        }

        /// <summary>
        /// Reacts only when the replication tab is selected, clearing the panel unless exactly one
        /// VM is selected.
        /// </summary>
        private void tabControlInfo_Selected(object sender, TabControlEventArgs e)
        {
            if (e.TabPage == tabPageReplication)
            {
                IReadOnlyList<VMInfo> selectedTabVms = GetSelectedVmInfos();
                // The token is taken before the branch, so the refresh is tied to the
                // object-changed source that is current at the moment the tab is selected.
                var cancellationToken = _cancellationTokenSourceObjectChanged.Token;
                if (selectedTabVms == null || selectedTabVms.Count != 1)
                {
                    ClearReplicationInfoPanel();
                }
                else
                {
                    var selectedVmInfo = selectedTabVms.Single();
                    // The refresh is started but not awaited, so the tab switch finishes at once
                    // while the panel loads.
                    UpdateReplicationInfoPanelAsync(selectedVmInfo, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Enabling replication takes two dialogs: SelectHost chooses the replica server, then
        /// EnableReplication configures it in Initial mode with no existing replication data.
        /// </summary>
        private async void enableReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return; // terminate action

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            // Single expects the sender to resolve to exactly one VM and throws otherwise.
            var vmInfo = vmInfos.Single();
            string customDestination = null;
            Host destination;
            using (var dlg = new SelectHost(HyperVManager.Info, vmInfo))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                destination = dlg.SelectedHost;
                // A null SelectedHost means the user typed a server name, so only then is
                // CustomHost read and passed on instead.
                if (destination == null)
                    customDestination = dlg.CustomHost;
            }
            using (var dlg = new EnableReplication(vmInfo, destination, customDestination,
                HyperVManager, EnableReplication.EnableReplicationMode.Initial, null))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    // The panel is refreshed only when the configuration dialog returns OK.
                    await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Removes replication from the main replica, the extended replica or both, asking which
        /// one only when an extended replica exists.
        /// </summary>
        private async void removeReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return; // terminate action

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);
            var vmInfo = vmInfos.Single();
            VmReplicationInfo replicaInfo =
                await HyperVManager.GetVmReplicationInfoAsync(vmInfo);
            // Null replication data ends the action without any message.
            if (replicaInfo == null)
                return;

            // With no extended replica, the dialog is skipped and the main replication is removed.
            var extType = SelectedExtendedReplicaType.Main;
            if (replicaInfo.ExtendedReplica != null)
            {
                using (var dlg = new RemoveReplicationDialog(replicaInfo))
                {
                    if (dlg.ShowDialog() != DialogResult.OK)
                        return;
                    extType = dlg.SelectedType;
                }
            }

            if (extType == SelectedExtendedReplicaType.All)
            {
                // For All, the extended replication (true) is removed before the main replication
                // (false).
                await HyperVManager.RemoveReplicationAsync(vmInfo, replicaInfo, true);
                await HyperVManager.RemoveReplicationAsync(vmInfo, replicaInfo, false);
            }
            else
                await HyperVManager.RemoveReplicationAsync(vmInfo, replicaInfo,
                    extType == SelectedExtendedReplicaType.Extended);
            await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Shows replication statistics for the VM and refreshes the panel when that dialog returns
        /// OK.
        /// </summary>
        private async void viewReplicationHealthToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return; // terminate action

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);
            var vmInfo = vmInfos.Single();
            VmReplicationInfo replicaInfo = await HyperVManager.GetVmReplicationInfoAsync(vmInfo);
            if (replicaInfo == null)
                return;

            using (var dlg = new ReplicationStatistics(replicaInfo, vmInfo, HyperVManager))
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Adds an extended replica: the user picks a host, then EnableReplication runs in Extend
        /// mode with freshly loaded replication data.
        /// </summary>
        private async void extendReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return; // terminate action

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);
            var vmInfo = vmInfos.Single();
            // The scope is read once and reused both for the host object path and for the
            // replication query below.
            var scope = vmInfo.Scope;
            string customDestination = null;
            Host destination;
            using (var dlg = new SelectHost(HyperVManager.Info, vmInfo))
            {
                if (dlg.ShowDialog() != DialogResult.OK)
                    return;
                // The panel refresh runs before the host choice is read; the rest of this handler,
                // including the next dialog, continues on the UI thread.
                await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                    .ConfigureAwait(true);
                destination = dlg.SelectedHost;
                if (destination == null)
                    customDestination = dlg.CustomHost;
            }
            // Replication data is queried again after the host choice, so the Extend dialog
            // receives the state as it is now, not the state read before SelectHost.
            var info = await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId,
                vmInfo.Host.GetHostObjectPath(scope), vmInfo.Host.FqdnName);

            using (var dlg = new EnableReplication(vmInfo, destination, customDestination,
                HyperVManager, EnableReplication.EnableReplicationMode.Extend, info))
            {
                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Sets the visibility of each replication menu item from the VM's replication mode
        /// (Primary or Replica) and state, read synchronously each time the menu opens.
        /// </summary>
        private void ReplicationToolStripMenuItemDropDownOpening(object sender, EventArgs e)
        {
            try
            {
                IReadOnlyList<VMInfo> filteredVMs = GetVmInfosFromSender(sender);

                var vmInfo = filteredVMs.Single();

                var scope = vmInfo.Scope;
                // GetResult blocks the UI thread until the replication query finishes, so the menu
                // opens only after the visibility has been decided.
                VmReplicationInfo info = VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId,
                    vmInfo.Host.GetHostObjectPath(scope), vmInfo.Host.FqdnName).GetResult();
                Log.Debug($"{vmInfo.GetVmInformation()} Replication state: {info.ReplicationState}");

                // Failover CM
                bool failoverAllowed = info.ReplicationState == ReplicationState.Replicating &&
                                       info.Mode == ReplicationSettingsMode.Replica;
                // IsTestReplicaPresent is called only when failover is allowed, because the &&
                // short-circuits.
                bool testFailoverExists =
                    failoverAllowed && HyperVManager.IsTestReplicaPresent(vmInfo);
                // For example, a Replica that is Replicating with no test replica shows Failover
                // and Test Failover and hides Stop Test Failover; once a test replica exists, Test
                // Failover is hidden and Stop Test Failover is shown.
                failoverToolStripMenuItem.Visible = failoverAllowed;
                testFailoverToolStripMenuItem.Visible = failoverAllowed && !testFailoverExists;
                stopTestFailoverToolStripMenuItem.Visible = testFailoverExists;

                //  Remove recovery points CM
                removeRecPointsToolStripMenuItem.Visible =
                    info.ReplicationState == ReplicationState.FailedOverWaitingCompletion &&
                    info.Mode == ReplicationSettingsMode.Replica;

                // Reverse replication CM
                reverseReplicationToolStripMenuItem.Visible = info.Mode == ReplicationSettingsMode.Replica &&
                                                              (info.ReplicationState ==
                                                               ReplicationState.FailedOverWaitingCompletion
                                                               || info.ReplicationState ==
                                                               ReplicationState.FailedOver);

                // Cancel Failover CM
                cancelFailoverToolStripMenuItem.Visible =
                    info.ReplicationState == ReplicationState.FailedOverWaitingCompletion && info.Mode == ReplicationSettingsMode.Replica;

                // Planned failover
                plannedFailoverToolStripMenuItem.Visible = info.Mode == ReplicationSettingsMode.Primary &&
                                                           info.ReplicationState == ReplicationState.Replicating;
                // Cancel planned failover
                cancelPlannedFailoverToolStripMenuItem.Visible = info.Mode == ReplicationSettingsMode.Primary &&
                                                                 info.ReplicationState ==
                                                                 ReplicationState.WaitingForPlannedFailOver;

                // Extend Replication
                extendReplicationToolStripMenuItem.Visible = info.ReplicationState == ReplicationState.Replicating
                    && info.ReplicaExtendedType == ReplicaExtended.Available;

                // Pause VM replication
                pauseReplicationToolStripMenuItem.Visible = info.ReplicationState == ReplicationState.Replicating;
                // Pause Extended Replication
                pauseExtendedReplicationToolStripMenuItem.Visible = info.ExtendedReplica != null &&
                    info.ExtendedReplica.ReplicationState == ReplicationState.Replicating;

                // Resume Replication
                resumeReplicationToolStripMenuItem.Visible =
                    IsResumeReplicationEnabled(info.ReplicationState);

                // Resume Extended Replication
                resumeExtendedReplicationToolStripMenuItem.Visible = info.ExtendedReplica != null &&
                    IsResumeReplicationEnabled(info.ExtendedReplica.ReplicationState);

                // Start initial VM replication
                startInitialReplicationToolStripMenuItem.Visible =
                    info.Mode == ReplicationSettingsMode.Primary &&
                    info.ReplicationState == ReplicationState.ReadyForInitialReplication;

                // Start initial extended replication
                startInitialExtendedReplicationToolStripMenuItem.Visible = info.ExtendedReplica != null &&
                    info.ExtendedReplica.ReplicationState == ReplicationState.ReadyForInitialReplication;
            }
            catch (Exception ex)
            {
                // Any failure, including a selection that is not exactly one VM, is only logged,
                // and each menu item keeps the visibility it had before.
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Resume is offered for three states: Paused, ResynchronizationSuspended and Error; the
        /// main and extended resume items both use this check.
        /// </summary>
        private static bool IsResumeReplicationEnabled(ReplicationState replicationState)
        {
            return replicationState == ReplicationState.Paused
                            || replicationState == ReplicationState.ResynchronizationSuspended
                            || replicationState == ReplicationState.Error;
        }

        /// <summary>
        /// Opens the unplanned failover dialog with the current replication data; this handler has
        /// no license gate.
        /// </summary>
        private async void failoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            var vm = vms.Single();

            VmReplicationInfo replicaInfo = await HyperVManager.GetVmReplicationInfoAsync(vm);
            using (var dlgFailover = new UnplannedFailover(vm, replicaInfo, HyperVManager))
            {
                dlgFailover.ShowDialog();
            }
        }

        /// <summary>
        /// Starts the initial replication for the VM through a ReplicationService built on the VM's
        /// scope.
        /// </summary>
        private async void startInitialReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return; // terminate action

            IReadOnlyList<VMInfo> vms = GetVmInfosFromSender(sender);
            var vm = vms.Single();
            var scope = vm.Scope;
            // The service is disposed only after StartReplicationAsync completes, because the
            // await sits inside the using block.
            using (var replication = new ReplicationService(scope))
            {
                await replication.StartReplicationAsync(vm.ManagementObjectPath);
            }
        }
    }
}
