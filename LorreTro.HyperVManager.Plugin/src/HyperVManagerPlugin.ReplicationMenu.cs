/*
 * Handles the replication commands of a virtual machine's context menu. Each handler reads the
 * single VM behind the clicked item. All but the unplanned failover handler first stop when the
 * license helper blocks the Replication feature. Statistics, enable and unplanned failover open a
 * dialog or wizard, while resync, start and pause read fresh replication data and request a state
 * change directly. The statistics and host-selection paths refresh the replication info panel with
 * the shared object-changed cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using LorreTro.Virtualization.Replication;
using DevExpress.XtraGrid.Columns;
using System.Threading.Tasks;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraGrid.Views.Card;
using LorreTro.Manager.Tools;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        private async void ReplicationStatisticsMenuItemClick(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            // Single() throws when the sender yields zero or several VMs, so these commands work
            // on exactly one selected machine.
            VMInfo vmInfo = vmInfos.Single();
            VmReplicationInfo vmReplInfo = await HyperVManager.GetVmReplicationInfoAsync(vmInfo);
            // A null result means no replication info was returned, so no statistics dialog opens.
            if (vmReplInfo == null)
                return;

            using (var dlg = new ReplicationStatistics(vmReplInfo, vmInfo, HyperVManager))
            {
                // The info panel is refreshed only when the dialog closes with OK; a cancel leaves
                // it as it was.
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                        .ConfigureAwait(false);
                }
            }
        }

        private async void EnableReplicationMenuItemClick(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            // The scope is kept so the replication query after the dialog runs against the same
            // management scope as the VM.
            var scope = vmInfo.Scope;
            Host host;
            string customHost = null;
            using (var selectHost = new SelectHost(HyperVManager.Info, vmInfo))
            {
                // Cancelling host selection ends the command before any replication data is read.
                if (selectHost.ShowDialog() != DialogResult.OK)
                    return;

                // The panel refresh runs before the selected host is read, while the dialog is
                // still undisposed; the lines after it resume on the
                // UI thread.
                await UpdateReplicationInfoPanelAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token)
                    .ConfigureAwait(true);

                host = selectHost.SelectedHost;
                // A null selected host means the user gave a host that is not in the list, so its
                // name is carried as a string into the wizard.
                if (host == null)
                    customHost = selectHost.CustomHost;
            }

            // Replication data is read directly from the VM's host, not through the manager, and
            // handed to the wizard so Extend mode starts from the current settings.
            VmReplicationInfo vmReplInfo =
                await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
                    vmInfo.Host.FqdnName);

            using (var wizard = new EnableReplication(vmInfo, host, customHost, HyperVManager, EnableReplication.EnableReplicationMode.Extend, vmReplInfo))
                wizard.ShowDialog();
        }

        private async void ResyncReplicationMenuItemClick(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            var scope = vmInfo.Scope;

            VmReplicationInfo vmReplInfo =
                await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
                    vmInfo.Host.FqdnName);

            // Resync requests the same Replicating state as Start; only the final flag passed here
            // differs (true here, false for Start).
            await vmReplInfo.RequestReplicationStateChange(scope, vmInfo.Host.GetHostObjectPath(scope), ReplicationRequestedState.Replicating, true);
        }

        private async void StartReplicationMenuItemClick(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            var scope = vmInfo.Scope;

            VmReplicationInfo vmReplInfo =
                await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
                    vmInfo.Host.FqdnName);

            // Same request as Resync, but with the final flag false.
            await vmReplInfo.RequestReplicationStateChange(scope, vmInfo.Host.GetHostObjectPath(scope), ReplicationRequestedState.Replicating, false);
        }

        private async void PauseReplicationMenuItemClick(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            var scope = vmInfo.Scope;

            VmReplicationInfo vmReplInfo =
                await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope),
                    vmInfo.Host.FqdnName);

            // Pausing is the Suspend state request on the same freshly read replication data.
            await vmReplInfo.RequestReplicationStateChange(scope, vmInfo.Host.GetHostObjectPath(scope), ReplicationRequestedState.Suspend, false);
        }

        /// <summary>
        /// Unlike the other handlers, this one runs without the free-version license check.
        /// </summary>
        private async void UnplannedFailoverMenuItemClick(object sender, EventArgs e)
        {
            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            // The replication info comes through the manager and goes straight to the failover
            // wizard.
            var vmReplInfo = await HyperVManager.GetVmReplicationInfoAsync(vmInfo);

            using (var wizard = new UnplannedFailover(vmInfo, vmReplInfo, HyperVManager))
                wizard.ShowDialog();
        }

        private async void ScheduleReplicationMenuItemClickAsync(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.Replication))
                return;

            IReadOnlyList<VMInfo> vmInfos = GetVmInfosFromSender(sender);

            VMInfo vmInfo = vmInfos.Single();
            var scope = vmInfo.Scope;

            // The replication service is bound to the VM's scope and disposed once the start
            // request completes.
            using (var repl = new ReplicationService(scope))
            {
                await repl.StartReplicationAsync(vmInfo.ManagementObjectPath, default(DateTime));
            }
        }
    }
}
