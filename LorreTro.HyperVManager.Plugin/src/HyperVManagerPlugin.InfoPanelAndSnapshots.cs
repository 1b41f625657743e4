/*
 * Fills the plugin's detail panel, replication panel and snapshot tree from VMInfo data, and
 * collapses or expands the snapshot pane. UpdateInfoPanelAsync re-queues itself through _uiFactory
 * when called off the UI thread, does the slow settings read on the thread pool and posts the
 * label writes back through _uiFactory. Snapshot trees are built recursively, and each TreeNode's
 * Tag holds its SnapshotNode, which UpdateToolbarAndMenuSnap reads to choose which snapshot
 * actions to show. The collapse state lives in _snapshotsCollapsed and the user's splitter
 * position in _splitterDistance, both shared by the splitter and resize handlers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        #region Private Methods (Hyper-V Methods)

        private async Task UpdateInfoPanelAsync(IReadOnlyList<VMInfo> vmInfos, CancellationToken ct)
        {
            // Off the UI thread the update is queued through _uiFactory and this call returns at
            // once, so the task a caller awaits completes before the queued update has filled the
            // panel.
            if (InvokeRequired)
            {
                _uiFactory.StartNew(() => UpdateInfoPanelAsync(vmInfos, ct), ct);
                return;
            }

            // A null list means nothing is selected: every label is cleared, the optional rows are
            // hidden and the current thumbnail is disposed and removed.
            if (null == vmInfos)
            {
                labelVmId.Text = string.Empty;
                labelClustered.Text = string.Empty;
                labelCreated.Text = string.Empty;
                labelNotes.Text = string.Empty;
                SetTooltip(toolTipNotes, labelNotes, null);
                labelGeneration.Text = string.Empty;
                labelMem.Text = string.Empty;
                labelHeartbeat.Text = string.Empty;
                labelVersionR.Visible = labelVersion.Visible = false;
                labelVersion.Text = string.Empty;
                labelMem.Visible = labelMemR.Visible = false;
                labelHeartBeatR.Visible = labelHeartbeat.Visible = false;
                labelIntregrationServicesVersionR.Visible = labelIntregrationServicesVersion.Visible = false;
                labelOSVersionR.Visible = labelOSVersion.Visible = false;
                // An empty list gives an empty label; passing null would show "Loading ..."
                // instead.
                SetVhdPathLabel(new List<string>().AsReadOnly());
                panelVmInfo.Visible = true;
                multipleSelectPanelInfo.Visible = false;
                UpdateVmImage(null);
                return;
            }

            // With several VMs selected, only the multi-select panel is shown and the detail
            // labels keep their previous text.
            if (vmInfos.Count > 1)
            {
                panelVmInfo.Visible = false;
                multipleSelectPanelInfo.Visible = true;
                return;
            }

            panelVmInfo.Visible = true;
            multipleSelectPanelInfo.Visible = false;

            try
            {
                // The list is expected to hold exactly one VM here; an empty list makes this index
                // throw ArgumentOutOfRangeException, which neither catch below handles.
                var vmInfo = vmInfos[0];
                labelVmId.Text = vmInfo.VmId.ToString();
                labelClustered.Text = vmInfo.IsClustered ? "Yes" : "No";
                var state = vmInfo.State;
                var vmSummary = vmInfo.Summary;
                if (null != vmSummary)
                {
                    labelCreated.Text = vmSummary.GetCreationTime();
                    labelNotes.Text = string.IsNullOrEmpty(vmSummary.Notes) ? "None" : vmSummary.Notes;
                    SetTooltip(toolTipNotes, labelNotes, labelNotes.Text);

                    // Any exception from the settings read, cancellation included, is swallowed.
                    // The generation and version labels then keep their previous values and
                    // visibility, and the rest of the panel is still filled.
                    try
                    {
                        await Task.Run(async () =>
                        {
                            // Because the UI post is awaited inside the using block, the settings
                            // object is disposed only after the labels have been written.
                            using (var settings = vmInfo.GetSettings())
                            {
                                // The generation enum is cast to int and formatted invariantly, so
                                // generation 2 shows as "2".
                                var generation = ((int)vmInfo.GetGeneration(settings)).ToString(CultureInfo.InvariantCulture);
                                var version = vmInfo.GetVersion(settings).ToString();
                                await _uiFactory.StartNew(() =>
                                {
                                    labelGeneration.Text = generation;
                                    labelVersion.Text = version;
                                    labelVersionR.Visible = labelVersion.Visible = true;
                                }, ct);
                            }
                        }, ct);
                    }
                    catch
                    {
                    }
                }

                // Memory and heartbeat are only shown for a running VM. Otherwise the labels are
                // cleared and hidden.
                if (state.IsRunning() && null != vmSummary)
                {
                    // A MemoryUsage of 2048 shows as "2048 Mb".
                    labelMem.Text = string.Concat(vmSummary.MemoryUsage.ToString(CultureInfo.InvariantCulture), " Mb");
                    labelMem.Visible = labelMemR.Visible = true;
                    labelHeartbeat.Text = vmSummary.HeartbeatStatus.AsString();
                    labelHeartBeatR.Visible = labelHeartbeat.Visible = true;
                }
                else
                {
                    labelMem.Text = string.Empty;
                    labelMem.Visible = labelMemR.Visible = false;
                    labelHeartbeat.Text = string.Empty;
                    labelHeartBeatR.Visible = labelHeartbeat.Visible = false;
                }
                // Cancellation is checked between the slow stages. The resulting
                // OperationCanceledException is caught below and ignored, which leaves the panel
                // partly filled.
                ct.ThrowIfCancellationRequested();
                // Paths come back as one string split on "; " with empty entries dropped, so
                // "C:\a.vhdx; D:\b.vhdx" becomes two entries and the label shows "C:\a.vhdx (+ 1
                // more ...)".
                SetVhdPathLabel((await vmInfo.GetVhdPathAsync(ct)).Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries));
                const string integrationServicesVersion = "IntegrationServicesVersion";
                const string osName = "OSName";
                const string osVersion = "OSVersion";
                // Each optional row below is shown only when its key exists in the guest exchange
                // items and is hidden otherwise.
                var items = await vmInfo.GetGuestIntrinsicExchangeItemsAsync(ct);

                if (items.ContainsKey(integrationServicesVersion))
                {
                    // Without a summary, the default IntegrationServicesState is passed along with
                    // the guest's reported version.
                    var version = VMInfo.GetIntegrationServicesInfo(items[integrationServicesVersion],
                        null == vmSummary ? default(IntegrationServicesState) : vmSummary.IntegrationServicesVersionState);
                    labelIntregrationServicesVersion.Text = version ?? string.Empty;
                    labelIntregrationServicesVersionR.Visible = labelIntregrationServicesVersion.Visible = true;
                }
                else
                    labelIntregrationServicesVersionR.Visible = labelIntregrationServicesVersion.Visible = false;

                if (items.ContainsKey(osName) && items.ContainsKey(osVersion))
                {
                    var name = items[osName];
                    var version = items[osVersion];
                    // With name "Windows Server" and version "10.0" the label reads "Windows
                    // Server (10.0)". An empty name shows only the version, an empty version only
                    // the name, and both empty give an empty label.
                    labelOSVersion.Text = string.IsNullOrEmpty(name) ? version :
                        string.IsNullOrEmpty(version) ? name : $"{name} ({version})";
                    labelOSVersionR.Visible = labelOSVersion.Visible = true;
                }
                else
                    labelOSVersionR.Visible = labelOSVersion.Visible = false;
                ct.ThrowIfCancellationRequested();
                // A thumbnail is requested only for running or saved VMs; any other state passes
                // null.
                await UpdateThumbnailAsync(state.IsRunning() || state.IsSaved() ? vmInfo : null, ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (VmNotFoundException e)
            {
                // A VM that disappeared mid-update is only logged. Any other exception propagates
                // to the caller.
                Log.WarnFormat("UpdateInfoPanelAsync error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Touches controls directly with no InvokeRequired check, so it must run on the UI thread.
        /// The loading panel is shown and every label is reset to its default before the fetch, so
        /// a failed or empty fetch leaves those defaults visible.
        /// </summary>
        private async Task UpdateReplicationInfoPanelAsync(VMInfo vmInfo, CancellationToken ct)
        {
            panelReplicationInfo.Visible = false;
            panelReplicationLoading.Visible = true;
            ClearReplicationInfoPanel();
            try
            {
                ManagementScope scope;
                VmReplicationInfo replicationInfo;
                scope = vmInfo.Scope;
                // The host object path is resolved against the VM's own management scope, which is
                // also used for the query.
                replicationInfo = await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope), vmInfo.Host.FqdnName);
                // A null result means no replication data, and the defaults set by
                // ClearReplicationInfoPanel stay on screen.
                if (null != replicationInfo)
                {
                    labelReplicationMode.Text = replicationInfo.Mode.ToString();
                    labelReplicationState.Text = replicationInfo.ReplicationState.AsString();
                    labelReplicationHealth.Text = replicationInfo.ReplicationHealth.AsString();
                    labelPrimaryServer.Text = replicationInfo.Settings.PrimaryHostSystem;
                    // When no recovery host is recorded, the recovery connection point is shown in
                    // its place.
                    labelReplicaServer.Text = string.IsNullOrEmpty(replicationInfo.Settings.RecoveryHostSystem)
                        ? //possible that rep. data was not found (VM was just created?)
                        replicationInfo.Settings.RecoveryConnectionPoint
                        : replicationInfo.Settings.RecoveryHostSystem;
                    // A last replication time whose file time is 0 is treated as never
                    // synchronized and shows NotApplicable instead of a timestamp.
                    labelLastSynchronized.Text = replicationInfo.LastReplicationTime.ToFileTime() == 0
                        ? //possible that rep. data was not found (VM was just created?)
                        Resources.NotApplicable
                        : replicationInfo.LastReplicationTime.ToString(CultureInfo.CurrentUICulture);
                    //If extended replica
                    if (null != replicationInfo.ExtendedReplica)
                    {
                        // The extended-replica rows are hidden by ClearReplicationInfoPanel and
                        // become visible only when an extended replica exists.
                        labelExtendedReplicationStateR.Visible = true;
                        labelExtendedReplicationState.Visible = true;
                        labelExtendedReplicationHealthR.Visible = true;
                        labelExtendedReplicationHealth.Visible = true;
                        labelExtendedReplicaServerR.Visible = true;
                        labelExtendedReplicaServer.Visible = true;
                        labelExtendedLastSynchronizedR.Visible = true;
                        labelExtendedLastSynchronized.Visible = true;
                        labelExtendedReplicationState.Text = replicationInfo.ExtendedReplica.ReplicationState.AsString();
                        labelExtendedReplicationHealth.Text = replicationInfo.ExtendedReplica.ReplicationHealth.AsString();
                        labelExtendedReplicaServer.Text = replicationInfo.ExtendedReplica.Settings.RecoveryHostSystem ?? string.Empty;
                        labelExtendedLastSynchronized.Text = (replicationInfo.ExtendedReplica.LastReplicationTime.ToFileTime() == 0)
                            ? Resources.NotApplicable
                            //possible that rep. data was not found (VM was just created?)
                            : replicationInfo.ExtendedReplica.LastReplicationTime.ToString(CultureInfo.CurrentUICulture);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception e)
            {
                //*** This is not an error, it just means no data for the VM
                Log.WarnFormat("Get replication summary failed for: {0}. Error: '{1}'", vmInfo.GetVmInformation(), e.Message);
            }
            finally
            {
                // The panels are swapped back on every outcome, including cancellation and logged
                // failures.
                panelReplicationInfo.Visible = true;
                panelReplicationLoading.Visible = false;
            }
        }

        #endregion Private Methods (Hyper-V Methods)

        #region Private Methods (Snapshots)

        /// <summary>
        /// Rebuilds the tree only while exactly one VM is selected and its id matches vmId. Results
        /// arriving for a VM that is no longer selected leave the tree cleared. Only root nodes
        /// that are snapshots are added, each with its full subtree.
        /// </summary>
        private void UpdateSnapTreeView(Guid vmId, IEnumerable<SnapshotNode> rootSnapshotNodes)
        {
            // Without a window handle the tree is left untouched.
            if (!IsHandleCreated)
                return;
            treeSnapshots.BeginUpdate();
            try
            {
                treeSnapshots.Nodes.Clear();
                // This early return still runs EndUpdate in the finally block, but it skips
                // ExpandAll and the toolbar refresh.
                if (null == rootSnapshotNodes)
                    return;
                var vmInfos = GetSelectedVmInfos();
                if (null != vmInfos && vmInfos.Count == 1 && vmInfos.Single().VmId == vmId)
                    foreach (var snapshotNode in rootSnapshotNodes.Where(s => s.IsSnapshot))
                    {
                        var treeNode = new TreeNode(snapshotNode.Name, 0, 0)
                        {
                            Tag = snapshotNode,
                            ToolTipText = (snapshotNode.IsSnapshot ? snapshotNode.Notes : null),
                        };
                        treeSnapshots.Nodes.Add(treeNode);
                        UpdateSnapshotTreeNode(treeNode);
                    }
                treeSnapshots.ExpandAll();
                UpdateToolbarAndMenuSnap();
            }
            finally
            {
                treeSnapshots.EndUpdate();
            }
        }

        #endregion Private Methods (Snapshots)

      /// <summary>
      /// InvalidOperationException from SetToolTip is ignored so that a tooltip failure never
      /// interrupts a panel update. Callers pass null to clear the text.
      /// </summary>
      private static void SetTooltip(ToolTip tooltip, Control control, string tooltipText = null)
      {
         try
         {
            tooltip.SetToolTip(control, tooltipText);
         }
         catch (InvalidOperationException)
         { }
      }

      /// <summary>
      /// Null shows "Loading ...", an empty collection shows an empty label, and otherwise the
      /// first path is shown with a count of the rest, so three paths read "first (+ 2 more ...)".
      /// The tooltip lists every path, one per line. Off the UI thread the call is posted with
      /// BeginInvoke and not waited for.
      /// </summary>
      private void SetVhdPathLabel(IReadOnlyCollection<string> paths = null)
      {
         if (InvokeRequired)
         {
            BeginInvoke(new Action<IReadOnlyCollection<string>>(SetVhdPathLabel), paths);
         }
         else
         {
            if (!IsHandleCreated)
               return;

            labelVhdPath.Text = (paths == null) ? "Loading ..." : String.Empty;
            SetTooltip(toolTipVhdPath, labelVhdPath, null);
            if (paths != null && paths.Count > 0)
            {
               string shortPath = paths.First();
               if (paths.Count > 1) shortPath += string.Format(" (+ {0} more ...)", paths.Count - 1);
               labelVhdPath.Text = shortPath;
               SetTooltip(toolTipVhdPath, labelVhdPath, String.Join(Environment.NewLine, paths));
            }
         }
      }

      /// <summary>
      /// Resets the replication panel to its "not enabled" defaults and hides every
      /// extended-replica row until replication data supplies values.
      /// </summary>
      private void ClearReplicationInfoPanel()
      {
         labelReplicationMode.Text = Resources.NotEnabled;
         labelReplicationState.Text = Resources.NotEnabled;
         labelReplicationHealth.Text = Resources.NotApplicable;
         labelPrimaryServer.Text = String.Empty;
         labelReplicaServer.Text = String.Empty;
         labelLastSynchronized.Text = Resources.NotApplicable;

         labelExtendedReplicationStateR.Visible = false;
         labelExtendedReplicationState.Visible = false;
         labelExtendedReplicationHealthR.Visible = false;
         labelExtendedReplicationHealth.Visible = false;
         labelExtendedReplicaServerR.Visible = false;
         labelExtendedReplicaServer.Visible = false;
         labelExtendedLastSynchronizedR.Visible = false;
         labelExtendedLastSynchronized.Visible = false;

         labelExtendedReplicationState.Text = Resources.NotEnabled;
         labelExtendedReplicationHealth.Text = Resources.NotApplicable;
         labelExtendedReplicaServer.Text = String.Empty;
         labelExtendedLastSynchronized.Text = Resources.NotApplicable;
      }

      /// <summary>
      /// The picture box owns its image: the previous one is disposed before it is replaced, so a
      /// caller must not use b again after the next call. Passing null just clears the box.
      /// </summary>
      private void UpdateVmImage(Image b)
      {
         if (null != vmImage.Image)
            vmImage.Image.Dispose();

         vmImage.Image = b;
      }

      /// <summary>
      /// Posted through _uiFactory. Unlike UpdateSnapTreeView it adds every root node, snapshot or
      /// not, does not check the current selection, disables drag-and-drop, and neither expands the
      /// tree nor refreshes the toolbar.
      /// </summary>
      private Task UpdateSnapshotTreeUiAsync(IEnumerable<SnapshotNode> rootSnapshotNodes, Guid vmId)
      {
         return _uiFactory.StartNew(() =>
         {
            // The form or tree may already be disposed by the time the queued work runs, so the
            // update is skipped in that case.
            if (Disposing || IsDisposed || treeSnapshots.IsDisposed)
            {
               return;
            }

            treeSnapshots.BeginUpdate();

            try
            {
               treeSnapshots.AllowDrop = false;
               treeSnapshots.Nodes.Clear();

               if (null == rootSnapshotNodes || !rootSnapshotNodes.Any())
               {
                  return;
               }

               foreach (SnapshotNode snapshot in rootSnapshotNodes)
               {
                  // Image 0 marks a snapshot and image 1 any other node; only snapshots carry
                  // their notes as a tooltip.
                  int imageIndex = snapshot.IsSnapshot ? 0 : 1;
                  var node = new TreeNode(snapshot.Name, imageIndex, imageIndex)
                  {
                     Tag = snapshot,
                     ToolTipText = snapshot.IsSnapshot ? snapshot.Notes : null
                  };

                  treeSnapshots.Nodes.Add(node);

                  UpdateSnapshotTreeNode(node);
               }
            }
            finally
            {
               treeSnapshots.EndUpdate();
            }
         });
      }

      /// <summary>
      /// Copies the SnapshotNode children depth-first into TreeNodes, tagging each with its source
      /// node, so recursion depth equals the depth of the snapshot chain.
      /// </summary>
      private static void UpdateSnapshotTreeNode(TreeNode node)
      {
         var snapshot = (SnapshotNode)node.Tag;
         if (null != snapshot && null != snapshot.Nodes)
         {
            foreach (SnapshotNode child in snapshot.Nodes)
            {
               int imageIndex = child.IsSnapshot ? 0 : 1;
               var childNode = new TreeNode(child.Name, imageIndex, imageIndex)
               {
                  Tag = child,
                  ToolTipText = child.IsSnapshot ? child.Notes : null
               };

               node.Nodes.Add(childNode);
               UpdateSnapshotTreeNode(childNode);
            }
         }
      }
      /// <summary>
      /// The first toolbar item is skipped and stays visible, and only ToolStripButton items are
      /// hidden. The foreach cast requires every context menu item to be a ToolStripMenuItem.
      /// </summary>
      private void HideToolbarAndMenuSnap()
      {
         foreach (var buttonSnap in toolStripSnap.Items.OfType<ToolStripItem>().Skip(1))
         {
            var button = buttonSnap as ToolStripButton;
            if (null != button)
               button.Visible = false;
         }

         foreach (ToolStripMenuItem menuItemSnap in contextMenuStripSnapshot.Items)
         {
            menuItemSnap.Visible = false;
         }
      }
      /// <summary>
      /// Hides every snapshot action and then shows the four actions again only when the selected
      /// node is a snapshot. With several VMs selected, the tree is swapped for the multi-select
      /// panel and nothing is shown.
      /// </summary>
      private void UpdateToolbarAndMenuSnap()
      {
         HideToolbarAndMenuSnap();

         IReadOnlyList<VMInfo> selectedVMs = GetSelectedVmInfos();
         if (null != selectedVMs)
         {
            if (selectedVMs.Count > 1)
            {
               treeSnapshots.Visible = false;
               multipleSelectPanelSnapshot.Visible = true;
               return;
            }
            treeSnapshots.Visible = true;
            multipleSelectPanelSnapshot.Visible = false;
         }

         if (null != treeSnapshots.SelectedNode)
         {
            // The Tag cast relies on every node having been built by the methods above with a
            // SnapshotNode in its Tag.
            var currentNode = (SnapshotNode)treeSnapshots.SelectedNode.Tag;
            // Snapshot Node
            if (currentNode.IsSnapshot)
            {
               toolStripButtonApply.Visible = applyToolStripMenuItem.Visible = true;
               toolStripButtonRenameSnap.Visible = renameSnapToolStripMenuItem.Visible = true;
               toolStripButtonDeleteSnap.Visible = deleteSnapToolStripMenuItem.Visible = true;
               toolStripButtonDeleteSnapTree.Visible = deleteWithSubreeToolStripMenuItem.Visible = true;
            }
         }
      }

    /// <summary>
    /// SetPanelMinSize runs first so the minimum sizes match the target state before the splitter
    /// moves. When collapsed, the splitter is placed so the lower panel holds only the info panel
    /// and snapshot toolbar, and it stays fixed until the pane is expanded again.
    /// </summary>
    private void ExpandCollapseSnapshots()
    {
      SetPanelMinSize();
      if (_snapshotsCollapsed)
      {
        HideToolbarAndMenuSnap();
        // With Panel1 300, Panel2 200, info 150 and toolbar 25 high, the distance becomes 325,
        // leaving 175 below for the info panel and toolbar.
        splitContainer1.SplitterDistance = splitContainer1.Panel1.Size.Height + splitContainer1.Panel2.Size.Height - panelInfo.Size.Height - toolStripSnap.Height;
        panelSnapshot.Height = toolStripSnap.Height;
      }
      else
      {
        // Expanding restores the last position the user chose, which is kept in _splitterDistance.
        splitContainer1.SplitterDistance = _splitterDistance;
        UpdateToolbarAndMenuSnap();
      }

      sliderSnapshotsToolStripButton.Image = _snapshotsCollapsed ? Resources.arrow_down : Resources.arrow_up;
      splitContainer1.IsSplitterFixed = _snapshotsCollapsed;
    }

    private void sliderSnapshotsToolStripButton_Click(object sender, EventArgs e)
    {
      _snapshotsCollapsed = !_snapshotsCollapsed;
      ExpandCollapseSnapshots();
    }

    /// <summary>
    /// On resize the layout is reapplied so that the collapsed splitter position is recomputed from
    /// the new panel sizes.
    /// </summary>
    private void HyperVManagerPlugin_Resize(object sender, EventArgs e)
    {
      ExpandCollapseSnapshots();
    }

    private void splitContainer1_SplitterMoved(object sender, SplitterEventArgs e)
    {
      // Only positions set while expanded are remembered, so the computed collapsed position never
      // overwrites the user's chosen position.
      if (!_snapshotsCollapsed)
        _splitterDistance = splitContainer1.SplitterDistance;
    }

    private void splitContainer1_SplitterMoving(object sender, SplitterCancelEventArgs e)
    {
      SetPanelMinSize();
    }

    private void SetPanelMinSize()
    {
      // When collapsed, the snapshot panel may shrink to the toolbar height; when expanded it
      // keeps at least 80 pixels. Panel2's minimum adds the info panel's minimum height, so an
      // info minimum of 120 gives 200 when expanded.
      panelSnapshot.MinimumSize = _snapshotsCollapsed ? new Size(0, toolStripSnap.MinimumSize.Height) : new Size(0, 80);
      splitContainer1.Panel2MinSize = _snapshotsCollapsed ? panelInfo.MinimumSize.Height + toolStripSnap.MinimumSize.Height : panelSnapshot.MinimumSize.Height + panelInfo.MinimumSize.Height;
    }
    }
}
