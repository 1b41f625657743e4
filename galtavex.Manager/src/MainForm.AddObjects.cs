/*
 * Handlers on the main form add datacenters, clusters and hosts to the tree's object model, and a
 * timer tick reports a license failure raised while the tree loaded. Each add handler opens
 * AddEditObjectDialog; on OK it builds the objects, passes the password through Secrets.Encrypt,
 * and then calls RefreshObjects without restoring expansion. The cluster and host handlers split
 * the entered name on ';' or ',' and check every address concurrently through ForEachAsync over
 * Task.Run. They skip an address whose resolved id already exists in the selected datacenter, and
 * a shared lock object keeps additions to one at a time. Failures reaching the outer catch are
 * logged and shown in an error message box.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Filtering;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;

using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.WMI.Discovery;
using log4net;
using LorreTro.Manager.Properties;

using TaskExtensions = System.Threading.Tasks.TaskExtensions;

namespace LorreTro.Manager
{
    public sealed partial class MainForm
    {
        /// <summary>
        /// An async void event handler has no caller to observe a fault, so the try block inside
        /// keeps errors from escaping. A datacenter dialog gets no credential and no discovery
        /// type.
        /// </summary>
        private async void _addDataCenter_Click(object sender, EventArgs e)
        {
            AddEditObjectDialog dlg = new(false, null, null)
            {
                Text = Resources.AddDataCenter
            };
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    IDCInfo info = treeView.Info;
                    // Each new datacenter gets a fresh Guid, and the password is stored only in
                    // encrypted form.
                    Datacenter dc = new()
                    {
                        Name = dlg.ObjectName,
                        Id = Guid.NewGuid(),
                        Login = dlg.User,
                        Password = Secrets.Encrypt(dlg.Password)
                    };

                    info.AddDatacenter(dc);
                    await RefreshObjects(restoreExpansion: false, roolBack: false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    MessageBox.Show(
                        ErrorHelper.GetErrorMessage(ex),
                        Resources.Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private async void _addCluster_Click(object sender, EventArgs e)
        {
            // When the license blocks adding clusters, the handler stops before any dialog opens.
            if (_licenseStatus.BlockInFreeVersion(Feature.AddClusters))
                return;

            // The selected node's Tag must be a Datacenter. Any other Tag throws
            // InvalidCastException here, outside the try block.
            Datacenter dc = (Datacenter)treeView.SelectedNode.Tag;

            AddEditObjectDialog dlg = new(false, dc.GetCredential(), DiscoveryObjectType.Cluster)
            {
                Text = Resources.AddCluster,
                LabelName = NameOrIpAddress
            };
            dlg.SetNameValidator(ObjectNameValidator);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // The existing ids are read once, before any address is processed, and every
                    // duplicate check in the loop compares against this array.
                    var existingClusterIds = dc.Clusters.Select(c => c.Id).Distinct().ToArray();

                    // For example, "hv1; hv2,,hv3" yields "hv1", " hv2" and "hv3". The empty entry
                    // is dropped, and each name is trimmed later.
                    string[] addresses = dlg.ObjectName.Split(
                        [';', ','], StringSplitOptions.RemoveEmptyEntries);

                    var syncAdd = new object();

                    await addresses.ForEachAsync(clusterName => Task.Run(async () =>
                    {
                        try
                        {
                            // The password is encrypted separately for each address, and the same
                            // value goes to both the check and the stored cluster.
                            var password = Secrets.Encrypt(dlg.Password);

                            // The returned tuple supplies the resolved address in Item1 and the
                            // cluster id in Item2.
                            var cluster = await HvManager.CheckClusterNameAsync(new Cluster
                            {
                                Address = clusterName.Trim(),
                                Login = dlg.User,
                                Password = password
                            }).ConfigureAwait(false);

                            // An empty id means the name did not resolve to a cluster, so the
                            // address is dropped without a log entry.
                            if (cluster.Item2 != Guid.Empty)
                            {
                                if (!existingClusterIds.Contains(cluster.Item2))
                                {
                                    // AddCluster must always be on the UI thread, because the treeview modification
                                    await _uiFactory.StartNew(() =>
                                    {
                                        // The lock keeps concurrent per-address continuations from
                                        // modifying the cluster list at the same moment.
                                        lock (syncAdd)
                                        {
                                            // A null resolved address falls back to the trimmed
                                            // text the user typed.
                                            treeView.Info.AddCluster(new Cluster
                                            {
                                                Address = cluster.Item1 ?? clusterName.Trim(),
                                                Id = cluster.Item2 == Guid.Empty ? Guid.NewGuid() : cluster.Item2,
                                                Login = dlg.User,
                                                Password = password,
                                                DatacenterId = dc.Id
                                            });
                                        }
                                    }).ConfigureAwait(false);
                                }
                                else
                                {
                                    Log.WarnFormat("Cluster '{0}' will not be added, because cluster with same id: '{1}' already exists on datacenter '{2}'", cluster.Item1, cluster.Item2, dc);
                                }
                            }
                        }
                        catch
                        {
                            // a cluster that cannot be checked is skipped
                        }
                    }));

                    // Runs only after every address task has finished, so one refresh shows all
                    // the clusters that were added.
                    await RefreshObjects(restoreExpansion: false, roolBack: false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    Log.Error(ex);
                    MessageBox.Show(
                        ErrorHelper.GetErrorMessage(ex),
                        Resources.Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }

        private async void AfterLoadTimer_Tick(object sender, EventArgs e)
        {
            // check license violation used as quick as possible after starting window
            AfterLoadTimer.Stop();
            var loadException = treeView.LoadException;
            // Only a load failure whose InnerException is a LicenseException opens the dialog. Any
            // other load exception is ignored here.
            if (loadException != null && loadException.InnerException is LorreTro.License.Tools.LicenseException)
            {
                // The dialog is scheduled through the UI task factory so that it is created on the
                // UI thread.
                await _uiFactory
                    .StartNew(() =>
                    {
                        using (MessageLinkForm dlg = new("License violation", loadException.Message))
                        {
                            dlg.SetLink(
                                "Buy license now!",
                                ProductInfo.GetByuProductUrl(),
                                true);
                            dlg.ShowDialog();
                        }
                    })
                    .ConfigureAwait(false);
            }
        }

        private async void _addHost_Click(object sender, EventArgs e)
        {
            // True when the host count has already reached the allowed total; for example, with a
            // limit of 3 and 3 hosts, it is true.
            var isLicensed = treeView.Info.GetTotalHostCount() >= ProductInfo.LicenseStatusHelper.TotalHostAllowed;
            // A free version at the limit gets the generic block message. A paid version at the
            // limit gets the purchase dialog below.
            if (_licenseStatus.IsFreeVersion && isLicensed)
            {
                _licenseStatus.BlockInFreeVersionMessage();
                return;
            }

            if (isLicensed)
            {
                using (MessageLinkForm msg = new(
                    "License limitation",
                    $"{ProductInfo.GetProductName()} licensed version cannot manage more than {ProductInfo.LicenseStatusHelper.TotalHostAllowed} Hyper-V host(s).")
                )
                {
                    msg.SetLink(
                        "Buy license now!",
                        ProductInfo.GetByuProductUrl(), true);
                    msg.ShowDialog();
                }

                return;
            }

            Datacenter dc = (Datacenter)treeView.SelectedNode.Tag;

            AddEditObjectDialog dlg = new(false, dc.GetCredential(), DiscoveryObjectType.Host)
            {
                Text = Resources.AddHost,
                LabelName = NameOrIpAddress
            };
            dlg.SetNameValidator(ObjectNameValidator);
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    // Hosts with an empty Uuid are left out, so hosts whose identity is unknown
                    // never count as duplicates.
                    var existingHostsUids = dc.Hosts.Select(
                        h => h.Uuid).Where(
                            u => Guid.Empty != u).Distinct().ToArray();

                    // User and password are read from the dialog once, before the background tasks
                    // start, and the closures capture these locals.
                    var user = dlg.User;
                    var password = dlg.Password;

                    string[] addresses = dlg.ObjectName.Split(
                        [';', ','], StringSplitOptions.RemoveEmptyEntries);

                    var syncAdd = new object();

                    await addresses.ForEachAsync(hostName =>
                    {
                        return Task.Run(() =>
                        {
                            Host host = new()
                            {
                                ObjectName = hostName.Trim(),
                                Id = Guid.NewGuid(),
                                Login = user,
                                Password = Secrets.Encrypt(password),
                                DatacenterId = dc.Id
                            };

                            Guid uuid = Guid.Empty;

                            try
                            {
                                // GetScope supplies the host's Uuid. If it throws, uuid stays
                                // empty and the host is still added.
                                host.GetScope();
                                uuid = host.Uuid;
                            }
                            catch
                            {
                            }

                            var trueAdd = true;
                            if (Guid.Empty != uuid && existingHostsUids.Contains(host.Uuid))
                            {
                                trueAdd = false;
                                Log.WarnFormat("Host '{0}' will not be added, because host with same id: '{1}' already exists on datacenter '{2}'", host, uuid, dc);
                            }

                            // A host is added when its uuid is unknown or not yet in the
                            // datacenter. For example, an unreachable host (empty uuid) is added,
                            // and a reachable host whose uuid already exists is skipped.
                            if (Guid.Empty == uuid || trueAdd)
                            {
                                lock (syncAdd)
                                {
                                    // Hosts are added through the update manager's Info object,
                                    // not through treeView.Info as clusters are.
                                    _vmUpdateManager.Info.AddHost(host);
                                }
                                // The watcher task is not awaited, so the worker task ends without
                                // waiting for the watcher, and any later fault in the watcher is
                                // not seen here.
                                _vmUpdateManager.StartWatcher(host).ConfigureAwait(false);
                                // OnHostJoined is raised on the Task.Run worker thread, not on the
                                // UI thread.
                                OnHostJoined(host);
                            }
                        });
                    });

                    await RefreshObjects(restoreExpansion: false, roolBack: false).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    // An AggregateException is unwrapped to its first non-aggregate inner
                    // exception for logging only. The message box still receives the original
                    // exception.
                    var ae = ex as AggregateException;
                    Log.Error("Add host(s) failed", ae != null ? ae.GetFirstNonAggregateInnerException().CreatePreserveStackTraceException() : ex);

                    MessageBox.Show(
                        ErrorHelper.GetErrorMessage(ex),
                        Resources.Error,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
        }
    }
}
