/*
 * Holds a virtual machine ID with its IP and MAC address lists, built either from ready
 * collections or from comma-separated strings.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;

using LorreTro.CommonHelpers.CommonData;

namespace LorreTro.RulesManagement
{
    public class VMIPMAC
    {
        public VMIPMAC(Guid VMId)
        {
            this.VMId = VMId;
        }

        public VMIPMAC(Guid VMId, Collection<IPAddress> IPAddresses, Collection<MACAddress> MACAddresses)
            : this(VMId)
        {
            this.IPAddresses = IPAddresses;
            this.MACAddresses = MACAddresses;
        }

        public VMIPMAC(Guid VM, string IPAddresses, string MACAddresses)
            : this(VM)
        {
            this.IPAddresses = ParseAddresses(IPAddresses);
            this.MACAddresses = ParseMACAddresses(MACAddresses);
        }

        internal static Collection<IPAddress> ParseAddresses(string addressesStr)
        {
            if (addressesStr == null)
                return null;

            Collection<IPAddress> addresses = new Collection<IPAddress>();

            if (String.IsNullOrEmpty(addressesStr))
                return addresses;

            string[] addrArr = addressesStr.Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string addr in addrArr)
            {
                addresses.Add(IPAddress.Parse(addr));
            }

            return addresses;
        }

        /// <summary>
        /// Null gives null and an empty string gives an empty collection. Entries are split only on
        /// commas, with an optional following space, not on bare spaces, and each entry goes whole
        /// to MACAddress.Parse.
        /// </summary>
        internal static Collection<MACAddress> ParseMACAddresses(string MACAddressesStr)
        {
            if (MACAddressesStr == null)
                return null;

            Collection<MACAddress> MACAddresses = new Collection<MACAddress>();

            if (String.IsNullOrEmpty(MACAddressesStr))
                return MACAddresses;

            string[] MACArr = MACAddressesStr.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string addr in MACArr)
            {
                MACAddresses.Add(MACAddress.Parse(addr));
            }

            return MACAddresses;
        }

        public Guid VMId { get; private set; }
        public Collection<IPAddress> IPAddresses { get; private set; }
        public Collection<MACAddress> MACAddresses { get; private set; }
    }
}
