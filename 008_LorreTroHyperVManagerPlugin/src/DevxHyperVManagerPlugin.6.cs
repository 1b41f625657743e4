using LorreTro.Manager.Plugins.Converter;
using LorreTro.Manager.Plugins.Editors;
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.FileExplorer.Service.Management.Interfaces;
using LorreTro.FileManager;
using LorreTro.FileManager.Service.Interfaces;
using LorreTro.Helpers;
using LorreTro.Manager.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI.WinForms;
using LorreTro.UI.WinForms.Controls.Common;
using LorreTro.UI.WinForms.DialogForms;
using LorreTro.Virtualization.Exceptions;
using log4net;
using TaskScheduler = System.Threading.Tasks.TaskScheduler;
using User = LorreTro.Manager.Interfaces.User;
using VmInfoExtended = LorreTro.FileExplorer.Service.Management.Interfaces.VmInfoExtended;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        #region Actions

        #region Create checkpoint

        private async Task CreateCheckpoint(VMInfo vmInfo)
        {
            const string methodName = "Create checkpoint";

            try
            {
                // The snapshot tree is reloaded only after the checkpoint call completes, so it
                // includes the new checkpoint.
                var snapshotEx = await HyperVManager.SnapshotVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
                await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
            }
            catch (HyperVException ex)
            {
                // Hyper-V errors are shown to the user; any other exception is only logged.
                Log.Warn(ex.Message);
                ShowMessageBox(ex.Message, methodName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        #endregion

        #region _onIdle

        #region Methods

        /// <summary>
        /// Runs on every idle pass; the _onIdleActive flag keeps a new pass from starting while the
        /// awaits of the previous one are still pending.
        /// </summary>
        private async void OnIdle(object sender, EventArgs e)
        {
            if (_onIdleActive) return;
            // Set before the first await, so a re-entrant idle event during the refresh returns at
            // once.
            _onIdleActive = true;

            try
            {
                // Update state of existing machine in the list.
                await UpdateVmListStateAsync(_vmInfoList, true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);

                // The token is taken before the UI task starts, so a later selection change
                // cancels this thumbnail refresh instead of one started afterwards.
                var ct = _cancellationTokenSourceSelectionChanged.Token;
                // Selection is read on the UI scheduler; Unwrap makes the outer await wait for the
                // inner async lambda, not just for it to start.
                await _uiFactory
                    .StartNew(async () =>
                    {
                        var vmInfos = GetSelectedVmInfos();
                        if (null == vmInfos) return;

                        // Nothing is refreshed when no selected machine has a host that is up.
                        var vm = vmInfos.FirstOrDefault(item => item.Host.IsUp());
                        if (null == vm) return;

                        await UpdateThumbnailAsync(vmInfos.First(), ct);
                    }, ct)
                    .Unwrap()
                    .ConfigureAwait(false);

            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
            finally
            {
                // Reset in finally so a cancelled or failed pass never blocks later idle
                // refreshes.
                _onIdleActive = false;
            }
        }

        #endregion

        #endregion

        #region RegisterClusterNodesUpdatedEvent

        #region Methods

        /// <summary>
        /// A null node list means there is nothing to refresh.
        /// </summary>
        private async void OnClusterNodesUpdated(object sender, ClusterNodesUpdatedEventArgs e)
        {
            if (null == e.Nodes) return;

            // Check if current node is updated.
            View.UpdateSelectedHosts();

            // Check cluster nodes and update VmList for every node.

            await e.Nodes.ForEachAsync(Action).ConfigureAwait(false);
            return;

            // Each node gets a clone of Host with only Id replaced, so the shared Host object is
            // not changed.
            void Action(Host h)
            {
                var host = Host.Clone();
                host.Id = h.Id;

                GetVmInfos(host);
            }
        }

        #endregion

        #endregion

        #region RegisterVmStatusChangedEvent

        #region Methods

        /// <summary>
        /// Events for machines not in _vmInfoList are ignored.
        /// </summary>
        private void OnVmStatusChanged(object sender, VmStatusChangedEventArgs e)
        {
            VmInfoExtended extended;

            // Find vm in list.
            var vm = _vmInfoList.FirstOrDefault(item => item.Host.Id == e.Host.Id && item.VmId == e.VmId);
            if (vm != null)
            {
                vm.State = e.State;
                vm.HeartBeat = e.HeartbeatStatus;
                extended = View.UpdateVm(vm);

                // The selected machine's details are refreshed only when the changed machine is
                // the one selected.
                if (vm == View.SelectedVm)
                    OnObjectChanged(true);
            }
        }

        /// <summary>
        /// Summary updates only for machines on a selected host; cancellation from a newer object
        /// change is expected and swallowed.
        /// </summary>
        private async void OnVmStateChanged(object sender, VmStateChangedEventArgs e)
        {
            try
            {
                if (IsHostSelected(e.VmInfo.Host))
                {
                    await UpdateSummaryInformationAsync(e.VmInfo, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        #endregion

        #endregion

        #region RegisterVmListChangedEvent

        #region Methods

        private void OnVmListChanged(object sender, VmListChangedEventArgs e)
        {
            // Update panel list.
            View.UpdateVmList(e);

            // Object change is raised only when a node is selected and the list belongs to a
            // selected host.
            if (null != View.SelectedNode)
            {
                try
                {
                    if (IsHostSelected(e.Host)) OnObjectChanged(true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        #endregion

        #endregion

        #region GuestConsole

        private async void buttonExtConsole_Click(object sender, EventArgs e)
        {
            await ProcessActionAsync("GuestConsole").ConfigureAwait(false);
        }

        #endregion

        #region RegisterObjectChangedEvent

        #region Methods
        private async void OnObjectChanged(bool isActive)
        {
            await MyOnObjectChanged().ConfigureAwait(false);
        }

        #endregion

        #endregion
        #endregion
    }
}
