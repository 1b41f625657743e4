// Stands in for the Hyper-V PowerShell module (Get-VMSwitch, New-VMSwitch, Remove-VMSwitch,
// Get-VMSwitchExtension, Get/Add/Set/Remove-VMNetworkAdapter -ManagementOS) in their plainest
// form, over the Hyper-V model of the host (root\virtualization\v2). A switch's ports are
// Msvm_EthernetSwitchPort (Msvm_SystemDevice of the switch) with their
// Msvm_EthernetPortAllocationSettingData (Msvm_ElementSettingData), whose HostResource is the
// physical adapter (Msvm_ExternalEthernetPort) or, for the management operating system, the
// host (Msvm_ComputerSystem); that port's Address is the MAC of its Msvm_InternalEthernetPort.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management.Automation.Engine;

namespace System.Management.Automation.Cmdlets
{
	internal static class HyperV
	{
		private const string V2 = Machine.Virtualization;

		private static readonly string[] BandwidthModes = { "Default", "Weight", "Absolute", "None" };

		private static string Target(Cmdlet c) => c.Strs("ComputerName")?.FirstOrDefault() ?? c.Computer;

		private sealed class Port
		{
			public ManagementObject SwitchPort;
			public ManagementObject Settings;
			public string ConnectionClass;
			public string Connection;
		}

		private static List<Port> Ports(ManagementObject sw)
		{
			var list = new List<Port>();
			foreach (var port in Machine.Related(sw, "Msvm_EthernetSwitchPort", "Msvm_SystemDevice"))
			{
				var settings = Machine.Related(port, "Msvm_EthernetPortAllocationSettingData", "Msvm_ElementSettingData").FirstOrDefault();
				if (settings == null) continue;
				string connection = (settings["HostResource"] as string[])?.FirstOrDefault();
				list.Add(new Port { SwitchPort = port, Settings = settings, Connection = connection, ConnectionClass = connection == null ? null : new ManagementPath(connection).ClassName });
			}
			return list;
		}

		private static PSObject Switch(string computer, ManagementObject sw)
		{
			var ports = Ports(sw);
			var external = ports.FirstOrDefault(p => p.ConnectionClass == "Msvm_ExternalEthernetPort");
			bool management = ports.Any(p => p.ConnectionClass == "Msvm_ComputerSystem");
			string type = external != null ? "External" : management ? "Internal" : "Private";
			var settings = Machine.Related(sw, "Msvm_VirtualEthernetSwitchSettingData", "Msvm_SettingsDefineState").FirstOrDefault();
			int mode = Convert.ToInt32(settings?["BandwidthReservationMode"] ?? 0u);
			string description = external == null ? null : (string)new ManagementObject(Machine.Scope(computer, V2), new ManagementPath(external.Connection), null)["ElementName"];
			var managementPort = ports.FirstOrDefault(p => p.ConnectionClass == "Msvm_ComputerSystem");
			return Cmdlet.Object(
				"Name", (string)sw["ElementName"],
				"Id", Guid.Parse((string)sw["Name"]),
				"SwitchType", type,
				"AllowManagementOS", management,
				"NetAdapterInterfaceDescription", description,
				"BandwidthReservationMode", mode >= 0 && mode < BandwidthModes.Length ? BandwidthModes[mode] : "Default",
				"BandwidthPercentage", managementPort == null ? 0 : BandwidthPercentage(ports, managementPort),
				"Notes", string.Join(Environment.NewLine, settings?["Notes"] as string[] ?? new string[0]),
				"ComputerName", Machine.Name(computer));
		}

		/// <summary>The port's share (%) of the minimum bandwidth weights of the switch's ports.</summary>
		private static int BandwidthPercentage(List<Port> ports, Port port)
		{
			ulong Weight(Port p) => Convert.ToUInt64(Bandwidth(p)?["Weight"] ?? 0UL);
			ulong total = ports.Aggregate(0UL, (sum, p) => sum + Weight(p));
			return total == 0 ? 0 : (int)(Weight(port) * 100 / total);
		}

		private static ManagementObject Bandwidth(Port p) =>
			Machine.Related(p.Settings, "Msvm_EthernetSwitchPortBandwidthSettingData", "Msvm_EthernetPortSettingDataComponent").FirstOrDefault();

		private static List<ManagementObject> FindSwitches(Cmdlet c, string computer)
		{
			var all = Machine.Query(computer, V2, "SELECT * FROM Msvm_VirtualEthernetSwitch");
			if (c.Has("Id"))
			{
				string id = c.Str("Id");
				var byId = all.Where(s => Guid.TryParse(id, out var g) && Guid.Parse((string)s["Name"]) == g).ToList();
				if (byId.Count == 0) throw c.Fail($"Hyper-V was unable to find a virtual switch with id \"{id}\".", "ObjectNotFound", ErrorCategory.ObjectNotFound, id);
				return byId;
			}
			var names = c.Strs("Name");
			if (names == null) return all;
			var found = new List<ManagementObject>();
			foreach (var name in names)
			{
				var matches = all.Where(s => Values.Like(s["ElementName"], name)).ToList();
				if (matches.Count == 0 && !WildcardPattern(name))
					c.WriteError($"Hyper-V was unable to find a virtual switch with name \"{name}\".", "ObjectNotFound", ErrorCategory.ObjectNotFound, name);
				found.AddRange(matches.Where(m => !found.Contains(m)));
			}
			return found;
		}

		private static bool WildcardPattern(string s) => s.IndexOfAny(new[] { '*', '?', '[' }) >= 0;

		[Cmdlet("Get-VMSwitch", "Hyper-V", "Name|SwitchName:0", "Id", "SwitchType", "ComputerName|Cn", "ResourcePoolName")]
		private static void GetVMSwitch(Cmdlet c)
		{
			string computer = Target(c);
			foreach (var sw in FindSwitches(c, computer))
			{
				var o = Switch(computer, sw);
				if (c.Has("SwitchType") && !Values.AreEqual(o.Properties["SwitchType"].Value, c.Str("SwitchType"))) continue;
				c.Write(o);
			}
		}

		[Cmdlet("Get-VMSwitchExtension", "Hyper-V", "VMSwitchName|SwitchName:0", "Name:1", "VMSwitch", "ComputerName|Cn")]
		private static void GetVMSwitchExtension(Cmdlet c)
		{
			string computer = Target(c);
			var all = Machine.Query(computer, V2, "SELECT * FROM Msvm_VirtualEthernetSwitch");
			var names = c.Strs("VMSwitchName") ?? Values.Enumerate(c["VMSwitch"]).Select(s => Values.ToText(Values.GetMember(s, "Name"))).ToArray();
			foreach (var name in names)
			{
				var sw = all.FirstOrDefault(s => Values.Like(s["ElementName"], name));
				if (sw == null)
				{
					c.WriteError($"Hyper-V was unable to find a virtual switch with name \"{name}\".", "ObjectNotFound", ErrorCategory.ObjectNotFound, name);
					continue;
				}
				foreach (var ext in Machine.Related(sw, "Msvm_EthernetSwitchExtension"))
				{
					string extName = (string)ext["ElementName"];
					if (c.Has("Name") && !Values.Like(extName, c.Str("Name"))) continue;
					int type = Convert.ToInt32(ext["ExtensionType"] ?? (byte)0);
					c.Write(Cmdlet.Object(
						"Name", extName,
						"Id", (string)ext["Name"],
						"Vendor", (string)ext["Vendor"],
						"Version", (string)ext["Version"],
						"ExtensionType", type == 1 ? "Capture" : type == 2 ? "Filter" : type == 3 ? "Forwarding" : "Unknown",
						"Enabled", Convert.ToUInt16(ext["EnabledState"] ?? (ushort)0) == 2,
						"Running", Convert.ToUInt16(ext["EnabledState"] ?? (ushort)0) == 2,
						"SwitchName", (string)sw["ElementName"],
						"SwitchId", Guid.Parse((string)sw["Name"]),
						"ComputerName", Machine.Name(computer)));
				}
			}
		}

		#region Management-OS network adapters

		private sealed class ManagementAdapter
		{
			public ManagementObject Switch;
			public Port Port;
			public ManagementObject InternalPort;
		}

		private static List<ManagementAdapter> ManagementAdapters(string computer)
		{
			var list = new List<ManagementAdapter>();
			var internals = Machine.Query(computer, V2, "SELECT * FROM Msvm_InternalEthernetPort");
			foreach (var sw in Machine.Query(computer, V2, "SELECT * FROM Msvm_VirtualEthernetSwitch"))
				foreach (var port in Ports(sw).Where(p => p.ConnectionClass == "Msvm_ComputerSystem"))
				{
					var nic = internals.FirstOrDefault(i => string.Equals((string)i["PermanentAddress"], (string)port.Settings["Address"], StringComparison.OrdinalIgnoreCase));
					if (nic != null) list.Add(new ManagementAdapter { Switch = sw, Port = port, InternalPort = nic });
				}
			return list;
		}

		private static PSObject Adapter(string computer, ManagementAdapter a)
		{
			var sw = a.Switch;
			var bandwidth = Bandwidth(a.Port);
			string guid = ((string)a.InternalPort["DeviceID"]).Substring("Microsoft:".Length);
			string mac = (string)a.InternalPort["PermanentAddress"];
			return Cmdlet.Object(
				"Name", (string)a.InternalPort["ElementName"],
				"Id", (string)a.InternalPort["DeviceID"],
				"IsManagementOs", true,
				"VMName", "",
				"DeviceId", "{" + guid + "}",
				"MacAddress", mac,
				"SwitchName", (string)sw["ElementName"],
				"SwitchId", Guid.Parse((string)sw["Name"]),
				"BandwidthPercentage", BandwidthPercentage(Ports(sw), a.Port),
				"BandwidthSetting", bandwidth == null ? null : Cmdlet.Object(
					"MaximumBandwidth", (long)Convert.ToUInt64(bandwidth["Limit"] ?? 0UL),
					"MinimumBandwidthAbsolute", (long)Convert.ToUInt64(bandwidth["Reservation"] ?? 0UL),
					"MinimumBandwidthWeight", (long)Convert.ToUInt64(bandwidth["Weight"] ?? 0UL)),
				// No security or mirroring feature settings on the port: Hyper-V's defaults.
				"MacAddressSpoofing", "Off",
				"AllowTeaming", "Off",
				"RouterGuard", "Off",
				"DhcpGuard", "Off",
				"PortMirroringMode", "None",
				"Status", "Ok",
				"ComputerName", Machine.Name(computer));
		}

		private static void RequireManagementOS(Cmdlet c)
		{
			if (!c.Switch("ManagementOS"))
				throw c.Fail("Virtual machine network adapters are not part of the host model; only -ManagementOS adapters are supported here.", "InvalidParameter", ErrorCategory.InvalidArgument);
		}

		private static List<ManagementAdapter> FindAdapters(Cmdlet c, string computer, bool required)
		{
			var all = ManagementAdapters(computer);
			if (c.Has("SwitchName")) all = all.Where(a => Values.Like(a.Switch["ElementName"], c.Str("SwitchName"))).ToList();
			string name = c.Str("Name");
			if (name == null) return all;
			var found = all.Where(a => Values.Like(a.InternalPort["ElementName"], name)).ToList();
			if (found.Count == 0 && required && !WildcardPattern(name))
				c.WriteError($"Unable to find a network adapter with name \"{name}\" in the management operating system.", "ObjectNotFound", ErrorCategory.ObjectNotFound, name);
			return found;
		}

		[Cmdlet("Get-VMNetworkAdapter", "Hyper-V", "Name:0", "ManagementOS!", "SwitchName", "VMName", "All!", "ComputerName|Cn")]
		private static void GetVMNetworkAdapter(Cmdlet c)
		{
			RequireManagementOS(c);
			string computer = Target(c);
			foreach (var a in FindAdapters(c, computer, true)) c.Write(Adapter(computer, a));
		}

		[Cmdlet("Add-VMNetworkAdapter", "Hyper-V", "Name", "ManagementOS!", "SwitchName:0", "StaticMacAddress", "PassThru!", "ComputerName|Cn")]
		private static void AddVMNetworkAdapter(Cmdlet c)
		{
			RequireManagementOS(c);
			string computer = Target(c);
			string switchName = c.Str("SwitchName") ?? throw c.Fail("Cannot bind argument to parameter 'SwitchName' because it is null.", "ParameterArgumentValidationErrorNullNotAllowed", ErrorCategory.InvalidData);
			var sw = Machine.Query(computer, V2, "SELECT * FROM Msvm_VirtualEthernetSwitch").FirstOrDefault(s => Values.AreEqual(s["ElementName"], switchName))
				?? throw c.Fail($"Hyper-V was unable to find a virtual switch with name \"{switchName}\".", "ObjectNotFound", ErrorCategory.ObjectNotFound, switchName);
			string name = c.Str("Name") ?? "Network Adapter";
			var adapter = AddManagementAdapter(computer, sw, name, c.Str("StaticMacAddress"));
			if (c.Switch("PassThru")) c.Write(Adapter(computer, adapter));
		}

		/// <summary>Adds a management-OS adapter on the switch: its switch port and port settings, its internal port and the host's network adapter "vEthernet (name)".</summary>
		private static ManagementAdapter AddManagementAdapter(string computer, ManagementObject sw, string name, string mac)
		{
			var host = Machine.First(computer, V2, "SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Hosting Computer System'");
			string hostName = (string)host["Name"];
			string swId = (string)sw["Name"];
			var guid = Guid.NewGuid().ToString().ToUpperInvariant();
			mac = mac?.Replace("-", "").Replace(":", "").ToUpperInvariant() ?? NextMac(computer);
			var nic = Machine.Create(computer, V2, "Msvm_InternalEthernetPort", new Dictionary<string, object>
			{
				["SystemName"] = hostName, ["DeviceID"] = "Microsoft:" + guid, ["Name"] = name, ["ElementName"] = name,
				["PermanentAddress"] = mac, ["EnabledState"] = (ushort)2, ["HealthState"] = (ushort)5, ["Speed"] = 10000000000UL
			});
			Machine.Create(computer, V2, "Msvm_SystemDevice", new Dictionary<string, object> { ["GroupComponent"] = host.Path.Path, ["PartComponent"] = nic.Path.Path });
			var port = AddPort(computer, sw, name, host.Path.Path, mac);

			var adapters = Machine.Query(computer, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapter");
			uint index = adapters.Select(a => Convert.ToUInt32(a["Index"] ?? 0u)).DefaultIfEmpty(0u).Max() + 1;
			uint ifIndex = adapters.Select(a => Convert.ToUInt32(a["InterfaceIndex"] ?? 0u)).DefaultIfEmpty(0u).Max() + 1;
			int number = adapters.Count(a => ((string)a["Name"] ?? "").StartsWith("Hyper-V Virtual Ethernet Adapter", StringComparison.Ordinal));
			string description = "Hyper-V Virtual Ethernet Adapter" + (number > 0 ? " #" + (number + 1) : "");
			string colonMac = string.Join(":", Enumerable.Range(0, 6).Select(i => mac.Substring(i * 2, 2)));
			Machine.Create(computer, Machine.CimV2, "Win32_NetworkAdapter", new Dictionary<string, object>
			{
				["DeviceID"] = index.ToString(CultureInfo.InvariantCulture), ["Index"] = index, ["InterfaceIndex"] = ifIndex,
				["Name"] = description, ["Description"] = description, ["Caption"] = $"[{index:D8}] {description}",
				["MACAddress"] = colonMac, ["AdapterType"] = "Ethernet 802.3", ["GUID"] = "{" + guid + "}",
				["NetConnectionID"] = $"vEthernet ({name})", ["NetConnectionStatus"] = (ushort)2, ["NetEnabled"] = true,
				["PhysicalAdapter"] = false, ["Manufacturer"] = "Microsoft", ["ServiceName"] = "VMSNPXYMP", ["Speed"] = 10000000000UL
			});
			Machine.Create(computer, Machine.CimV2, "Win32_NetworkAdapterConfiguration", new Dictionary<string, object>
			{
				["Index"] = index, ["Description"] = description, ["IPEnabled"] = true, ["DHCPEnabled"] = true,
				["MACAddress"] = colonMac, ["InterfaceIndex"] = ifIndex, ["SettingID"] = "{" + guid + "}"
			});
			return new ManagementAdapter { Switch = sw, Port = port, InternalPort = nic };
		}

		private static Port AddPort(string computer, ManagementObject sw, string name, string connection, string address)
		{
			string portId = Guid.NewGuid().ToString().ToUpperInvariant();
			string swId = (string)sw["Name"];
			var port = Machine.Create(computer, V2, "Msvm_EthernetSwitchPort", new Dictionary<string, object>
			{
				["SystemName"] = swId, ["DeviceID"] = portId, ["Name"] = portId, ["ElementName"] = name, ["EnabledState"] = (ushort)2
			});
			Machine.Create(computer, V2, "Msvm_SystemDevice", new Dictionary<string, object> { ["GroupComponent"] = sw.Path.Path, ["PartComponent"] = port.Path.Path });
			var settings = Machine.Create(computer, V2, "Msvm_EthernetPortAllocationSettingData", new Dictionary<string, object>
			{
				["InstanceID"] = $"Microsoft:{swId}\\{portId}", ["ElementName"] = name, ["ResourceType"] = (ushort)33,
				["ResourceSubType"] = "Microsoft:Hyper-V:Ethernet Connection", ["HostResource"] = new[] { connection },
				["Address"] = address ?? "", ["EnabledState"] = (ushort)2
			});
			Machine.Create(computer, V2, "Msvm_ElementSettingData", new Dictionary<string, object> { ["ManagedElement"] = port.Path.Path, ["SettingData"] = settings.Path.Path });
			return new Port { SwitchPort = port, Settings = settings, Connection = connection, ConnectionClass = new ManagementPath(connection).ClassName };
		}

		/// <summary>The first MAC address of the host's dynamic range that no adapter uses.</summary>
		private static string NextMac(string computer)
		{
			var settings = Machine.First(computer, V2, "SELECT * FROM Msvm_VirtualSystemManagementServiceSettingData");
			ulong min = ulong.Parse((string)settings["MinimumMacAddress"], NumberStyles.HexNumber), max = ulong.Parse((string)settings["MaximumMacAddress"], NumberStyles.HexNumber);
			var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var q in new[] { "SELECT Address FROM Msvm_SyntheticEthernetPortSettingData", "SELECT Address FROM Msvm_EthernetPortAllocationSettingData" })
				foreach (var o in Machine.Query(computer, V2, q)) used.Add((string)o["Address"] ?? "");
			foreach (var o in Machine.Query(computer, V2, "SELECT PermanentAddress FROM CIM_NetworkPort")) used.Add((string)o["PermanentAddress"] ?? "");
			for (ulong m = min; m <= max; m++)
			{
				string mac = m.ToString("X12");
				if (!used.Contains(mac)) return mac;
			}
			throw new InvalidOperationException("The dynamic MAC address range of the host is exhausted.");
		}

		[Cmdlet("Set-VMNetworkAdapter", "Hyper-V", "Name:0", "ManagementOS!", "VMNetworkAdapter", "MinimumBandwidthWeight", "MinimumBandwidthAbsolute", "MaximumBandwidth", "PassThru!", "ComputerName|Cn")]
		private static void SetVMNetworkAdapter(Cmdlet c)
		{
			RequireManagementOS(c);
			string computer = Target(c);
			foreach (var a in FindAdapters(c, computer, true))
			{
				var values = new Dictionary<string, object>();
				if (c.Has("MinimumBandwidthWeight"))
				{
					ulong weight = (ulong)Values.ConvertTo(c["MinimumBandwidthWeight"], typeof(ulong));
					var settings = Machine.Related(a.Switch, "Msvm_VirtualEthernetSwitchSettingData", "Msvm_SettingsDefineState").FirstOrDefault();
					if (Convert.ToUInt32(settings?["BandwidthReservationMode"] ?? 0u) != 1)
						throw c.Fail($"Failed to configure the bandwidth of \"{a.InternalPort["ElementName"]}\": the minimum bandwidth mode of the virtual switch \"{a.Switch["ElementName"]}\" is not Weight.", "InvalidParameter", ErrorCategory.InvalidArgument);
					if (weight > 100)
						throw c.Fail($"Cannot validate argument on parameter 'MinimumBandwidthWeight'. The {weight} argument is greater than the maximum allowed range of 100. Supply an argument that is less than or equal to 100 and then try the command again.", "ParameterArgumentValidationError", ErrorCategory.InvalidData);
					values["Weight"] = weight;
				}
				if (c.Has("MinimumBandwidthAbsolute")) values["Reservation"] = (ulong)Values.ConvertTo(c["MinimumBandwidthAbsolute"], typeof(ulong));
				if (c.Has("MaximumBandwidth")) values["Limit"] = (ulong)Values.ConvertTo(c["MaximumBandwidth"], typeof(ulong));
				if (values.Count > 0)
				{
					var feature = Bandwidth(a.Port);
					if (feature != null) Machine.Set(feature, values);
					else
					{
						values["InstanceID"] = $"{a.Port.Settings["InstanceID"]}\\{Guid.NewGuid().ToString().ToUpperInvariant()}";
						values["ElementName"] = "Ethernet Switch Port Bandwidth Settings";
						feature = Machine.Create(computer, V2, "Msvm_EthernetSwitchPortBandwidthSettingData", values);
						Machine.Create(computer, V2, "Msvm_EthernetPortSettingDataComponent", new Dictionary<string, object> { ["GroupComponent"] = a.Port.Settings.Path.Path, ["PartComponent"] = feature.Path.Path });
					}
				}
				if (c.Switch("PassThru")) c.Write(Adapter(computer, a));
			}
		}

		[Cmdlet("Remove-VMNetworkAdapter", "Hyper-V", "Name:0", "ManagementOS!", "VMNetworkAdapter", "SwitchName", "Passthru!", "ComputerName|Cn")]
		private static void RemoveVMNetworkAdapter(Cmdlet c)
		{
			RequireManagementOS(c);
			string computer = Target(c);
			foreach (var a in FindAdapters(c, computer, true)) RemoveManagementAdapter(computer, a);
		}

		private static void RemoveManagementAdapter(string computer, ManagementAdapter a)
		{
			string guid = ((string)a.InternalPort["DeviceID"]).Substring("Microsoft:".Length);
			foreach (var nic in Machine.Query(computer, Machine.CimV2, $"SELECT * FROM Win32_NetworkAdapter WHERE GUID = '{{{guid}}}'"))
			{
				foreach (var config in Machine.Query(computer, Machine.CimV2, $"SELECT * FROM Win32_NetworkAdapterConfiguration WHERE Index = {nic["Index"]}")) config.Delete();
				nic.Delete();
			}
			RemovePort(a.Port);
			foreach (ManagementObject r in a.InternalPort.GetRelationships()) r.Delete();
			a.InternalPort.Delete();
		}

		private static void RemovePort(Port port)
		{
			foreach (var feature in Machine.Related(port.Settings, null, "Msvm_EthernetPortSettingDataComponent"))
			{
				foreach (ManagementObject r in feature.GetRelationships()) r.Delete();
				feature.Delete();
			}
			foreach (ManagementObject r in port.Settings.GetRelationships()) r.Delete();
			port.Settings.Delete();
			foreach (ManagementObject r in port.SwitchPort.GetRelationships()) r.Delete();
			port.SwitchPort.Delete();
		}

		#endregion

		[Cmdlet("New-VMSwitch", "Hyper-V", "Name:0", "SwitchType", "NetAdapterName", "NetAdapterInterfaceDescription", "AllowManagementOS",
			"MinimumBandwidthMode", "Notes", "EnableIov", "ComputerName|Cn")]
		private static void NewVMSwitch(Cmdlet c)
		{
			string computer = Target(c);
			string name = c.Str("Name");
			string type = c.Str("SwitchType");
			ManagementObject externalPort = null;
			if (c.Has("NetAdapterName") || c.Has("NetAdapterInterfaceDescription"))
			{
				if (type != null)
					throw c.Fail("Parameter set cannot be resolved using the specified named parameters.", "AmbiguousParameterSet", ErrorCategory.InvalidArgument);
				string wanted = c.Str("NetAdapterName") ?? c.Str("NetAdapterInterfaceDescription");
				var nic = Machine.Query(computer, Machine.CimV2, "SELECT * FROM Win32_NetworkAdapter WHERE PhysicalAdapter = TRUE")
					.FirstOrDefault(n => Values.AreEqual(c.Has("NetAdapterName") ? n["NetConnectionID"] : n["Name"], wanted))
					?? throw c.Fail($"No MSFT_NetAdapter objects found with property '{(c.Has("NetAdapterName") ? "Name" : "InterfaceDescription")}' equal to '{wanted}'.  Verify the value of the property and retry.", "CmdletizationQuery_NotFound", ErrorCategory.ObjectNotFound, wanted);
				externalPort = Machine.First(computer, V2, $"SELECT * FROM Msvm_ExternalEthernetPort WHERE DeviceID = 'Microsoft:{nic["GUID"]}'")
					?? throw c.Fail($"The network adapter '{wanted}' cannot be bound to a virtual switch.", "InvalidParameter", ErrorCategory.InvalidArgument, wanted);
				if (externalPort["IsBound"] is bool bound && bound)
					throw c.Fail($"Failed while adding virtual Ethernet switch connections. External Ethernet adapter '{externalPort["ElementName"]}' is already bound to the Microsoft Virtual Switch protocol.", "InvalidParameter", ErrorCategory.InvalidArgument, wanted);
				type = "External";
			}
			if (type == null)
				throw c.Fail("Parameter set cannot be resolved using the specified named parameters.", "AmbiguousParameterSet", ErrorCategory.InvalidArgument);
			if (!new[] { "Internal", "Private", "External" }.Contains(type, StringComparer.OrdinalIgnoreCase) || type.Equals("External", StringComparison.OrdinalIgnoreCase) && externalPort == null)
				throw c.Fail($"Cannot bind parameter 'SwitchType'. Cannot convert value \"{type}\" to type \"Microsoft.HyperV.PowerShell.VMSwitchType\". Error: \"Unable to match the identifier name {type} to a valid enumerator name. Specify one of the following enumerator names and try again: Private, Internal\"", "CannotConvertArgumentNoMessage", ErrorCategory.InvalidArgument, type);
			int mode = Array.FindIndex(BandwidthModes, m => m.Equals(c.Str("MinimumBandwidthMode") ?? "Absolute", StringComparison.OrdinalIgnoreCase));

			string id = Guid.NewGuid().ToString().ToUpperInvariant();
			var sw = Machine.Create(computer, V2, "Msvm_VirtualEthernetSwitch", new Dictionary<string, object>
			{
				["Name"] = id, ["ElementName"] = name, ["Caption"] = "Virtual Switch", ["Description"] = "Microsoft Virtual Switch",
				["EnabledState"] = (ushort)2, ["RequestedState"] = (ushort)12, ["EnabledDefault"] = (ushort)2, ["HealthState"] = (ushort)5
			});
			var settings = Machine.Create(computer, V2, "Msvm_VirtualEthernetSwitchSettingData", new Dictionary<string, object>
			{
				["InstanceID"] = "Microsoft:" + id, ["VirtualSystemIdentifier"] = id, ["ElementName"] = name, ["VirtualSystemType"] = "DMTF:ETHERNET",
				["Notes"] = new[] { c.Str("Notes") ?? "" }, ["BandwidthReservationMode"] = (uint)Math.Max(mode, 0), ["IOVPreferred"] = false
			});
			Machine.Create(computer, V2, "Msvm_SettingsDefineState", new Dictionary<string, object> { ["ManagedElement"] = sw.Path.Path, ["SettingData"] = settings.Path.Path });
			if (externalPort != null)
			{
				AddPort(computer, sw, name + "_External", externalPort.Path.Path, null);
				Machine.Set(externalPort, new Dictionary<string, object> { ["IsBound"] = true });
			}
			bool management = type.Equals("Internal", StringComparison.OrdinalIgnoreCase)
				|| externalPort != null && (!c.Has("AllowManagementOS") || Values.ToBool(c["AllowManagementOS"]));
			if (management) AddManagementAdapter(computer, sw, name, null);
			c.Write(Switch(computer, sw));
		}

		[Cmdlet("Remove-VMSwitch", "Hyper-V", "Name:0", "VMSwitch", "Force!", "ComputerName|Cn")]
		private static void RemoveVMSwitch(Cmdlet c)
		{
			string computer = Target(c);
			var switches = Machine.Query(computer, V2, "SELECT * FROM Msvm_VirtualEthernetSwitch");
			var targets = new List<ManagementObject>();
			foreach (var item in c.Input.Concat(Values.Enumerate(c["VMSwitch"])))
			{
				var id = (Guid)Values.ConvertTo(Values.GetMember(item, "Id"), typeof(Guid));
				targets.AddRange(switches.Where(s => Guid.Parse((string)s["Name"]) == id));
			}
			if (c.Has("Name"))
			{
				var named = switches.Where(s => Values.Like(s["ElementName"], c.Str("Name"))).ToList();
				if (named.Count == 0)
					throw c.Fail($"Hyper-V was unable to find a virtual switch with name \"{c.Str("Name")}\".", "ObjectNotFound", ErrorCategory.ObjectNotFound, c.Str("Name"));
				targets.AddRange(named);
			}
			foreach (var sw in targets)
			{
				foreach (var a in ManagementAdapters(computer).Where(m => m.Switch.Path.Path == sw.Path.Path)) RemoveManagementAdapter(computer, a);
				foreach (var port in Ports(sw))
				{
					if (port.ConnectionClass == "Msvm_ExternalEthernetPort")
						Machine.Set(new ManagementObject(Machine.Scope(computer, V2), new ManagementPath(port.Connection), null), new Dictionary<string, object> { ["IsBound"] = false });
					RemovePort(port);
				}
				foreach (var settings in Machine.Related(sw, "Msvm_VirtualEthernetSwitchSettingData", "Msvm_SettingsDefineState"))
				{
					foreach (ManagementObject r in settings.GetRelationships()) r.Delete();
					settings.Delete();
				}
				foreach (ManagementObject r in sw.GetRelationships()) r.Delete();
				sw.Delete();
			}
		}
	}
}
