using System;
using System.Net;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// A subnet of the live migration networks ("10.0.0.0/24", "::0/0") with the tag its entry
    /// carries (MigrationSettings.AnyIpTag or SpecificIpTag).
    /// </summary>
    public class NetworkAddress
    {
        /// <exception cref="FormatException">The text is no address, or the prefix does not fit it.</exception>
        public NetworkAddress(string addressWithPrefix, string tag)
        {
            VirtualSystemMigrationService.ParseSubnetString(addressWithPrefix, out var address, out var prefixLength);
            Address = address;
            PrefixLength = prefixLength;
            Tag = tag;
        }

        public NetworkAddress(string address, byte prefixLength)
        {
            Address = address;
            PrefixLength = prefixLength;
        }

        public string Address { get; }

        public byte PrefixLength { get; }

        public string Tag { get; }

        public string AddressWithPrefix => $"{Address}/{PrefixLength}";

        /// <summary>
        /// The same subnet: equal prefix lengths and addresses, however written ("::" and "::0").
        /// </summary>
        public bool IsMatch(NetworkAddress other)
        {
            if (other == null || PrefixLength != other.PrefixLength) return false;
            return IPAddress.TryParse(Address, out var address) && IPAddress.TryParse(other.Address, out var otherAddress)
                ? address.Equals(otherAddress)
                : string.Equals(Address, other.Address, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            return AddressWithPrefix;
        }
    }
}
