using System;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Clustering.Enums;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Removes the selected node from the cluster after confirmation and reports Started, then
        /// Completed or Failed, to the plugins. Errors also report Failed before HandleException.
        /// </summary>
        private async void removeNodeToolStripMenuItem_Click(object sender, EventArgs e)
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

                    if (MessageBox.Show((string)String.Format(Resources.RemoveNodeFromClusterQuestion, selectedHost.HostNameOrAddress),
                            Resources.MainFormCaption, MessageBoxButtons.OKCancel) == DialogResult.OK)
                    {
                        HvManager.LeavePause(selectedHost);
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
    }
};
