using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Helpers.Notifications;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using ProgressChangedEventArgs = LorreTro.Helpers.ProgressChangedEventArgs;

namespace LorreTro.Manager
{
    /// <summary>
    /// The main window's core: what it holds, how it starts (engine, watchers, tree, plug-ins) and
    /// the plug-in, tree and status helpers the handlers in the other MainForm files call.
    /// </summary>
    public sealed partial class MainForm
    {
        private readonly HyperVManager.HyperVManager HvManager;
        private readonly VmUpdateManager _vmUpdateManager;
        private readonly ProductInfo.LicenseStatusHelper _licenseStatus;

        private readonly List<IPlugin> _plugins = new List<IPlugin>();
        /// <summary>The plug-ins whose Init succeeded (filled from pool threads).</summary>
        private readonly ConcurrentDictionary<IPlugin, bool> _pluginsInitialized = new ConcurrentDictionary<IPlugin, bool>();
        /// <summary>Every plug-in's page in load order, shown or not.</summary>
        private readonly List<Tuple<IPlugin, TabPage>> _allPages = new List<Tuple<IPlugin, TabPage>>();
        private readonly object _syncAllPages = new object();

        private readonly TaskFactory _uiFactory;
        private readonly CancellationTokenSource _ctsExit = new CancellationTokenSource();
        private CancellationTokenSource _ctsUpdate;
        /// <summary>Ends the daily update check.</summary>
        private readonly ManualResetEvent _stopEvent = new ManualResetEvent(false);
        private readonly TimeSpan _idleTimeout = TimeSpan.FromSeconds(5);
        private DateTime _lastIdleTime;
        /// <summary>How often the licence expiry is checked.</summary>
        private readonly TimeSpan checkPeriod = TimeSpan.FromHours(1);

        private object _lastSelectedObject;
        private IPlugin _lastActivePlugin;
        private TabPage _lastSelectedTabPage;
        private bool _refreshingList;
        private bool _processingAction;
        /// <summary>The notifier of the licensed editions: mail through the engine's mail notifier.</summary>
        private readonly INotifier _queueNotifier = HyperVManager.HyperVManager.NotifyManager;
        /// <summary>The low disk space text the status link shows.</summary>
        private string _status;
        /// <summary>The disk space check of the start is still to be made.</summary>
        private bool _diskSpaceCheckPending;
        private int _bannerLinkIndex;
        /// <summary>Ids of the tree nodes expanded before a refresh; null until the first refresh.</summary>
        private HashSet<Guid> _expandedNodes;

        private string _starWindConsolePath;
        private Process _starWindConsoleProcess;
        private string _cylenoConsolePath;
        private Process _cylenoConsoleProcess;

        private readonly ApplicationDataContainer roamingSettings = ApplicationData.Current.RoamingSettings;
        private readonly string MessageBoxTitle = ProductInfo.GetProductTitle();
        private const string NameOrIpAddress = "Name or IP address (several separated by ';' or ','):";

        public MainForm()
        {
            InitializeComponent();
            Text = ProductInfo.GetProductTitle();
            Icon = ProductInfo.GetMainIcon();
            // Shown by the first reload once the tree and the plug-ins are in place.
            ShowInTaskbar = false;
            Opacity = 0;

            _uiFactory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());

            _licenseStatus = new ProductInfo.LicenseStatusHelper("Manager", ProductInfo.GetProductName(), ProductInfo.GetProductConstants());
            var info = DCInfoHelper.Create();
            HvManager = new HyperVManager.HyperVManager(info, _licenseStatus);
            HvManager.Initialize();
            _vmUpdateManager = new VmUpdateManager(HvManager, info);

            treeView.Info = info;
            treeView.HyperVManager = HvManager;
            treeView.LicenseHelper = _licenseStatus;
            treeView.MainForm = this;

            HvManager.VmListChanged += HvManager_VmListChanged;
            HvManager.HostStateChanged += HvManager_HostStateChanged;
            HvManager.TaskAddedToList += (sender, args) => _uiFactory.StartNew(() => TaskUpdatelistChanged(sender, args));
            _licenseStatus.LicenseChanged += LicenseStatusChanged;
            ContextMenuStripTree.Opening += (sender, args) => UpdateDatacenterMenuItems();
            connectViaRDPToolStripMenuItem.Click += ConnectViaRdpToolStripMenuItemClick;

            gridControlTaskList.DataSource = HvManager.TaskList;
            SetShowExportButton();
            LogLicenseInformation();

            _diskSpaceChecker.Start();
            _uiFactory.StartNew(StartAsync);
            Task.Run(EnsureStorageSettingsAsync);
        }

        /// <summary>
        /// Loads the plug-ins, fills the tree (this shows the window) and starts the host watchers.
        /// </summary>
        private async Task StartAsync()
        {
            try
            {
                await InitializePluginsAsync();
                await ReloadPluginsAsync(firstRun: true);
                await RefreshAndStartWatchers();
            }
            catch (Exception ex)
            {
                Log.Error("MainForm start failed", ex);
            }
        }

        public T GetSelected<T>() where T : class
        {
            return ObjectTreeView.GetSelected<T>(treeView);
        }

        #region Plug-ins

        /// <summary>
        /// Loads a plug-in type from its assembly in the program folder. A plug-in that is not
        /// installed or does not load is logged and left out.
        /// </summary>
        private static void AddPlugin(List<IPlugin> plugins, string assemblyFile, string typeName)
        {
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, assemblyFile);
            if (!File.Exists(path))
            {
                Log.WarnFormat("Plug-in '{0}' is not installed: '{1}' is not found", typeName, path);
                return;
            }

            try
            {
                var type = Assembly.LoadFrom(path).GetType(typeName, true);
                plugins.Add((IPlugin)Activator.CreateInstance(type));
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Plug-in '{0}' from '{1}' failed to load", typeName, assemblyFile), ex);
            }
        }

        private static void PluginUnload(IPlugin plugin)
        {
            try
            {
                plugin.OnUnload();
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Plug-in '{0}' unload failed", plugin.GetName()), ex);
            }
        }

        /// <summary>
        /// Runs a named action of the named plug-in on the UI thread; null when the plug-in is not
        /// loaded.
        /// </summary>
        internal Task<object> ProcessActionAsync(string pluginName, string actionName, object context)
        {
            var plugin = _plugins.FirstOrDefault(p => p.GetName() == pluginName && _pluginsInitialized.ContainsKey(p));
            if (plugin == null)
            {
                Log.WarnFormat("Action '{0}': plug-in '{1}' is not loaded", actionName, pluginName);
                return Task.FromResult<object>(null);
            }

            return _uiFactory.StartNew(() => plugin.ProcessActionAsync(actionName, context)).Unwrap();
        }

        /// <summary>
        /// Runs the action a toolbar button or menu item names in its Tag as "plug-in:action".
        /// </summary>
        private Task ProcessActionAsync(string pluginAction)
        {
            var data = pluginAction.Split(':');
            return data.Length == 2 ? ProcessActionAsync(data[0], data[1], null) : Task.FromResult<object>(null);
        }

        private async void PluginActionMenuItemClick(object sender, EventArgs e)
        {
            if (((ToolStripItem)sender).Tag is string action)
                await ToolStripMenuItemAction_Click(action);
        }

        /// <summary>
        /// Tells the plug-ins that the selection or the active tab changed.
        /// </summary>
        private Task NotifyObjectChanged()
        {
            return _uiFactory.StartNew(_pluginObjectChanged).Unwrap();
        }

        private TabPage GetSelectedPluginTabPage()
        {
            return tabPlugins.SelectedTab;
        }

        private static bool CheckPluginTabPageContainType(TabPage page, object selectedObject)
        {
            return page.Controls.Count > 0 && page.Controls[0] is IPlugin plugin && PluginAppliesToAttribute.AppliesTo(plugin, selectedObject);
        }

        /// <summary>
        /// A page is shown only while it holds a plug-in that started.
        /// </summary>
        private bool CheckPluginTabPageVisible(TabPage page)
        {
            return page.Controls.Count > 0 && page.Controls[0] is IPlugin plugin && _pluginsInitialized.ContainsKey(plugin);
        }

        /// <summary>
        /// Shows a page in its load-order place among the pages shown.
        /// </summary>
        private void ShowPage(int index, TabPage page)
        {
            var position = _allPages.Take(index).Count(p => tabPlugins.TabPages.Contains(p.Item2));
            tabPlugins.TabPages.Insert(position, page);
        }

        #endregion

        #region Tree

        /// <summary>
        /// Builds the tree again from the inventory.
        /// </summary>
        /// <param name="restoreExpansion">Expands again the nodes that were expanded (on the first
        /// refresh, every host, so its VMs are listed).</param>
        /// <param name="roolBack">Reads the inventory back from its file first.</param>
        /// <param name="resetData">Connects to the hosts again (their state is unknown until their
        /// watchers tell it, so only when asked).</param>
        private async Task RefreshObjects(bool restoreExpansion = true, bool roolBack = true, bool resetData = false)
        {
            await _uiFactory.StartNew(() =>
            {
                var expanded = treeView.Nodes.Cast<TreeNode>().Traverse(n => n.Nodes.Cast<TreeNode>())
                    .Where(n => n.IsExpanded).Select(n => GetId(n.Tag)).Where(id => id.HasValue).Select(id => id.Value);
                var toExpand = _expandedNodes;
                _expandedNodes = new HashSet<Guid>(expanded);

                var loadException = treeView.LoadException;
                if (roolBack)
                    treeView.Info.Reload();
                treeView.RefreshObjects(resetData);
                // Not read again, the inventory holds the hosts the last load left within the
                // licence, so that load's error stands (for the licence violation notice).
                if (!roolBack && treeView.LoadException == null)
                    treeView.LoadException = loadException;

                // After the datacenters, which the tree expands itself.
                if (restoreExpansion)
                    _uiFactory.StartNew(() =>
                    {
                        foreach (var node in treeView.Nodes.Cast<TreeNode>().Traverse(n => n.Nodes.Cast<TreeNode>()).ToList())
                        {
                            var id = GetId(node.Tag);
                            if (id.HasValue && !node.IsExpanded && (toExpand == null ? node.Tag is Host : toExpand.Contains(id.Value)))
                                node.Expand();
                        }
                    });

                UpdateMenu();
            }).ConfigureAwait(false);

            // Not awaited: stopping a watcher waits for its connection attempt to end.
            if (roolBack)
                RestartWatchers().IgnoreUnobservedExceptions();
            await NotifyObjectChanged().ConfigureAwait(false);
        }

        /// <summary>
        /// Hosts read anew from the inventory get their state as at the start: from watchers
        /// started for them.
        /// </summary>
        private async Task RestartWatchers()
        {
            await _vmUpdateManager.StopWatchers().ConfigureAwait(false);
            await _vmUpdateManager.StartWatchers().ConfigureAwait(false);
        }

        private static Guid? GetId(object tag)
        {
            switch (tag)
            {
                case Datacenter dc: return dc.Id;
                case Cluster cluster: return cluster.Id;
                case Host host: return host.Id;
                default: return null;
            }
        }

        /// <summary>
        /// Before a reload: the plug-ins are told of the selection again afterwards, with a fresh VM
        /// list.
        /// </summary>
        private void PrepareRefresh()
        {
            _lastSelectedObject = null;
            treeView.ResetSelectedVmInfoList();
        }

        /// <summary>
        /// After a reload: an inventory error is logged, and the licence violation notice is due.
        /// </summary>
        private void CheckInfoLoadException()
        {
            var loadException = treeView.LoadException;
            if (loadException == null)
                return;

            Log.Warn(loadException.Message);
            AfterLoadTimer.Start();
        }

        private TreeNode FindHostNode(Guid hostId)
        {
            return GetTreeNode(n => n.Tag is Host host && host.Id == hostId);
        }

        private TreeNode GetTreeNode(Func<TreeNode, bool> match)
        {
            if (treeView.InvokeRequired)
                return treeView.InvokePossible ? (TreeNode)treeView.Invoke(new Func<TreeNode>(() => treeView.FindNode(match))) : null;
            return treeView.FindNode(match);
        }

        private async void treeView_SelectionChanged(object sender, EventArgs e)
        {
            await SelectionChangedHandlerInternal();
        }

        /// <summary>
        /// Checks the names typed for hosts or clusters (several separated by ';' or ','): each must
        /// be a host name or an IP address. Gives the error, or null when they are all valid.
        /// </summary>
        private static string ObjectNameValidator(string names)
        {
            var parts = (names ?? string.Empty).Split(new[] { ';', ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Trim()).Where(p => p.Length > 0).ToArray();
            if (parts.Length == 0)
                return "Enter a name or an IP address.";

            var wrong = parts.FirstOrDefault(p => Uri.CheckHostName(p) == UriHostNameType.Unknown);
            return wrong == null ? null : string.Format("'{0}' is not a valid name or IP address.", wrong);
        }

        private async void ToolStripButtonDeleteObjectClick(object sender, EventArgs e)
        {
            var selected = treeView.SelectedObject;
            if (selected is VMInfo vm)
            {
                await ProcessActionAsync("Hyper-V Manager", PluginActionName.ExecVmAction, Tuple.Create(VmAction.Delete, vm));
                return;
            }

            if (selected == null || MessageBox.Show(string.Format("Do you want to remove '{0}' from the list?", selected), MessageBoxTitle,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return;

            try
            {
                var info = treeView.Info;
                switch (selected)
                {
                    case Host host:
                        await _vmUpdateManager.StopWatcher(host);
                        info.DeleteHost(host.Id);
                        OnHostRemoved(host);
                        break;
                    case Cluster cluster:
                        await cluster.Hosts.ForEachAsync(StopHostWatcher);
                        info.DeleteCluster(cluster.Id);
                        break;
                    case Datacenter dc:
                        await dc.Hosts.Concat(dc.Clusters.SelectMany(c => c.Hosts)).ForEachAsync(StopHostWatcher);
                        info.DeleteDatacenter(dc.Id);
                        break;
                }
                info.Save();
                await RefreshObjects(restoreExpansion: true, roolBack: false, resetData: false);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                MessageBox.Show(ErrorHelper.GetErrorMessage(ex), Resources.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Makes the given datacenter the tree's selection.
        /// </summary>
        private void SwitchDatacenterWithInstance(Datacenter datacenter)
        {
            var node = GetTreeNode(n => n.Tag is Datacenter dc && dc.Id == datacenter.Id);
            if (node != null)
                treeView.SelectedNode = node;
        }

        /// <summary>
        /// Gives the selected datacenter's login and password to the given datacenter.
        /// </summary>
        private async void SetCredentialForDatacenter(Datacenter datacenter)
        {
            var source = GetSelected<Datacenter>();
            if (source == null)
                return;

            datacenter.Login = source.Login;
            datacenter.Password = source.Password;
            treeView.Info.UpdateDatacenter(datacenter);
            await RefreshObjects(resetData: false);
        }

        /// <summary>
        /// Switching to or lending a credential to another datacenter needs one.
        /// </summary>
        private void UpdateDatacenterMenuItems()
        {
            switchDatacenterToolStripMenuItem.Visible = setCredentialToolStripMenuItem.Visible =
                GetSelected<Datacenter>() != null && treeView.Nodes.Count > 1;
        }

        private async void RefreshToolStripMenuItemClick(object sender, EventArgs e)
        {
            await _refreshPluginsList();
        }

        private async void ConnectViaRdpToolStripMenuItemClick(object sender, EventArgs e)
        {
            var host = GetSelected<Host>();
            if (host != null)
                await ProcessActionAsync("Hyper-V Manager", PluginActionName.RdpConnect, host);
        }

        #endregion

        #region Status, banners, licence

        private void DiskSpaceCheckerTimerTick(object sender, EventArgs e)
        {
            CheckHostFreeSpace();
        }

        /// <summary>
        /// Shows a title in the status bar whose link opens the full message; null clears both.
        /// </summary>
        private void SetStatus(string message, string title)
        {
            if (InvokeRequired)
            {
                if (InvokePossible)
                    BeginInvoke(new Action<string, string>(SetStatus), message, title);
                return;
            }

            _status = message;
            toolStripStatusLabel.Text = title ?? string.Empty;
        }

        /// <summary>
        /// The free edition shows the banners; a licensed one does not.
        /// </summary>
        private void ToggleBanner()
        {
            panelBanners.Visible = _licenseStatus.IsFreeVersion;
            if (panelBanners.Visible)
                SwitchBanner();
        }

        private void NotifyNewVersion(string updateUrl)
        {
            using (var form = new MessageLinkForm("New version", string.Format("A newer version of {0} is available.", ProductInfo.GetProductName())))
            {
                form.SetLink("Download", updateUrl, true);
                form.ShowDialog(this);
            }
        }

        private void LogLicenseInformation()
        {
            Log.Info(_licenseStatus.GetLicenseInfo());
        }

        private void AboutToolStripMenuItemClick(object sender, EventArgs e)
        {
            using (var about = new AboutDialog(ProductInfo.GetProductTitle(), treeView.Info.GetTotalHostCount()))
            {
                about.ShowDialog(this);
            }

            // A licence may have been installed or removed.
            ProductInfo.UpdateLicenseHelpers();
            ToggleBanner();
        }

        private void ExitToolStripMenuItemClick(object sender, EventArgs e)
        {
            Close();
        }

        #endregion

        #region Tasks and exit

        private void task_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            _uiFactory.StartNew(gridViewTaskList.RefreshData);
        }

        private void task_TaskFinished(object sender, EventArgs e)
        {
            _uiFactory.StartNew(gridViewTaskList.RefreshData);
        }

        /// <summary>
        /// At exit: ends the update check and the licence check, cancels the running operations and
        /// unloads the plug-ins.
        /// </summary>
        private async Task CancelTaskExit()
        {
            _ctsExit.Cancel();
            _stopEvent.Set();
            await HvManager.CancelAllTasks().ConfigureAwait(false);
            await _plugins.ForEachAsync(PluginUnload).ConfigureAwait(false);
        }

        #endregion
    }
}
