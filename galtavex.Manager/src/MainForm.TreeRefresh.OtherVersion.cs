using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.Manager.Properties;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        private async void TreeViewDoubleClick(object sender, EventArgs e)
        {
            await ExecuteAllPluginsActionAsync(plugin => plugin.TreeDoubleClick, true,
                Resources.ExceptionTreeMouseDbl);
        }

        /// <summary>
        /// Reloads every child of an expanded node and tells each plugin about its VMs, disks or
        /// SAN devices. The VM timer is stopped meanwhile and restarted in finally, even on errors,
        /// so a timed refresh cannot overlap this one.
        /// </summary>
        private async Task RefreshExpandedNode(TreeNode node)
        {
            _vmTimer.Change(-1, -1);

            try
            {
                foreach (var child in Enumerable.ToList<TreeNode>(node.GetAllChildren()))
                {
                    // A fresh empty list per plugin for each child, so every plugin gets an entry
                    // even when no VM is collected for it.
                    var pluginVms = new Dictionary<Plugins.IPlugin, List<VM.VM>>();
                    foreach (var plugin in _plugins)
                    {
                        pluginVms.Add(plugin, new List<VM.VM>());
                    }

                    if (child.Tag is VMInfo)
                    {
                        var vm = (VMInfo)child.Tag;

                        await _backgroundTaskDispatcher.DispatchAndWait(
                            async () =>
                            {
                                var ivm = VmHelpers.GetVm(HvManager, vm.Guid, vm.Host.ID);
                                var newVm = await VmHelpers.CollectVmInfo(HvManager, ivm, vm.Host);

                                // HostPlugin must be one of _plugins or the indexer throws
                                // KeyNotFoundException.
                                pluginVms[vm.HostPlugin].Add(newVm);

                                return true;
                            });
                    }
                    else if (child.Tag is StoragePoolModel || child.Tag is DiskModel)
                    {
                        // Disk and storage nodes sit directly under their host node, so the parent
                        // tag is cast to Host.
                        var host = (Host)child.Parent.Tag;

                        await _backgroundTaskDispatcher.PostCommand(
                            disks =>
                            {
                                if (host.IsVmmsRunning)
                                    disks.Add(HvManager.GetStoragePoolsAndDisks(host));

                                return true;
                            }, true, Resources.ExceptionDiskBrowser);
                    }
                    else if (child.Tag is SanGuiModel)
                    {
                        var host = (Host)child.Parent.Tag;

                        await _backgroundTaskDispatcher.PostCommand(
                            devices =>
                            {
                                if (host.IsVmmsRunning)
                                    devices.Add(HvManager.GetSan(host));

                                return true;
                            }, true, Resources.ExceptionDiskBrowser);
                    }
                    else if (child.Tag is ConnectionInfoContainer)
                    {
                        var server = (ConnectionInfoContainer)child.Tag;
                        var servers = new List<ConnectionInfoContainer>() { server };

                        await _backgroundTaskDispatcher.PostCommand(serv =>
                        {
                            // Once a version is known, the VM nodes are rebuilt from cached data
                            // and nothing is collected remotely. Returning false after collection
                            // reports the server as not yet refreshed.
                            if (server.ProductVersion > 0)
                            {
                                serv.Clear();
                                child.Nodes.Clear();
                                var host = server.GetHost();
                                foreach (var vmNode in from VMInfo vm in _vmUpdateManager.Info.Children(host) where vm != null select treeView.CreateNode(vm))
                                {
                                    child.Nodes.Add(vmNode);
                                }
                                return true;
                            }

                            var provider = VmHelpers.GetProvider(server.MachineName);

                            serv.AddRange(provider.CollectInfo(HvManager, servers));


                            return false;
                        }, true, Resources.ExceptionHostShort);
                    }
                    else if (child.Tag is Host)
                    {
                        // Clearing first stops VM nodes from being duplicated on each refresh.
                        child.Nodes.Clear();
                        var host = (Host)child.Tag;
                        foreach (var vmNode in from VMInfo vm in _vmUpdateManager.Info.Children(host) where vm != null select treeView.CreateNode(vm))
                        {
                            child.Nodes.Add(vmNode);
                        }
                    }
                    else if (child.Tag is Cluster)
                    {
                        var cluster = (Cluster)child.Tag;
                        foreach (var vm in _vmUpdateManager.Info.ClusterVms(cluster))
                        {
                            await _backgroundTaskDispatcher.DispatchAndWait(
                                async () =>
                                {
                                    var ivm = VmHelpers.GetVm(HvManager, vm.Guid, vm.Host.ID);
                                    var newVm = await VmHelpers.CollectVmInfo(HvManager, ivm, vm.Host);

                                    pluginVms[vm.HostPlugin].Add(newVm);

                                    return true;
                                }
                            );
                        }
                    }

                    // Plugins are notified only after collection for this child has finished, so
                    // each gets the complete list.
                    foreach (var plugin in _plugins)
                    {
                        if (child.Tag is Cluster)
                        {
                            await _backgroundTaskDispatcher.DispatchAndWait(
                                async () =>
                                {
                                    await plugin.VmListChanged(
                                        new VmListChangedEventArgs(plugin.Parameters, _ctsExit.Token, (Cluster)child.Tag,
                                            pluginVms[plugin]));
                                    return true;
                                }, true
                                );
                        }
                        else if (child.Tag is VMInfo)
                        {
                            await _backgroundTaskDispatcher.DispatchAndWait(
                                async () =>
                                {
                                    await plugin.VmListChanged(
                                        new VmListChangedEventArgs(plugin.Parameters, _ctsExit.Token, pluginVms[plugin]));
                                    return true;
                                }, true
                                );
                        }
                        else if (child.Tag is StoragePoolModel || child.Tag is DiskModel)
                        {
                            await _backgroundTaskDispatcher.DispatchAndWait(
                                async () =>
                                {
                                    await plugin.DisksListChanged(
                                        new DisksListChangedEventArgs(plugin.Parameters, ((Host)child.Parent.Tag).HostNameOrAddress));
                                    return true;
                                }
                                );
                        }
                        else if (child.Tag is SanGuiModel)
                        {
                            await _backgroundTaskDispatcher.DispatchAndWait(
                                async () =>
                                {
                                    await plugin.SanDevicesListChanged(
                                        new SanDevicesListChangedEventArgs(plugin.Parameters, ((Host)child.Parent.Tag).HostNameOrAddress));

                                    return true;
                                }, true
                                );
                        }
                    }
                }
            }
            finally
            {
                _vmTimer.Change(_vmTimerTimeOut, _vmTimerTimeOut);
            }
        }

        /// <summary>
        /// Refreshes only the first connection node whose host name matches the plugin's host, then
        /// selects it and rebuilds the menus.
        /// </summary>
        private async void RefreshTreeNode(object sender, VmListChangedEventArgs e)
        {
            foreach (var node in treeView.FindNodes())
            {
                if (!(node.Tag is ConnectionInfoContainer server) || !string.Equals(server.GetHost().HostNameOrAddress, (e.Plugin as IHyperVPluginHost)?.HostName))
                    continue;

                server.ProductVersion = node.ProductVersion();
                await RefreshExpandedNode(node);
                treeView.SelectedNode = node;
                UpdateMenu();
                break;
            }
        }

        private async void HostStateChanged(object sender, HostStateChangedEventArgs e)
        {
            foreach (var node in treeView.FindNodes())
            {
                // Machine names are compared case-insensitively; only the first match has its
                // product version updated.
                if (!(node.Tag is ConnectionInfoContainer server) || !string.Equals(server.MachineName, e.Host, StringComparison.OrdinalIgnoreCase)) 
                    continue;

                server.ProductVersion = node.ProductVersion();
                break;
            }
        }
    }
}
