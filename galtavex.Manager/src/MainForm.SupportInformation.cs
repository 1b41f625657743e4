/*
 * Opens the support information progress dialog modally, for the VM update manager's inventory and
 * HvManager.
 */
using System;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void SupportInformationToolStripMenuItemClick(object sender, EventArgs e)
        {
            var supportInformation = new SupportInformationProgressDialog(_vmUpdateManager.Info, HvManager);
            supportInformation.ShowDialog();
        }
    }
}
