/*
 * Shows the current _status text in a warning box when the status link is clicked. An empty or
 * whitespace status shows nothing and is checked before the license gate.
 */
using System;
using System.Windows.Forms;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void LinkLabelStatusLinkClicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(_status)) return;
            if (_licenseStatus.BlockInFreeVersion(Tools.Feature.StatusInformation)) return;

            MessageBox.Show(_status, Properties.Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }
    }
}
