using System;
using System.Windows.Forms;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private void TabPluginsDeselecting(object sender, TabControlCancelEventArgs e)
        {
            // Hides the leaving plugin's control so only the selected tab's plugin stays visible.
            if (tabPlugins.SelectedTab != null && tabPlugins.SelectedTab.Controls.Count > 0)
                tabPlugins.SelectedTab.Controls[0].Visible = false;
        }

        private void TabPluginsSelecting(object sender, TabControlCancelEventArgs e)
        {
            // During Selecting SelectedTab is still the old tab; the new one is e.TabPage.
            if (e.TabPage != null && e.TabPage.Controls.Count > 0)
                e.TabPage.Controls[0].Visible = true;
        }
    }
}
