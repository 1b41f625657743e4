/*
 * Restores the menus and toolbar to a default state before UpdateMenu applies the current
 * selection.
 */
namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Add, edit and delete items become visible and enabled, so UpdateMenu only needs to
        /// switch off what does not apply.
        /// </summary>
        private void UpdateResetMenuItems()
        {
            addClusterToolStripMenuItem2.Visible =
                addClusterToolStripMenuItem1.Enabled = addClusterToolStripMenuItem2.Enabled = addClusterToolStripMenuItem.Enabled = true;
            addHostToolStripMenuItem2.Visible = addHostToolStripMenuItem1.Enabled = addHostToolStripMenuItem.Enabled = true;

            toolStripButtonEdit.Enabled = editToolStripMenuItem1.Visible = editToolStripMenuItem.Enabled = true;
            toolStripButtonDeleteObject.Enabled = deleteToolStripMenuItem.Visible = true;

            editToolStripSeparator.Visible = true;

            // Cluster and move items start hidden and are shown only when UpdateMenu finds a
            // matching selection.
            addNodeToolStripMenuItem.Visible =
                removeNodeToolStripMenuItem.Visible =
                    pauseToolStripMenuItem.Visible =
                        resumeToolStripMenuItem.Visible =
                            newClusterToolStripMenuItem.Visible =
                                testClusterToolStripMenuItem.Visible =
                                    addHvrBrokerToolStripMenuItem.Visible =
                                        clusterToolsStripSeparator.Visible = moveToolStripMenuItem.Visible = false;
        }
    }
}
