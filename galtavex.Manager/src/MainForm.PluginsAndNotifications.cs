/*
 * Sets up the main window's plugins and runs its background notification and license-expiry
 * checks. Plugin setup unloads and clears the current plugins under _syncAllPages, builds a new
 * list that depends on the license and edition, and prepares the monitor database. It then
 * initializes each plugin and gives each successfully initialized one a tab page recorded in
 * _allPages. Host join and removal events are passed to the plugins on pool threads. Form closing
 * is held back until shutdown work has finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using LorreTro.HyperVManager;

using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Helpers.Notifications;

using LorreTro.Manager.Plugins;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Helpers;
using LorreTro.Manager.Tools;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        private async Task InitializePluginsAsync()
        {
            // Previously loaded plugins are unloaded before the collections are cleared, so a
            // second call starts from an empty set rather than stacking duplicates.
            await _plugins.ForEachAsync(PluginUnloadAction);
            // The lock is shared with the later _allPages.Add, so no other user of _syncAllPages
            // sees the page list half cleared.
            lock (_syncAllPages)
            {
                tabPlugins.TabPages.Clear();
                _allPages.Clear();
                _plugins.Clear();
            }

            //Load and add core monitor and optimizer
            foreach (var plugTypeName in ProductInfo.GetPluginsInfo())
                AddPlugin(_plugins, plugTypeName.Item1, plugTypeName.Item2);
            //Load and add optimizer, monitor from plus and normal for Manager.
            if (!_licenseStatus.IsFreeVersion)
            {
                // Paid licenses load the real optional plugins; the free branch below adds named
                // placeholders instead, so the same entries still appear.
                foreach (var plugTypeName in ProductInfo.GetAdditionalNonFreePluginsInfo())
                    AddPlugin(_plugins, plugTypeName.Item1, plugTypeName.Item2);
            }
            else
            {
                // Five placeholders stand in for the non-free plugins in the free version; they go
                // through the same initialization and tab creation as real plugins.
                _plugins.Add(new HostDummyPlugin("Optimizer"));
                _plugins.Add(new HostDummyPlugin("Monitor"));
                //for Fast SCR
                _plugins.Add(new HostDummyPlugin("System Status Report"));
                _plugins.Add(new HostDummyPlugin("Best Practices Analyzer"));
                _plugins.Add(new HostDummyPlugin("Hyper-V Logs"));
            }

            //Load and add security manager module
            if (!ProductInfo.IsManagerPlus())
            {
                // Outside the Plus edition, a placeholder takes the security manager's place, and
                // the variant depends on whether the local OS has the full GUI. The casts to
                // IPlugin give both branches of the conditional a common type.
                _plugins.Add(HvManager.LocalOperatingSystem.IsFullGui
                    ? new AvDummyPlugin() as IPlugin
                    : new AvDummyPluginCore() as IPlugin);
            }
            else
            {
                foreach (var plugTypeName in ProductInfo.GetAdditionalSecurityManagerPluginsInfo())
                    AddPlugin(_plugins, plugTypeName.Item1, plugTypeName.Item2);
            }

            try
            {
                // Tables are created only when the connection check returns true. Any failure here
                // is logged and swallowed, so plugin initialization below still runs without a
                // monitor database.
                if (await HvManager.CheckMonitorDatabaseConnectionAsync("MainForm"))
                    DatabaseOperator.CreateDatabaseTables(HyperVManager.HyperVManager.MonitorDatabase, false);
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Check or create monitor database tables failed. Error: {0}.", ex.Message);
                Log.Debug(ex);
            }

            // InitializePlugin catches its own errors, so one failing plugin does not stop the
            // others. Success is recorded only in _pluginsInitialized.
            await _plugins.ForEachAsync(InitializePlugin);

            foreach (var plugin in _plugins)
            {
                // Plugins whose Init threw are never marked in _pluginsInitialized, so they get no
                // tab page and no toolbar buttons.
                if (!_pluginsInitialized.ContainsKey(plugin)) continue;

                try
                {
                    var page = new TabPage(plugin.GetName());
                    // Every plugin must also be a Control. Otherwise this cast throws, and the
                    // catch below rethrows it with the plugin name, ending the whole setup.
                    var userControl = (Control)plugin;
                    userControl.Dock = DockStyle.Fill;
                    page.Controls.Add(userControl);
                    lock (_syncAllPages)
                    {
                        _allPages.Add(new Tuple<IPlugin, TabPage>(plugin, page));
                    }

                    plugin.AddTreeToolStripButtons(treeToolStrip);
                }
                catch (Exception ex)
                {
                    // Unlike initialization errors, a failure while attaching a plugin to the UI
                    // is not swallowed; it propagates to the caller of InitializePluginsAsync.
                    throw new InvalidOperationException(string.Format("Plugin add to interface failed {0}", plugin.GetName()), ex);
                }
            }

            // ConfigureAwait(false) is harmless here because nothing follows the await in this
            // method.
            await NotifyObjectChanged().ConfigureAwait(false);
        }

        private void InitializePlugin(IPlugin plugin)
        {
            try
            {
                using (new TimeMeter(String.Format("Initialize plugin '{0}'", plugin.GetName())))
                {
                    // Init receives the shared tree view, manager and VM update manager. The flag
                    // is set only after Init returns, and TimeMeter logs how long this takes.
                    plugin.Init(treeView, HvManager, _vmUpdateManager);
                    _pluginsInitialized[plugin] = true;
                }
            }
            catch (Exception ex)
            {
                // The wrapped exception is only logged, not thrown, so the loop in
                // InitializePluginsAsync carries on.
                var err = new InvalidOperationException(
                    ErrorHelper.GetDetailedErrorMessage(ex, String.Format("'{0}' plugin initialization failed. Error:", plugin.GetName())), ex);
                Log.Error(err);
            }
        }

        private static void PluginUnloadAction(IPlugin plugin)
        {
            PluginUnload(plugin);
        }

        private static IEnumerable<Host> SelectClusterHosts(Cluster cluster)
        {
            return cluster.Hosts;
        }

        private void OnHostJoined(Host host)
        {
            // The work runs on a pool thread so the code that raised the event is not held up by
            // the plugins. The event handler returns before any plugin has been notified.
            Task.Run(async () =>
            {
                try
                {
                    Log.InfoFormat("Host '{0}' added", host);

                    //tell plugins that host is joined
                    await _plugins.ForEachAsync(p =>
                    {
                        // Only InvalidOperationException is caught per plugin and logged as a
                        // warning. Other exception types reach the outer catch and are logged as
                        // errors.
                        try
                        {
                            p.HostJoined(host);
                        }
                        catch (InvalidOperationException)
                        {
                            Log.WarnFormat("Plugin '{0}' exception when host '{1}' was joined", p.GetName(), host);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error("Host joined error", ex);
                }
            });
        }

        private void OnHostRemoved(Host host)
        {
            // Mirrors OnHostJoined: a fire-and-forget pool task tells every plugin about the
            // removal, with the same two-level error handling.
            Task.Run(async () =>
            {
                try
                {
                    Log.InfoFormat("Host '{0}' removed", host);

                    //notify plugins - host is removed from cluster
                    await _plugins.ForEachAsync(p =>
                    {
                        try
                        {
                            p.HostRemoved(host);
                        }
                        catch (InvalidOperationException)
                        {
                            Log.WarnFormat("Plugin '{0}' exception when host '{1}' was removed", p.GetName(), host);
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.Error("Host removed error", ex);
                }
            });
        }

        private void SetShowExportButton()
        {
            // Only the free version changes the layout. Paid versions leave Panel2 as it is, and
            // nothing here shows it again.
            if (_licenseStatus.IsFreeVersion)
            {
                splitContainerTaskList.Panel2Collapsed = true;
                splitContainerTaskList.Panel2.Hide();
            }
        }

        #region Notifications

        private async Task EnsureStorageSettingsAsync()
        {
            // Runs on each request of the mail notifier, so it picks up changed SMTP settings
            // without a restart. The port falls back to 25 and notifications default to disabled.
            HyperVManager.HyperVManager.NotifyManager.SettingsRequired += (s, e) =>
                {
                    // Every value falls back to a default when the key is missing: empty strings
                    // and false, apart from the port.
                    e.SmtpAddress = roamingSettings.GetValueOrDefault("SmtpServerAddress", string.Empty);
                    e.Port = roamingSettings.GetValueOrDefault("SmtpServerPort", 25);
                    e.RequiresAuthentication = roamingSettings.GetValueOrDefault("SmtpAuthentication", false);
                    e.EnableSsl = roamingSettings.GetValueOrDefault("SmtpSsl", false);
                    e.UserName = roamingSettings.GetValueOrDefault("SmtpUserName", string.Empty);
                    try
                    {
                        // The stored password is decrypted on every request. A decryption failure
                        // is logged and leaves an empty password, so the rest of the settings are
                        // still delivered.
                        e.Password = Secrets.Decrypt(roamingSettings.GetValueOrDefault("SmtpPassword", string.Empty), true);
                    }
                    catch (Exception ex)
                    {
                        Log.WarnFormat("Smtp password retrieve error: {0}", ex.Message);
                        e.Password = string.Empty;
                    }
                    e.Sender = roamingSettings.GetValueOrDefault("SmtpSender", string.Empty);
                    e.Recipients = roamingSettings.GetValueOrDefault("SmtpRecipients", string.Empty);
                    e.MailNotifierEnabled = roamingSettings.GetValueOrDefault("NotificationsEnabled", false);
                };

            // Maps each notification type to the roaming setting key that switches it on. Types
            // missing from this map are treated as disabled.
            var notificationSettingsMap = new Dictionary<NotificationType, string>
            {
                { NotificationType.MaxUsageThresholReached, NotificationsConst.MaxUsageThresholReached},
                { NotificationType.MinAvailableThresholdReached, NotificationsConst.MinAvailableThresholdReached },
                { NotificationType.VmHangDetected, NotificationsConst.VmHangDetected },
                { NotificationType.HostMaintenanceStatusChanged, NotificationsConst.HostMaintenanceStatusChanged },
                { NotificationType.VmHealthAlertDetected, NotificationsConst.VmHealthAlertDetected }
            };

            // The provider answers whether a given notification is enabled. It returns the stored
            // flag, default false, only for INotificationBase models whose Type is in the map, and
            // false for everything else.
            HyperVManager.HyperVManager.NotifyManager.SettingsProvider = SettingsProvider<INotificationBase>.Create(
                model =>
                {
                    var settings = model as INotificationBase;
                    if (settings != null)
                    {
                        string key;
                        if (notificationSettingsMap.TryGetValue(settings.Type, out key))
                        {
                            return roamingSettings.GetValueOrDefault(key, false);
                        }
                    }

                    return false;
                });

            // These flags make the 30-, 15- and 1-day warnings fire once each. The closures below
            // capture them, so a license change can reset them and a new license goes through the
            // sequence again.
            bool notifyIfExpired = false, notifyThreeDays = false, notifyOneDays = false;
            _licenseStatus.LicenseChanged += (sender, args) =>
            {
                notifyIfExpired = notifyThreeDays = notifyOneDays = false;
            };

            try
            {
                var cancelToken = _ctsExit.Token;
                // This loop runs until _ctsExit is cancelled, so the method does not complete
                // before exit is requested.
                while (true)
                {
                    //Notify if license has finished
                    _licenseStatus.CheckLic();
                    var expiredDays = _licenseStatus.ExpireDays;
                    // int.MinValue is excluded, so that value never counts as expired. An expired
                    // license sets needShow on every pass, so the message repeats each period.
                    var expired = expiredDays != int.MinValue && expiredDays < 0;
                    var needShow = expired;
                    // Example: at 20 days the first pass shows the warning and sets
                    // notifyIfExpired. At 14 days notifyThreeDays fires, and at 1 day
                    // notifyOneDays fires. At exactly 0 days nothing is shown, because 0 is
                    // neither negative nor positive.
                    if (!expired && (expiredDays > 0 && expiredDays <= 30))
                    {
                        if (!notifyIfExpired)
                        {
                            notifyIfExpired = true;
                            needShow = true;
                        }
                        if (!notifyThreeDays && expiredDays <= 15)
                        {
                            notifyThreeDays = true;
                            needShow = true;
                        }
                        if (!notifyOneDays && expiredDays <= 1)
                        {
                            notifyOneDays = true;
                            needShow = true;
                        }
                    }
                    if (needShow)
                    {
                        // The form and the refresh are queued through _uiFactory, so they run
                        // through that factory and not on this loop's thread.
                        Log.Warn(_licenseStatus.GetExpireMessageText());
                        //Fast SCR related
                        _uiFactory.StartNew(() => _licenseStatus.ShowExpireMessageForm(true));
                        //IObjectView object type icon shoud be changed
                        if (expired)
                            _uiFactory.StartNew(Refresh);
                    }

                    // WaitOne returns true as soon as the token is cancelled, so exit is noticed
                    // at once instead of after a full checkPeriod.
                    if (cancelToken.WaitHandle.WaitOne(checkPeriod))
                    {
                        //exit requested
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Check License Expiration", ex);

            }
        }

        #endregion
        private async Task SelectionChangedHandlerInternal()
        {
            // The form stays disabled for the whole refresh, and the finally re-enables it even if
            // RefreshObjects throws.
            Enabled = false;
            try
            {
                toolStripStatusLabel.Text = String.Empty;
                // ConfigureAwait(true) brings execution back to the original context, which the
                // control updates that follow rely on.
                await RefreshObjects(false, true).ConfigureAwait(true);
                SetStatus(null, null);
                // The disk space checker is enabled only after a refresh has finished without
                // throwing.
                _diskSpaceChecker.Enabled = true;
            }
            finally
            {
                Enabled = true;
            }
        }

        private void TaskUpdatelistChanged(object sender, TaskAddedToListEventArgs args)
        {
            if (args.BackTask != null)
            {
                var task = args.BackTask;
                // Only tasks already in progress get progress and finish handlers. Tasks added in
                // any other state only show up through the grid refresh below.
                if (task.GeneralStatus == BackgroundTaskStatus.InProgress)
                {
                    task.ProgressChanged += task_ProgressChanged;
                    task.TaskFinished += task_TaskFinished;
                }
            }

            gridViewTaskList.RefreshData();
        }

        private async void LicenseStatusChanged(object sender, EventArgs e)
        {
            LogLicenseInformation();
            // A license change refreshes all objects, because the license decides what is shown.
            await RefreshObjects(true, true);
        }

        private bool SelectTreeNodeClusterById(Guid clusterId)
        {
            // Clusters are matched by the Id of the Cluster object stored in the node's Tag. If no
            // node matches, the current selection is left unchanged and false is returned.
            var node = GetTreeNode(n => n != null && n.Tag is Cluster && ((Cluster)n.Tag).Id == clusterId);

            if (node != null)
            {
                treeView.SelectedNode = node;
                return true;
            }
            return false;
        }

        private bool SelectTreeNodeHostById(Guid hostId)
        {
            TreeNode node = GetTreeNode(n => n != null && n.Tag is Host && ((Host)n.Tag).Id == hostId);

            if (node != null)
            {
                treeView.SelectedNode = node;
                return true;
            }

            return false;
        }

        private bool SelectTreeNodeVmInfo(VMInfo vmInfo)
        {
            // A VM node matches only when both its host Id and its VmId equal those of vmInfo.
            TreeNode node =
                GetTreeNode(
                    n =>
                    n != null && n.Tag is VMInfo &&
                    ((VMInfo)n.Tag).Host.Id == vmInfo.Host.Id &&
                    ((VMInfo)n.Tag).VmId == vmInfo.VmId);

            if (node != null)
            {
                treeView.SelectedNode = node;
                return true;
            }

            return false;
        }

        private async void OnClosing(object sender, FormClosingEventArgs e)
        {
            var ch = ClosingHelper.GetInstance(true);
            // The result of ClosingHelper both decides and sets e.Cancel. It is told whether any
            // task is still in progress, using an array taken from TaskList.
            if (!(e.Cancel = ch.IsClosingActions(HvManager.TaskList.ToArray().Any(t => t.GeneralStatus == BackgroundTaskStatus.InProgress))))
            {
                // Closing is cancelled even on the accepted path, so the asynchronous shutdown
                // below can finish before the form really closes.
                e.Cancel = true;
                Log.Info("Application Stopped");
                treeView.SelectionChanged -= treeView_SelectionChanged;
                var cancelTaskExit = CancelTaskExit();
                await cancelTaskExit.ConfigureAwait(true);

                // Closing the manager and stopping the watchers run at the same time, and both
                // must finish before the final Close.
                var closeHyperV = Task.Factory.StartNew(HvManager.Close);
                var stopWatchers = _vmUpdateManager.StopWatchers();
                await Task.WhenAll(closeHyperV, stopWatchers);
                // Unsubscribing first means the Close call below does not come back into this
                // handler, so the form actually closes.
                FormClosing -= OnClosing;
                Close();
            }
        }

        private async Task RefreshAndStartWatchers()
        {
            try
            {
                // Errors from the refresh or from starting the watchers are only logged, so the
                // caller always sees this task complete.
                await RefreshObjects(true, false).ConfigureAwait(false);
                //Must start watchers. Who says that except refresh changed observation state?
                _vmUpdateManager.StartWatchers().WaitFinished();
            }
            catch (Exception ex)
            {
                Log.Error("MainForm refresh objects error", ex);
            }
        }
    }
}
