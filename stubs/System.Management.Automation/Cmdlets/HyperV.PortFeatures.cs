// Stands in for the Hyper-V PowerShell module's switch extension port feature commands
// (Get-VMSystemSwitchExtensionPortFeature, Get-, Add- and Remove-VMSwitchExtensionPortFeature
// -VMName) in their plainest form, over the Hyper-V model of the host (root\virtualization\v2).
// A port feature that a switch extension defines has its capabilities
// (Msvm_EthernetSwitchPortFeatureCapabilities with its FeatureId; Msvm_ElementCapabilities of the
// extension) and its default settings (Msvm_SettingsDefineCapabilities, ValueRole 0), of the
// feature's own settings class. A virtual machine's features hang on the port settings
// (Msvm_EthernetPortAllocationSettingData) of its network adapters; they are added and removed
// through the virtual system management service (AddFeatureSettings, RemoveFeatureSettings).
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation.Engine;

namespace System.Management.Automation.Cmdlets
{
	internal static class HyperVPortFeatures
	{
		private const string V2 = Machine.Virtualization;

		private static string Target(Cmdlet c) => c.Strs("ComputerName")?.FirstOrDefault() ?? c.Computer;

		private sealed class Feature
		{
			public ManagementObject Capabilities;
			public ManagementObject Extension;
			public string DefaultPath;
		}

		/// <summary>The port features the host's extensions define, of the FeatureId given when one is.</summary>
		private static List<Feature> Features(Cmdlet c, string computer)
		{
			var list = new List<Feature>();
			foreach (var caps in Machine.Query(computer, V2, "SELECT * FROM Msvm_EthernetSwitchPortFeatureCapabilities"))
			{
				if (c.Has("FeatureId") && !(Guid.TryParse(c.Str("FeatureId"), out var wanted) && Guid.TryParse((string)caps["FeatureId"], out var id) && wanted == id))
					continue;
				var defaults = caps.GetRelationships("Msvm_SettingsDefineCapabilities").Cast<ManagementObject>()
					.FirstOrDefault(r => Convert.ToUInt16(r["ValueRole"] ?? (ushort)0) == 0);
				list.Add(new Feature
				{
					Capabilities = caps,
					Extension = Machine.Related(caps, "Msvm_EthernetSwitchExtension", "Msvm_ElementCapabilities").FirstOrDefault(),
					DefaultPath = (string)defaults?["PartComponent"]
				});
			}
			return list;
		}

		private static PSObject Object(string computer, Feature f, ManagementObject settings, string vmName) =>
			Cmdlet.Object(
				"Id", (string)f.Capabilities["FeatureId"],
				"Name", (string)f.Capabilities["ElementName"],
				"ExtensionId", (string)f.Extension?["Name"],
				"ExtensionName", (string)f.Extension?["ElementName"],
				"SettingData", settings,
				"VMName", vmName,
				"ComputerName", Machine.Name(computer));

		/// <summary>The port settings of the network adapters of the virtual machines named by -VMName.</summary>
		private static List<Tuple<string, ManagementObject>> VmPorts(Cmdlet c, string computer)
		{
			var vms = Machine.Query(computer, V2, "SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'");
			var ports = new List<Tuple<string, ManagementObject>>();
			foreach (var name in c.Strs("VMName") ?? new string[0])
			{
				var found = vms.Where(vm => Values.Like(vm["ElementName"], name)).ToList();
				if (found.Count == 0)
					c.WriteError($"Hyper-V was unable to find a virtual machine with name \"{name}\".", "InvalidParameter", ErrorCategory.InvalidArgument, name);
				foreach (var vm in found)
					foreach (var settings in Machine.Related(vm, "Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState"))
						foreach (var port in Machine.Related(settings, "Msvm_EthernetPortAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent"))
							ports.Add(Tuple.Create((string)vm["ElementName"], port));
			}
			return ports;
		}

		/// <summary>The features of a port that are of the feature's settings class.</summary>
		private static IEnumerable<ManagementObject> PortFeatures(ManagementObject port, Feature f) =>
			Machine.Related(port, null, "Msvm_EthernetPortSettingDataComponent")
				.Where(s => f.DefaultPath != null && s.Path.ClassName.Equals(new ManagementPath(f.DefaultPath).ClassName, StringComparison.OrdinalIgnoreCase));

		/// <summary>Calls a method of the host's virtual system management service; a refusal ends the command.</summary>
		private static void Invoke(Cmdlet c, string computer, string method, IDictionary<string, object> args)
		{
			var service = Machine.First(computer, V2, "SELECT * FROM Msvm_VirtualSystemManagementService");
			var inParams = service.GetMethodParameters(method);
			foreach (var kv in args) inParams[kv.Key] = kv.Value;
			uint code = Convert.ToUInt32(service.InvokeMethod(method, inParams, null)["ReturnValue"]);
			if (code != 0)
				throw c.Fail($"{method} of the virtual system management service failed with {code}.", "InvalidOperation", ErrorCategory.InvalidOperation);
		}

		[Cmdlet("Get-VMSystemSwitchExtensionPortFeature", "Hyper-V", "FeatureId", "ComputerName|Cn")]
		private static void GetSystemPortFeature(Cmdlet c)
		{
			string computer = Target(c);
			foreach (var f in Features(c, computer).Where(f => f.DefaultPath != null))
				c.Write(Object(computer, f, new ManagementObject(Machine.Scope(computer, V2), new ManagementPath(f.DefaultPath), null), null));
		}

		[Cmdlet("Get-VMSwitchExtensionPortFeature", "Hyper-V", "FeatureId", "VMName:0", "ComputerName|Cn")]
		private static void GetPortFeature(Cmdlet c)
		{
			string computer = Target(c);
			var features = Features(c, computer);
			foreach (var port in VmPorts(c, computer))
				foreach (var f in features)
					foreach (var settings in PortFeatures(port.Item2, f))
						c.Write(Object(computer, f, settings, port.Item1));
		}

		[Cmdlet("Add-VMSwitchExtensionPortFeature", "Hyper-V", "VMSwitchExtensionFeature", "VMName:0", "ComputerName|Cn")]
		private static void AddPortFeature(Cmdlet c)
		{
			string computer = Target(c);
			var texts = Values.Enumerate(c["VMSwitchExtensionFeature"])
				.Select(f => ((ManagementBaseObject)Values.GetMember(f, "SettingData")).GetText(TextFormat.CimDtd20)).ToArray();
			foreach (var port in VmPorts(c, computer))
				Invoke(c, computer, "AddFeatureSettings", new Dictionary<string, object> { ["AffectedConfiguration"] = port.Item2.Path.Path, ["FeatureSettings"] = texts });
		}

		[Cmdlet("Remove-VMSwitchExtensionPortFeature", "Hyper-V", "VMSwitchExtensionFeature", "VMName:0", "ComputerName|Cn")]
		private static void RemovePortFeature(Cmdlet c)
		{
			string computer = Target(c);
			var named = Values.Enumerate(c["VMSwitchExtensionFeature"])
				.Select(f => ((ManagementObject)Values.GetMember(f, "SettingData")).Path.Path).ToList();
			var paths = VmPorts(c, computer).SelectMany(p => Machine.Related(p.Item2, null, "Msvm_EthernetPortSettingDataComponent"))
				.Select(s => s.Path.Path).Where(p => named.Contains(p, StringComparer.OrdinalIgnoreCase)).ToArray();
			if (paths.Length > 0)
				Invoke(c, computer, "RemoveFeatureSettings", new Dictionary<string, object> { ["FeatureSettings"] = paths });
		}
	}
}
