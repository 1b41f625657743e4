/*
 * Event handlers for VM actions: moving storage, adding a VM to or removing it from a cluster, and
 * enabling or removing replication. The storage and cluster handlers only forward the sender to
 * their async overloads. The replication handlers stop at the free-version license check, take the
 * VMs selected in the sender, and ask for choices in modal dialogs. They then refresh the
 * replication info panel with the object-changed cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using System.Net;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin
    {
        #region Private Methods

        private async void MoveStorage(object sender)
        {
            // After ConfigureAwait(false) nothing else runs, so continuing off the UI thread
            // changes nothing.
            await MoveStorageAsync(sender).ConfigureAwait(false);
        }

        /// <summary>
        /// This handler-shaped signature forwards to the one-argument overload of the same name.
        /// </summary>
        private async void AddVmToClusterAsync(object sender, EventArgs e)
        {
            await AddVmToClusterAsync(sender);
        }

        private async void RemoveVmFromClusterAsync(object sender, EventArgs e)
        {
            await RemoveVmFromClusterAsync(sender);
        }


        private async void EnableReplication(object sender, EventArgs e)
        {
            // The license gate runs before any selection is read or any dialog is shown.
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.UnlimitedReplication)) return;

            IReadOnlyList<VMInfo> infos = GetVmInfosFromSender(sender);
            // Replication is enabled for exactly one VM; with no selection or several selected VMs
            // the command does nothing.
            if (infos == null || infos.Count != 1) return;
            VMInfo info = infos.Single();

            string customHost = null;
            Host destination;
            using (var form = new SelectHost(Info, info))
            {
                if (form.ShowDialog() != DialogResult.OK) return;

                destination = form.SelectedHost;
                // A null SelectedHost means no listed host was picked, so the custom host name is
                // passed on; otherwise customHost stays null.
                if (destination == null) customHost = form.CustomHost;
            }

            using (var dialog = new EnableReplication(info, destination, customHost, HyperVManager, global::LorreTro.HyperVManager.Plugin.EnableReplication.EnableReplicationMode.Initial, null))
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;

                // The panel is refreshed only when the replication dialog ends with OK.
                await UpdateReplicationInfoPanelAsync(info, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
            }
        }

        private async void RemoveReplication(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.UnlimitedReplication)) return;

            IReadOnlyList<VMInfo> infos = GetVmInfosFromSender(sender);
            // Single() needs exactly one selected VM and throws for none or several.
            VMInfo info = infos.Single();

            VmReplicationInfo replication = await HyperVManager.GetVmReplicationInfoAsync(info);
            // With no replication info there is nothing to remove.
            if (null == replication) return;

            // Main is used unless an extended replica exists, in which case the dialog decides.
            SelectedExtendedReplicaType type = SelectedExtendedReplicaType.Main;
            if (replication.ExtendedReplica != null)
            {
                using (var dialog = new RemoveReplicationDialog(replication))
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;

                    type = dialog.SelectedType;
                }
            }

            if (type == SelectedExtendedReplicaType.All)
            {
                // For All, the call with true (extended) runs before the one with false (main).
                await HyperVManager.RemoveReplicationAsync(info, replication, true);
                await HyperVManager.RemoveReplicationAsync(info, replication, false);
            }
            else
            {
                await HyperVManager.RemoveReplicationAsync(info, replication, type == SelectedExtendedReplicaType.Extended);
            }

            await UpdateReplicationInfoPanelAsync(info, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
        }

        #endregion
    }
}
