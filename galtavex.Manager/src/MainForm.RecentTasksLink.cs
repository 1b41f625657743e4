/*
 * Toggles the recent tasks panel from the status bar label: each click collapses or expands
 * Panel2, unless the free version blocks the feature.
 */
using System;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void toolStripStatusLabelTasks_Click(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.RecentTasks))
                return;
            splitContainerTaskList.Panel2Collapsed = !splitContainerTaskList.Panel2Collapsed;
        }
    }
}
