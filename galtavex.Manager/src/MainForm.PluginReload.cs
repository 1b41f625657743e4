/*
 * Refreshes the hypervisor data and the plugin tabs of the main form, and tells plugins when the
 * tree selection or the active tab changes. ReloadPluginsAsync cancels any earlier reload through
 * the shared _ctsUpdate token and refreshes HvManager off the UI thread. It then starts OnRefresh
 * for each plugin tab through ExecuteAllPluginsActionAsync and refreshes the tree, while
 * _refreshingList marks the reload as running. _refreshPluginsList chains a reload with
 * RestartWatchers. _pluginObjectChanged rebuilds the visible tabs from _allPages for the selected
 * object and remembers the last object and active plugin, so repeated calls notify fewer plugins.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Helpers.Notifications;
using DevExpress.Utils;
using System.Threading.Tasks;
using System.Threading;

namespace LorreTro.Manager
{
    public sealed partial class MainForm : Form
    {
        /// <summary>
        /// Starts the action for the plugin on every tab page, not just the selected one, and
        /// awaits the tasks together. Because this is async void, callers cannot await it, so
        /// ReloadPluginsAsync goes on to refresh the tree while plugin refreshes are still running.
        /// </summary>
        async void ExecuteAllPluginsActionAsync(TaskPluginActionDelegate action)
        {
            // The whole batch is skipped unless the selected tab holds a control, and pages whose
            // first control casts to null are filtered out.
            var tasks = ((tabPlugins.SelectedTab != null) && (tabPlugins.SelectedTab.Controls.Count > 0))
                ? tabPlugins.TabPages.Cast<TabPage>()
                    .Select(tabPage => (IPlugin)tabPage.Controls[0])
                    .Where(plugin => null != plugin)
                    .Select((Func<IPlugin, Task>)(plugin => action(plugin)))
                    .ToList()
                : null;

            // Nothing awaits this async void, so an exception left here would go unhandled to the
            // UI context: a task cancelled by a newer reload ends quietly, a failure is logged.
            try
            {
                if (tasks != null) await Task.WhenAll(tasks);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                Log.Error("Plugin action failed", ex);
            }
        }

        async Task ReloadPluginsAsync(bool firstRun = false, bool hvManagerRefresh = true)
        {
            _refreshingList = true;

            // After each ConfigureAwait(false) the method may resume on a pool thread, so the work
            // below that touches the form is queued through _uiFactory instead of running inline.
            await _uiFactory.StartNew(PrepareRefresh).ConfigureAwait(false);

            if (firstRun)
            {
                // The free version gets a NullNotifier, while other licences share _queueNotifier.
                HvManager.Notifier = (_licenseStatus.IsFreeVersion) ? (INotifier)new NullNotifier() : _queueNotifier;

                await _uiFactory.StartNew(() => Task.Run(() => HvManager.Refresh())).Unwrap().ConfigureAwait(false);
            }

            // Cancelling the previous token makes an overlapping earlier reload stop at its next
            // cancellation check, so only the newest reload holds a live token.
            if(_ctsUpdate != null)
                _ctsUpdate.Cancel();

            _ctsUpdate = new CancellationTokenSource();
            var ct = _ctsUpdate.Token;

            _licenseStatus.CheckLic();
            HvManager.Info.Reload();

            try
            {
                // If ct is already cancelled before this delegate starts, the outer catch ends the
                // reload.
                await _uiFactory.StartNew(async () =>
                {
                    try
                    {
                        using (new WaitCursor())
                        {
                            if (hvManagerRefresh)
                            {
                                ProductInfo.ClearLicenseSocketsInfo();

                                await Task.Run(() => HvManager.Refresh(), ct);
                            }
                            // These checks stop a superseded reload after HvManager refreshes and
                            // before it reaches the plugins or the tree.
                            ct.ThrowIfCancellationRequested();

                            ExecuteAllPluginsActionAsync(
                                plugin =>
                                {
                                    return Task.Run(() => plugin.OnRefresh(), ct);
                                });

                            ct.ThrowIfCancellationRequested();

                            // The flag passed here is true only on a later run that also refreshed
                            // HvManager.
                            treeView.RefreshObjects(!firstRun && hvManagerRefresh);

                            // Checked once the watchers have given a host its state (before
                            // that no host is available to the check).
                            if (firstRun)
                                _diskSpaceCheckPending = true;
                        }
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                    }
                    finally
                    {
                        // Closing the splash and showing the form sit in finally, so on first run
                        // the form appears even when the refresh inside the delegate failed or was
                        // cancelled.
                        if (firstRun)
                        {
                            SplashScreen.CloseForm();
                            ShowInTaskbar = true;
                            Opacity = 100;
                            Show();
                            Activate();
                        }

                        _refreshingList = false;

                        CheckInfoLoadException();
                    }
                }, ct).Unwrap().ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }
        }
      
        /// <summary>
        /// Runs a full reload and then restarts the watchers; an exception from either step is
        /// logged and closes the form.
        /// </summary>
        async Task _refreshPluginsList()
        {
            try
            {
                await ReloadPluginsAsync();
                await RestartWatchers();
            }
            catch (Exception ex)
            {
                Log.Error("ReloadPluginsAsync failed", ex);
                Close();
            }
        }

        async Task _pluginObjectChanged()
        {
            // There is nothing to show or notify when no pages are known and none are displayed.
            if (_allPages.Count == 0 && 0 == tabPlugins.TabPages.Count)
                return;
            
            var sel = treeView.SelectedObject;

            if (sel != null)
            {
                // Tabs whose plugin does not accept the selected object's type, or that are not
                // visible, are removed first.
                List<TabPage> toBeRemoved = tabPlugins.TabPages.Cast<TabPage>()
                    .Where(t => !CheckPluginTabPageContainType(t, sel) || !CheckPluginTabPageVisible(t)).ToList();

                foreach (TabPage r in toBeRemoved)
                {
                    tabPlugins.TabPages.Remove(r);
                }

                // The index counts every entry in _allPages, whether shown or not, so a re-added
                // page gets its position in _allPages order. For example, with A, B, C known and
                // A, C shown, B is passed index 1.
                int index = 0;

                bool lockTaken = false;
                try
                {
                    // Monitor.Enter with lockTaken lets finally release _syncAllPages only if it
                    // was actually acquired, and _allPages is read only while holding it.
                    Monitor.Enter(_syncAllPages, ref lockTaken);

                    foreach (var page in _allPages)
                    {
                        if (!tabPlugins.TabPages.Contains(page.Item2))
                        {
                            if (page.Item2.Controls.Count > 0)
                            {
                                if (CheckPluginTabPageContainType(page.Item2, sel) && CheckPluginTabPageVisible(page.Item2))
                                    ShowPage(index, page.Item2);
                            }
                        }

                        index++;
                    }
                }
                finally
                {
                    if (lockTaken)
                        Monitor.Exit(_syncAllPages);
                }
            }

            var selectedPluginTabPage = GetSelectedPluginTabPage();
            var activePlugin = (selectedPluginTabPage != null) && (selectedPluginTabPage.Controls.Count > 0)
                                   ? (IPlugin) selectedPluginTabPage.Controls[0]
                                   : null;

            var selectedObject = treeView.SelectedObject;

            // When the object is the same, plugins are told only if the active tab changed, and
            // then only the newly active plugin is notified, with isActive set to true.
            if (selectedObject == _lastSelectedObject)
            {
                if (activePlugin != _lastActivePlugin)
                {
                    _lastActivePlugin = activePlugin;

                    await PluginObjectChanged(activePlugin, true);
                }

                return;
            }

            // For a new object, both remembered values are updated first, then each shown plugin
            // is notified in tab order, one after another, with only the active one flagged.
            _lastActivePlugin = activePlugin;
            _lastSelectedObject = selectedObject;
            
            foreach (var plugin in tabPlugins.TabPages.Cast<TabPage>().Select(tabPage => (IPlugin) tabPage.Controls[0]))
            {
                if(null == plugin)
                    continue;

                bool isActive = (plugin == activePlugin);

                await PluginObjectChanged(plugin, isActive);
            }
        }

        /// <summary>
        /// BeforeObjectChanged runs on the calling thread and OnObjectChanged on a pool thread.
        /// Each is caught separately, so a failure in one still lets the other run and the caller's
        /// loop continue.
        /// </summary>
        static async Task PluginObjectChanged(IPlugin plugin, bool isActive)
        {
            try
            {
                plugin.BeforeObjectChanged(isActive);
            }
            catch (Exception ex)
            {
                Log.Error("Plugin BeforeObjectChanged failed", ex);
            }

            try
            {
                await Task.Run(() => plugin.OnObjectChanged(isActive)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.Error("Plugin OnObjectChanged failed", ex);
            }


        }

        async void _mnuVMConnect_Click(object sender, EventArgs e)
        {
            // The guest console action runs only when the selected tree item is a VMInfo;
            // otherwise the click does nothing.
            var vi = GetSelected<VMInfo>();

            if (null != vi)
            {
                await ProcessActionAsync("Hyper-V Manager", "GuestConsole", null);
            }

        }
    }
}
