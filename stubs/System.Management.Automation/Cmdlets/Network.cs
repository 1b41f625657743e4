// Stands in for the NetAdapter and NetTCPIP PowerShell modules (Get-NetAdapter,
// Get-NetIPConfiguration, Get-NetIPAddress) in their plainest form, over the host's network
// adapters and their IP configuration (Win32_NetworkAdapter, Win32_NetworkAdapterConfiguration).
// Piped objects select the adapters by their InterfaceIndex (or ifIndex).
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Engine;
using System.Net;
using System.Net.Sockets;

namespace System.Management.Automation.Cmdlets
{
	internal static class Network
	{
		private static string Status(ManagementObject nic)
		{
			if (nic["NetEnabled"] is bool enabled && !enabled) return "Disabled";
			switch (Convert.ToUInt16(nic["NetConnectionStatus"] ?? (ushort)0))
			{
				case 2: return "Up";
				case 7: return "Disconnected";
				default: return "Not Present";
			}
		}

		private static List<ManagementObject> Adapters(string computer) =>
			Machine.Query(computer, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapter WHERE NetConnectionID IS NOT NULL");

		private static HashSet<uint> PipedIndexes(Cmdlet c)
		{
			if (c.Input.Count == 0) return null;
			return new HashSet<uint>(c.Input.Select(i => Values.GetMember(i, "InterfaceIndex") ?? Values.GetMember(i, "ifIndex"))
				.Where(v => v != null).Select(v => (uint)Values.ConvertTo(v, typeof(uint))));
		}

		private static string LinkSpeed(object bits)
		{
			ulong speed = Convert.ToUInt64(bits ?? 0UL);
			return speed >= 1000000000 ? $"{speed / 1000000000} Gbps" : speed >= 1000000 ? $"{speed / 1000000} Mbps" : $"{speed} bps";
		}

		[Cmdlet("Get-NetAdapter", "NetAdapter", "Name|ifAlias|InterfaceAlias:0", "InterfaceDescription|ifDesc", "InterfaceIndex|ifIndex", "Physical!", "IncludeHidden!", "CimSession", "ThrottleLimit")]
		private static void GetNetAdapter(Cmdlet c)
		{
			var piped = PipedIndexes(c);
			var names = c.Strs("Name");
			bool any = false;
			foreach (var nic in Adapters(c.Computer))
			{
				uint index = Convert.ToUInt32(nic["InterfaceIndex"] ?? 0u);
				if (piped != null && !piped.Contains(index)) continue;
				if (names != null && !names.Any(n => Values.Like(nic["NetConnectionID"], n))) continue;
				if (c.Has("InterfaceDescription") && !Values.Like(nic["Name"], c.Str("InterfaceDescription"))) continue;
				if (c.Has("InterfaceIndex") && !Values.AreEqual(index, c["InterfaceIndex"])) continue;
				if (c.Switch("Physical") && !(nic["PhysicalAdapter"] is bool ph && ph)) continue;
				any = true;
				string mac = ((string)nic["MACAddress"] ?? "").Replace(':', '-');
				c.Write(Cmdlet.Object(
					"Name", (string)nic["NetConnectionID"],
					"InterfaceDescription", (string)nic["Name"],
					"ifIndex", index,
					"InterfaceIndex", index,
					"Status", Status(nic),
					"MacAddress", mac,
					"LinkSpeed", LinkSpeed(nic["Speed"]),
					"DeviceID", (string)nic["GUID"],
					"InterfaceGuid", (string)nic["GUID"],
					"ifAlias", (string)nic["NetConnectionID"],
					"InterfaceAlias", (string)nic["NetConnectionID"],
					"Virtual", !(nic["PhysicalAdapter"] is bool p && p),
					"DriverDescription", (string)nic["Name"]));
			}
			if (!any && names != null && piped == null && !names.Any(n => n.IndexOf('*') >= 0))
				c.WriteError($"No MSFT_NetAdapter objects found with property 'Name' equal to '{string.Join(", ", names)}'.  Verify the value of the property and retry.",
					"CmdletizationQuery_NotFound_Name", ErrorCategory.ObjectNotFound, names[0]);
		}

		[Cmdlet("Get-NetIPConfiguration", "NetTCPIP", "InterfaceAlias:0", "InterfaceIndex", "All!", "Detailed!", "CimSession")]
		private static void GetNetIPConfiguration(Cmdlet c)
		{
			var configs = Machine.Query(c.Computer, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE");
			foreach (var nic in Adapters(c.Computer))
			{
				uint index = Convert.ToUInt32(nic["InterfaceIndex"] ?? 0u);
				var config = configs.FirstOrDefault(x => Convert.ToUInt32(x["InterfaceIndex"] ?? 0u) == index);
				if (config == null || !c.Switch("All") && Status(nic) != "Up") continue;
				if (c.Has("InterfaceAlias") && !Values.Like(nic["NetConnectionID"], c.Str("InterfaceAlias"))) continue;
				if (c.Has("InterfaceIndex") && !Values.AreEqual(index, c["InterfaceIndex"])) continue;
				var ips = (config["IPAddress"] as string[]) ?? new string[0];
				c.Write(Cmdlet.Object(
					"InterfaceAlias", (string)nic["NetConnectionID"],
					"InterfaceIndex", index,
					"InterfaceDescription", (string)nic["Name"],
					"IPv4Address", ips.Where(i => Family(i) == "IPv4").ToArray(),
					"IPv6Address", ips.Where(i => Family(i) == "IPv6" && !i.StartsWith("fe80", StringComparison.OrdinalIgnoreCase)).ToArray(),
					"IPv4DefaultGateway", config["DefaultIPGateway"] as string[],
					"DNSServer", config["DNSServerSearchOrder"] as string[]));
			}
		}

		private static string Family(string ip) =>
			IPAddress.TryParse(ip, out var a) ? a.AddressFamily == AddressFamily.InterNetworkV6 ? "IPv6" : "IPv4" : "IPv4";

		private static byte PrefixLength(string ip, string subnet)
		{
			if (byte.TryParse(subnet, out byte bits)) return bits;
			if (!IPAddress.TryParse(subnet, out var mask)) return Family(ip) == "IPv6" ? (byte)64 : (byte)32;
			return (byte)mask.GetAddressBytes().Sum(b => Convert.ToString(b, 2).Count(ch => ch == '1'));
		}

		[Cmdlet("Get-NetIPAddress", "NetTCPIP", "IPAddress:0", "InterfaceIndex|ifIndex", "InterfaceAlias|ifAlias", "AddressFamily", "PrefixOrigin", "CimSession")]
		private static void GetNetIPAddress(Cmdlet c)
		{
			var piped = PipedIndexes(c);
			var rows = new List<PSObject>();
			var nics = Adapters(c.Computer);
			foreach (var config in Machine.Query(c.Computer, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = TRUE"))
			{
				uint index = Convert.ToUInt32(config["InterfaceIndex"] ?? 0u);
				var nic = nics.FirstOrDefault(n => Convert.ToUInt32(n["InterfaceIndex"] ?? 0u) == index);
				if (nic == null) continue;
				var ips = (config["IPAddress"] as string[]) ?? new string[0];
				var subnets = (config["IPSubnet"] as string[]) ?? new string[0];
				bool dhcp = config["DHCPEnabled"] is bool d && d;
				for (int i = 0; i < ips.Length; i++)
				{
					string family = Family(ips[i]);
					string origin = ips[i].StartsWith("fe80", StringComparison.OrdinalIgnoreCase) ? "WellKnown" : dhcp && family == "IPv4" ? "Dhcp" : "Manual";
					rows.Add(Row(ips[i], index, (string)nic["NetConnectionID"], family, PrefixLength(ips[i], i < subnets.Length ? subnets[i] : null), origin));
				}
			}
			if (piped == null)
			{
				rows.Add(Row("::1", 1, "Loopback Pseudo-Interface 1", "IPv6", 128, "WellKnown"));
				rows.Add(Row("127.0.0.1", 1, "Loopback Pseudo-Interface 1", "IPv4", 8, "WellKnown"));
			}
			bool any = false;
			foreach (var row in rows)
			{
				uint index = (uint)row.Properties["InterfaceIndex"].Value;
				if (piped != null && !piped.Contains(index)) continue;
				if (c.Has("IPAddress") && !Values.Like(row.Properties["IPAddress"].Value, c.Str("IPAddress"))) continue;
				if (c.Has("InterfaceIndex") && !Values.AreEqual(index, c["InterfaceIndex"])) continue;
				if (c.Has("InterfaceAlias") && !Values.Like(row.Properties["InterfaceAlias"].Value, c.Str("InterfaceAlias"))) continue;
				if (c.Has("AddressFamily") && !Values.AreEqual(row.Properties["AddressFamily"].Value, c.Str("AddressFamily"))) continue;
				if (c.Has("PrefixOrigin") && !Values.AreEqual(row.Properties["PrefixOrigin"].Value, c.Str("PrefixOrigin"))) continue;
				any = true;
				c.Write(row);
			}
			if (!any && c.Has("IPAddress") && piped == null)
				c.WriteError($"No matching MSFT_NetIPAddress objects found by CIM query for instances of the ROOT/StandardCimv2/MSFT_NetIPAddress class on the  CIM server: SELECT * FROM MSFT_NetIPAddress  WHERE ((IPAddress LIKE '{c.Str("IPAddress")}')). Verify query parameters and retry.",
					"CmdletizationQuery_NotFound", ErrorCategory.ObjectNotFound, c.Str("IPAddress"));
		}

		private static PSObject Row(string ip, uint index, string alias, string family, byte prefix, string origin) =>
			Cmdlet.Object("IPAddress", ip, "InterfaceIndex", index, "InterfaceAlias", alias, "AddressFamily", family, "Type", "Unicast",
				"PrefixLength", prefix, "PrefixOrigin", origin, "SuffixOrigin", origin == "Dhcp" ? "Dhcp" : origin == "WellKnown" ? "WellKnown" : "Manual",
				"AddressState", "Preferred", "SkipAsSource", false);
	}
}
