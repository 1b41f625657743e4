/*
 * Handles pausing and resuming a cluster host node from the tree's context menu. Each handler
 * checks the license, asks the user to confirm and reports Started, Completed or Failed phases of
 * a ClusterNodeStateChanged task to all plugins through ExecuteAllPluginsActionAsync. Pausing
 * reads the node state, picks a target from ClusterNodeBehavior.GetPossibleTarget and registers a
 * long task in TaskPool for the host's VMs. It then runs the planned pause off the UI thread and
 * reads the state again, marking success only when the node reports Paused. Any exception is
 * reported to plugins as Failed and then passed to HandleException.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering.Enums;
using LorreTro.Clustering.Utils;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.Manager.VM;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Drains the selected node with ClusterNodeOperation.Drain. The handler is async void, so
        /// every exception must be handled here.
        /// </summary>
        private async void pauseToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // If either check fails, the handler returns before any plugin notification is sent.
            if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
            if (!this.GoodUserToBeAdmin()) return;

            var selectedHost = GetSelected<Host>();
            Host targetNode = null;
            try
            {
                if (MessageBox.Show($"Move {selectedHost.HostNameOrAddress} out of clustered service?",
                        Resources.MainFormCaption, MessageBoxButtons.OKCancel) != DialogResult.OK)
                    return;

                ContextMenuStripTree.Cursor = Cursors.WaitCursor;
                // Started is sent only after the user confirms, which differs from the resume
                // handler.
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Started, selectedHost);
                // This waits on the UI thread for the host state. Only a node that is Up can be
                // paused; any other state ends as Failed.
                var nodes = HvManager.GetHostState(selectedHost).GetResult();

                if (nodes == NodeState.Up)
                {
                    // Each true entry overwrites targetNode, so the last true key in enumeration
                    // order becomes the target.
                    foreach (var kvp in ClusterNodeBehavior.GetPossibleTarget(selectedHost))
                    {
                        if (kvp.Value)
                            targetNode = selectedHost.Info.GetHost(kvp.Key);
                    }

                    // The target is labelled with rbIpLan's text when it is the local host, and
                    // with rbCluster's text otherwise.
                    var target = $"Target: {targetNode.HostNameOrAddress} ({(targetNode.IsLocalHost ? rbIpLan.Text : rbCluster.Text)})";
                    var updateId = 0;
                    // Declining the target ends the task as Failed without touching the node or
                    // TaskPool.
                    if (MessageBox.Show(target, Resources.WarningCaption, MessageBoxButtons.OKCancel) != DialogResult.OK)
                    {
                        await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                            TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                    }
                    else
                    {
                        var vms = selectedHost.Info.Children<VM.VM>(selectedHost);
                        // The long task lists the host's VMs, and updateId ties the later
                        // UpdateTask call to it.
                        updateId = TaskPool.CreateLongTask(selectedHost, Resources.LongTaskPending, vms.Await().ToList());
                        // The pause runs on a pool thread so the UI stays responsive. The state is
                        // read again afterwards to judge the outcome.
                        await Task.Factory.StartNew(() =>
                        {
                            ClusterNodeBehavior.PlannedPausingNode(selectedHost, targetNode, ClusterNodeOperation.Drain);
                        });
                        await Task.Factory.StartNew(() =>
                        {
                            nodes = HvManager.GetHostState(selectedHost).GetResult();
                        });
                        // Success is judged by the node's state, not by the pause call: any state
                        // other than Paused records the long task with an error text.
                        if (nodes == NodeState.Paused)
                        {
                            TaskPool.UpdateTask(updateId, new LorreTro.Clustering.ItenProcessResult(false));
                            await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Completed, selectedHost);
                        }
                        else
                        {
                            TaskPool.UpdateTask(updateId, new LorreTro.Clustering.ItenProcessResult(true, "Unknow error"));
                            await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                        }
                    }
                }
                else
                {
                    await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                        TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                }
            }
            catch (Exception ex)
            {
                // Plugins receive Failed for every exception, whichever step threw it.
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    TaskPluginKind.ClusterNodeStateChanged,
                    (uint)TaskExecutionPhase.Failed, selectedHost);
                HandleException(ex);
            }
        }

        /// <summary>
        /// Resumes a paused node. Started is sent before the confirmation, so cancelling produces a
        /// Started phase followed by Failed. A user who fails the admin check gets no notification
        /// at all.
        /// </summary>
        private async void resumeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
            var selectedHost = GetSelected<Host>();

            try
            {
                if (this.GoodUserToBeAdmin())
                {
                    ContextMenuStripTree.Cursor = Cursors.WaitCursor;
                    await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                        TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Started, selectedHost);
                    if (MessageBox.Show($"Enable {selectedHost.HostNameOrAddress} for clustered service?",
                            Resources.MainFormCaption, MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        // ResumeHost is called on the UI thread and its result is not checked.
                        // Completed follows whenever it does not throw.
                        HvManager.ResumeHost(selectedHost);
                        await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                            TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Completed, selectedHost);
                    }
                    else
                    {
                        await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                            TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                    }
                }
            }
            catch (Exception ex)
            {
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                HandleException(ex);
            }
        }

        /// <summary>
        /// Pauses the node with the operation stored in the clicked menu item's Tag. Otherwise it
        /// follows the pause handler's steps, except that no Started phase is sent.
        /// </summary>
        private async void ClusterNodeOperation_Click(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;

            var selectedHost = GetSelected<Host>();
            Host targetNode = null;
            try
            {
                if (this.GoodUserToBeAdmin())
                {
                    // myMenu.Tag is unboxed to ClusterNodeOperation inside the pause task. A
                    // missing or mistyped Tag therefore throws there, surfaces at the await and
                    // ends in the catch block.
                    var myMenu = sender as ToolStripMenuItem;
                    ContextMenuStripTree.Cursor = Cursors.WaitCursor;

                    if (MessageBox.Show($"Move {selectedHost.HostNameOrAddress} out of clustered service?",
                            Resources.MainFormCaption, MessageBoxButtons.OKCancel) != DialogResult.OK)
                        return;

                    var nodes = HvManager.GetHostState(selectedHost).GetResult();

                    if (nodes == NodeState.Up)
                    {
                        foreach (var kvp in ClusterNodeBehavior.GetPossibleTarget(selectedHost))
                        {
                            if (kvp.Value)
                                targetNode = selectedHost.Info.GetHost(kvp.Key);
                        }

                        // Unlike the pause handler, the target is shown without the local or
                        // cluster label.
                        var target = $"Target: {targetNode.HostNameOrAddress}";
                        int updateId;
                        if (MessageBox.Show(target, Resources.WarningCaption, MessageBoxButtons.OKCancel) != DialogResult.OK)
                        {
                            await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                                TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                        }
                        else
                        {
                            var vms = selectedHost.Info.Children<LorreTro.Manager.VM.VM>(selectedHost);
                            // Uses a literal label where the pause handler uses
                            // Resources.LongTaskPending.
                            updateId = TaskPool.CreateLongTask(selectedHost, "Pending node pausing", vms.Await().ToList());
                            await Task.Factory.StartNew(
                                () => ClusterNodeBehavior.PlannedPausingNode(selectedHost, targetNode, (ClusterNodeOperation)myMenu.Tag));

                            // The lambda assigns the captured nodes variable, so the check below
                            // sees the state that was read on the pool thread.
                            await Task.Factory.StartNew(
                                () => nodes = HvManager.GetHostState(selectedHost).GetResult());

                            if (nodes == NodeState.Paused)
                            {
                                TaskPool.UpdateTask(updateId, new LorreTro.Clustering.ItenProcessResult(false));
                                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Completed, selectedHost);
                            }
                            else
                            {
                                TaskPool.UpdateTask(updateId, new LorreTro.Clustering.ItenProcessResult(true, "Unknow error"));
                                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                            }
                        }
                    }
                    else
                    {
                        await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                            TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                    }
                }
            }
            catch (Exception ex)
            {
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, selectedHost);
                HandleException(ex);
            }
        }
    }
}
