// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_VirtualEthernetSwitchManagementService (root\virtualization\v2) and the state change of
// the switch extensions, applied to the host's model. A switch (Msvm_VirtualEthernetSwitch) has
// its settings (Msvm_SettingsDefineState), whose parts are the port settings
// (Msvm_EthernetPortAllocationSettingData, Msvm_VirtualSystemSettingDataComponent); each port
// setting belongs to a Msvm_EthernetSwitchPort of the switch (Msvm_ElementSettingData,
// Msvm_SystemDevice) and names in HostResource what the port connects to: a physical NIC
// (Msvm_ExternalEthernetPort, which becomes bound) or the host itself (Msvm_ComputerSystem: a
// port to the management operating system, which gets a Msvm_InternalEthernetPort with a MAC
// address of the host's range). Port features (VLAN, bandwidth...) hang on the port settings
// (Msvm_EthernetPortSettingDataComponent). Each method returns 4096 and a job; the model changes
// when the job is done.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace System.Management
{
	internal static class Msvm_VirtualEthernetSwitchManagementService
	{
		private const uint InvalidParameter = 32773;
		private const ushort Failed = 32768;
		private const ushort Enabled = 2, Disabled = 3;
		private const string EthernetConnection = "Microsoft:Hyper-V:Ethernet Connection";

		/// <summary>
		/// DefineSystem(SystemSettings, ResourceSettings[], ReferenceConfiguration): a new switch of
		/// the embedded Msvm_VirtualEthernetSwitchSettingData, with a port for each embedded port
		/// setting, and the host's switch extensions; ResultingSystem is the switch.
		/// </summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "DefineSystem")]
		private static void DefineSystem(MethodCall call)
		{
			var given = call.EmbeddedArg("SystemSettings");
			var ports = call.EmbeddedArgs("ResourceSettings");
			if (given == null || !given.Class.IsA("Msvm_VirtualEthernetSwitchSettingData") || ports.Any(p => !p.Class.IsA("Msvm_EthernetPortAllocationSettingData")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			var ns = call.Namespace;
			string id = Guid.NewGuid().ToString().ToUpperInvariant();
			string name = given.Get("ElementName") as string ?? "";
			var sw = new CimData(ns.FindClass("Msvm_VirtualEthernetSwitch")) { Server = repo.HostName, Namespace = ns.Name };
			sw.Values["Name"] = id;
			sw.Values["CreationClassName"] = "Msvm_VirtualEthernetSwitch";
			call.SetOut("ResultingSystem", sw.FullPath);
			Jobs.Start(call, "Creating virtual switch " + name, () =>
			{
				CheckConnectable(repo, ns, ports);
				var swi = repo.Create(ns, "Msvm_VirtualEthernetSwitch", new Dictionary<string, object>
				{
					["Name"] = id, ["ElementName"] = name, ["Caption"] = "Virtual Switch", ["Description"] = "Microsoft Virtual Switch",
					["EnabledState"] = Enabled, ["RequestedState"] = (ushort)12, ["EnabledDefault"] = Enabled, ["HealthState"] = (ushort)5,
					["OperationalStatus"] = new ushort[] { 2 }, ["MaxVMQOffloads"] = 0u, ["MaxChimneyOffloads"] = 0u
				});
				var values = new Dictionary<string, object>();
				foreach (var decl in given.Class.AllProperties)
					if (given.Get(decl.Name) != null && ns.FindClass("Msvm_VirtualEthernetSwitchSettingData").FindProperty(decl.Name) != null)
						values[decl.Name] = given.Get(decl.Name);
				values["InstanceID"] = "Microsoft:" + id;
				values["VirtualSystemIdentifier"] = id;
				values["ElementName"] = name;
				values["VirtualSystemType"] = "DMTF:ETHERNET";
				if (!values.ContainsKey("MaxNumMACAddresses")) values["MaxNumMACAddresses"] = 1024u;
				var settings = repo.Create(ns, "Msvm_VirtualEthernetSwitchSettingData", values);
				Associate(repo, ns, "Msvm_SettingsDefineState", "ManagedElement", swi, "SettingData", settings);
				// The extensions installed on the host (as the first switch has them) come with every switch.
				var model = repo.InstancesOf(ns, "Msvm_VirtualEthernetSwitch").FirstOrDefault(s => !ReferenceEquals(s, swi));
				var order = new List<string>();
				if (model != null)
					foreach (var ext in repo.Associators(ns, model, "Msvm_HostedEthernetSwitchExtension", "Msvm_EthernetSwitchExtension", null, null))
					{
						var copy = new Dictionary<string, object>();
						foreach (var kv in ext.Values) copy[kv.Key] = CimValue.Copy(kv.Value);
						copy["SystemName"] = id;
						copy["EnabledState"] = ext.Get("EnabledDefault") ?? ext.Get("EnabledState");
						var mine = repo.Create(ns, "Msvm_EthernetSwitchExtension", copy);
						Associate(repo, ns, "Msvm_HostedEthernetSwitchExtension", "Antecedent", swi, "Dependent", mine);
						order.Add(mine.FullPath);
					}
				if (order.Count > 0) repo.Set(settings, new Dictionary<string, object> { ["ExtensionOrder"] = order.ToArray() });
				foreach (var port in ports) AddPort(repo, ns, swi, settings, port);
			});
		}

		/// <summary>DestroySystem(AffectedSystem): the switch goes with its settings, ports, port features and extensions; its NIC is unbound.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "DestroySystem")]
		private static void DestroySystem(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var sw = Find(repo, ns, call["AffectedSystem"]);
			if (sw == null || !sw.Class.IsA("Msvm_VirtualEthernetSwitch"))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Deleting virtual switch " + sw.Get("ElementName"), () =>
			{
				foreach (var settings in repo.Associators(ns, sw, "Msvm_SettingsDefineState", "Msvm_VirtualEthernetSwitchSettingData", null, null))
				{
					foreach (var port in repo.Associators(ns, settings, "Msvm_VirtualSystemSettingDataComponent", "Msvm_EthernetPortAllocationSettingData", null, null))
						RemovePort(repo, ns, port);
					RemoveWithAssociations(repo, ns, settings);
				}
				foreach (var port in repo.Associators(ns, sw, "Msvm_SystemDevice", "Msvm_EthernetSwitchPort", null, null))
					RemoveWithAssociations(repo, ns, port);
				foreach (var ext in repo.Associators(ns, sw, "Msvm_HostedEthernetSwitchExtension", "Msvm_EthernetSwitchExtension", null, null))
					RemoveWithAssociations(repo, ns, ext);
				RemoveWithAssociations(repo, ns, sw);
			});
		}

		/// <summary>ModifySystemSettings(SystemSettings): the switch settings of that InstanceID take the given values; a new ElementName renames the switch.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "ModifySystemSettings")]
		private static void ModifySystemSettings(MethodCall call)
		{
			var given = call.EmbeddedArg("SystemSettings");
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = given == null ? null : ById(repo, ns, "Msvm_VirtualEthernetSwitchSettingData", given.Get("InstanceID"));
			if (settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Modifying virtual switch settings " + settings.Get("ElementName"), () =>
			{
				repo.Set(settings, Changes(settings, given));
				if (given.Get("ElementName") is string name)
					foreach (var sw in repo.Associators(ns, settings, "Msvm_SettingsDefineState", "Msvm_VirtualEthernetSwitch", null, null))
						repo.Set(sw, new Dictionary<string, object> { ["ElementName"] = name });
			});
		}

		/// <summary>AddResourceSettings(AffectedConfiguration, ResourceSettings[]): new ports on the switch of those settings; ResultingResourceSettings are their port settings.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "AddResourceSettings")]
		private static void AddResourceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var settings = Find(repo, ns, call["AffectedConfiguration"]);
			var ports = call.EmbeddedArgs("ResourceSettings");
			var sw = settings == null ? null : repo.Associators(ns, settings, "Msvm_SettingsDefineState", "Msvm_VirtualEthernetSwitch", null, null).FirstOrDefault();
			if (sw == null || ports.Length == 0 || ports.Any(p => !p.Class.IsA("Msvm_EthernetPortAllocationSettingData")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var ids = ports.Select(p => Guid.NewGuid().ToString().ToUpperInvariant()).ToArray();
			call.SetOut("ResultingResourceSettings", ids.Select(i => PortSettingsPath(repo, ns, sw, i)).ToArray());
			Jobs.Start(call, "Adding ports to virtual switch " + sw.Get("ElementName"), () =>
			{
				CheckConnectable(repo, ns, ports);
				for (int i = 0; i < ports.Length; i++) AddPort(repo, ns, sw, settings, ports[i], ids[i]);
			});
		}

		/// <summary>ModifyResourceSettings(ResourceSettings[]): port settings of those InstanceIDs take the given values (a new HostResource moves the binding).</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "ModifyResourceSettings")]
		private static void ModifyResourceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = call.EmbeddedArgs("ResourceSettings");
			var targets = given.Select(g => ById(repo, ns, "Msvm_EthernetPortAllocationSettingData", g.Get("InstanceID"))).ToArray();
			if (given.Length == 0 || targets.Any(t => t == null))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			call.SetOut("ResultingResourceSettings", targets.Select(t => t.FullPath).ToArray());
			Jobs.Start(call, "Modifying switch ports", () =>
			{
				for (int i = 0; i < given.Length; i++)
				{
					var changes = Changes(targets[i], given[i]);
					if (changes.ContainsKey("HostResource"))
					{
						Disconnect(repo, ns, targets[i]);
						repo.Set(targets[i], changes);
						Connect(repo, ns, targets[i]);
					}
					else
						repo.Set(targets[i], changes);
				}
			});
		}

		/// <summary>RemoveResourceSettings(ResourceSettings[]): the ports of those port settings go (their NIC is unbound, their internal port removed).</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "RemoveResourceSettings")]
		private static void RemoveResourceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var targets = (call["ResourceSettings"] as string[] ?? new string[0]).Select(p => Find(repo, ns, p)).ToArray();
			if (targets.Length == 0 || targets.Any(t => t == null || !t.Class.IsA("Msvm_EthernetPortAllocationSettingData")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Removing switch ports", () =>
			{
				foreach (var t in targets) RemovePort(repo, ns, t);
			});
		}

		/// <summary>AddFeatureSettings(AffectedConfiguration, FeatureSettings[]): features (VLAN, bandwidth...) of a port's settings.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "AddFeatureSettings")]
		private static void AddFeatureSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var port = Find(repo, ns, call["AffectedConfiguration"]);
			var features = call.EmbeddedArgs("FeatureSettings");
			if (port == null || !port.Class.IsA("Msvm_EthernetPortAllocationSettingData") || features.Length == 0
				|| features.Any(f => ns.FindClass(f.ClassName) == null || !f.Class.IsA("CIM_SettingData")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var ids = features.Select(f => port.Get("InstanceID") + "\\" + Guid.NewGuid().ToString().ToUpperInvariant()).ToArray();
			call.SetOut("ResultingFeatureSettings", features.Select((f, i) =>
				@"\\" + repo.HostName + @"\" + ns.Name + ":" + f.ClassName + ".InstanceID=" + ManagementPath.FormatKeyValue(ids[i])).ToArray());
			Jobs.Start(call, "Adding switch port features", () =>
			{
				for (int i = 0; i < features.Length; i++)
				{
					var values = features[i].Values.Where(kv => kv.Value != null && features[i].Class.FindProperty(kv.Key) != null)
						.ToDictionary(kv => kv.Key, kv => kv.Value);
					values["InstanceID"] = ids[i];
					var feature = repo.Create(ns, features[i].ClassName, values);
					Associate(repo, ns, "Msvm_EthernetPortSettingDataComponent", "GroupComponent", port, "PartComponent", feature);
				}
			});
		}

		/// <summary>ModifyFeatureSettings(FeatureSettings[]): features of those InstanceIDs take the given values.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "ModifyFeatureSettings")]
		private static void ModifyFeatureSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = call.EmbeddedArgs("FeatureSettings");
			var targets = given.Select(g => ById(repo, ns, "CIM_SettingData", g.Get("InstanceID"))).ToArray();
			if (given.Length == 0 || targets.Any(t => t == null))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			call.SetOut("ResultingFeatureSettings", targets.Select(t => t.FullPath).ToArray());
			Jobs.Start(call, "Modifying switch port features", () =>
			{
				for (int i = 0; i < given.Length; i++) repo.Set(targets[i], Changes(targets[i], given[i]));
			});
		}

		/// <summary>RemoveFeatureSettings(FeatureSettings[]): the features of those paths go.</summary>
		[CimMethod("Msvm_VirtualEthernetSwitchManagementService", "RemoveFeatureSettings")]
		private static void RemoveFeatureSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var targets = (call["FeatureSettings"] as string[] ?? new string[0]).Select(p => Find(repo, ns, p)).ToArray();
			if (targets.Length == 0 || targets.Any(t => t == null))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			Jobs.Start(call, "Removing switch port features", () =>
			{
				foreach (var t in targets) RemoveWithAssociations(repo, ns, t);
			});
		}

		/// <summary>RequestStateChange(RequestedState) of a switch extension: 2 enables, 3 disables it.</summary>
		[CimMethod("Msvm_EthernetSwitchExtension", "RequestStateChange")]
		private static void ExtensionRequestStateChange(MethodCall call)
		{
			ushort requested = call.Arg<ushort>("RequestedState");
			if (requested != Enabled && requested != Disabled)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var repo = call.Repository;
			var ext = call.Target;
			Jobs.Start(call, (requested == Enabled ? "Enabling" : "Disabling") + " switch extension " + ext.Get("ElementName"), () =>
				repo.Set(ext, new Dictionary<string, object> { ["EnabledState"] = requested, ["RequestedState"] = requested }));
		}

		#region Ports

		private static string PortSettingsPath(CimRepository repo, CimNamespace ns, CimData sw, string portId) =>
			@"\\" + repo.HostName + @"\" + ns.Name + ":Msvm_EthernetPortAllocationSettingData.InstanceID="
			+ ManagementPath.FormatKeyValue("Microsoft:" + sw.Get("Name") + "\\" + portId);

		/// <summary>Adds a port to the switch: the switch port, its settings (from the given ones) and what it connects to.</summary>
		private static CimData AddPort(CimRepository repo, CimNamespace ns, CimData sw, CimData switchSettings, CimData given, string portId = null)
		{
			portId = portId ?? Guid.NewGuid().ToString().ToUpperInvariant();
			string name = given.Get("ElementName") as string ?? "Dynamic Ethernet Switch Port";
			var port = repo.Create(ns, "Msvm_EthernetSwitchPort", new Dictionary<string, object>
			{
				["SystemName"] = sw.Get("Name"), ["DeviceID"] = portId, ["Name"] = portId, ["ElementName"] = name, ["EnabledState"] = Enabled
			});
			Associate(repo, ns, "Msvm_SystemDevice", "GroupComponent", sw, "PartComponent", port);
			var cls = ns.FindClass("Msvm_EthernetPortAllocationSettingData");
			var values = given.Values.Where(kv => kv.Value != null && cls.FindProperty(kv.Key) != null).ToDictionary(kv => kv.Key, kv => kv.Value);
			values["InstanceID"] = "Microsoft:" + sw.Get("Name") + "\\" + portId;
			values["ElementName"] = name;
			values["ResourceType"] = (ushort)33;
			values["ResourceSubType"] = EthernetConnection;
			values["EnabledState"] = Enabled;
			var settings = repo.Create(ns, "Msvm_EthernetPortAllocationSettingData", values);
			Associate(repo, ns, "Msvm_ElementSettingData", "ManagedElement", port, "SettingData", settings);
			Associate(repo, ns, "Msvm_VirtualSystemSettingDataComponent", "GroupComponent", switchSettings, "PartComponent", settings);
			Connect(repo, ns, settings);
			return settings;
		}

		/// <summary>
		/// Carries out what a port's HostResource names: a NIC is bound to the switch (refused when
		/// another switch has it), the host gets an internal port with the next free MAC address.
		/// </summary>
		private static void Connect(CimRepository repo, CimNamespace ns, CimData portSettings)
		{
			var target = Find(repo, ns, (portSettings.Get("HostResource") as string[])?.FirstOrDefault());
			if (target == null) return;
			if (target.Class.IsA("Msvm_ExternalEthernetPort"))
			{
				if (target.Get("IsBound") is bool bound && bound)
					throw new JobFailedException(Failed, $"The network adapter '{target.Get("ElementName")}' is already bound to a virtual switch.");
				repo.Set(target, new Dictionary<string, object> { ["IsBound"] = true });
			}
			else if (target.Class.IsA("Msvm_ComputerSystem"))
			{
				string mac = NextMacAddress(repo, ns);
				var sw = SwitchOf(repo, ns, portSettings);
				var nic = repo.Create(ns, "Msvm_InternalEthernetPort", new Dictionary<string, object>
				{
					["SystemName"] = target.Get("Name"), ["DeviceID"] = "Microsoft:" + Guid.NewGuid().ToString().ToUpperInvariant(),
					["Name"] = sw?.Get("ElementName") ?? portSettings.Get("ElementName"), ["ElementName"] = sw?.Get("ElementName") ?? portSettings.Get("ElementName"),
					["PermanentAddress"] = mac, ["Speed"] = 10000000000UL, ["EnabledState"] = Enabled, ["HealthState"] = (ushort)5
				});
				Associate(repo, ns, "Msvm_SystemDevice", "GroupComponent", target, "PartComponent", nic);
				repo.Set(portSettings, new Dictionary<string, object> { ["Address"] = mac });
			}
		}

		/// <summary>Refuses (before anything is made) ports to a NIC that a switch already has, or that two ports name.</summary>
		private static void CheckConnectable(CimRepository repo, CimNamespace ns, CimData[] ports)
		{
			var nics = ports.Select(p => Find(repo, ns, (p.Get("HostResource") as string[])?.FirstOrDefault()))
				.Where(t => t != null && t.Class.IsA("Msvm_ExternalEthernetPort")).ToList();
			foreach (var nic in nics)
				if (nic.Get("IsBound") is bool bound && bound || nics.Count(n => ReferenceEquals(n, nic)) > 1)
					throw new JobFailedException(Failed, $"The network adapter '{nic.Get("ElementName")}' is already bound to a virtual switch.");
		}

		/// <summary>Undoes Connect: the NIC is unbound, the internal port of that MAC address removed.</summary>
		private static void Disconnect(CimRepository repo, CimNamespace ns, CimData portSettings)
		{
			var target = Find(repo, ns, (portSettings.Get("HostResource") as string[])?.FirstOrDefault());
			if (target == null) return;
			if (target.Class.IsA("Msvm_ExternalEthernetPort"))
				repo.Set(target, new Dictionary<string, object> { ["IsBound"] = false });
			else if (target.Class.IsA("Msvm_ComputerSystem") && portSettings.Get("Address") is string mac && mac.Length > 0)
				foreach (var nic in repo.InstancesOf(ns, "Msvm_InternalEthernetPort").Where(n => string.Equals(n.Get("PermanentAddress") as string, mac, StringComparison.OrdinalIgnoreCase)))
					RemoveWithAssociations(repo, ns, nic);
		}

		private static void RemovePort(CimRepository repo, CimNamespace ns, CimData portSettings)
		{
			Disconnect(repo, ns, portSettings);
			foreach (var feature in repo.Associators(ns, portSettings, "Msvm_EthernetPortSettingDataComponent", null, "GroupComponent", "PartComponent"))
				RemoveWithAssociations(repo, ns, feature);
			foreach (var port in repo.Associators(ns, portSettings, "Msvm_ElementSettingData", "Msvm_EthernetSwitchPort", null, null))
				RemoveWithAssociations(repo, ns, port);
			RemoveWithAssociations(repo, ns, portSettings);
		}

		private static CimData SwitchOf(CimRepository repo, CimNamespace ns, CimData portSettings)
		{
			foreach (var settings in repo.Associators(ns, portSettings, "Msvm_VirtualSystemSettingDataComponent", "Msvm_VirtualEthernetSwitchSettingData", null, null))
				foreach (var sw in repo.Associators(ns, settings, "Msvm_SettingsDefineState", "Msvm_VirtualEthernetSwitch", null, null))
					return sw;
			return null;
		}

		/// <summary>The lowest MAC address of the host's range (Msvm_VirtualSystemManagementServiceSettingData) no adapter or port has.</summary>
		private static string NextMacAddress(CimRepository repo, CimNamespace ns)
		{
			var vsms = repo.InstancesOf(ns, "Msvm_VirtualSystemManagementServiceSettingData").FirstOrDefault();
			ulong min = ulong.Parse(vsms?.Get("MinimumMacAddress") as string ?? "00155D000000", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			ulong max = ulong.Parse(vsms?.Get("MaximumMacAddress") as string ?? "00155D00FFFF", NumberStyles.HexNumber, CultureInfo.InvariantCulture);
			var used = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var i in repo.InstancesOf(ns, "CIM_ManagedElement"))
				foreach (string p in new[] { "Address", "PermanentAddress" })
					if (i.FindProperty(p) != null && i.Get(p) is string s) used.Add(s);
			for (ulong m = min; m <= max; m++)
			{
				string text = m.ToString("X12", CultureInfo.InvariantCulture);
				if (!used.Contains(text)) return text;
			}
			throw new JobFailedException(Failed, "No MAC address is left in the host's range.");
		}

		#endregion

		#region Model helpers

		/// <summary>The instance a reference names; null for none (or text that is no path).</summary>
		internal static CimData Find(CimRepository repo, CimNamespace ns, object reference)
		{
			if (!(reference is string path) || path.Trim().Length == 0 || path.TrimStart().StartsWith("<", StringComparison.Ordinal)) return null;
			try
			{
				return repo.Find(ns, path);
			}
			catch (Exception e) when (e is ManagementException || e is ArgumentException)
			{
				return null;
			}
		}

		internal static CimData ById(CimRepository repo, CimNamespace ns, string className, object instanceId) =>
			instanceId is string id ? repo.InstancesOf(ns, className).FirstOrDefault(i => string.Equals(i.Get("InstanceID") as string, id, StringComparison.OrdinalIgnoreCase)) : null;

		internal static CimData Associate(CimRepository repo, CimNamespace ns, string className, string role1, CimData end1, string role2, CimData end2) =>
			repo.Create(ns, className, new Dictionary<string, object> { [role1] = end1.FullPath, [role2] = end2.FullPath });

		/// <summary>The given values (keys and unset ones left out) that the instance's class has.</summary>
		internal static Dictionary<string, object> Changes(CimData instance, CimData given)
		{
			var changes = new Dictionary<string, object>();
			foreach (var decl in instance.Class.AllProperties)
			{
				if (decl.IsKey || given.FindProperty(decl.Name) == null) continue;
				object v = given.Get(decl.Name);
				if (v != null) changes[decl.Name] = v;
			}
			return changes;
		}

		/// <summary>Deletes an instance and the associations that refer to it.</summary>
		internal static void RemoveWithAssociations(CimRepository repo, CimNamespace ns, CimData instance)
		{
			foreach (var assoc in repo.References(ns, instance, null, null).Where(a => a.Class.IsAssociation))
				repo.Delete(assoc);
			repo.Delete(instance);
		}

		#endregion
	}
}
