/*
 * Menu handlers on the main form that move the selected host or cluster to another datacenter, and
 * pause, resume or remove a selected cluster node. A move rewrites the stored entry in
 * treeView.Info: it deletes the entry, stops update watchers, re-adds it with the new
 * DatacenterId, saves, then refreshes the view. Node operations go through HvManager and are gated
 * by the ClusterManagement license check. Each handler is async void and catches and logs its
 * exceptions, so a failing await does not escape to the UI message loop.
 */
#region

using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;

#endregion

namespace LorreTro.Manager
{
    using LorreTro.Clustering.Enums;
    using LorreTro.Helpers;
    using LorreTro.Manager.Tools;

    /// <summary>
    ///     The main form.
    /// </summary>
    public sealed partial class MainForm : Form
    {
        #region Update

        /// <summary>
        ///     Stops the update watcher of the host.
        /// </summary>
        /// <param name="host">
        ///     The host.
        /// </param>
        private async Task StopHostWatcher(Host host)
        {
            // Wraps the watcher call in a Task-returning method so it can be passed as a method
            // group to ForEachAsync when a whole cluster is moved.
            await _vmUpdateManager.StopWatcher(host).ConfigureAwait(false);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        ///     Handles the Click event of the assignOrMoveToDatacenterToolStripMenuItem control.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        private async void assignOrMoveToDatacenterToolStripMenuItem_Click(object sender, EventArgs e)
        {
            try
            {
                // Both selections are read, but the host branch is checked first, so a selected
                // host wins when both are non-null.
                var selected = GetSelected<Cluster>();
                var selectedHost = GetSelected<Host>();

                // The license-limited list feeds only the dialog; an exception from the limiting
                // comes back through the out parameter and is stored on the tree view rather than
                // thrown.
                var listDc = DCInfoHelper.LicenseLimiting(treeView.Info.ListDatacenter(), _licenseStatus, out Exception ex);

                treeView.LoadException = ex;

                if (null != selectedHost)
                {
                    var currentDc = selectedHost.Datacenter;
                    // The dialog omits the host's current datacenter, or offers every datacenter
                    // when the host has none; for example, current Id 3 and list 1, 2, 3 offers 1
                    // and 2.
                    using (var dialogSelectDatacenter = new SelectDatacenter(
                        listDc.Where(i => (null != currentDc
                               ? i.Id != currentDc.Id
                               : true)).ToList()))
                    {
                        if (dialogSelectDatacenter.ShowDialog() == DialogResult.OK)
                        {
                            // The full datacenter is looked up again in the unfiltered list by the
                            // chosen Id; if none matches, First throws and the catch below logs
                            // it.
                            Datacenter mdc = treeView.Info.ListDatacenter().First(i => i.Id == dialogSelectDatacenter.Item.Id);
                            // The entry is removed and its watcher stopped before DatacenterId
                            // changes, and it is added back only afterwards.
                            treeView.Info.DeleteHost(selectedHost.Id);
                            await _vmUpdateManager.StopWatcher(selectedHost).ConfigureAwait(false);

                            selectedHost.DatacenterId = mdc.Id;
                            treeView.Info.AddHost(selectedHost);
                            // The host is refreshed before its watcher restarts, so the watcher
                            // starts on the host with its new datacenter.
                            selectedHost.Refresh();
                            await _vmUpdateManager.StartWatcher(selectedHost).ConfigureAwait(false);
                            // The change is saved before the view reloads.
                            treeView.Info.Save();
                            await RefreshObjects(false, true).ConfigureAwait(false);
                        }
                    }
                }
                else if (null != selected)
                {
                    var currentDc = selected.Datacenter;
                    using (var dialogSelectDatacenter = new SelectDatacenter(
                        listDc
                            .Where(i => (null != currentDc
                                ? i.Id != currentDc.Id
                                : true))
                            .ToList()))
                    {
                        if (dialogSelectDatacenter.ShowDialog() == DialogResult.OK)
                        {
                            Datacenter mdc = treeView.Info.ListDatacenter().First(i => i.Id == dialogSelectDatacenter.Item.Id);

                            // Unlike a host move, the member hosts only have their watchers
                            // stopped here; no watcher is restarted.
                            treeView.Info.DeleteCluster(selected.Id);
                            await selected.Hosts.ForEachAsync(StopHostWatcher).ConfigureAwait(false);

                            // The replacement cluster copies only address, id, login and password
                            // and takes the new datacenter; any other property of the old object
                            // is not carried over.
                            treeView.Info.AddCluster(new Cluster
                            {
                                Address = selected.Address,
                                Id = selected.Id,
                                Login = selected.Login,
                                Password = selected.Password,
                                DatacenterId = mdc.Id
                            });
                            treeView.Info.Save();
                            await RefreshObjects(false, true).ConfigureAwait(false);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                // Logging here keeps an exception in this async void handler from reaching the
                // form's message loop.
                Log.Error(exception);
            }
        }

        /// <summary>
        /// Runs on each Paint of the item, but acts only while the item has no drop-down entries;
        /// it then pauses the selected host with the same argument the PauseDoNotDrainRoles case
        /// uses.
        /// </summary>
        private async void pauseToolStripMenuItem_Paint(object sender, EventArgs e)
        {
            try
            {
                if (0 == pauseToolStripMenuItem.DropDownItems.Count)
                {
                    // The license check sits inside the try and returns quietly, so a blocked user
                    // triggers no pause.
                    if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
                    Host selected = GetSelected<Host>();
                    if (null != selected)
                    {
                        await HvManager.PauseAsync(selected, false).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        private async void resumeToolStripMenuItem_Paint(object sender, EventArgs e)
        {
            try
            {
                // Same rule as the pause item: it acts only while there are no drop-down entries,
                // and resumes without failing groups back.
                if (0 == resumeToolStripMenuItem.DropDownItems.Count)
                {
                    if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
                    Host selected = GetSelected<Host>();
                    if (null != selected)
                    {
                        await HvManager.ResumeAsync(selected, ClusterNodeResumeFailbackType.DoNotFailbackGroups).ConfigureAwait(false);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        ///     Handles the Click event of the cluster node operation menu items.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        private async void clusterNodeOperationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The license is checked before any cast or lookup, so a blocked user gets no further.
            if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
            try
            {
                var item = sender as ToolStripMenuItem;
                if (null == item)
                {
                    return;
                }

                Host selected = GetSelected<Host>();
                if (null == selected)
                {
                    return;
                }

                // The menu item's Tag holds the operation; a null Tag or one that is not a boxed
                // ClusterNodeOperation throws, and the catch logs it, while an unlisted value
                // falls through and does nothing.
                switch ((ClusterNodeOperation) item.Tag)
                {
                    case ClusterNodeOperation.PauseDrainRoles:
                        // PauseDrainRoles passes true and PauseDoNotDrainRoles passes false, so
                        // the flag alone chooses between the two pause variants.
                        await HvManager.PauseAsync(selected, true).ConfigureAwait(false);
                        break;
                    case ClusterNodeOperation.PauseDoNotDrainRoles:
                        await HvManager.PauseAsync(selected, false).ConfigureAwait(false);
                        break;
                    case ClusterNodeOperation.ResumeFailbackRoles:
                        // The two resume cases differ only in the failback type handed to
                        // ResumeAsync.
                        await HvManager.ResumeAsync(selected, ClusterNodeResumeFailbackType.FailbackGroupsImmediately).ConfigureAwait(false);
                        break;
                    case ClusterNodeOperation.ResumeDoNotFailbackRoles:
                        await HvManager.ResumeAsync(selected, ClusterNodeResumeFailbackType.DoNotFailbackGroups).ConfigureAwait(false);
                        break;
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        /// <summary>
        ///     Handles the Click event of the removeNodeToolStripMenuItem control.
        /// </summary>
        /// <param name="sender">
        ///     The source of the event.
        /// </param>
        /// <param name="e">
        ///     The <see cref="EventArgs" /> instance containing the event data.
        /// </param>
        private async void removeNodeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.ClusterManagement)) return;
            try
            {
                Host selected = GetSelected<Host>();
                if (null != selected)
                {
                    // The view is refreshed only after removal completes; if RemoveNodeAsync
                    // throws, the refresh is skipped and the error is logged.
                    await HvManager.RemoveNodeAsync(selected).ConfigureAwait(false);
                    await RefreshObjects(false, false);
                }
            }
            catch (Exception exception)
            {
                Log.Error(exception);
            }
        }

        #endregion
    }
}
