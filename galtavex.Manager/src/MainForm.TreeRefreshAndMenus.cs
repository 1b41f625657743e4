/*
 * Keeps the host tree in step with hypervisor events and handles several tree and context menu
 * commands. A host's VM list is fetched on a worker thread, and a continuation on the UI scheduler
 * applies it to the tree. The event handlers locate tree nodes on that same scheduler. Cancelling
 * the shared exit token drops pending refreshes. The datacenter menu handlers take the single
 * other datacenter directly, or let the user pick one in a selection dialog when there are
 * several.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.WMI;
using Itenso.Configuration;
using log4net;
using EventLog = System.Diagnostics.EventLog;
using ThreadState = System.Threading.ThreadState;
using Timer = System.Threading.Timer;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Shared logger for the whole form class; failures in refreshes and event handlers are
        /// logged here, not rethrown.
        /// </summary>
        static readonly ILog Log = LogManager.GetLogger(typeof(MainForm));

        /// <summary>
        /// Loads the VM list of the host behind the node on a worker thread and hands it to the
        /// tree on the UI thread.
        /// </summary>
        async Task RefreshExpandedNode(TreeNode node)
        {
            try
            {
                var host = (Host) node.Tag;
                // A node with a null Tag is skipped, with no fetch.
                if (host != null)
                    await Task.Run(async () => await HvManager.ListAllVmInfoAsync(host).ConfigureAwait(false), _ctsExit.Token)
                        .ContinueWith(task =>
                            {
                                // A cancelled fetch leaves the tree unchanged.
                                if (task.IsCanceled)
                                    return;

                                // A thrown fault and an error reported in the result are treated
                                // alike: on either, ExpandVmNodes gets a null list plus the
                                // exception instead of VMs.
                                var exception = task.IsFaulted ? task.Exception : task.Result.Error;
                                treeView.ExpandVmNodes(node, exception == null ? task.Result.VmInfoList : null, exception);
                            }, _ctsExit.Token, TaskContinuationOptions.None, _uiFactory.Scheduler)
                        .ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (InvalidOperationException exc)
            {
                // InvalidOperationException is logged as a warning with just its message; other
                // failures are logged with full details.
                Log.Warn(exc.Message);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }

        /// <summary>
        /// Can be raised on any thread, so the work is posted to the UI scheduler; Unwrap makes the
        /// await cover the whole inner async lambda, not just its start.
        /// </summary>
        async void HvManager_VmListChanged(object sender, VmListChangedEventArgs e)
        {
            try
            {
                await _uiFactory.StartNew(
                    async () =>
                    {
                        // Nothing is done while the form has no window handle.
                        if (IsHandleCreated)
                        {
                            // Remembered so that a selection change caused by rebuilding the
                            // host's VM nodes can be detected afterwards.
                            var currentObj = treeView.SelectedObject;

                            var node = FindHostNode(e.Host.Id);
                            if (null != node)
                            {
                                await RefreshExpandedNode(node);
                            }
                            // When the refresh changed the selection, for example because the
                            // selected VM vanished, the cached VM list is reset and listeners are
                            // notified.
                            if (treeView.SelectedObject != currentObj)
                            {
                                treeView.ResetSelectedVmInfoList();
                                await NotifyObjectChanged();
                            }
                        }
                    }).Unwrap()
                    .ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }

        async void HvManager_HostStateChanged(object sender, HostStateChangedEventArgs e)
        {
            TreeNode node = null;
            try
            {
                // Found on the UI thread without waiting for it: a watcher raises this, and the UI
                // thread waits for the watchers at exit.
                node = await _uiFactory.StartNew(() => FindHostNode(e.Host.Id), _ctsExit.Token).ConfigureAwait(false);
                // Events for hosts without a node in the tree are ignored.
                if (null == node)
                    return;

                treeView.SetHostImage(node, e.Host.State);

                await _uiFactory.StartNew(() =>
                {
                    // Menu state is recomputed on the UI thread after every host state change.
                    UpdateMenu();
                    // The disk space check of the start waits for the first host that is up.
                    if (_diskSpaceCheckPending && e.Host.IsUp())
                    {
                        // Cleared before the tick so the pending check runs once, even when more
                        // hosts come up later.
                        _diskSpaceCheckPending = false;
                        DiskSpaceCheckerTimerTick(this, null);
                    }
                }, _ctsExit.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exc)
            {
                Log.Error(exc);
            }
        }

        /// <summary>
        /// Opens the VM settings alignment dialog for the selected host, offering every other
        /// error-free host in the tree as a peer, and refreshes objects if changes were applied.
        /// </summary>
        async void AlignVmSettingsMenuItem_Click(object sender, EventArgs e)
        {
            var host = (Host) treeView.SelectedNode.Tag;

            // Second tree level: the children of each datacenter node, which are clusters or
            // hosts.
            var connectedHosts = treeView.Nodes.Cast<TreeNode>().SelectMany(p => p.Nodes.Cast<TreeNode>()).Select(p => p.Tag).ToArray();
            var connectedClusterHosts = connectedHosts.OfType<Cluster>().SelectMany(p => p.Hosts);
            // Cluster members and standalone hosts are merged; hosts with a connection error and
            // the selected host are dropped, and FQDN duplicates keep the first, so a host listed
            // twice appears once.
            var hosts = connectedClusterHosts.Concat(connectedHosts.OfType<Host>()).Where(p => p.LastConnectionError == null && p.FqdnName != host.FqdnName).GroupBy(p => p.FqdnName).Select(p => p.First()).ToArray();

            var vmService = new VmService(HvManager, host, hosts);
            using (vmService)
            {
                vmService.ShowDialog();
                if (vmService.ChangesApplied)
                    await RefreshObjects(false, false);
            }
        }

        /// <summary>
        /// VM nodes get their menu from the action handler at the cursor position, so the default
        /// context menu is cancelled; other nodes keep the default menu.
        /// </summary>
        async void treeView_BeforeShowContextMenu(object sender, System.ComponentModel.CancelEventArgs e)
        {
            var node = treeView.SelectedNode;
            if (null == node)
                return;

            if (node.Tag is VMInfo)
            {
                // Set before the await, because the caller reads the flag as soon as the handler
                // yields.
                e.Cancel = true;

                var vm = (VMInfo) node.Tag;
                await ProcessActionAsync("Hyper-V Manager", "VmContextMenu", Tuple.Create(vm, Cursor.Position));
            }
        }

        /// <summary>
        /// Excludes the selected datacenter; a single remaining one is switched to without asking,
        /// several open the selection dialog.
        /// </summary>
        void SwitchDatacenterMenuItem_Click(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (null == node)
                return;

            var currentDc = (Datacenter) node.Tag;
            var datacenters = treeView.Nodes.Cast<TreeNode>().Select(p => (Datacenter) p.Tag).Where(dc => dc.Id != currentDc.Id).ToArray();
            // With no other datacenter, release builds fall through to an empty dialog.
            System.Diagnostics.Debug.Assert(datacenters.Length >= 1);
            if (datacenters.Length == 1)
            {
                SwitchDatacenterWithInstance(datacenters[0]);
                return;
            }

            var dialogSelectDatacenter = new SelectDatacenter(treeView.Nodes.OfType<TreeNode>().Select(p => (Datacenter) p.Tag).Where(dc => dc.Id != currentDc.Id))
            {
                Owner = this,
                StartPosition = FormStartPosition.CenterParent
            };
            // The choice is matched by Id against the tree's datacenters, so the tree's own
            // instance is used; Single throws unless exactly one matches.
            if (DialogResult.OK == dialogSelectDatacenter.ShowDialog())
                SwitchDatacenterWithInstance((Datacenter) treeView.Nodes.OfType<TreeNode>().Select(p => (Datacenter) p.Tag).Single(dc => dc.Id == dialogSelectDatacenter.SelectedDatacenter.Id));
        }

        /// <summary>
        /// Same selection flow as switching datacenters, but sets credentials for the chosen
        /// datacenter.
        /// </summary>
        void SetCredentialMenuItem_Click(object sender, EventArgs e)
        {
            var node = treeView.SelectedNode;
            if (null == node)
                return;

            var currentDc = (Datacenter) node.Tag;
            var datacenters = treeView.Nodes.Cast<TreeNode>().Select(p => (Datacenter) p.Tag).Where(dc => dc.Id != currentDc.Id).ToArray();
            System.Diagnostics.Debug.Assert(datacenters.Length >= 1);
            if (datacenters.Length == 1)
            {
                SetCredentialForDatacenter(datacenters[0]);
                return;
            }

            var dialogSelectDatacenter = new SelectDatacenter(treeView.Nodes.OfType<TreeNode>().Select(p => (Datacenter) p.Tag).Where(dc => dc.Id != currentDc.Id))
                {
                    Owner = this,
                    StartPosition = FormStartPosition.CenterParent
                };
            if (DialogResult.OK == dialogSelectDatacenter.ShowDialog())
                SetCredentialForDatacenter((Datacenter) treeView.Nodes.OfType<TreeNode>().Select(p => (Datacenter) p.Tag).Single(dc => dc.Id == dialogSelectDatacenter.SelectedDatacenter.Id));
        }

    }
}
