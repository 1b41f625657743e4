using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using var options = new OptionsDialog(_licenseStatus.IsFreeVersion, HvManager);
            if (options.ShowDialog(this) == DialogResult.OK)
            {
                HvManager.SignalSettingsChanged();
                // Plugins take the new options off the UI thread and stop on the exit token; the
                // result is not awaited.
                ExecuteAllPluginsActionAsync(plugin => Task.Run(() => plugin.OnOptionsChanged(), _ctsExit.Token));
            }
        }
    }
}
