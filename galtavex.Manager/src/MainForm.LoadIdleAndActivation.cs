/*
 * Handles tree mouse and key input, license activation from the Help menu, the form's first load
 * and periodic idle work. On load, a pool thread checks for updates once a day until _stopEvent is
 * set, and hands any new-version notice to the UI thread. OnIdle is throttled by _idleTimeout and
 * runs the selected plugin tab's idle work on a thread of its own.
 */
using System;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using LorreTro.Helpers;
using LorreTro.License.Tools;
using LorreTro.Manager.CheckUpdateService;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using VersionServiceClient = LorreTro.Manager.CheckUpdateService.VersionServiceClient;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// Right-clicking also selects the node, so the context menu acts on the node under the
        /// pointer.
        /// </summary>
        private void TreeViewNodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
                ((TreeView)treeView).SelectedNode = e.Node;
        }

        private void HelpToolStripMenuItemDropDownOpening(object sender, EventArgs e)
        {
            // && binds tighter than ||, so the item shows for an existing but unactivated license,
            // or whenever the status text equals "Need to activate", even without a license.
            activateLicenseToolStripMenuItem.Visible =
                null != _licenseStatus.License &&
                _licenseStatus.License.IsActivated() == LorreTro.License.Tools.License.ActivationStatus.NotActivated ||
                _licenseStatus.Status == "Need to activate";
        }

        private void ActivateLicenseToolStripMenuItemClick(object sender, EventArgs e)
        {
            try
            {
                var question = string.Format(
                    "To activate license make sure you have an internet access, otherwise you can send activation.dat file from the program directory to support E-mail.{0}{0}Do you want to activate license now?",
                    Environment.NewLine);
                if (MessageBox.Show(question, "License Activation", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                    return;

                // Activation runs on the UI thread under a wait cursor, and its exceptions go to
                // the catch below.
                using (new WaitCursor((Cursor)null))
                {
                    _licenseStatus.License.Activate();
                }

                // Runs only after Activate returns without throwing.
                ProductInfo.UpdateLicenseHelpers();
                ToggleBanner();
                MessageBox.Show("License was successfully activated", "License Activation", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception ex)
            {
                // For an endpoint-not-found error only the detailed message is logged; other
                // errors log the whole exception. The user sees the details only when the
                // exception message starts with Resources.Error, compared case-insensitively.
                var details = ErrorHelper.GetDetailedErrorMessage(ex, null);
                if (ex is EndpointNotFoundException)
                    Log.Error(details);
                else
                    Log.Error(ex);

                MessageBox.Show(
                    ex.Message.StartsWith(Resources.Error, StringComparison.OrdinalIgnoreCase)
                        ? details
                        : "Error occured during activation process. Check your internet connectivity. See exceptions log for details.",
                    "License Activation", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void MainFormLoad(object sender, EventArgs e)
        {
            // Once, as on Windows: Mono raises Load again when the first reload's ShowInTaskbar
            // makes the window anew.
            Load -= MainFormLoad;
            ToggleBanner();
            ThreadPool.QueueUserWorkItem(state =>
            {
                // The loop repeats until _stopEvent is signalled. WaitOne returns false after each
                // 24-hour timeout, which repeats the check, and returns true on signal, which ends
                // the work item.
                do
                {
                    try
                    {
                        using (var client = new VersionServiceClient())
                        {
                            XmlElement response = null;
                            try
                            {
                                // Any failure of the service call leaves response null, and the
                                // null-conditional below then skips the whole check.
                                response = client.UpdateCheck(ProductInfo.GetUpdateProductId(),
                                    Assembly.GetExecutingAssembly().GetName().Version.ToString());
                            }
                            catch
                            {
                            }

                            var node = response?.SelectSingleNode("status");
                            // A notice needs status 1, an isNewVersion element that parses to 1
                            // and an updateUrl element. A non-numeric isNewVersion throws in
                            // int.Parse and is logged at debug level.
                            if (node != null && node.InnerText == "1")
                            {
                                node = response.SelectSingleNode("isNewVersion");
                                if (null != node)
                                {
                                    var isNewVersion = int.Parse(node.InnerText) == 1;
                                    node = response.SelectSingleNode("updateUrl");
                                    if (node != null && isNewVersion)
                                    {
                                        var updateUrl = node.InnerText;
                                        // Invoke runs NotifyNewVersion on the UI thread and blocks
                                        // this worker until it returns.
                                        Invoke((Action)(() => NotifyNewVersion(updateUrl)));
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Debug("CheckUpdateService failed", ex);
                    }
                } while (!_stopEvent.WaitOne(new TimeSpan(24, 0, 0)));
            });
        }

        private void TreeViewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Delete)
                return;

            var vm = treeView.SelectedObject as VMInfo;
            if (null == vm)
                return;

            // Delete acts only on a VM that has no host or whose host has no cluster.
            var host = vm.Host;
            if (host != null && host.ClusterId.HasValue)
                return;

            ToolStripButtonDeleteObjectClick(sender, e);
        }

        /// <summary>
        /// True while a window handle exists and the form is not disposed, which is the condition
        /// Invoke needs.
        /// </summary>
        public bool InvokePossible => IsHandleCreated && !IsDisposed;

        public void OnIdle()
        {
            try
            {
                var now = DateTime.Now;
                // The time stamp is updated before the tab check, so a call with no selected tab
                // still restarts the interval.
                if (now - _lastIdleTime > _idleTimeout)
                {
                    _lastIdleTime = now;
                    if (null == tabPlugins.SelectedTab)
                        return;

                    // Treats the tab's first control as the plugin. A failed cast or an empty tab
                    // throws and is logged.
                    var plugin = (IPlugin)tabPlugins.SelectedTab.Controls[0];
                    if (null == plugin) return;
                    // A new background STA thread for each interval keeps plugin idle work off the
                    // UI thread and does not keep the process running at exit.
                    var th = new Thread(() => plugin.OnIdle()) { Name = "PluginOnIdle", IsBackground = true };
                    th.SetApartmentState(ApartmentState.STA);
                    th.Start();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }
        }
    }
}
