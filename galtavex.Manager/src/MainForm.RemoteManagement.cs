/*
 * Opens a modal dialog with the remote management script for the host in the selected tree node,
 * unless the license blocks the feature.
 */
using System;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void EnableRemoteManagementToolStripMenuItemClick(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.EnableRemoteAccessToHyperV))
                return;

            // The selected node's Tag must hold a Host.
            var host = (Host)((TreeView)treeView).SelectedNode.Tag;
            using (var frm = new RemoteManagementScript(host))
            {
                frm.ShowDialog();
            }
        }
    }
}
