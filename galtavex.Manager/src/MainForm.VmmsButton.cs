using System;
using System.Management;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Properties;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Stops the selected host's Virtual Machine Management service when it runs, else starts
        /// it; the host's state change then updates the tree and the menus.
        /// </summary>
        private async void ToolStripVmmsClick(object sender, EventArgs e)
        {
            if (!(GetSelected<Host>() is { } host)) return;

            try
            {
                await HvManager.ToggleVmms(host, !host.IsVmmsRunning);
            }
            catch (ManagementException mex)
            {
                // A service already shutting down, or access denied, is only reported to the user.
                // Other WMI errors are logged.
                if (mex.ErrorCode == ManagementStatus.ShuttingDown)
                    MessageBox.Show(Resources.VMServiceAlreadyStopped, Resources.Informations, MessageBoxButtons.OK, MessageBoxIcon.Information);
                else if (mex.ErrorCode == ManagementStatus.AccessDenied)
                    MessageBox.Show(mex.Message, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                    Log.Error(mex);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
