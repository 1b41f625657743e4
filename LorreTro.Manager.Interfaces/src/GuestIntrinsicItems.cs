/*
 * Turns the key/value items a guest reports into a domain name and address strings, and can
 * refresh the addresses from the guest's network adapter configuration. The constructor looks up
 * each key by property name; values ending in the Msvm_GuestNetworkAdapterConfiguration marker
 * count as deprecated, become null and set HasDeprecated. The Hyper-V overload of UpdateAddresses
 * collects adapter configurations and hands them to the list overload, which parses IP addresses
 * and overwrites the RDP and network fields. EndPoints joins the non-empty values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

using log4net;

using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Helpers;

namespace LorreTro.Manager.Interfaces
{
    public class GuestIntrinsicItems
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The keys equal the property names through nameof, so renaming a property changes the key
        /// that is looked up.
        /// </summary>
        private const string GuestItemFullyQualifiedDomainName = nameof(FullyQualifiedDomainName);
        private const string GuestItemRDPAddressIPv4 = nameof(RDPAddressIPv4);
        private const string GuestItemRDPAddressIPv6 = nameof(RDPAddressIPv6);
        private const string GuestItemNetworkAddressIPv4 = nameof(NetworkAddressIPv4);
        private const string GuestItemNetworkAddressIPv6 = nameof(NetworkAddressIPv6);

        private const string Separator = ";";

        public bool HasDeprecated { get; private set; }

        public string FullyQualifiedDomainName { get; }

        public string RDPAddressIPv4 { get; private set; }

        public string RDPAddressIPv6 { get; private set; }

        public string NetworkAddressIPv4 { get; private set; }

        public string NetworkAddressIPv6 { get; private set; }

        public GuestIntrinsicItems(IDictionary<string, string> guestIntrinsicItems)
        {
            FullyQualifiedDomainName = GetValue(guestIntrinsicItems, GuestItemFullyQualifiedDomainName);
            RDPAddressIPv4 = GetValue(guestIntrinsicItems, GuestItemRDPAddressIPv4);
            RDPAddressIPv6 = GetValue(guestIntrinsicItems, GuestItemRDPAddressIPv6);
            NetworkAddressIPv4 = GetValue(guestIntrinsicItems, GuestItemNetworkAddressIPv4);
            NetworkAddressIPv6 = GetValue(guestIntrinsicItems, GuestItemNetworkAddressIPv6);
        }

        /// <summary>
        /// With the FQDN "a", the IPv4 address "x" and the rest null, the result is "a;x".
        /// </summary>
        public string EndPoints => string.Join(Separator, new[]
            {FullyQualifiedDomainName, RDPAddressIPv4, RDPAddressIPv6, NetworkAddressIPv4, NetworkAddressIPv6}
            .Where(s => !string.IsNullOrEmpty(s))
        );

        public void UpdateAddresses(IEnumerable<GuestNetworkAdapterConfiguration> adapterConfigurations)
        {
            var addresses = new List<IPAddress>();
            // Only IPv4, IPv6 and dual-stack adapter configurations are read.
            var filteredCa = adapterConfigurations.Where(c =>
                c.ProtocolIFType == ProtocolType.IPv4 ||
                c.ProtocolIFType == ProtocolType.IPv6 ||
                c.ProtocolIFType == ProtocolType.IPv4_v6);
            foreach (string address in filteredCa.SelectMany(c => c.IPAddresses))
            {
                try
                {
                    // Strings that fail to parse are skipped, so one bad entry does not stop the
                    // update.
                    addresses.Add(IPAddress.Parse(address));
                }
                catch
                {
                    // Empty by design.
                }
            }

            // If nothing parsed, the previous values stay. Otherwise a family with no addresses
            // becomes an empty string.
            if (addresses.Any())
            {
                // The RDP and network fields get the same joined list.
                RDPAddressIPv4 = NetworkAddressIPv4 = string.Join(Separator,
                    addresses.Where(i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork));
                RDPAddressIPv6 = NetworkAddressIPv6 = string.Join(Separator,
                    addresses.Where(i => i.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6));
            }
        }

        public void UpdateAddresses(IHyperVManager hyperVManager, VMInfo vmInfo)
        {
            try
            {
                var namesOfEthOnlVm = hyperVManager.GetEthernetSynthetic(vmInfo).ToList();
                var adapterConfigurations = new List<GuestNetworkAdapterConfiguration>();
                foreach (var netAdapterId in namesOfEthOnlVm)
                {
                    var netAdapterConfs = hyperVManager.GetNetworkAdapterConfiguration(vmInfo, netAdapterId);
                    // A null configuration for any adapter ends the whole update, and nothing
                    // collected so far is applied.
                    if (netAdapterConfs == null)
                        return;
                    adapterConfigurations.AddRange(netAdapterConfs);
                }

                UpdateAddresses(adapterConfigurations);
            }
            catch (Exception e)
            {
                // Failures are logged as warnings and not rethrown, leaving the current values in
                // place.
                Log.Warn(ErrorHelper.GetDetailedErrorMessage(e, $"{nameof(UpdateAddresses)} failed"));
            }
        }

        private string GetValue(IDictionary<string, string> guestIntrinsicItems, string valueName)
        {
            string value;
            // A missing key and a deprecated value both give null.
            return (guestIntrinsicItems.TryGetValue(valueName, out value) && !IsDeprecatedValue(value)) ? value : null;
        }

        private bool IsDeprecatedValue(string value)
        {
            bool result = !string.IsNullOrEmpty(value) && value.EndsWith(@"Msvm_GuestNetworkAdapterConfiguration.");
            // The OR keeps the flag set once any value has been found deprecated.
            HasDeprecated |= result;
            return result;
        }
    }
}
