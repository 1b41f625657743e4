using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.HyperVManager.Plugin.Properties;
using LorreTro.Manager.Interfaces;
using System.Net;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.Virtualization.Replication;

namespace LorreTro.HyperVManager.Plugin
{
    public partial class DevxHyperVManagerPlugin
    {
        #region Private Methods

        /// <summary>
        /// Async void handler; exceptions from MoveStorageAsync are not observed by any caller.
        /// </summary>
        private async void MoveStorage(object sender)
        {
            await MoveStorageAsync(sender).ConfigureAwait(false);
        }

        private async void AddVmToClusterAsync(object sender, EventArgs e)
        {
            // Calls the overload taking only the sender; the EventArgs parameter is what separates
            // this handler from that overload.
            await AddVmToClusterAsync(sender);
        }

        private async void RemoveVmFromClusterAsync(object sender, EventArgs e)
        {
            await RemoveVmFromClusterAsync(sender);
        }

        private async void SetupNetworkAdapterConfiguration(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.MaintenanceMode)) return;

            IReadOnlyList<VMInfo> infos;
            try
            {
                infos = GetVmInfosFromSender(sender);
                // The dialog edits exactly one VM; with no selection or several selected VMs the
                // command does nothing.
                if (infos == null || infos.Count != 1) return;

                VMInfo info = infos.Single();
                List<NetworkAdapterId> adapterIds;
                using (new WaitCursor())
                {
                    adapterIds = HyperVManager.GetEthernetSynthetic(info).ToList();
                }
                if (!adapterIds.Any())
                {
                    MessageBox.Show(Resources.VmHasNoNetworkAdapters, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                // Adapters attached to the "not connected" switch cannot carry a guest
                // configuration, so only connected ones are offered.
                List<NetworkAdapterId> connectedAdapterIds = adapterIds.Where(a => !a.SwitchId.Equals(NetworkSwitchId.NotConnectedSwitchId)).ToList();
                if (!connectedAdapterIds.Any())
                {
                    MessageBox.Show(Resources.VmHasNoConnectedNetworkAdapters, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }

                NetworkAdapterId networkAdapterId = connectedAdapterIds.First();
                // The selection dialog appears only when there is a choice; a single connected
                // adapter is used directly.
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
                    // Only configurations whose protocol type casts to 4096 or 4098 are accepted;
                    // if none match, the user is told and nothing is written.
                    configuration = adapterConfigurations == null ? null : adapterConfigurations.FirstOrDefault(c => (int)c.ProtocolIFType == 4096 || (int)c.ProtocolIFType == 4098);
                    if (null == configuration)
                    {
                        // The wait cursor is restored before the message box so the dialog is not
                        // shown under a busy cursor; disposing the WaitCursor afterwards happens
                        // on return.
                        waitCursor.Restore();
                        MessageBox.Show(Resources.AdapterNetworkConfigurationNotFound, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                using (var ipAddressForm = new IpAddressForm(configuration))
                {
                    if (ipAddressForm.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen configuration is cleared and then rebuilt from the form, so
                        // any field not set below is left as Clear() leaves it.
                        configuration.Clear();

                        configuration.ProtocolIFType = ProtocolType.IPv4;
                        configuration.DHCPEnabled = ipAddressForm.IpAuto;

                        if (!configuration.DHCPEnabled)
                        {
                            configuration.IPAddresses = new[] {ipAddressForm.IpAddress.ToString()};
                            configuration.Subnets = new[] {ipAddressForm.SubnetMask.ToString()};
                            configuration.DefaultGateways = ipAddressForm.DefaultGateway.Equals(new IPAddress(0)) ? new string[0] : new[] {ipAddressForm.DefaultGateway.ToString()};
                        }
                        else
                        {
                            configuration.IPAddresses = new string[0];
                            configuration.Subnets = new string[0];
                            configuration.DefaultGateways = new string[0];
                        }

                        var dnsServers = new List<string>();
                        if (!ipAddressForm.DnsAuto)
                        {
                            // Zero DNS addresses are skipped, so entering only an alternate server
                            // yields a single-entry list; with DnsAuto set the list stays empty.
                            if (!ipAddressForm.DnsPreferred.Equals(new IPAddress(0))) dnsServers.Add(ipAddressForm.DnsPreferred.ToString());
                            if (!ipAddressForm.DnsAlternate.Equals(new IPAddress(0))) dnsServers.Add(ipAddressForm.DnsAlternate.ToString());
                        }
                        configuration.DNSServers = dnsServers.ToArray();

                        try
                        {
                            bool isSuccess = await HyperVManager.SetNetworkAdapterConfiguration(info, configuration).ConfigureAwait(false);

                            // The summary is refreshed before the failure message is shown, so it
                            // runs whether or not the set succeeded.
                            await UpdateSummaryInformationAsync(info, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);

                            if (!isSuccess) MessageBox.Show(Resources.FailedToSetAdapterConfiguration, ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                        catch (HyperVException exception)
                        {
                            Log.Warn(exception.Message);
                            MessageBox.Show(string.Format("{0} Error: {1}", Resources.FailedToSetAdapterConfiguration, exception.Message), ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                        }
                    }
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception exception)
            {
                Log.Error(exception);
                ProductInfo.MsgBoxErrorDetailsInLog(Resources.ErrorSetAdapterConfiguration);
            }
        }

        private async void EnableReplication(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.UnlimitedReplication)) return;

            IReadOnlyList<VMInfo> infos = GetVmInfosFromSender(sender);
            // Single() throws unless exactly one VM is selected, and this handler has no catch
            // around it.
            VMInfo info = infos.Single();

            string customHost = null;
            Host destination;
            using (var form = new SelectHost(Info, info))
            {
                if (form.ShowDialog() != DialogResult.OK) return;

                destination = form.SelectedHost;
                // A null selected host means the user typed a host name instead of picking a known
                // one.
                if (destination == null) customHost = form.CustomHost;
            }

            using (var dialog = new EnableReplication(info, destination, customHost, HyperVManager, global::LorreTro.HyperVManager.Plugin.EnableReplication.EnableReplicationMode.Initial, null))
            {
                if (dialog.ShowDialog() != DialogResult.OK) return;

                await UpdateReplicationInfoPanelAsync(info, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
            }
        }

        private async void RemoveReplication(object sender, EventArgs e)
        {
            if (HyperVManager.LicenseHelper.BlockInFreeVersion(Feature.UnlimitedReplication)) return;

            IReadOnlyList<VMInfo> infos = GetVmInfosFromSender(sender);
            VMInfo info = infos.Single();

            VmReplicationInfo replication = await HyperVManager.GetVmReplicationInfoAsync(info);
            if (null == replication) return;

            // Without an extended replica there is nothing to choose, so only the main
            // relationship is removed and no dialog is shown.
            SelectedExtendedReplicaType type = SelectedExtendedReplicaType.Main;
            if (replication.ExtendedReplica != null)
            {
                using (var dialog = new RemoveReplicationDialog(replication))
                {
                    if (dialog.ShowDialog() != DialogResult.OK) return;

                    type = dialog.SelectedType;
                }
            }

            if (type == SelectedExtendedReplicaType.All)
            {
                // For All, the extended replica is removed first and the main relationship second,
                // using the same replication info for both calls.
                await HyperVManager.RemoveReplicationAsync(info, replication, true);
                await HyperVManager.RemoveReplicationAsync(info, replication, false);
            }
            else
            {
                // The boolean selects the extended replica when true and the main relationship
                // when false.
                await HyperVManager.RemoveReplicationAsync(info, replication, type == SelectedExtendedReplicaType.Extended);
            }

            await UpdateReplicationInfoPanelAsync(info, _cancellationTokenSourceObjectChanged.Token).ConfigureAwait(false);
        }

        #endregion
    }
}
