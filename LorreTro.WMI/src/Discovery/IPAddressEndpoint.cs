/*
 * Describes a set of IP addresses as one endpoint: a single address, a from-to range, an address
 * with a dotted mask, or an address with a prefix length. TryParseIp and ParseAddresses turn text
 * into endpoints, ToString writes them back in the same forms, and Equals, GetHashCode and Clone
 * let endpoints be compared, stored in hash collections and copied. Members are data-contract
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;

// ReSharper disable NonReadonlyFieldInGetHashCode

namespace LorreTro.WMI.Discovery {

    /// <summary>
    /// IsReference makes the serializer keep object identity, so one endpoint referenced twice is
    /// written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public class IPAddressEndpoint : Endpoint, ICloneable {

        [DataMember]
        public IPAddress Addr1 { get; set; }

        [DataMember]
        public IPAddress Addr2 { get; set; }

        /// <summary>
        /// Prefix length, used only when AddrType is ipprefix.
        /// </summary>
        [DataMember]
        public byte Prefix;

        public IPAddressEndpoint() {
            AddrType = AddressType.single;
        }

        public IPAddressEndpoint(AddressType addrType, IPAddress address1, IPAddress address2)
            : this() {
            AddrType = addrType;
            Addr1 = address1;
            Addr2 = address2;
        }

        public override bool Equals(object obj) {
            var target = obj as IPAddressEndpoint;

            if (target == null)
                return false;

            var ok = AddrType == target.AddrType &&
                   Equals(Addr1, target.Addr1) && Equals(Addr2, target.Addr2);
            return ok;
        }

        public override int GetHashCode() {
            // Hashes the fields Equals compares, so equal endpoints hash alike in sets and
            // dictionaries.
            unchecked {
                int hash = AddrType.GetHashCode();
                hash = hash * 31 + (Addr1 == null ? 0 : Addr1.GetHashCode());
                hash = hash * 31 + (Addr2 == null ? 0 : Addr2.GetHashCode());
                return hash;
            }
        }

        /// <summary>
        /// Always hands back a non-null endpoint, even when it returns false. A '/' is checked for
        /// before '-', and each of those forms needs exactly two parts after splitting on the
        /// separator and spaces.
        /// </summary>
        public static bool TryParseIp(string str, out IPAddressEndpoint addr) {
            addr = new IPAddressEndpoint();
            bool res = false;

            if (str.IndexOf('/') > -1) {
                var addrs = str.Split(new[] { '/', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (addrs.Length == 2) {
                    IPAddress address1, address2 = null;
                    res = IPAddress.TryParse(addrs[0], out address1);
                    if (res) {
                        byte prefix;
                        res = byte.TryParse(addrs[1], out prefix);
                        if (res) {
                            addr.Prefix = prefix;
                            addr.AddrType = AddressType.ipprefix;
                        } else {
                            res = IPAddress.TryParse(addrs[1], out address2);
                            addr.AddrType = AddressType.mask;
                        }
                    }
                    addr.Addr1 = address1;
                    addr.Addr2 = address2;
                }
            } else if (str.IndexOf('-') > -1) {
                addr.AddrType = AddressType.range;
                var addrs = str.Split(new[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (addrs.Length == 2) {
                    IPAddress address1, address2 = null;
                    res = IPAddress.TryParse(addrs[0], out address1) && IPAddress.TryParse(addrs[1], out address2);
                    addr.Addr1 = address1;
                    addr.Addr2 = address2;
                }
            } else {
                addr.AddrType = AddressType.single;
                IPAddress address;
                res = IPAddress.TryParse(str, out address);
                addr.Addr1 = address;
            }
            return res;
        }

        /// <summary>
        /// Writes the same shapes TryParseIp reads, so a parsed endpoint prints back in a form that
        /// parses again.
        /// </summary>
        public override string ToString() {
            string result = string.Empty;
            switch (AddrType) {
                case AddressType.single:
                    result = Addr1.ToString();
                    break;
                case AddressType.range:
                    result = Addr1 + " - " + Addr2;
                    break;
                case AddressType.mask:
                    result = Addr1 + "/" + Addr2;
                    break;
                case AddressType.ipprefix:
                    result = $"{Addr1}/{Prefix}";
                    break;
            }
            return result;
        }

        public static List<IPAddressEndpoint> ParseAddresses(string addressesStr) {
            var ipEndpoints = new List<IPAddressEndpoint>();

            // Empty input, or the Any value compared ignoring case, gives an empty list.
            if (string.IsNullOrEmpty(addressesStr) || String.Compare(addressesStr, Any, StringComparison.OrdinalIgnoreCase) == 0)
                return ipEndpoints;

            // Entries are comma-separated with empty ones skipped; one bad entry throws, so the
            // caller gets either every endpoint or none.
            var ipAddresses = addressesStr.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var ipAddress in ipAddresses) {
                IPAddressEndpoint ip;
                if (TryParseIp(ipAddress, out ip))
                    ipEndpoints.Add(ip);
                else
                    throw new ArgumentException("IPAddresses");
            }
            return ipEndpoints;
        }

        /// <summary>
        /// The copy shares the original's IPAddress instances and carries Prefix over through the
        /// initializer.
        /// </summary>
        public object Clone() {
            return new IPAddressEndpoint(AddrType, Addr1, Addr2) {
                Prefix = Prefix
            };
        }
    }
}
