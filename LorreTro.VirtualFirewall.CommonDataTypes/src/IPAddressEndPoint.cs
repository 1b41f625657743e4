/*
 * Represents one firewall address endpoint as a single IP, a range, an address with mask, or an
 * address with prefix length, chosen by addrType. TryParseIP turns one text entry into an
 * endpoint, and ParseAddresses splits a comma list and feeds each entry through it. ToString
 * writes each form back in the layout the parser reads, while Equals and GetHashCode compare the
 * type, both addresses and the prefix.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
	[DataContract(IsReference = true)]
	public class IPAddressEndpoint : Endpoint, ICloneable
	{
		public IPAddressEndpoint() : base()
		{
			this.addrType = AddressType.single;
		}

		public IPAddressEndpoint(AddressType addrType, IPAddress address1, IPAddress address2)
			: this()
		{
			this.addrType = addrType;
			this.addr1 = address1;
			this.addr2 = address2;
		}

		#region Properties

		[DataMember]
        public IPAddress addr1 { get; set; }

		[DataMember]
        public IPAddress addr2 { get; set; }

		[DataMember]
        public byte Prefix;

		#endregion

		/// <summary>
		/// Equal only when type, both addresses and the prefix all match; object.Equals lets either
		/// address be null on both sides.
		/// </summary>
		public override bool Equals(object obj)
		{
			IPAddressEndpoint ep = obj as IPAddressEndpoint;
			if (ep == null)
			{
				return false;
			}

			bool bCompare = true;
			bCompare = (this.addrType == ep.addrType &&
				object.Equals(this.addr1, ep.addr1) &&
				object.Equals(this.addr2, ep.addr2) &&
				this.Prefix == ep.Prefix);

			return bCompare;
		}

		/// <summary>
		/// Hashes the same four fields Equals compares, so equal endpoints hash alike; unchecked
		/// lets the multiply by 31 wrap instead of throwing.
		/// </summary>
		public override int GetHashCode()
		{
			unchecked
			{
				int hash = addrType.GetHashCode();
				hash = hash * 31 + (addr1 == null ? 0 : addr1.GetHashCode());
				hash = hash * 31 + (addr2 == null ? 0 : addr2.GetHashCode());
				hash = hash * 31 + Prefix;
				return hash;
			}
		}

		public static bool TryParseIP(string str, out IPAddressEndpoint addr)
		{
			addr = new IPAddressEndpoint();
			bool bRes = false;
			if (str.IndexOf('/') > -1)
			{
				string[] ips = str.Split(new char[] { '/', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (ips.Length == 2)
				{
					IPAddress ip1, ip2 = null;
					byte prefix = 0;
					bRes = IPAddress.TryParse(ips[0], out ip1);
					if (bRes)
					{
						// A second part that fits in a byte is taken as a prefix length; any other
						// text is tried as a mask address.
						bRes = byte.TryParse(ips[1], out prefix);
						if (bRes)
						{
							addr.Prefix = prefix;
							addr.addrType = AddressType.ipprefix;
						}
						else
						{
							bRes = IPAddress.TryParse(ips[1], out ip2);
							addr.addrType = AddressType.mask;
						}
					}
					addr.addr1 = ip1;
					addr.addr2 = ip2;
				}
			}
			else if (str.IndexOf('-') > -1)
			{
				addr.addrType = AddressType.range;

				string[] ips = str.Split(new char[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (ips.Length == 2)
				{
					IPAddress ip1, ip2 = null;
					bRes = (IPAddress.TryParse(ips[0], out ip1) && IPAddress.TryParse(ips[1], out ip2));
					addr.addr1 = ip1;
					addr.addr2 = ip2;
				}
			}
			else
			{
				addr.addrType = AddressType.single;
				IPAddress ip1;
				bRes = IPAddress.TryParse(str, out ip1);
				addr.addr1 = ip1;
			}

			return bRes;
		}

		public override string ToString()
		{
			// Types with no case here fall through to an empty string.
			string addrs = string.Empty;
			switch(this.addrType)
			{
				case (AddressType.single):
					addrs = this.addr1.ToString();
					break;
				case (AddressType.range):
					addrs = this.addr1.ToString() + " - " + this.addr2.ToString();
					break;
				case (AddressType.mask):
					addrs = this.addr1.ToString() + "/" + this.addr2.ToString();
					break;
				case (AddressType.ipprefix):
					addrs = string.Format("{0}/{1}", this.addr1, this.Prefix);
					break;
			}
			return addrs;
		}

		public static List<IPAddressEndpoint> ParseAddresses(string addressesStr)
		{
			List<IPAddressEndpoint> addresses = new List<IPAddressEndpoint>();
			if (string.IsNullOrEmpty(addressesStr) || string.Compare(addressesStr, Any, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return addresses; // For Any return empty list
			}

			string[] strArray = addressesStr.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
			IPAddressEndpoint addr;
			foreach (string str in strArray)
			{
				if (TryParseIP(str, out addr))
				{
					addresses.Add(addr);
				}
				else
				{
					throw new ArgumentException("IPAddresses");
				}
			}
			return addresses;

		}

		/// <summary>
		/// The copy refers to the same IPAddress objects as this endpoint.
		/// </summary>
		public object Clone()
		{
			return new IPAddressEndpoint(this.addrType, this.addr1, this.addr2)
			{
				Prefix = this.Prefix
			};
 		}
	}
}
