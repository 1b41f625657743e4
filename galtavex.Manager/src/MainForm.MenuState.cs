/*
 * Sets the visibility and enabled state of the tree context menu, the main menu and the toolbar
 * for the current selection, and launches the external file manager and encryptor tools.
 * UpdateMenu first restores defaults through UpdateResetMenuItems. It then hides or disables items
 * by selection kind, host state and license limit, and finally applies the host-dependent items
 * and the cluster node pause and resume items. Later steps overwrite earlier ones, so the order of
 * these calls decides the final state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.UI;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Called from the tree context menu's Opening handler, on the UI thread.
        /// </summary>
        private void UpdateMenu()
        {
            // Resets every item to its default, so the steps below only need to hide or disable.
            UpdateResetMenuItems();

            var selectedDc = GetSelected<Datacenter>();
            var selectedCluster = GetSelected<Cluster>();
            var selectedHost = GetSelected<Host>();
            var selectedVm = GetSelected<VMInfo>();

            // True when none of the four selectable kinds is selected; this disables edit and
            // delete below.
            var outOfVmItems = selectedDc == null && selectedCluster == null && selectedHost == null && (null == selectedVm);

            var hostAlive = null != selectedHost;
            var clusterAlive = null != selectedCluster;
            var dcAlive = null != selectedDc;
            // Each host flag is false when no host is selected, so no null tests are needed below.
            // VMMS running also requires the host to be available.
            var isVmcl = hostAlive && selectedHost.IsCluster();
            var isHostAvailable = hostAlive && selectedHost.IsAvailable();
            var isHostVmmsRunning = isHostAvailable && selectedHost.IsVmmsRunning;
            var isHostAtLeastWin2012 = hostAlive && selectedHost.IsAtLeastWin2012;
            var isNanoServer = hostAlive && selectedHost.IsNanoServer;

            // The cluster creation, test and broker items need the local machine to run a server
            // OS, and the broker also needs a cluster at 2012 or later.
            var isLocalhostServer = HvManager.LocalOperatingSystem.IsServer;

            var showCreateClusterButton = dcAlive && isLocalhostServer;
            var showTestClusterButton = clusterAlive && isLocalhostServer;
            var showCreateBrokerButton = clusterAlive && selectedCluster.IsAtLeast2012() && isLocalhostServer;

            // With no datacenter selected, clusters and hosts cannot be added, and the
            // add-datacenter item shows only when no VM is selected either.
            if (selectedDc == null)
            {
                addDataCenterToolStripMenuItem2.Visible = selectedVm == null;
                addClusterToolStripMenuItem.Enabled = false;
                addClusterToolStripMenuItem1.Enabled = false;
                addClusterToolStripMenuItem2.Enabled = false;
                addClusterToolStripMenuItem2.Visible = false;
                addHostToolStripMenuItem.Enabled = false;
                addHostToolStripMenuItem1.Enabled = false;
                addHostToolStripMenuItem2.Visible = false;
            }

            newClusterToolStripMenuItem.Visible = showCreateClusterButton;
            testClusterToolStripMenuItem.Visible = showTestClusterButton;
            addHvrBrokerToolStripMenuItem.Visible = showCreateBrokerButton;

            // VMs and cluster hosts cannot be edited or deleted from these menus.
            if (selectedVm != null || isVmcl)
            {
                editObjectToolStripMenuItem.Enabled = false;
                editToolStripMenuItem1.Visible = false;
                removeObjectToolStripMenuItem.Enabled = false;
                deleteToolStripMenuItem.Visible = false;
                toolStripButtonEdit.Enabled = false;
                editToolStripMenuItem1.Visible = false;
                toolStripButtonDeleteObject.Enabled = false;

                diskToolStripSeparator.Visible = false;
                editToolStripSeparator.Visible = false;
            }
            else
            {
                editObjectToolStripMenuItem.Enabled = true;
                editToolStripMenuItem.Enabled = true;
                // A chained assignment: the remove item is enabled, and the delete item shown and
                // enabled, exactly when something is selected.
                removeObjectToolStripMenuItem.Enabled = deleteToolStripMenuItem.Visible = deleteToolStripMenuItem.Enabled = !outOfVmItems;
                try
                {
                    // Applies the license limit to the datacenter list and stores any listing
                    // error on the tree instead of throwing it. The tree's load already trimmed the
                    // inventory's hosts to the limit, so no error here keeps the load's error for
                    // the licence violation notice.
                    var limitedItems = treeView.Info.ListDatacenter().LicenseLimiting(_licenseStatus, out var listException);
                    if (listException != null)
                        treeView.LoadException = listException;

                    // Move is offered only when the selected host or cluster belongs to a
                    // datacenter left in the license-limited list.
                    moveToolStripMenuItem.Visible =
                        hostAlive && limitedItems.Any(dc => dc.HasHost(selectedHost.Id)) ||
                        clusterAlive && limitedItems.Any(dc => dc.HasCluster(selectedCluster.Id));
                }
                catch (Exception ex)
                {
                    // A communication failure only logs a warning and leaves the move item hidden,
                    // as the reset left it. Other exceptions propagate out of UpdateMenu.
                    if (ex.IsCommunicationProblem())
                        Log.Warn(ex.Message);
                    else
                        throw;
                }

                toolStripButtonEdit.Enabled = editToolStripMenuItem1.Visible = toolStripButtonDeleteObject.Enabled = !outOfVmItems;
                diskToolStripSeparator.Visible = true;
            }

            // This runs after the branches above, so its isHostVmmsRunning value overrides the
            // diskToolStripSeparator visibility set there.
            UpdateMenuItems(dcAlive, isHostAvailable, isHostVmmsRunning, isHostAtLeastWin2012, isNanoServer);

            // Pause and resume apply only to cluster hosts with VMMS running. The node state is
            // read synchronously on the UI thread on every menu update.
            if (isVmcl && isHostVmmsRunning)
            {
                var nodeState = HvManager.GetHostState(selectedHost).GetResult();
                UpdateClusterNodePauseResumeItems(nodeState, isHostAtLeastWin2012);
            }
            else
                pauseToolStripMenuItem.Visible = resumeToolStripMenuItem.Visible = false;

            // The separator shows whenever any cluster-related item can show.
            clusterToolsStripSeparator.Visible = clusterAlive || isVmcl || showCreateClusterButton || showTestClusterButton ? true : false;
            vmServiceToolStripMenuItem.Visible = toolsToolStripSeparator.Visible = isHostAvailable;
        }

        /// <summary>
        /// Shows both items, enabling pause only for an Up node and resume only for a Paused one.
        /// </summary>
        private void UpdateClusterNodePauseResumeItems(NodeState nodeState, bool isAtLeastWin2012)
        {
            pauseToolStripMenuItem.Visible = true;
            resumeToolStripMenuItem.Visible = true;
            pauseToolStripMenuItem.Enabled = nodeState == NodeState.Up;
            resumeToolStripMenuItem.Enabled = nodeState == NodeState.Paused;

            // On 2012 or later both items get submenus, and each submenu item's Tag holds the
            // ClusterNodeOperation it requests.
            if (isAtLeastWin2012)
            {
                var drainRoles = new ToolStripMenuItem("Drain Roles")
                {
                    Tag = ClusterNodeOperation.PauseDrainRoles
                };
                drainRoles.Click += clusterNodeOperationToolStripMenuItem_Click;

                var doNotDrainRoles = new ToolStripMenuItem("Do Not Drain Roles")
                {
                    Tag = ClusterNodeOperation.PauseDoNotDrainRoles
                };
                doNotDrainRoles.Click += clusterNodeOperationToolStripMenuItem_Click;

                // Clearing first stops repeated menu openings from adding duplicate items, because
                // fresh items are built on every call.
                pauseToolStripMenuItem.DropDownItems.Clear();
                pauseToolStripMenuItem.DropDownItems.AddRange(
                    new ToolStripItem[]
                    {
                                   drainRoles,
                                   doNotDrainRoles
                    });

                var failRolesBack = new ToolStripMenuItem("Fail Roles Back")
                {
                    Tag = ClusterNodeOperation.ResumeFailbackRoles
                };
                failRolesBack.Click += clusterNodeOperationToolStripMenuItem_Click;

                var doNotFailRolesBack = new ToolStripMenuItem("Do Not Fail Roles Back")
                {
                    Tag = ClusterNodeOperation.ResumeDoNotFailbackRoles
                };
                doNotFailRolesBack.Click += clusterNodeOperationToolStripMenuItem_Click;

                resumeToolStripMenuItem.DropDownItems.Clear();
                resumeToolStripMenuItem.DropDownItems.AddRange(
                    new ToolStripItem[]
                    {
                                   failRolesBack,
                                   doNotFailRolesBack
                    });
            }
        }

        /// <summary>
        /// Host-dependent items: VM and disk actions need a running VMMS, and SAN also needs 2012
        /// or later. Power commands and the VMMS toggle need an available host, and RDP is hidden
        /// for datacenters and Nano Server.
        /// </summary>
        private void UpdateMenuItems(bool isDc, bool isHostAccessible, bool isHostVmmsRunning, bool isAtLeastWin2012, bool isNanoServer)
        {
            showVirtualDisksToolStripMenuItem.Visible = isHostVmmsRunning;
            importVmToolStripMenuItem.Visible = importToolStripMenuItem.Enabled = toolStripImport.Enabled =
                                                    diskToolStripSeparator.Visible = toolStripEditVhd.Enabled = isHostVmmsRunning;

            editVirtualDiskToolStripMenuItem.Enabled = editVhdToolStripMenuItem.Visible = createVhdToolStripMenuItem.Visible =
                                                           createVirtualDiskToolStripMenuItem.Enabled = toolStripCreateDisk.Enabled =
                                                               createNewVMToolStripMenuItem.Visible = createVMToolStripMenuItem.Enabled =
                                                                   toolStripButtonCreateVM.Enabled =
                                                                       toolStripSeparator5.Visible = isHostVmmsRunning;

            // The VMMS toggle starts the service again once it is stopped, so it needs the host only.
            toolStripVmms.Enabled = vmmsToolStripMenuItem.Enabled =
                enableRemoteManagementToolStripMenuItem.Visible = rebootToolStripMenuItem.Visible = shutdownToolStripMenuItem.Visible = toolStripSeparatorHostCommands.Visible = isHostAccessible;
            connectViaRDPToolStripMenuItem.Visible = (!isDc) && !isNanoServer;

            sanManagerToolStripMenuItem.Visible = sanToolStripMenuItem.Enabled = toolStripFc.Enabled = isHostVmmsRunning && isAtLeastWin2012;
        }

        /// <summary>
        /// Disposing the Process object only releases its handle, so the file manager keeps
        /// running. Launch errors are logged and not shown.
        /// </summary>
        private void ToolStripFileManagerClick(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.FileManager)) return;
            try
            {
                using (Process.Start(ProductInfo.GetFileManagerPath()))
                {
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }

        private void ToolStripEncryptorClick(object sender, EventArgs e)
        {
            try
            {
                var encryptorPath = ProductInfo.GetEncryptorPath();
                // An empty or missing path counts as not installed and shows a dialog with the
                // product name and URL.
                if (!string.IsNullOrEmpty(encryptorPath))
                {
                    // The working directory is the executable's folder. GetDirectoryName yields
                    // null for a root path, which is replaced by an empty string.
                    var startInfo = new ProcessStartInfo(encryptorPath)
                    {
                        WorkingDirectory = System.IO.Path.GetDirectoryName(encryptorPath) ?? string.Empty
                    };
                    using (Process.Start(startInfo))
                    {
                    }
                }
                else
                    new NotInstalledMessage(ProductInfo.GetEncryptorProductName(), ProductInfo.GetEncryptorUrl()).ShowDialog();
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
