#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTab;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Environment.WMI;
using LorreTro.Environment.WMI.Clustering;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using log4net;
using LorreTro.Manager.Tools;
using LorreTro.Helpers;
using System.Threading.Tasks;
using System.Linq.Expressions;
#endregion

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        private async void OnEditVm(object sender, EventArgs e)
        {
            await EditVmAsync(sender);
        }

        private async void OnVmSettings(object sender, EventArgs e)
        {
            await EditVmAsync(sender);
        }

        /// <summary>
        /// Shared by the edit and settings handlers; after the dialog closes, summary and snapshot
        /// tree are reloaded because settings may have changed.
        /// </summary>
        private async Task EditVmAsync(object sender)
        {
            try
            {
                var vmInfos = GetVmInfosFromSender(sender);
                // Settings open only for exactly one selected machine; none or several do nothing.
                if (vmInfos != null && vmInfos.Count() == 1)
                {
                    var vmInfo = vmInfos.Single();
                    using (var editVm = new EditVm(vmInfo, HyperVManager))
                        editVm.ShowDialog();
                    // ConfigureAwait(false) means the snapshot tree refresh may continue off the
                    // UI thread; UpdateSnapshotTreeAsync does its own UI work through Task.Run and
                    // _uiFactory.
                    await UpdateSummaryInformationAsync(vmInfo, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
                    await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog(Resources.CantShowSettings);
            }
        }

        private Task UpdateSnapshotTreeAsync(VMInfo vmInfo, bool updateVhdPaths)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var snapshots = HyperVManager.GetSnapshotsTree(vmInfo.Host, vmInfo.VmId);
                    await UpdateSnapshotTreeUiAsync(snapshots, vmInfo.VmId).ConfigureAwait(false);
                    var ct = _cancellationTokenSourceSelectionChanged.Token;
                    if (!updateVhdPaths)
                        return;
                    // Status, info panel and disk path are refreshed through the UI factory under
                    // the selection-changed token, so a newer selection cancels this work and it
                    // ends quietly in the OperationCanceledException handler.
                    await _uiFactory.StartNew(async () =>
                    {
                        var vmInfos = new List<VMInfo> { vmInfo };
                        await HyperVManager.GetVmStatusesAsync(vmInfos, ct);
                        await UpdateInfoPanelAsync(vmInfos, ct);
                        SetVhdPathLabel(await vmInfo.GetVhdPathAsync(ct));
                    }, ct).Unwrap();
                }
                catch (VmNotFoundException ex)
                {
                    Log.Debug(ex.Message);
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        #region VM Operations

        private async Task RevertToSnapshotAsync(VMInfo vmInfo, Guid snapshotId, string operationName)
        {
            // A paused machine counts as running, so it is stopped before the revert and started
            // afterwards, coming back running rather than paused.
            var wasRunning = vmInfo.State.IsRunning() || vmInfo.State.IsPaused();
            try
            {
                if (wasRunning)
                    await HyperVManager.StopVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
                await HyperVManager.RevertVmAsync(vmInfo.Host, vmInfo.VmId, snapshotId).ConfigureAwait(false);
                await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
            }
            catch (HyperVException ex)
            {
                Log.Warn(ex.Message);
                ShowMessageBox(ex.Message, operationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // Runs even when stopping or reverting threw a HyperVException, so a machine that was
            // running before is always restarted; an exception from the restart itself propagates
            // to the caller.
            if (wasRunning)
                await HyperVManager.StartVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
        }

        private async void OnInstallIntegrationServices(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (vmInfos != null)
                await vmInfos.ForEachAsync(vm => InstallIntegrationServicesAsync(vm));
        }

        private async Task InstallIntegrationServicesAsync(VMInfo vmInfo)
        {
            try
            {
                await HyperVManager.InsertIntegrationServicesDiscAsync(vmInfo.Host, vmInfo.VmId, vmInfo.GetVmInformation()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Only these two exception types are shown to the user; every other failure is
                // just logged.
                if (ex is InvalidOperationException || ex is NotSupportedException)
                {
                    Log.Warn(ex.Message);
                    ShowMessageBox(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                    Log.Error(ex);
            }
        }

        #endregion
    }
}
