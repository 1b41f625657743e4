/*
 * Represents IP address endpoints that can be serialized as data contracts, and turns their text
 * forms into objects and back. TryParseIP reads one entry as a single address, a range "a - b", a
 * prefix "a/n" or a mask "a/m", choosing the kind from the separator it finds. ParseAddresses
 * splits a comma-separated list and sends each entry through TryParseIP. ToString writes each kind
 * back in the same separator style. Equals and GetHashCode use the same four fields, so equal
 * endpoints hash alike.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Net;
using LorreTro.CommonHelpers;

namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// IsReference = true makes the data contract serializer keep object identity, so one instance
    /// referenced twice is written once and referenced by id.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class Endpoint
    {
        /// <summary>
        /// ParseAddresses matches this word ignoring case and returns an empty list for it.
        /// </summary>
        protected const string Any = "Any";
        [DataMember]
        public AddressType addrType { get; set; }
    }

    [DataContract(IsReference = true)]
    public class IPAddressEndpoint : Endpoint
    {
        /// <summary>
        /// Defaults to single, so an endpoint created here is a single address until something else
        /// sets the type.
        /// </summary>
        public IPAddressEndpoint()
        {
            addrType = AddressType.single;
        }

        public IPAddressEndpoint(AddressType addrType, IPAddress address1, IPAddress address2)
            :this()
        {
            this.addrType = addrType;
            this.addr1 = address1;
            this.addr2 = address2;
        }

        [DataMember]
        public IPAddress addr1 { get; set; }
        [DataMember]
        public IPAddress addr2 { get; set; }

        [DataMember]
        public byte Prefix;

        /// <summary>
        /// Compares type, both addresses and Prefix. GetHashCode uses the same fields, so two
        /// equal endpoints hash alike in sets or dictionary keys.
        /// </summary>
        public override bool Equals(object obj)
        {
            IPAddressEndpoint rhs = obj as IPAddressEndpoint;
            if (null == rhs)
            {
                return false;
            }
            bool equal = true;
            equal = (addrType == rhs.addrType
                   && Object.Equals(addr1, rhs.addr1)
                   && Object.Equals(addr2, rhs.addr2)
                   && Prefix == rhs.Prefix);
            return equal;
        }

        public override int GetHashCode()
        {
            // Multiply-by-31 mixing over the same fields Equals compares; unchecked lets the sum
            // wrap on overflow, and null addresses add 0.
            unchecked
            {
                int hash = addrType.GetHashCode();
                hash = hash * 31 + (addr1 == null ? 0 : addr1.GetHashCode());
                hash = hash * 31 + (addr2 == null ? 0 : addr2.GetHashCode());
                hash = hash * 31 + Prefix;
                return hash;
            }
        }

        /// <summary>
        /// The out value is always a new endpoint, even when this returns false. A '/' is tested
        /// before a '-', so any text holding a slash is read as a prefix or mask.
        /// </summary>
        public static bool TryParseIP(string str, out IPAddressEndpoint addr)
        {
            addr = new IPAddressEndpoint();
            bool parsed = false;
            if (str.IndexOf('/') > -1) //ipprefix or mask
            {
                string[] addrparts = str.Split(new char[] { '/', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (addrparts.Length == 2)
                {
                    IPAddress ip1;
                    IPAddress ip2 = null;
                    parsed = IPAddress.TryParse(addrparts[0], out ip1);
                    if (parsed)
                    {
                        byte bt;
                        parsed = byte.TryParse(addrparts[1], out bt);
                        if (parsed)
                        {
                            addr.Prefix = bt;
                            addr.addrType = AddressType.ipprefix;
                        }
                        else
                        {
                            parsed = IPAddress.TryParse(addrparts[1], out ip2);
                            addr.addrType = AddressType.mask;
                        }
                    }

                    // Assigned even when parsing failed, so addr1 may be null on a false result.
                    addr.addr1 = ip1;
                    addr.addr2 = ip2;
                }
            }
            else if (str.IndexOf('-') > -1) //ip range
            {
                // The type is set before the part count is checked, so a failed range entry still
                // comes back typed as range.
                addr.addrType = AddressType.range;
                String[] addrparts = str.Split(new char[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (addrparts.Length == 2)
                {
                    IPAddress ip1;
                    IPAddress ip2 = null;
                    parsed = (IPAddress.TryParse(addrparts[0], out ip1)
                            && IPAddress.TryParse(addrparts[1], out ip2));
                    addr.addr1 = ip1;
                    addr.addr2 = ip2;
                }
            }
            else //single IP
            {
                addr.addrType = AddressType.single;
                IPAddress ip1;
                parsed = IPAddress.TryParse(str, out ip1);
                addr.addr1 = ip1;
            }
            return parsed;
        }

        public override string ToString()
        {
            string addrStr = string.Empty;
            switch (addrType)
            {
                case AddressType.single:
                    {
                        addrStr = addr1.ToString();
                        break;
                    }
                case AddressType.range:
                    {
                        // The spaced " - " form still parses back, because TryParseIP also splits
                        // on spaces.
                        addrStr = addr1.ToString() + " - " + addr2.ToString();
                        break;
                    }
                case AddressType.mask:
                    {
                        addrStr = addr1.ToString() + "/" + addr2.ToString();
                        break;
                    }
                case AddressType.ipprefix:
                    {
                        addrStr = string.Format("{0}/{1}", addr1, Prefix);
                        break;
                    }
            }
            return addrStr;
        }

        public static List<IPAddressEndpoint> ParseAddresses(string addressesStr)
        {
            List<IPAddressEndpoint> addresses = new List<IPAddressEndpoint>();
            if (string.IsNullOrEmpty(addressesStr) || string.Compare(addressesStr, Any, StringComparison.OrdinalIgnoreCase) == 0)
            {
                return addresses;
            }
            var addrs = addressesStr.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
            IPAddressEndpoint addr;
            foreach (string s in addrs)
            {
                if (TryParseIP(s, out addr))
                {
                    addresses.Add(addr);
                }
                else
                {
                    // One bad entry throws, and no partial list is returned.
                    throw new ArgumentException("IPAddresses");
                }
            }
            return addresses;
        }
    }

}
