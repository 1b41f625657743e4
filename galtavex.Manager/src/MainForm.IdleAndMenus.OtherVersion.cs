using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management.Automation;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Licensing;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.WMI;
using Itenso.Configuration;
using log4net;
using EventLog = System.Diagnostics.EventLog;
using StartupInfo = LorreTro.Manager.Tools.StartupInfo;
using ThreadState = System.Threading.ThreadState;
using Timer = System.Threading.Timer;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        void NewerVersionAvailable_Detected(object sender, EventArgs e)
        {
            Action<string> showNewerVersionAvailableBubble = updateUrl =>
            {
                var dialog = new NewerVersionAvailable(updateUrl) {Owner = this};
                dialog.ShowDialog();
            };

            // The detection event can arrive on a worker thread, and the dialog needs its owner's
            // thread.
            if (InvokeRequired)
                BeginInvoke((Action) (() => showNewerVersionAvailableBubble(_onlineUpdater.UpdateUrl)));
            else
                showNewerVersionAvailableBubble(_onlineUpdater.UpdateUrl);
        }

        void OnIdle()
        {
            foreach (var plugin in _plugins.Values)
            {
                // Each plugin's idle work is marshaled to the UI thread. On that path, exceptions
                // are logged so they do not escape the posted delegate.
                if (InvokeRequired)
                    BeginInvoke((Action) (() =>
                        {
                            try
                            {
                                plugin.OnIdle();
                            }
                            catch (Exception exc)
                            {
                                Log.Error(exc);
                            }
                        }));
                else
                    plugin.OnIdle();
            }
        }

        void StartPowerShellMenuItem_Click(object sender, EventArgs e)
        {
            // Plugins are asked in order, and the first one that reports it handled the action
            // stops the search.
            foreach (var plugin in _plugins.Values)
                if (plugin.ProcessAction("Hyper-V Manager", Actions.MenuDescription[(int) Actions.StartPowerShell]))
                    break;
        }

        async void ReplicationDatacenterMenuItem_Click(object sender, DatacenterReplicationEventArgs e)
        {
            await ProcessActionAsync("Hyper-V Manager", "DatacenterContextMenu", e.ManualSync).ConfigureAwait(false);
        }
    }
}
