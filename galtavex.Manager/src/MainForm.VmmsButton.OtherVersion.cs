/*
 * Starts or stops VMMS, or takes a cluster node offline or online, from the VMMS toolbar button,
 * and reports the result to all plugins. The action is chosen by the button's current tooltip
 * text. Standalone hosts report VmmsChangeState and clustered hosts report
 * ClusterNodeStateChanged.
 */
using System;
using System.Management;
using System.Windows.Forms;
using LorreTro.Clustering.Enums;
using LorreTro.Clustering.Utils;
using LorreTro.Helpers;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.PSAdapter.Utils;
using LorreTro.UI;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private async void ToolStripVmmsClick(object sender, EventArgs e)
        {
            // Does nothing when no host is selected.
            if (!(GetSelected<Host>() is { } host)) return;

            try
            {
                var toolTip = toolStripVmms.ToolTipText;
                // The tooltip must equal one of four resource strings exactly. Any other text runs
                // no action, but Completed is still reported.
                if (toolTip == Resources.ServiceStop)
                {
                    // The license rule is checked only for non-free licenses on single-node hosts.
                    // A refusal shows its message and stops before any plugin notification.
                    if (!_licenseStatus.IsFreeVersion && !host.IsMultipleNode())
                    {
                        var validatorMessage = string.Empty;
                        if (!Validator.Helper.VMServiceIsVMMSPauseAllowedByLicenseRule(_licenseStatus, true, ref validatorMessage))
                        {
                            MessageBox.Show(validatorMessage, Resources.WarningRuleTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                    }

                    await HvManager.StopVmms(host);
                }
                else if (toolTip == Resources.ServiceStart)
                    await HvManager.StartVmms(host);
                else if (toolTip == Resources.ClusterOffline)
                    await ManageVmmsClusterNode(ClusterNodeOperation.Offline);
                else if (toolTip == Resources.ClusterOnline)
                    await ManageVmmsClusterNode(ClusterNodeOperation.Online);

                // Completed is sent only when no exception occurred, and the host's ClusterId
                // picks the task kind.
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    host.ClusterId == null
                        ? TaskPluginKind.VmmsChangeState
                        : TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Completed, host);
            }
            catch (ManagementException mex)
            {
                // A service already shutting down, or access denied, is only reported to the user.
                // Other WMI errors are logged and reported to plugins as Failed.
                if (mex.ErrorCode == ManagementStatus.ShuttingDown)
                    MessageBox.Show(Resources.VMServiceAlreadyStopped, Resources.Informations, MessageBoxButtons.OK, MessageBoxIcon.Information);
                else if (mex.ErrorCode == ManagementStatus.AccessDenied)
                    MessageBox.Show(mex.Message, Resources.Warning, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                else
                {
                    // Only unexpected WMI errors reach plugins as Failed; the two codes above end
                    // without any notification.
                    Log.Error(mex);
                    await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                        host.ClusterId == null
                            ? TaskPluginKind.VmmsChangeState
                            : TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, host);
                }
            }
            catch (Exception ex)
            {
                // Any non-WMI exception is logged and reported as Failed, with the same rule for
                // the task kind.
                Log.Error(ex);
                await ExecuteAllPluginsActionAsync(plugin => plugin.VmmsServiceNotify, true,
                    host.ClusterId == null
                        ? TaskPluginKind.VmmsChangeState
                        : TaskPluginKind.ClusterNodeStateChanged, (uint)TaskExecutionPhase.Failed, host);
            }
        }
    }
}
