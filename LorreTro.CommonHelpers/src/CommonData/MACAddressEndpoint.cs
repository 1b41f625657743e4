using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LorreTro.CommonHelpers.CommonData
{
	/// <summary>
	/// Represents one MAC address (mac) or an inclusive pair (macRange).
	/// </summary>
	[DataContract(IsReference = true)]
	public class MACAddressEndpoint : Endpoint, ICloneable
	{
		public MACAddressEndpoint() : base()
		{
			this.addrType = AddressType.mac;
		}

		#region Properties

		[DataMember]
		public MACAddress mac1 { get; set; }

		[DataMember]
		public MACAddress mac2 { get; set; }

		#endregion

		/// <summary>
		/// Compares by value, but GetHashCode uses the base hash, so equal endpoints need not hash
		/// alike in dictionaries or sets.
		/// </summary>
		public override bool Equals(object obj)
		{
			MACAddressEndpoint ep = obj as MACAddressEndpoint;
			if (ep == null)
			{
				return false;
			}

			bool bCompare = true;
			bCompare = (this.addrType == ep.addrType &&
				object.Equals(this.mac1, ep.mac1) &&
				object.Equals(this.mac2, ep.mac2));

			return bCompare;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		internal static bool TryParseMAC(string str, out MACAddressEndpoint addr)
		{
			addr = new MACAddressEndpoint();

			bool bRes = false;
			// Any hyphen means a range, so a MAC written as "aa-bb-cc-dd-ee-ff" is split into six
			// parts and rejected.
			if (str.IndexOf('-') > -1)
			{
				addr.addrType = AddressType.macRange;

				string[] macs = str.Split(new char[] { '-', ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (macs.Length == 2)
				{
					// mac2 stays null if the first address fails, since && skips the second parse.
					MACAddress mac1, mac2 = null;
					bRes = (MACAddress.TryParse(macs[0], out mac1) && MACAddress.TryParse(macs[1], out mac2));
					addr.mac1 = mac1;
					addr.mac2 = mac2;
				}
			}
			else
			{
				addr.addrType = AddressType.mac;
				MACAddress mac1;
				bRes = MACAddress.TryParse(str, out mac1);
				addr.mac1 = mac1;
			}

			return bRes;
		}

		/// <summary>
		/// Types other than mac and macRange print as an empty string.
		/// </summary>
		public override string ToString()
		{
			string addrs = string.Empty;
			switch (this.addrType)
			{
				case (AddressType.mac):
					addrs = this.mac1.ToString();
					break;
				case (AddressType.macRange):
					addrs = this.mac1.ToString() + " - " + this.mac2.ToString();
					break;
			}
			return addrs;
		}

		public static List<MACAddressEndpoint> ParseMACAddresses(string addressesStr)
		{
			List<MACAddressEndpoint> addresses = new List<MACAddressEndpoint>();
			// Null, empty or "Any" in any case yields an empty list, which stands for any address.
			if (string.IsNullOrEmpty(addressesStr) || string.Compare(addressesStr, Any, StringComparison.OrdinalIgnoreCase) == 0)
			{
				return addresses; // For Any return empty list
			}

			// Items are comma-separated; one bad item throws and discards the whole list.
			string[] strArray = addressesStr.Split(new string[] { ", ", "," }, StringSplitOptions.RemoveEmptyEntries);
			MACAddressEndpoint addr;
			foreach (string str in strArray)
			{
				if (TryParseMAC(str, out addr))
				{
					addresses.Add(addr);
				}
				else
				{
					throw new ArgumentException("MACAddresses");
				}
			}
			return addresses;

		}

		/// <summary>
		/// Shallow copy: both clones share the same MACAddress objects.
		/// </summary>
		public object Clone()
		{
			return new MACAddressEndpoint()
			{ 
				addrType = this.addrType, 
				mac1 = this.mac1, 
				mac2 = this.mac2 
			};
		}
	}
}
