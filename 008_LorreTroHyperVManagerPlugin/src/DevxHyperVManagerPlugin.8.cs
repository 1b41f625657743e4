using System;
using System.Collections.Generic;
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
    public partial class DevxHyperVManagerPlugin : EmptyPlugin
    {
        #region Private Methods (Hyper-V Methods)

        /// <summary>
        /// Fills the single-VM info panel. A null list clears every field, a list of more than one
        /// switches to the multiple-selection panel, and exactly one VM loads its details. An empty
        /// list reaches vmInfos[0], which throws an out-of-range exception that is not caught here.
        /// </summary>
        private async Task UpdateInfoPanelAsync(IReadOnlyList<VMInfo> vmInfos, CancellationToken ct)
        {
            if (InvokeRequired)
            {
                // Off the UI thread, the whole call is re-run through the UI task factory and this
                // call returns at once, so the caller's await completes before the panel is
                // filled.
                _uiFactory.StartNew(() => UpdateInfoPanelAsync(vmInfos, ct), ct);
                return;
            }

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
                SetVhdPathLabel(new List<string>().AsReadOnly());
                panelVmInfo.Visible = true;
                multipleSelectPanelInfo.Visible = false;
                UpdateVmImage(null);
                return;
            }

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

                    try
                    {
                        // Reading the settings object runs on a worker so the UI thread is not
                        // blocked. The label writes are posted back through _uiFactory because the
                        // controls may only be touched on the UI thread.
                        await Task.Run(async () =>
                        {
                            // The settings object is disposed only after the UI update has been
                            // awaited, so generation and version are read while it is still open.
                            using (var settings = vmInfo.GetSettings())
                            {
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

                // Memory and heartbeat are only shown for a running VM. Otherwise the labels keep
                // whatever visibility they already had, because nothing here hides them again.
                if (state.IsRunning() && null != vmSummary)
                {
                    labelMem.Text = string.Concat(vmSummary.MemoryUsage.ToString(CultureInfo.InvariantCulture), " Mb");
                    labelMem.Visible = labelMemR.Visible = true;
                    labelHeartbeat.Text = vmSummary.HeartbeatStatus.AsString();
                    labelHeartBeatR.Visible = labelHeartbeat.Visible = true;
                }
                // Cancellation is checked before each slow fetch, so a newer selection can abandon
                // this one before the labels are overwritten with stale data.
                ct.ThrowIfCancellationRequested();
                SetVhdPathLabel(await vmInfo.GetVhdPathAsync(ct));
                const string integrationServicesVersion = "IntegrationServicesVersion";
                const string osName = "OSName";
                const string osVersion = "OSVersion";
                var items = await vmInfo.GetGuestIntrinsicExchangeItemsAsync(ct);

                if (items.ContainsKey(integrationServicesVersion))
                {
                    // With no summary, the default IntegrationServicesState is passed in place of
                    // the summary's state.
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
                    // If either part is empty, only the other is shown. For example, name
                    // "Windows" and version "10.0" give "Windows (10.0)", while an empty name
                    // gives just "10.0".
                    labelOSVersion.Text = string.IsNullOrEmpty(name) ? version :
                        string.IsNullOrEmpty(version) ? name : $"{name} ({version})";
                    labelOSVersionR.Visible = labelOSVersion.Visible = true;
                }
                else
                    labelOSVersionR.Visible = labelOSVersion.Visible = false;
                ct.ThrowIfCancellationRequested();
                // A thumbnail is requested only for a running or saved VM. In any other state,
                // null is passed so the image is cleared.
                await UpdateThumbnailAsync(state.IsRunning() || state.IsSaved() ? vmInfo : null, ct);
            }
            catch (OperationCanceledException)
            {
            }
            catch (VmNotFoundException e)
            {
                Log.WarnFormat("UpdateInfoPanelAsync error: {0}", e.Message);
            }
        }

        /// <summary>
        /// Shows the loading panel while replication data is fetched. The finally block always
        /// switches back to the info panel, even after an error or cancellation.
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
                replicationInfo = await VmReplicationInfo.GetVmReplicationDataAsync(scope, vmInfo.VmId, vmInfo.Host.GetHostObjectPath(scope), vmInfo.Host.FqdnName);
                if (null != replicationInfo)
                {
                    labelReplicationMode.Text = replicationInfo.Mode.ToString();
                    labelReplicationState.Text = replicationInfo.ReplicationState.AsString();
                    labelReplicationHealth.Text = replicationInfo.ReplicationHealth.AsString();
                    labelPrimaryServer.Text = replicationInfo.Settings.PrimaryHostSystem;
                    labelReplicaServer.Text = string.IsNullOrEmpty(replicationInfo.Settings.RecoveryHostSystem)
                        ? //possible that rep. data was not found (VM was just created?)
                        replicationInfo.Settings.RecoveryConnectionPoint
                        : replicationInfo.Settings.RecoveryHostSystem;
                    // A file time of 0 means the last replication time is the start of the
                    // file-time epoch, which is treated as "never synchronized".
                    labelLastSynchronized.Text = replicationInfo.LastReplicationTime.ToFileTime() == 0
                        ? //possible that rep. data was not found (VM was just created?)
                        Resources.NotApplicable
                        : replicationInfo.LastReplicationTime.ToString(CultureInfo.CurrentUICulture);
                    //If extended replica
                    if (null != replicationInfo.ExtendedReplica)
                    {
                        // The extended-replica labels are only made visible here.
                        // ClearReplicationInfoPanel is expected to hide them again for the next
                        // VM.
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
                panelReplicationInfo.Visible = true;
                panelReplicationLoading.Visible = false;
            }
        }

        #endregion Private Methods (Hyper-V Methods)

        #region Private Methods (Snapshots)

        /// <summary>
        /// Rebuilds the snapshot tree. The nodes are only filled in when the one selected VM still
        /// matches vmId, so results that arrive late for an earlier selection leave the tree empty.
        /// </summary>
        private void UpdateSnapTreeView(Guid vmId, IEnumerable<SnapshotNode> rootSnapshotNodes)
        {
            // Without a window handle the TreeView cannot be updated, so the call is skipped.
            if (!IsHandleCreated)
                return;
            // BeginUpdate/EndUpdate suppress repainting while nodes are replaced. The finally
            // block makes sure EndUpdate also runs after the early return on a null list.
            treeSnapshots.BeginUpdate();
            try
            {
                treeSnapshots.Nodes.Clear();
                if (null == rootSnapshotNodes)
                    return;
                var vmInfos = GetSelectedVmInfos();
                if (null != vmInfos && vmInfos.Count == 1 && vmInfos.Single().VmId == vmId)
                    foreach (var snapshotNode in rootSnapshotNodes.Where(s => s.IsSnapshot))
                    {
                        // Only root entries flagged IsSnapshot become nodes. The ternary below is
                        // therefore always true, and the tooltip is the snapshot's notes.
                        var treeNode = new TreeNode(snapshotNode.GetName(), 0, 0)
                        {
                            Tag = snapshotNode,
                            ToolTipText = (snapshotNode.IsSnapshot ? snapshotNode.Notes : null),
                        };
                        treeSnapshots.Nodes.Add(treeNode);
                        // The node is added to the tree first, then UpdateSnapshotTreeNode is
                        // called on it.
                        UpdateSnapshotTreeNode(treeNode);
                    }
                treeSnapshots.ExpandAll();
                // The toolbar and menu are refreshed after the tree changes, so their state
                // matches the new nodes.
                UpdateToolbarAndMenuSnap();
            }
            finally
            {
                treeSnapshots.EndUpdate();
            }
        }

        #endregion Private Methods (Snapshots)
    }
}
