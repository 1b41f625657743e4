/*
 * Runs Hyper-V virtual machine operations from the plugin's toolbar buttons and menu items:
 * editing settings, reverting to a snapshot, inserting the integration services disc, starting
 * reverse replication and setting a guest network adapter's IP configuration. Each handler gets
 * the selected VMs through GetVmInfosFromSender and calls HyperVManager. Most then refresh the VM
 * list through UpdateVmListStateAsync or the snapshot tree through UpdateSnapshotTreeAsync.
 * Refreshes are cancelled through the shared _cancellationTokenSourceObjectChanged and
 * _cancellationTokenSourceSelectionChanged sources, and UI-bound work is queued through
 * _uiFactory.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTab;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Plugins;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using log4net;
using LorreTro.Manager.Tools;
using LorreTro.Helpers;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Net;
using LorreTro.Virtualization.Enums;
#endregion

namespace LorreTro.HyperVManager.Plugin
{
    public partial class HyperVManagerPlugin : EmptyPlugin
    {
        /// <summary>
        /// Both settings handlers run the same path as the edit buttons. Because they are async
        /// void, EditVmAsync catches its own exceptions so none escape to the message loop.
        /// </summary>
        private async void OnEditVm(object sender, EventArgs e)
        {
            await EditVmAsync(sender);
        }

        private async void OnVmSettings(object sender, EventArgs e)
        {
            await EditVmAsync(sender);
        }

        /// <summary>
        /// Acts only when exactly one VM is selected; none or several does nothing. The list and
        /// snapshot tree are refreshed after the dialog closes, whatever the dialog result.
        /// </summary>
        private async Task EditVmAsync(object sender)
        {
            try
            {
                var vmInfos = GetVmInfosFromSender(sender);
                if (vmInfos != null && vmInfos.Count() == 1)
                {
                    var vmInfo = vmInfos.Single();
                    using (var editVm = new EditVm(vmInfo, HyperVManager))
                        editVm.ShowDialog();
                    // ConfigureAwait(false) lets the rest of this method run off the UI thread.
                    // UpdateSnapshotTreeAsync does not depend on that because it starts its own
                    // Task.Run.
                    await UpdateVmListStateAsync(new[] { vmInfo }, true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
                    await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                ProductInfo.MsgBoxErrorDetailsInLog(Resources.CantShowSettings);
            }
        }

        /// <summary>
        /// Loads the snapshot tree on a pool thread and pushes it to the UI. With updateVhdPaths it
        /// also reloads status, the info panel and the VHD path label. A missing VM is only logged
        /// at debug level and cancellation is swallowed, so callers' awaits finish normally.
        /// </summary>
        private Task UpdateSnapshotTreeAsync(VMInfo vmInfo, bool updateVhdPaths)
        {
            return Task.Run(async () =>
            {
                try
                {
                    var snapshots = HyperVManager.GetSnapshotsTree(vmInfo.Host, vmInfo.VmId);
                    await UpdateSnapshotTreeUiAsync(snapshots, vmInfo.VmId).ConfigureAwait(false);
                    // The selection token is read after the tree is shown, so a later selection
                    // change cancels only the VHD and status refresh.
                    var ct = _cancellationTokenSourceSelectionChanged.Token;
                    if (!updateVhdPaths)
                        return;
                    // Unwrap makes the await wait for the inner async lambda to finish, not just
                    // for it to be scheduled.
                    await _uiFactory.StartNew(async () =>
                    {
                        var vmInfos = new List<VMInfo> { vmInfo };
                        await HyperVManager.GetVmStatusesAsync(vmInfos, ct);
                        await UpdateInfoPanelAsync(vmInfos, ct);
                        // The paths come as one string joined by "; ". For example, "a.vhdx;
                        // b.vhdx" becomes two entries, and empty pieces are dropped.
                        SetVhdPathLabel((await vmInfo.GetVhdPathAsync(ct)).Split(new[] { "; " }, StringSplitOptions.RemoveEmptyEntries));
                    }, ct).Unwrap();
                }
                catch (VmNotFoundException ex)
                {
                    Log.Debug(ex.Message);
                }
                catch (OperationCanceledException)
                {
                }
            });
        }

        #region VM Operations

        /// <summary>
        /// A running or paused VM is stopped before the revert and started again afterwards. A
        /// HyperVException is shown with operationName as the caption. The restart comes after the
        /// catch, so it also runs when the stop or revert threw a HyperVException. Any other
        /// exception skips it.
        /// </summary>
        private async Task RevertToSnapshotAsync(VMInfo vmInfo, Guid snapshotId, string operationName)
        {
            // The state is read before anything changes. Paused counts the same as running.
            var wasRunning = vmInfo.State.IsRunning() || vmInfo.State.IsPaused();
            try
            {
                if (wasRunning)
                    await HyperVManager.StopVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
                await HyperVManager.RevertVmAsync(vmInfo.Host, vmInfo.VmId, snapshotId).ConfigureAwait(false);
                await UpdateSnapshotTreeAsync(vmInfo, true).ConfigureAwait(false);
            }
            catch (HyperVException ex)
            {
                Log.Warn(ex.Message);
                ShowMessageBox(ex.Message, operationName, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            if (wasRunning)
                await HyperVManager.StartVmAsync(vmInfo.Host, vmInfo.VmId).ConfigureAwait(false);
        }

        /// <summary>
        /// Each selected VM gets the disc inserted. Errors are caught per VM inside
        /// InstallIntegrationServicesAsync.
        /// </summary>
        private async void OnInstallIntegrationServices(object sender, EventArgs e)
        {
            var vmInfos = GetVmInfosFromSender(sender);
            if (vmInfos != null)
                await vmInfos.ForEachAsync(vm => InstallIntegrationServicesAsync(vm));
        }

        private async Task InstallIntegrationServicesAsync(VMInfo vmInfo)
        {
            try
            {
                await HyperVManager.InsertIntegrationServicesDiscAsync(vmInfo.Host, vmInfo.VmId, vmInfo.GetVmInformation()).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Only these two exception types are shown to the user. Every other error is only
                // logged.
                if (ex is InvalidOperationException || ex is NotSupportedException)
                {
                    Log.Warn(ex.Message);
                    ShowMessageBox(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                else
                    Log.Error(ex);
            }
        }

        #endregion

    /// <summary>
    /// The toolbar and menu edit handlers share EditVmAsync with the settings handlers.
    /// </summary>
    private async void toolStripButtonEditVM_Click(object sender, EventArgs e)
    {
      await EditVmAsync(sender);
    }

    private async void editVMToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await EditVmAsync(sender);
    }

    /// <summary>
    /// The toolbar and menu move handlers both go to MoveVmsAsync with the same sender.
    /// </summary>
    private async void toolStripButtonMove_Click(object sender, EventArgs e)
    {
      await MoveVmsAsync(sender);
    }
    private async void moveVMToolStripMenuItem_Click(object sender, EventArgs e)
    {
      await MoveVmsAsync(sender);
    }

    private void reverseReplicationToolStripMenuItem_Click(object sender, EventArgs e)
    {
      var vmInfos = GetVmInfosFromSender(sender);
      // Single requires exactly one selected VM. Null is passed as the third argument to
      // InitiateReverseReplication.
      var vmInfo = vmInfos.Single();
      EnableReplication.InitiateReverseReplication(vmInfo, HyperVManager, null);
    }

        /// <summary>
        /// After the license check, works on exactly one VM. It picks one connected synthetic
        /// adapter, reads its guest configuration, lets the user edit it in IpAddressForm and
        /// writes it back.
        /// </summary>
        private async void SetupNetworkAdapterConfiguration(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.MaintenanceMode)) return;

            IReadOnlyList<VMInfo> infos;
            try
            {
                infos = GetVmInfosFromSender(sender);
                if (infos == null || infos.Count != 1) return;

                VMInfo info = infos.Single();
                List<NetworkAdapterId> adapterIds;
                using (new WaitCursor())
                {
                    // Listing the adapters blocks, so it runs under a wait cursor.
                    adapterIds = HyperVManager.GetEthernetSynthetic(info).ToList();
                }
                if (!adapterIds.Any())
                {
                    MessageBox.Show(Resources.VmHasNoNetworkAdapters, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Adapters whose switch is NotConnectedSwitchId cannot be configured and are left
                // out.
                List<NetworkAdapterId> connectedAdapterIds = adapterIds.Where(a => !a.SwitchId.Equals(NetworkSwitchId.NotConnectedSwitchId)).ToList();
                if (!connectedAdapterIds.Any())
                {
                    MessageBox.Show(Resources.VmHasNoConnectedNetworkAdapters, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // One connected adapter is used directly. With several, the user chooses one, and
                // cancelling the dialog ends the operation.
                NetworkAdapterId networkAdapterId = connectedAdapterIds.First();
                if (connectedAdapterIds.Count > 1)
                {
                    using (var form = new SelectNetworkAdapter(connectedAdapterIds))
                    {
                        if (form.ShowDialog() != DialogResult.OK) return;

                        networkAdapterId = form.SelectedAdapter;
                    }
                }

                GuestNetworkAdapterConfiguration configuration;
                using (var waitCursor = new WaitCursor())
                {
                    IReadOnlyList<GuestNetworkAdapterConfiguration> adapterConfigurations = HyperVManager.GetNetworkAdapterConfiguration(info, networkAdapterId);
                    // Only IPv4 and IPv4_v6 configurations are accepted;
                    // if none match, the user is told and nothing is written.
                    configuration = adapterConfigurations == null ? null : adapterConfigurations.FirstOrDefault(c => c.ProtocolIFType == ProtocolType.IPv4 || c.ProtocolIFType == ProtocolType.IPv4_v6);
                    if (null == configuration)
                    {
                        // The cursor is restored before the message box so the error isn't shown
                        // under a wait cursor.
                        waitCursor.Restore();
                        MessageBox.Show(Resources.AdapterNetworkConfigurationNotFound, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                using (var ipAddressForm = new IpAddressForm(configuration))
                {
                    if (ipAddressForm.ShowDialog() == DialogResult.OK)
                    {
                        // The configuration is cleared and rebuilt as plain IPv4, even when the
                        // one read was IPv4_v6.
                        configuration.Clear();

                        configuration.ProtocolIFType = ProtocolType.IPv4;
                        configuration.DHCPEnabled = ipAddressForm.IpAuto;

                        if (!configuration.DHCPEnabled)
                        {
                            configuration.IPAddresses = new[] {ipAddressForm.IpAddress.ToString()};
                            configuration.Subnets = new[] {ipAddressForm.SubnetMask.ToString()};
                            // A gateway equal to IPAddress(0) counts as not entered and gives an
                            // empty gateway list.
                            configuration.DefaultGateways = ipAddressForm.DefaultGateway.Equals(new IPAddress(0)) ? new string[0] : new[] {ipAddressForm.DefaultGateway.ToString()};
                        }
                        else
                        {
                            // With DHCP on, the static address, subnet and gateway lists are sent
                            // empty.
                            configuration.IPAddresses = new string[0];
                            configuration.Subnets = new string[0];
                            configuration.DefaultGateways = new string[0];
                        }

                        var dnsServers = new List<string>();
                        if (!ipAddressForm.DnsAuto)
                        {
                            if (!ipAddressForm.DnsPreferred.Equals(new IPAddress(0))) dnsServers.Add(ipAddressForm.DnsPreferred.ToString());
                            if (!ipAddressForm.DnsAlternate.Equals(new IPAddress(0))) dnsServers.Add(ipAddressForm.DnsAlternate.ToString());
                        }
                        configuration.DNSServers = dnsServers.ToArray();

                        try
                        {
                            bool isSuccess = await HyperVManager.SetNetworkAdapterConfiguration(info, configuration).ConfigureAwait(false);

                            // The VM list is refreshed whether the write succeeded or not. The
                            // failure message follows the refresh.
                            await UpdateVmListStateAsync(new[] { info }, true, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);

                            if (!isSuccess) MessageBox.Show(Resources.FailedToSetAdapterConfiguration, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch (HyperVException exception)
                        {
                            Log.Warn(exception.Message);
                            // A HyperVException from the write is reported with its message
                            // appended, and the method returns normally.
                            MessageBox.Show(string.Format("{0} Error: {1}", Resources.FailedToSetAdapterConfiguration, exception.Message), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                // Any other failure in the whole sequence is logged and reported generically.
                // Cancellation is ignored silently.
                Log.Error(exception);
                ProductInfo.MsgBoxErrorDetailsInLog(Resources.ErrorSetAdapterConfiguration);
            }
        }
    }
}
