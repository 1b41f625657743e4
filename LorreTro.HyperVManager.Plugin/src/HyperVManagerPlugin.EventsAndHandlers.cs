using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// The members of the plug-in that the other files call and no file holds: the refresh of a VM
    /// after an action, the rename and transfer disk steps, the manager's status events, and the
    /// designer's handlers whose bodies were written for other controls.
    /// </summary>
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        #region VM refresh

        /// <summary>
        /// Reads the VM's state from its host into the listed VMInfo (the manager brings its own
        /// listed copy to the new reading); a VM that is gone keeps its last state.
        /// </summary>
        private void UpdateVmInfo(VMInfo vmInfo)
        {
            if (null == vmInfo)
                return;
            try
            {
                var current = HyperVManager.GetVmInfo(vmInfo.Host, vmInfo.VmId);
                if (null != current && !ReferenceEquals(current, vmInfo))
                    vmInfo.UpdateState(current);
            }
            catch (Exception ex)
            {
                Log.WarnFormat("UpdateVmInfo {0}: {1}", vmInfo.GetVmInformation(), ex.Message);
            }
        }

        /// <summary>
        /// After a VM was started or deleted: the hosts of the selection are read again and the
        /// list shows them as they are now.
        /// </summary>
        private async Task SyncSelectedVm2Host()
        {
            View.UpdateSelectedHosts();
            await UpdateVmListAsync(true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// A VM is deleted only once it is off; otherwise the user is told and nothing is deleted.
        /// </summary>
        private bool AllowDelete(VMInfo vmInfo)
        {
            UpdateVmInfo(vmInfo);
            if (vmInfo.IsStopped || vmInfo.IsDegraded)
                return true;
            ShowMessageBox(string.Format("The virtual machine '{0}' must be turned off before it is deleted.", vmInfo.VmName),
                GetName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
            return false;
        }

        /// <summary>
        /// Asks for the VM's new name and notes (the RenameObject dialog) and renames it; false when
        /// the user cancels.
        /// </summary>
        private async Task<bool> RenameVmAsync(Host host, Guid vmId)
        {
            var vmInfo = HyperVManager.GetVmInfo(host, vmId);
            var notes = HyperVManager.GetVmNotes(vmInfo);
            var renamed = await ProcessActionAsync(PluginActionName.RenameObject,
                Tuple.Create("Rename virtual machine", vmInfo.VmName, notes, (IWin32Window)this)) as Tuple<string, string>;
            if (null == renamed)
                return false;
            await HyperVManager.RenameVmAsync(vmInfo, renamed.Item1, renamed.Item2, notes);
            return true;
        }

        #endregion

        #region Transfer disk

        /// <summary>
        /// A VM that was turned off or reverted no longer holds the transfer disk: when this
        /// manager mounted it to the VM, it is unmounted and its lock released.
        /// </summary>
        private void ResetMountState2ScsiTransferDrive(VMInfo vmInfo)
        {
            try
            {
                var transferDiskPath = GetTransferDiskPath(vmInfo.Host);
                if (string.IsNullOrEmpty(transferDiskPath))
                    return;
                if (FileLocker.IsLocked(transferDiskPath, out var l) && null != l && l.Who == "HyperVmanager" &&
                    l.VMId == vmInfo.VmId.ToString())
                {
                    HyperVManager.UnMountVhdFromScsiAsync(vmInfo.Host, vmInfo.VmId, transferDiskPath).WaitFinished();
                    FileLocker.UnLock(transferDiskPath);
                }
            }
            catch (Exception ex)
            {
                Log.Warn(string.Format("Transfer disk reset for {0} failed: {1}", vmInfo.GetVmInformation(), ex.Message));
            }
        }

        #endregion

        #region Manager events

        /// <summary>
        /// A job of a listed VM reported its progress: the row shows the new status.
        /// </summary>
        private void OnVmStatusChanged(object sender, VmStatusChangedEventArgs e)
        {
            VMInfo vm;
            lock (_syncVmInfoList)
                vm = _vmInfoList.FirstOrDefault(item => item.Host.Id == e.Host.Id && item.VmId == e.VmId);
            if (null == vm)
                return;
            vm.StatusText = e.Status ?? string.Empty;
            _uiFactory.StartNew(() => gridViewVmList.RefreshData());
        }

        /// <summary>
        /// The guest of a listed VM reported new items (name, addresses): the row shows them.
        /// </summary>
        private void OnVmKvpGuestItemsChanged(object sender, VmKvpGuestItemsChangedEventArgs e)
        {
            VMInfo vm;
            lock (_syncVmInfoList)
                vm = _vmInfoList.FirstOrDefault(item => item.Host.Id == e.VmInfo.Host.Id && item.VmId == e.VmInfo.VmId);
            if (null == vm)
                return;
            if (!ReferenceEquals(vm, e.VmInfo))
                vm.KvpGuestIntrinsicItems = e.VmInfo.KvpGuestIntrinsicItems;
            _uiFactory.StartNew(() => gridViewVmList.RefreshData());
        }

        #endregion

        #region Designer handlers

        private void toolStripButtonIntegrationsServices_Click(object sender, EventArgs e)
        {
            OnInstallIntegrationServices(sender, e);
        }

        private async void toolStripMenuItemConnectViaRdp_Click(object sender, EventArgs e)
        {
            await ProcessActionAsync(PluginActionName.RdpConnect);
        }

        private void connectViaRDPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            toolStripMenuItemConnectViaRdp_Click(sender, e);
        }

        private void setIPAddressToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SetupNetworkAdapterConfiguration(sender, e);
        }

        /// <summary>
        /// Moves each selected clustered VM to the node the user picks for it.
        /// </summary>
        private async Task MoveVmsAsync(object sender)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (vmInfos == null)
                return;

            foreach (var vmInfo in vmInfos.Where(vm => vm.IsClusterMoveEnabled))
            {
                Host destination;
                using (var dlg = new SelectHost(HyperVManager.Info, vmInfo))
                {
                    if (dlg.ShowDialog() != DialogResult.OK || dlg.SelectedHost == null)
                        continue;
                    destination = dlg.SelectedHost;
                }
                try
                {
                    await HyperVManager.MigrateAsync(vmInfo, destination, null,
                        vmInfo.IsRunning ? ClusterVmMigrationType.Live : ClusterVmMigrationType.QuickMigration);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    ShowMessageBox(string.Format("Move of '{0}' to '{1}' failed: {2}", vmInfo.VmName, destination.ObjectName, ex.Message),
                        GetName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            await SyncSelectedVm2Host();
        }

        #endregion

        #region Replication handlers

        private void resumeReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            StartReplicationMenuItemClick(sender, e);
        }

        private void resumeExtendedReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            ResyncReplicationMenuItemClick(sender, e);
        }

        private void pauseReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PauseReplicationMenuItemClick(sender, e);
        }

        private async void pauseExtendedReplicationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            VMInfo vmInfo = GetVmInfosFromSender(sender).Single();
            var scope = vmInfo.Scope;

            VmReplicationInfo vmReplInfo =
                await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
                    vmInfo.Host.FqdnName);

            await vmReplInfo.RequestReplicationStateChange(scope, vmInfo.Host.GetHostObjectPath(scope), ReplicationRequestedState.Suspend, true);
        }

        private async void removeRecPointsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ReplicationActionAsync(sender, "Remove recovery points", vm => HyperVManager.CommitFailoverAsync(vm));
        }

        private async void cancelFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ReplicationActionAsync(sender, "Cancel failover", vm => HyperVManager.CancelFailoverAsync(vm));
        }

        private async void plannedFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ReplicationActionAsync(sender, "Planned failover", async vm =>
                await HyperVManager.PlannedFailoverAsync(vm, await HyperVManager.GetVmReplicationInfoAsync(vm)));
        }

        /// <summary>
        /// The primary VM waiting for its planned failover goes back to replicating.
        /// </summary>
        private async void cancelPlannedFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ReplicationActionAsync(sender, "Cancel planned failover", async vm =>
            {
                using (var replication = new ReplicationService(vm.Scope))
                    await replication.RevertFailoverAsync(vm.ManagementObjectPath);
            });
        }

        private async void testFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var vm = GetVmInfosFromSender(sender).Single();
            VmReplicationInfo replicaInfo = await HyperVManager.GetVmReplicationInfoAsync(vm);
            using (var dlg = new TestFailover(vm, replicaInfo, HyperVManager))
            {
                dlg.ShowDialog();
            }
        }

        private async void stopTestFailoverToolStripMenuItem_Click(object sender, EventArgs e)
        {
            await ReplicationActionAsync(sender, "Stop test failover", vm => HyperVManager.StopTestFailoverAsync(vm));
        }

        /// <summary>
        /// Runs one replication call for the single VM of the sender; a failure is shown, and the
        /// replication panel is read again either way.
        /// </summary>
        private async Task ReplicationActionAsync(object sender, string operationName, Func<VMInfo, Task> action)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            var vmInfo = GetVmInfosFromSender(sender).Single();
            try
            {
                await action(vmInfo);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ShowMessageBox(string.Format("{0} failed: {1}", operationName, ex.Message), GetName(),
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token);
        }

        #endregion

        #region Templates

        /// <summary>
        /// Runs SysPrepHelper on the stopped VM's system disk with /SysPrepOnly (the image is
        /// prepared in place, no template is made).
        /// </summary>
        private async void sysPrepOnlyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.SysPrep))
                return;

            var vmInfo = GetVmInfosFromSender(sender)?.Single();
            if (null == vmInfo)
                return;
            if (!vmInfo.IsStopped)
            {
                ShowMessageBox("The virtual machine must be turned off for SysPrep.", GetName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            var helper = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "galtavex.SysPrepHelper.exe");
            var arguments = string.Format("{0} {1} \"{2}\" /SysPrepOnly", vmInfo.VmId, Guid.NewGuid(), ProductInfo.CheckGetTemplatesDir());
            try
            {
                var exitCode = await Task.Run(() =>
                {
                    using (var process = Process.Start(new ProcessStartInfo(helper, arguments) { UseShellExecute = false }))
                    {
                        process.WaitForExit();
                        return process.ExitCode;
                    }
                });
                ShowMessageBox(exitCode == 0 ? "SysPrep completed." : string.Format("SysPrep failed with code {0}.", exitCode),
                    GetName(), MessageBoxButtons.OK, exitCode == 0 ? MessageBoxIcon.Information : MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog("SysPrep failed.");
            }
        }

        /// <summary>
        /// Makes a VM template of the stopped VM, named by the user.
        /// </summary>
        private async void makeTemplateToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.CreateTemplate))
                return;

            var vmInfo = GetVmInfosFromSender(sender)?.Single();
            if (null == vmInfo)
                return;
            if (!vmInfo.IsStopped)
            {
                ShowMessageBox("For creating a template, the virtual machine must be in stopped state.", GetName(), MessageBoxButtons.OK, MessageBoxIcon.Stop);
                return;
            }

            var named = await ProcessActionAsync(PluginActionName.RenameObject,
                Tuple.Create("Make template", vmInfo.VmName, string.Empty, (IWin32Window)this)) as Tuple<string, string>;
            if (null == named)
                return;
            try
            {
                string guestOs = vmInfo.Summary?.GuestOperatingSystem ?? string.Empty;
                using (new WaitCursor())
                {
                    var template = await HyperVManager.CreateVmTemplateXmlAsync(vmInfo, named.Item1, named.Item2, guestOs, _ctsExit.Token);
                    ShowMessageBox(string.Format("Template '{0}' created: {1}", named.Item1, template), GetName(),
                        MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog("Make template failed.");
            }
        }

        #endregion
    }
}
