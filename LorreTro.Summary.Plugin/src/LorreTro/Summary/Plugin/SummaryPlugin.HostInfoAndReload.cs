/*
 * Refreshes the summary data for the selected object and then shows the tab that matches it.
 * UpdateHostInfoAsync refreshes or loads host details when a host is set. If a VM is set, it
 * builds or updates the VM summary, refreshes the VM commands panel on the UI thread and returns
 * early, so the VM list and cluster data are skipped. Otherwise it fetches the VM list and, for a
 * cluster, loads cluster information and disks in parallel. SummaryPlugin_Reload clears the panel,
 * awaits that update, then updates alerts and selects the tab for _mode.
 */
using System;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Clustering;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Plugins;
using LorreTro.WMI;

namespace LorreTro.Summary.Plugin
{
    // ReSharper disable once InconsistentNaming
    public partial class SummaryPlugin : EmptyPlugin
    {
        /// <summary>
        /// The value cast to int becomes the tab index in wizardPagesSummary, so member order must
        /// match tab order: Dc selects tab 0 and Vm selects tab 3.
        /// </summary>
        private enum Mode
        {
            Dc,
            Cluster,
            Host,
            Vm,
            Unknown
        }

        private async Task UpdateHostInfoAsync(CancellationToken ct)
        {
            if(_host != null)
            {
                if(_serverInfo != null)
                {
                    var admScope = await HyperVManager.GetManagementScopeAsync(_host).ConfigureAwait(false);

                    if(_serverInfo != null)
                        HyperVManager.UpdateServerInfoParameters(_serverInfo, admScope);
                }
                else
                    await LoadHostDetailsAsync(ct).ConfigureAwait(false);
            }

            if(_vm != null)
            {
                try
                {
                    // The first pass constructs the summary and later passes refresh it; a false
                    // result from UpdateInfo returns before the commands panel and detailed info
                    // are updated.
                    if(_vmSummaryInfo == null)
                    {
                        _vmSummaryInfo = new VmSummaryInfo(HyperVManager, _vm, ct);
                    }
                    else if(!_vmSummaryInfo.UpdateInfo())
                    {
                        // Stop refresh here.
                        return;
                    }
                }
                catch(ManagementException ex)
                {
                    // A NotFound error is swallowed so the panel still updates; any other
                    // management error reaches the handler in SummaryPlugin_Reload and is logged
                    // at debug level.
                    if(ex.ErrorCode != ManagementStatus.NotFound)
                        throw;
                }

                await _uiFactory.StartNew(UpdateVmCommandsPanel, ct).ConfigureAwait(true); //ui thread
                _vmSummaryInfo?.UpdateDetailedInfo();
                ct.ThrowIfCancellationRequested();
                return;
            }

            vmList = await HyperVManager.GetAllVmListAsync(_dc, _cluster, _host, null, ct).ConfigureAwait(false);

            if(_cluster != null)
            {
                try
                {
                    var clusterScope = HyperVManager.GetClusterScope(_cluster);

                    // The two loads run concurrently and each assigns only its own fields.
                    await Task.WhenAll(
                        Task.Run(() => { clusterInformation = new ClusterSummaryInformation(clusterScope); }, ct),
                        Task.Run(async () =>
                        {
                            physicalClusterDisks = HyperVManager.GetClusterDisks(_cluster);

                            var clusterCsvDisks = await DiskHelper
                                .GetCsvDisksAsync(clusterScope, ct);

                            clusterDisks = clusterCsvDisks.Values
                                .ToArray();
                        }, ct))
                        .WithCancellation(ct);
                }
                catch(OperationCanceledException)
                {
                    // Cancellation is rethrown so it is not logged as a failure.
                    throw;
                }
                catch(Exception ex)
                {
                    // An AggregateException is unwrapped to its first non-aggregate inner
                    // exception so the type checks below see the real error; a failure here is
                    // logged and the refresh goes on.
                    var fatalEx = ex;
                    if(fatalEx is AggregateException)
                        fatalEx = ((AggregateException) fatalEx).GetFirstNonAggregateInnerException();

                    if(fatalEx is COMException || fatalEx is InvalidOperationException)
                        Log.WarnFormat("{0}. Error: {1}", "Get cluster information failed", fatalEx.Message);
                    else
                        Log.Error("Get cluster information failed", fatalEx);
                }
            }

            ct.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Because this is async void, no caller can observe its exceptions, so all of them are
        /// handled here.
        /// </summary>
        private async void SummaryPlugin_Reload(CancellationToken ct)
        {
            try
            {
                ClearPanel();
                await UpdateHostInfoAsync(ct);
                ct.ThrowIfCancellationRequested();

                // Alerts and tab selection run only when no host is set or the host is available.
                if(_host == null || _host.IsAvailable())
                {
                    UpdateAlerts(ct);
                    await _uiFactory.StartNew(() =>
                    {
                        // The token is checked again on the UI thread because cancellation may
                        // have happened while this work was queued.
                        ct.ThrowIfCancellationRequested(); 
                        wizardPagesSummary.SelectTab((int) _mode);
                    },
                        ct).ConfigureAwait(true); //ui thread
                }
            }
            catch(OperationCanceledException)
            {
            }
            catch(Exception ex)
            {
                Log.Debug("Summary plugin reload.", ex);
            }
        }
    }
}
