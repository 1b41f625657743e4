/*
 * Shows a modal dialog that lists the virtual disks on the selected host, built from the host,
 * HvManager and the plugin named "Hyper-V Manager".
 */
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
        private void showVirtualDisksToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (_licenseStatus.BlockInFreeVersion(Feature.ShowVirtualDisksOnHost)) return;
            var host = GetSelected<Host>();
            // Without a selected host, the click does nothing.
            if (host != null)
            {
                // Requires a plugin named "Hyper-V Manager"; nothing is shown if none exists.
                var hypervmanager = _plugins.FirstOrDefault(p => p.GetName() == "Hyper-V Manager");
                if (hypervmanager == null) return;

                // The using block disposes the form after the modal dialog closes.
                using (var frm = new ShowVirtualDisksForm(host, HvManager, hypervmanager))
                {
                    frm.ShowDialog(this);
                }
            }
        }
    }
}
