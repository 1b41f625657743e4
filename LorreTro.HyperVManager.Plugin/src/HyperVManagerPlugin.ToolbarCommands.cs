/*
 * Carries out the plugin's VM, checkpoint and transfer-disk commands, and keeps the VM list in
 * step with host events. Command handlers get their target VMs from the sender or the grid
 * selection and ask for confirmation unless a roaming setting turns it off. Most power actions go
 * to ProcessWorkActionAsync, which runs one task per qualifying VM and redraws the grid, tree and
 * toolbar once all of them finish. Checkpoint handlers act on the node selected in treeSnapshots
 * and reload the tree afterwards, while mount and unmount share one transfer disk whose holder is
 * tracked through FileLocker. Event handlers and OnIdle refresh VM states with the token of
 * _cancellationTokenSourceObjectChanged, which OnObjectChanged replaces so that a newer selection
 * cancels older loads, and _syncVmInfoList guards the VM list.
 */
namespace LorreTro.HyperVManager.Plugin
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading.Tasks;
    using System.Windows.Forms;

    using DevExpress.Utils;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using System.Threading;

    using LorreTro.Helpers;
    using LorreTro.Helpers.Storage;
    using LorreTro.Manager.Interfaces;
    using LorreTro.Manager.Plugins;
    using LorreTro.Manager.Tools;
    using LorreTro.UI;
    using LorreTro.Virtualization;
    using LorreTro.Virtualization.Exceptions;
    using LorreTro.WMI;

    using log4net;

    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Raised when one VM changes state. The tree entry and the list row are refreshed only
        /// when the VM's host is among the selected hosts. The refresh uses the object-changed
        /// token, so a selection change during the await cancels it. That cancellation is swallowed
        /// here because an async void handler has no caller to report it to.
        /// </summary>
        private async void OnVmStateChanged(object sender, VmStateChangedEventArgs e)
        {
            try
            {
                // Events from hosts that aren't selected are ignored entirely, including the tree
                // update.
                if (IsHostSelected(e.VmInfo.Host))
                {
                    View.UpdateVm(e.VmInfo);
                    await UpdateVmListStateAsync(new[] { e.VmInfo }, true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Compares with Equals against each selected host; with no selected hosts the result is
        /// false.
        /// </summary>
        private bool IsHostSelected(Host checkHost)
        {
            return base.View.SelectedHosts.Any(host => host.Equals(checkHost));
        }

        /// <summary>
        /// Handles a change to a host's VM list. The panel list always takes the change, but the
        /// grid is reloaded only when a tree node is selected and the event's host is one of the
        /// selected hosts. Reload errors are logged and not rethrown.
        /// </summary>
        private void OnVmListChanged(object sender, VmListChangedEventArgs e)
        {
            // Update panel list.
            View.UpdateVmList(e);

            if (null != View.SelectedNode)
            {
                try
                {
                    // OnObjectChanged(true) cancels any load in progress and starts a new one for
                    // the current selection.
                    if (IsHostSelected(e.Host)) OnObjectChanged(true);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                }
            }
        }

        /// <summary>
        /// Replaces the list under _syncVmInfoList instead of clearing it in place, so code that
        /// took the old reference keeps a list whose contents no longer change. GetSelectedVmInfos
        /// takes the same lock.
        /// </summary>
        private void ClearVmInfoList()
        {
            lock (_syncVmInfoList)
            {
                _vmInfoList = new List<VMInfo>();
            }
        }

        /// <summary>
        /// After this, OnIdle has no VMs to update until the list is replaced again.
        /// </summary>
        public override void OnRefresh()
        {
            ClearVmInfoList();
            ClearView();
        }

        public override async void OnObjectChanged(bool isActive)
        {
            // A newer selection cancels the work started for the previous one; the list of the
            // new selection is loaded only while this tab is the one shown.
            _cancellationTokenSourceObjectChanged.Cancel();
            // The new source is stored before the await, so events and OnIdle read the fresh
            // token, while work still holding the old token sees it cancelled.
            _cancellationTokenSourceObjectChanged = new CancellationTokenSource();
            if (isActive)
                await UpdateVmListAsync(true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Connect asks whether to start the target VMs, unless the Start-on-connect confirmation
        /// is turned off. It starts those that are startable, saved or paused, then opens the guest
        /// console. Declining only skips the start, because the console step sits outside the
        /// confirmation.
        /// </summary>
        private async void toolStripButtonConnect_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                // A true Start-on-connect setting skips the question and counts as Yes, so the VMs
                // are started.
                if (ConfirmAction(VmAction.Start, vmInfos, ConfirmationDialog.ConfirmationStartOnConnect))
                {
                    await ProcessWorkActionAsync(
                        sender,
                        HyperVManager.StartVmAsync,
                        vmInfos,
                        vmInfo => vmInfo.IsStartable || vmInfo.IsSaved || vmInfo.IsPaused);
                }

                // The guest console is opened for the selected VMs, whether or not they were started.
                await ProcessActionAsync(PluginActionName.GuestConsole);

                // SyncSelectedVm2Host runs only when the view's selection mode is VMS.
                if (base.View.SelectionType.Equals(HostSelectionMode.VMS)) await SyncSelectedVm2Host();
            }
        }

        /// <summary>
        /// Start asks no confirmation, unlike Connect; VMs that are not startable, saved or paused
        /// are skipped silently by ProcessWorkActionAsync.
        /// </summary>
        private async void toolStripButtonStart_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                await ProcessWorkActionAsync(
                    sender,
                    HyperVManager.StartVmAsync, 
                    vmInfos, 
                    vmInfo => vmInfo.IsStartable || vmInfo.IsSaved || vmInfo.IsPaused);
            }
        }

        /// <summary>
        /// Turn off works in steps after confirmation. It stops VMs whose host runs VMMS and which
        /// are running or critical, then resets the transfer-drive mount state of the same VMs on
        /// separate tasks. Finally it clears the TurnOff command state and refreshes the toolbar.
        /// </summary>
        private async void toolStripButtonTurnOff_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                if (ConfirmAction(VmAction.TurnOff, vmInfos, ConfirmationDialog.ConfirmationTurnOff))
                {
                    await ProcessWorkActionAsync(
                        sender,
                        HyperVManager.StopVmAsync, 
                        vmInfos, 
                        vmInfo => vmInfo.Host.IsVmmsRunning && (vmInfo.IsRunning || vmInfo.IsCritical));

                    // Async reset transfer disk for turn off
                    var tasks = new Dictionary<Task, VMInfo>();

                    foreach (var vmInfo in vmInfos)
                    {
                        // The test mirrors the stop condition above, so the VMs picked here are
                        // the ones the turn-off was aimed at.
                        if (false == vmInfo.Host.IsVmmsRunning
                            || (false == vmInfo.IsRunning && false == vmInfo.IsCritical)) continue;

                        // https://connect.microsoft.com/VisualStudio/feedback/details/691334/loop-calling-void-asynchronous-method-lambda
                        var currentVmInfo = vmInfo;
                        // currentVmInfo gives each lambda its own variable rather than the shared
                        // loop variable.
                        var task = Task.Factory.StartNew(() =>
                        {
                            ResetMountState2ScsiTransferDrive(currentVmInfo);
                        });
                        tasks[task] = vmInfo;
                    }
                    foreach (var task in tasks.Keys.ToList())
                    {
                        var currentTask = task;
                        // Waits for each reset in turn. A continuation registered as
                        // OnlyOnRanToCompletion is cancelled when its reset faults, so awaiting it
                        // throws and the remaining steps are skipped. The keys are walked from a
                        // copy, as each continuation writes its entry of the dictionary.
                        await task.ContinueWith(t => { tasks[currentTask] = null; }, TaskContinuationOptions.OnlyOnRanToCompletion);
                    }

                    _vmCommandState.AddVmAction(VmAction.TurnOff, false);
                    UpdateToolbar();
                }
            }
        }

        /// <summary>
        /// Shut down asks for confirmation and acts only on running VMs on hosts where VMMS runs;
        /// unlike Turn off and Reset, critical VMs are excluded.
        /// </summary>
        private async void toolStripButtonShutdown_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                if (ConfirmAction(VmAction.Shutdown, vmInfos, ConfirmationDialog.ConfirmationShutdown))
                {
                    await ProcessWorkActionAsync(
                        sender,
                        HyperVManager.ShutdownVmAsync,
                        vmInfos,
                        vmInfo => vmInfo.Host.IsVmmsRunning && vmInfo.IsRunning);
                }
            }
        }

        /// <summary>
        /// Passing this as sender gives neither a VMInfo nor a menu item, so GetVmInfosFromSender
        /// falls back to the grid selection.
        /// </summary>
        private void vmImage_DoubleClick(object sender, EventArgs e)
        {
            toolStripButtonConnect_Click(this, EventArgs.Empty);
        }

        /// <summary>
        /// Starts actionAsync for every VM that passes the condition (no condition means all of
        /// them), and all are started before any is waited on. The toolbar is refreshed at once.
        /// When all tasks have finished, faults go to ExceptionBox and each VM is read again and
        /// redrawn through _uiFactory. The returned task ends with that continuation, which queues
        /// the redraw without waiting for it.
        /// </summary>
        private Task ProcessWorkActionAsync(object sender, WorkActionAsyncDelegate actionAsync, IReadOnlyCollection<VMInfo> vmInfos, WorkActionConditionDelegate condition = null, string failedMessage = null)
        {
            var tasks = new Dictionary<Task<bool>, VMInfo>();
            foreach (var vmInfo in vmInfos)
            {
                // Machines that fail the condition are skipped without any message.
                if (null != condition && false == condition(vmInfo)) continue;

                // Keyed by task, so each finished task maps back to its VM for the redraw.
                var task = actionAsync(vmInfo.Host, vmInfo.VmId);
                tasks[task] = vmInfo;
            }
            if (vmInfos.Count == 1) UpdateTransferDiskMenuItems(_vmCommandState, vmInfos.Single()); // Update Transfer meniu item for single element list (to prevent update transfer disk menu every event in selection change)
            UpdateToolbar();

            // The default message uses the sender's string form. A non-empty failedMessage
            // replaces it, while null or String.Empty (as Reset passes) keeps the default.
            var operationFailed = String.Format("The '{0}' operation could not be performed.", sender);
            if (!String.IsNullOrEmpty(failedMessage))
            {
                operationFailed = failedMessage;
            }

            // ContinueWhenAll refuses an empty array: with no machine meeting the condition there
            // is nothing to wait for (Connect then goes on to the console of a running machine).
            if (0 == tasks.Count) return Task.FromResult(false);

            // ContinueWhenAll runs its continuation even when some tasks fault or are cancelled,
            // so the redraw also happens after a failure.
            return Task.Factory.ContinueWhenAll(tasks.Keys.ToArray(), updateTasks =>
            {
                ExceptionBox.ProcessTaskException(Task.WhenAll(updateTasks), operationFailed);
                _uiFactory.StartNew(() =>
                {
                    foreach (var task in tasks.Keys)
                    {
                        var vmInfo = tasks[task];
                        // The VM's new state is read from its host and shown in the tree; the
                        // commands are then offered for the states the selected VMs are in now.
                        UpdateVmInfo(vmInfo);
                        View.UpdateVm(vmInfo);
                    }
                    // RefreshData redraws rows from the updated VMInfo objects, and the toolbar
                    // and menu then follow the new states.
                    gridViewVmList.RefreshData();
                    UpdateToolbarAndMenuVm();
                });
            });
        }

        /// <summary>
        /// A null tag gives null; a tag of any other type throws InvalidCastException.
        /// </summary>
        internal static VMInfo GetVmInfoFromTag(object tag)
        {
            var vmInfo = (VMInfo) tag;
            return vmInfo;
        }

        /// <summary>
        /// Resolves targets in this order: a VMInfo passed as sender is used alone; a menu item
        /// whose context menu Tag holds a VM list uses that list; otherwise the grid selection is
        /// used. With no grid selection the result is null, which every caller checks.
        /// </summary>
        private IReadOnlyList<VMInfo> GetVmInfosFromSender(object sender)
        {
            var vmInfo = sender as VMInfo;
            if (null != vmInfo)
            {
                return new List<VMInfo> {vmInfo};
            }

            var item = sender as ToolStripMenuItem;
            var contextMenuStrip = (null != item) ? item.GetContextMenuStrip() : null;
            if (null != contextMenuStrip)
            {
                var tagList = contextMenuStrip.Tag as IReadOnlyList<VMInfo>;
                return tagList ?? GetSelectedVmInfos();
            }

            return GetSelectedVmInfos();
        }

        /// <summary>
        /// Reads the selected grid rows under _syncVmInfoList. Rows for which GetRow gives null are
        /// dropped, and an empty result becomes null. For example, rows 2 and 5 selected, with row
        /// 5 giving null, yield a one-item list.
        /// </summary>
        private IReadOnlyList<VMInfo> GetSelectedVmInfos()
        {
            lock (_syncVmInfoList)
            {
                var selectedRows = gridViewVmList.GetSelectedRows();

                Func<int, VMInfo> mapper = index => (VMInfo)gridViewVmList.GetRow(index);
                var vmInfos = selectedRows.Select(mapper).Where(v => null != v).ToList();
                return vmInfos.Any() ? vmInfos : null;
            }
        }

        /// <summary>
        /// Returns the SnapshotNode held in the selected tree node's Tag, or null when nothing is
        /// selected; a Tag of another type throws.
        /// </summary>
        private SnapshotNode GetSelectedSnapshotNode()
        {
            if (null != treeSnapshots.SelectedNode)
            {
                var node = (SnapshotNode)treeSnapshots.SelectedNode.Tag;
                return node;
            }
            return null;
        }

        /// <summary>
        /// Save asks no confirmation and acts on VMs whose host runs VMMS and which are saveable or
        /// stopped.
        /// </summary>
        private async void toolStripButtonSave_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                await ProcessWorkActionAsync(
                    sender,
                    HyperVManager.SaveVmAsync,
                    vmInfos,
                    vmInfo =>
                        vmInfo.Host.IsVmmsRunning && (vmInfo.IsSaveable || vmInfo.IsStopped));
            }
        }

        /// <summary>
        /// Pause acts only on pausable VMs; unlike most conditions here, this one doesn't check
        /// VMMS.
        /// </summary>
        private async void toolStripButtonPause_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                await ProcessWorkActionAsync(
                    sender,
                    HyperVManager.PauseVmAsync, 
                    vmInfos,
                    vmInfo =>
                        vmInfo.IsPausable);
            }
        }

        /// <summary>
        /// Reset asks for confirmation first. String.Empty as failedMessage leaves the default
        /// failure text.
        /// </summary>
        private async void toolStripButtonReset_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (vmInfos != null && ConfirmAction(VmAction.Reset, vmInfos, ConfirmationDialog.ConfirmationReset))
            {
                await ProcessWorkActionAsync(
                    sender,
                    HyperVManager.ResetVmAsync, 
                    vmInfos, 
                    vmInfo => 
                        vmInfo.Host.IsVmmsRunning && 
                        (vmInfo.IsRunning || vmInfo.IsCritical),
                    String.Empty);
            }
        }

        /// <summary>
        /// Wraps CreateCheckpoint so it fits WorkActionAsyncDelegate, finding the VMInfo again by
        /// VM id and host among the targets. The wrapper always returns true, because
        /// CreateCheckpoint reports its own errors: a HyperVException in a message box, anything
        /// else only to the log.
        /// </summary>
        private async void toolStripButtonSnapshot_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                await ProcessWorkActionAsync(
                    sender,
                    async (host, vmId) => { await CreateCheckpoint(vmInfos.First(v => v.VmId == vmId && v.Host == host)); return true; }, 
                    vmInfos, 
                    vmInfo => 
                        vmInfo.CanCreateSnapshots);
            }
        }

        /// <summary>
        /// Revert takes one VM (Single throws for more). The target checkpoint is the ParentId of
        /// the first entry from GetSnapshots whose IsSnapshot is false; if there is no such entry,
        /// First throws and the catch shows "Revert failed.". The transfer-drive mount state is
        /// reset in finally, whether or not the revert worked.
        /// </summary>
        private async void toolStripButtonRevert_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                var vmInfo = vmInfos.Single();
                if (ConfirmAction(VmAction.Revert, new List<VMInfo> { vmInfo }, ConfirmationDialog.ConfirmationRevert))
                {
                    try
                    {
                        var lastCheckpointId = HyperVManager.GetSnapshots(vmInfo.Host, vmInfo.VmId).First(s => !s.IsSnapshot).ParentId;
                        await RevertToSnapshotAsync(vmInfo, lastCheckpointId, "Revert");
                    }
                    catch (Exception ex)
                    {
                        ExceptionBox.ProcessException(new[] {ex}, "Revert failed.");
                    }
                    finally
                    {
                        ResetMountState2ScsiTransferDrive(vmInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Rename has no condition, so every target VM goes through RenameVmAsync.
        /// </summary>
        private async void toolStripButtonRenameVM_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                await ProcessWorkActionAsync(
                    sender,
                    (host, vmId) => RenameVmAsync(host, vmId), vmInfos);
            }
        }

        /// <summary>
        /// Deletes one VM; a null VM does nothing. Clustered VMs get no dialog here, true is passed
        /// to DeleteVmAsync, and deleteFolder has no effect for them. Other VMs get a Yes/No box
        /// unless deleteWithDisks is set. The VM is then turned off if needed, AllowDelete is
        /// checked, and the VM is deleted, followed by clearing its folder or deleting its disks.
        /// Errors are shown through ExceptionBox, not rethrown.
        /// </summary>
        private async Task DeleteVmWithOptions(VMInfo vmInfo, bool deleteWithDisks, bool deleteFolder, string caption)
        {
            if (null == vmInfo) return;
            if (vmInfo.IsClustered)
            {
                try
                {
                    // The disks are read before the VM is gone; the VM is turned off first.
                    var disks = HyperVManager.GetVirtualDiskPaths(vmInfo.Host, vmInfo.VmId);
                    if (!vmInfo.IsStopped)
                        await HyperVManager.StopVmAsync(vmInfo.Host, vmInfo.VmId);
                    // AllowDelete may still veto the deletion after the turn-off, which is not
                    // undone.
                    if (false == AllowDelete(vmInfo))
                    {
                        return;
                    }
                    await HyperVManager.DeleteVmAsync(vmInfo.Host, vmInfo.VmId, vmInfo.VmName, true);
                    if (deleteWithDisks) await HyperVManager.DeleteFiles(vmInfo.Host, disks);
                    await SyncSelectedVm2Host();
                }
                catch (Exception exception)
                {
                    ExceptionBox.ProcessException(new[] { exception }, "Delete clustered virtual machine failed.");
                }
                return;
            }
            else
            {
                // The folder wording is picked whenever deleteFolder is set, but the box appears
                // only when deleteWithDisks is false.
                var confirmationMessage = "Are you sure you want to permanently remove '" + vmInfo.VmName + "' from disk? This action is not reversible.";
                if (deleteFolder) confirmationMessage = "Are you sure you want to permanently delete '" + vmInfo.VmName + "' and associated files from disk? This action is not reversible.";
                // default(DialogResult) is None, so anything but an explicit Yes from the box
                // leaves the VM untouched.
                DialogResult dr=default(DialogResult);
                if (deleteWithDisks == false)
                {
                    ShowMessageBoxInvoke(() =>
                    {
                        dr = View.ShowMessageBox(
                        confirmationMessage,
                        "Hyper-V Manager",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning,
                        MessageBoxDefaultButton.Button2);
                    });
                }
                else
                {
                    dr = DialogResult.Yes;
                }
                if (DialogResult.Yes == dr)
                {
                    try
                    {
                        // The management options are read here, together with the disk paths,
                        // because ClearVmFolder needs them after the VM is gone.
                        var options = vmInfo.GetManagementOptions();
                        var disks = HyperVManager.GetVirtualDiskPaths(vmInfo.Host, vmInfo.VmId);
                        if (!vmInfo.IsStopped)
                            await HyperVManager.StopVmAsync(vmInfo.Host, vmInfo.VmId);
                        if (false == AllowDelete(vmInfo))
                        {
                            return;
                        }
                        await HyperVManager.DeleteVmAsync(vmInfo.Host, vmInfo.VmId, vmInfo.VmName, false);
                        // deleteFolder takes precedence: with both flags true, the folder is
                        // cleared using the disk list and DeleteFiles is skipped.
                        if (deleteFolder) HyperVManager.ClearVmFolder(options, vmInfo.Host, disks.ToList());
                        else if (deleteWithDisks) await HyperVManager.DeleteFiles(vmInfo.Host, disks);
                        await SyncSelectedVm2Host();
                    }
                    catch (Exception exception)
                    {
                        ExceptionBox.ProcessException(new[] {exception}, "Delete virtual machine failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Shows a modal ConfirmationDialog unless the roaming setting named settingName is true,
        /// which means the confirmation was turned off and the action counts as confirmed. Only
        /// DialogResult.OK confirms; any other close returns false.
        /// </summary>
        public static bool ConfirmAction(VmAction action, IReadOnlyList<VMInfo> vms, string settingName)
        {
            var confirmation = false;

            ApplicationDataContainer roamingSettings = ApplicationData.Current.RoamingSettings;
            // GetValueOrDefault gives false for a setting that was never stored, so the dialog
            // appears by default.
            if (!roamingSettings.GetValueOrDefault(settingName, false))
            {
                string caption = GetCaption(vms, action);
                string text = GetConfirmationText(action);

                using (var confirmationDlg = new ConfirmationDialog(action, caption, text, settingName))
                {
                    var dialogResult = confirmationDlg.ShowDialog();

                    if (dialogResult == DialogResult.OK)
                        confirmation = true;
                }
            }
            else
                confirmation = true;
            return confirmation;
        }

        /// <summary>
        /// One VM gives the action text plus "virtual machine 'Name'". Any other count, zero
        /// included, gives the action text plus "selected virtual machines".
        /// </summary>
        public static string GetCaption(IReadOnlyCollection<VMInfo> vms, VmAction action)
        {
            var caption = action.AsString() + " ";

            if (vms.Count == 1)
            {
                var vmInfo = vms.Single();
                caption += "virtual machine '" + vmInfo.VmName + "'";
            }
            else
            {
                caption += "selected virtual machines";
            }

            return caption;
        }

        public static string GetConfirmationText(VmAction action)
        {
            switch (action)
            {
                case VmAction.TurnOff:
                    return "Are you sure you want to turn off the selected virtual machine(s)? This is equivalent to power off a computer, so data loss is possible.";

                case VmAction.Shutdown:
                    return "Are you sure you want to shut down the operating system in the selected virtual machine(s)?";

                case VmAction.Revert:
                    return "Are you sure you want to revert this virtual machine to its previous checkpoint?";

                case VmAction.Start:
                    return "Do you want to start the selected virtual machine(s) before connecting?";

                case VmAction.Reset:
                    return "Are you sure you want to reset the selected virtual machine(s)?";

                // Only TurnOff, Shutdown, Revert, Reset and Start (on connect) have texts. Calling
                // ConfirmAction with any other action throws unless its setting skips the dialog.
                default:
                    throw new InvalidOperationException(string.Format("Unknown VM action {0}", action.AsString()));
            }
        }

        /// <summary>
        /// Delete takes one VM; Single throws for more, and the catch below reports it. The Delete
        /// action is marked in the command state while the options form is open and the deletion
        /// runs, then cleared.
        /// </summary>
        private async void toolStripButtonDeleteVM_Click(object sender, EventArgs e)
        {
            try
            {
                var vmInfos = GetVmInfosFromSender(sender);
                if (null != vmInfos)
                {
                    var caption = "Delete";
                    var vmInfo = vmInfos.Single();
                    using (var form = new FormVmDeleteOptions(vmInfo))
                    {
                        _vmCommandState.AddVmAction(VmAction.Delete, true);
                        UpdateToolbar();

                        var dialogResult = form.ShowDialog();
                        if (DialogResult.OK == dialogResult)
                        {
                            await DeleteVmWithOptions(vmInfo, form.GetDeleteWithDisks(), form.GetDeleteFolder(), caption);
                        }

                        _vmCommandState.AddVmAction(VmAction.Delete, false);
                        UpdateToolbar();
                    }
                }
            }
            catch (Exception exception)
            {
                ExceptionBox.ProcessException(new[] {exception}, "Delete virtual machine failed.");
            }
        }

        private void toolStripButtonResume_Click(object sender, EventArgs e)
        {
            // Resume is the same as Start, on the VMs the sender gives (the grid selection for the
            // toolbar button).
            toolStripButtonStart_Click(sender, e);
        }

        private async void toolStripButtonDeleteSavedState_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos)
            {
                // The saved state is discarded by turning the saved machines off; this is done
                // only when some selected machine is not degraded.
                var allController = vmInfos.All(vm => vm.IsDegraded);
                if (!allController)
                {
                    // Only saved VMs on hosts whose VMMS runs are turned off; a running VM in the
                    // same selection, for example, is left alone.
                    await ProcessWorkActionAsync(sender, HyperVManager.StopVmAsync, vmInfos,
                        vmInfo => vmInfo.Host.IsVmmsRunning && vmInfo.IsSaved);
                }
            }
        }

        /// <summary>
        /// Apply asks Yes/No, then reverts the selected grid VM to the checkpoint picked in the
        /// tree; the caption is also passed to RevertToSnapshotAsync.
        /// </summary>
        private async void toolStripButtonApply_Click(object sender, EventArgs e)
        {
            var snapshot = GetSelectedSnapshotNode();
            if (null != snapshot)
            {
                var caption = "Do you want to apply this checkpoint?";
                var confirmationMessage = "Are you sure you want to apply '" + snapshot.Name + "' option?";
                if (ShowMessageBoxInYesNo(confirmationMessage, caption, MessageBoxIcon.Information) == DialogResult.Yes)
                {
                    try
                    {
                        // With no grid selection, or with several VMs selected, Single throws and
                        // the catch reports "Apply failed.".
                        var vmInfo = GetSelectedVmInfos().Single();
                        await RevertToSnapshotAsync(vmInfo, snapshot.Id, caption);
                    }
                    catch (Exception ex)
                    {
                        ExceptionBox.ProcessException(new[] { ex }, "Apply failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Renames the checkpoint using the name and notes from the form's text boxes. The selected
        /// node is read only after the form closes. The tree is then reloaded with false as its
        /// second argument, unlike after create or delete.
        /// </summary>
        private async void toolStripButtonRenameSnap_Click(object sender, EventArgs e)
        {
            using (var newSnapForm = new NewSnapshotForm(true))
            {
                if (newSnapForm.ShowDialog() == DialogResult.OK)
                {
                    var snapshot = GetSelectedSnapshotNode();
                    if (null != snapshot)
                    {
                        try
                        {
                            var vmInfo = GetSelectedVmInfos().Single();
                            await HyperVManager.RenameSnapshotAsync(vmInfo.Host, vmInfo.VmId, snapshot.Id, newSnapForm.tBSnapshotName.Text, true, newSnapForm.TBSnapshotNotes.Text);
                            await UpdateSnapshotTreeAsync(vmInfo, false);
                        }
                        catch(Exception ex)
                        {
                            ExceptionBox.ProcessException(new[] { ex }, "Rename failed.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes only the selected checkpoint, not its children, for the selected grid VM; a node
        /// whose IsSnapshot is false is ignored. On failure, the VM's info is read again before the
        /// error is shown.
        /// </summary>
        private async void toolStripButtonDeleteSnap_Click(object sender, EventArgs e)
        {
            var snapshot = GetSelectedSnapshotNode();
            var vmInfo = GetSelectedVmInfos()?.Single();
            try
            {
                if (null != snapshot && snapshot.IsSnapshot)
                {
                    // As in ConfirmAction, a true setting means the user turned the confirmation
                    // off; by default the dialog appears.
                    bool allowDelete = ApplicationData.Current.RoamingSettings.GetValueOrDefault(ConfirmationDialog.ConfirmationDeleteSnapshot, false);

                    if (!allowDelete)
                    {
                        ConfirmationDialog dlg = new ConfirmationDialog(string.Format("Are you sure you want to delete {0}?", snapshot.Name));
                        if (dlg.ShowDialog() !=  DialogResult.OK)
                        {
                            return;
                        }
                    }

                    // Selection moves to the parent before the delete, so the tree doesn't keep
                    // the node being removed selected; the tree is then read again.
                    treeSnapshots.SelectedNode = treeSnapshots.SelectedNode.Parent;
                    await HyperVManager.DeleteSnapshotAsync(vmInfo, snapshot.Id);
                    await UpdateSnapshotTreeAsync(vmInfo, true);
                }
            }
            catch (Exception ex)
            {
                UpdateVmInfo(vmInfo);
                ExceptionBox.ProcessException(new[] { ex }, "Delete failed.");
            }
        }

        /// <summary>
        /// Follows the same flow as the single delete, but removes the checkpoint with its subtree
        /// and uses its own confirmation setting, ConfirmationDeleteTree.
        /// </summary>
        private async void toolStripButtonDeleteTree_Click(object sender, EventArgs e)
        {
            var snapshot = GetSelectedSnapshotNode();
            var vmInfo = GetSelectedVmInfos()?.Single();
            try
            {
                if ((null != snapshot) && snapshot.IsSnapshot)
                {
                    bool allowDelete = ApplicationData.Current.RoamingSettings.GetValueOrDefault(ConfirmationDialog.ConfirmationDeleteTree, false);

                    if (!allowDelete)
                    {
                        using (var dlg = new ConfirmationDialog(string.Format("Are you sure you want to delete {0} and it's child snapshots?", snapshot.Name)))
                        {
                            if (dlg.ShowDialog() != DialogResult.OK)
                            {
                                return;
                            }
                        }
                    }

                    treeSnapshots.SelectedNode = treeSnapshots.SelectedNode.Parent;
                    await HyperVManager.DeleteSnapshotTreeAsync(vmInfo, snapshot.Id);
                    
                    await UpdateSnapshotTreeAsync(vmInfo, true);
                }
            }
            catch (Exception ex)
            {
                UpdateVmInfo(vmInfo);
                ExceptionBox.ProcessException(new[] { ex }, "Delete failed.");
            }
        }

        private void treeSnapshots_AfterSelect(object sender, TreeViewEventArgs e)
        {
            UpdateToolbarAndMenuSnap();
        }

        /// <summary>
        /// Returns the transfer disk path for local hosts whose VMMS runs, and null otherwise. The
        /// path is made once per process and cached in the static _transferDiskPath under
        /// SyncTransferDiskPath. A failure is logged (an InvalidOperationException as a warning)
        /// and leaves the cache null, so the next call tries again.
        /// </summary>
        private static string GetTransferDiskPath(Host host)
        {
            if (false == host.IsLocalScope || false == host.IsVmmsRunning) return null;
            lock (SyncTransferDiskPath)
            {
                if (null == _transferDiskPath)
                {
                    try
                    {
                        var transferDiskPath = ProductInfo.GetTransferDiskPath(TransferDiskHelper.IsVirtualizationV2NamespaceExist());
                        VirtualFileManage.CheckCreateTransferDisk(transferDiskPath);
                        // Stored only after CheckCreateTransferDisk returns, so a path whose disk
                        // couldn't be made is never cached.
                        _transferDiskPath = transferDiskPath;
                    }
                    catch (Exception ex)
                    {
                        if (ex is InvalidOperationException)
                            Log.Warn(ex.Message);
                        else
                            Log.Error("GetTransferDiskPath failed.", ex);
                    }
                }
                return _transferDiskPath;
            }
        }

        /// <summary>
        /// Unmounts the transfer disk from one VM, but only if the disk file is unlocked or is
        /// locked by this plugin for this same VM; otherwise it returns without a message. The lock
        /// is released after the unmount. If the unmount throws, the lock stays and the error is
        /// logged and shown.
        /// </summary>
        private void toolStripButtonUnmountTransferDisk_Click(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (null != vmInfos && vmInfos.Count == 1)
            {
                var vmInfo = vmInfos.Single();
                try
                {
                    var transferDiskPath = GetTransferDiskPath(vmInfo.Host);

                    if (string.IsNullOrEmpty(transferDiskPath))
                        throw new InvalidOperationException("Transfer disk not found or cannot be created.");
                    var isLocked = FileLocker.IsLocked(transferDiskPath, out var l);

                    // For example, a lock with Who "HyperVmanager" but the VMId of another VM
                    // fails this test, so the disk isn't taken from that VM.
                    if (!isLocked || (null != l && l.Who == "HyperVmanager" && l.VMId == vmInfo.VmId.ToString()))
                    {
                        using (new WaitCursor())
                        {
                            HyperVManager.UnMountVhdFromScsiAsync(vmInfo.Host, vmInfo.VmId, transferDiskPath).WaitFinished();
                            _vmCommandState.AddVmAction(VmAction.UnmountTransferDisk, false);
                            UpdateToolbar();
                        }
                        FileLocker.UnLock(transferDiskPath);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    ProductInfo.MsgBoxErrorDetailsInLog(string.Format("Transfer disk unmount failed: {0}", ex.Message));
                }
            }
        }

        /// <summary>
        /// Mounts the transfer disk onto one local, non-clustered VM. A lock without details stops
        /// the mount. A lock held by File Manager asks the user to close it there, and any other
        /// holder can be unmounted after a Yes. The disk is then locked for this VM before mounting
        /// and unlocked again if mounting fails.
        /// </summary>
        private void toolStripButtonMountTransferDisk_Click(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.VirtualTransferDisk))
                return;
            try
            {
                var vmInfos = GetVmInfosFromSender(sender);
                if (null != vmInfos && vmInfos.Count == 1)
                {
                    var vmInfo = vmInfos.Single();
                    // This NotSupportedException reaches the outer catch, which shows it in an
                    // error box.
                    if (vmInfo.IsClustered)
                        throw new NotSupportedException("Transfer disk cannot be mounted onto the clustered VM.");
                    if (false == vmInfo.Host.IsLocalScope)
                    {
                        ShowMessageBox("Transfer disk feature is available only for local host running Hyper-V.",
                            "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                    string transferDiskPath = GetTransferDiskPath(vmInfo.Host);
                    if (string.IsNullOrEmpty(transferDiskPath))
                        throw new InvalidOperationException("Transfer disk not found or cannot be created.");
                    // IsLocked also outputs the lock details, and l stays in scope for the unmount
                    // step below.
                    if (FileLocker.IsLocked(transferDiskPath, out var l))
                    {
                        if (null == l)
                        {
                            ShowMessageBox("Transfer disk is locked by another application", ProductInfo.GetProductTitle(),
                                MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }
                        
                        if (l.Who != "FileManager")
                        {
                            if (ShowMessageBox(
                                "Transfer disk is already mounted to " + l.LockedBy() + ". Would you like to unmount it?",
                                "Warning",
                                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                                return;
                        }
                        else
                        {
                            ShowMessageBox(
                                "Transfer disk is opened in File Manager. Please close it in File Manager and then try to mount it again.",
                                "Information",
                                MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                    }

                    // The previous holder is unmounted on the local host, which matches, since
                    // mounting only gets here for local hosts. A VM that no longer exists counts
                    // as already unmounted; any other error stops the mount.
                    if (null != l && !string.IsNullOrEmpty(l.VMId))
                    {
                        try
                        {
                            using (new WaitCursor())
                            {
                                HyperVManager.UnMountVhdFromScsiAsync(Host.LocalHost, Guid.Parse(l.VMId),
                                    transferDiskPath).WaitFinished();
                            }
                        }
                        catch (VmNotFoundException)
                        {
                            // VM does not exist, nothing to do
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message, ProductInfo.GetProductTitle(), MessageBoxButtons.OK,
                                MessageBoxIcon.Stop);
                            return;
                        }
                    }
                    try
                    {
                        // The lock is taken before mounting, and its Who and VMId are what the
                        // unmount handler later checks.
                        FileLocker.Lock(transferDiskPath, new Locker
                        {
                            Who = "HyperVmanager",
                            VMId = vmInfo.VmId.ToString(),
                            VMName = vmInfo.VmName
                        });
                        using (new WaitCursor())
                        {
                            HyperVManager.MountVhdScsiToVmAsync(vmInfo.Host, vmInfo.VmId, transferDiskPath)
                                .WaitFinished();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        FileLocker.UnLock(transferDiskPath);
                        if (ex is NotSupportedException)
                        {
                            ShowMessageBox(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            return;
                        }

                        // Other failures are wrapped and rethrown to the outer catch, which shows
                        // them with the log-details message.
                        throw new Exception(
                            ProductInfo.GetErrorDetailsInLog(
                                string.Format("Transfer disk is fail to mount to {0}.", vmInfo.VmName)), ex);
                    }
                    // Marks UnmountTransferDisk in the command state so the toolbar reflects the
                    // new mount.
                    _vmCommandState.AddVmAction(VmAction.UnmountTransferDisk, true);
                    UpdateToolbar();
                    ShowMessageBox(string.Format("Transfer disk is successfully mounted to {0}.", vmInfo.VmName),
                        "Information", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (NotSupportedException nse)
            {
                Log.Warn(nse.Message);
                ShowMessageBox(nse.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Stop);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog(string.Format("Transfer disk mount failed: {0}", ex.Message));
            }
        }


		/// <summary>
		/// Work action given a host and VM id; ProcessWorkActionAsync pairs each returned task with
		/// its VM.
		/// </summary>
		private delegate Task<bool> WorkActionAsyncDelegate(Host host, Guid vmId);
		/// <summary>
		/// Filter that decides whether a VM receives the work action; false skips it silently.
		/// </summary>
		private delegate bool WorkActionConditionDelegate(VMInfo vmInfo);

        /// <summary>
        /// Takes a checkpoint, then reloads the tree with true; ConfigureAwait(false) means neither
        /// await resumes on the calling context. A HyperVException is logged and shown, others are
        /// only logged, and none is rethrown.
        /// </summary>
        private async Task CreateCheckpoint(VMInfo vmInfo)
        {
            const string methodName = "Create checkpoint";

            try
            {
                var snapshotEx = await HyperVManager.SnapshotVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
                await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
            }
            catch (HyperVException ex)
            {
                Log.Warn(ex.Message);
                ShowMessageBox(ex.Message, methodName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        /// <summary>
        /// Runs on idle, guarded by _onIdleActive so that a new pass doesn't start while one is
        /// still awaiting. Each pass updates the states of all listed VMs. Then, through
        /// _uiFactory, it refreshes the thumbnail of the first selected VM when some selected VM's
        /// host is up. Cancellation ends the pass quietly, other errors are logged, and the flag is
        /// cleared in finally.
        /// </summary>
        public override async void OnIdle()
        {
            if (_onIdleActive) return;
            _onIdleActive = true;

            try
            {
                // Update state of existing machine in the list.
                await UpdateVmListStateAsync(_vmInfoList, true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);

                var ct = _cancellationTokenSourceSelectionChanged.Token;
                // Unwrap turns the Task<Task> from StartNew with an async lambda into one task
                // that ends when the thumbnail update ends, so the guard also covers that update.
                await _uiFactory
                    .StartNew(async () =>
                    {
                        var vmInfos = GetSelectedVmInfos();
                        if (null == vmInfos) return;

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
                _onIdleActive = false;
            }
        }

        /// <summary>
        /// Refreshes the selected hosts, then has the manager reload the VM list of each reported
        /// node; a null node list does nothing.
        /// </summary>
        private async void OnClusterNodeChanged(object sender, ClusterNodesUpdatedEventArgs e)
        {
            if (null == e.Nodes) return;

            // Check if current node is updated.
            View.UpdateSelectedHosts();

            // Check cluster nodes and update VmList for every node.

            await e.Nodes.ForEachAsync(Action).ConfigureAwait(false);
            return;

            // The manager reads each node's VM list again.
            Task Action(Host h)
            {
                return HyperVManager.UpdateHostVmListAsync(h);
            }
        }
    }
}
