// Stands in for the Windows WMI service with a Hyper-V host behind it: the methods of
// Msvm_VirtualSystemManagementService (root\virtualization\v2), applied to the host's model
// (see Host/HyperVModel.cs). This file: system and resource settings, switch port features,
// service settings and guest network settings; .Summary.cs and .ExportImport.cs hold the rest.
// Resource changes apply at once (ReturnValue 0) the way the host checks them: a parameter that
// names nothing gives 32773, a change the virtual machine's state forbids 32775, and a disk or
// image file the host does not have a job that fails.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static partial class Msvm_VirtualSystemManagementService
	{
		private const uint InvalidParameter = 32773, InvalidState = 32775;
		private const ushort JobFailed = 32768;

		/// <summary>
		/// ModifySystemSettings(SystemSettings): the embedded Msvm_VirtualSystemSettingData (CIM-XML
		/// text) names the settings by InstanceID; its values replace theirs (unset ones are kept).
		/// A new ElementName of the realized (or planned) settings is the VM's new name.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ModifySystemSettings")]
		private static void ModifySystemSettings(MethodCall call)
		{
			var given = call.EmbeddedArg("SystemSettings");
			var repo = call.Repository;
			var settings = given == null ? null
				: repo.InstancesOf(call.Namespace, "Msvm_VirtualSystemSettingData")
					.FirstOrDefault(s => CimValue.SameValue(s.Get("InstanceID"), given.Get("InstanceID")));
			if (settings == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var changes = new Dictionary<string, object>();
			foreach (var decl in settings.Class.AllProperties)
			{
				if (decl.IsKey || given.FindProperty(decl.Name) == null) continue;
				object v = given.Get(decl.Name);
				if (v != null) changes[decl.Name] = v;
			}
			repo.Set(settings, changes);
			if (changes.TryGetValue("ElementName", out object name) && !HyperVModel.IsSnapshot(settings))
				foreach (var vm in repo.Associators(call.Namespace, settings, "Msvm_SettingsDefineState", "CIM_ComputerSystem", null, null))
					repo.Set(vm, new Dictionary<string, object> { ["ElementName"] = name });
			call.ReturnValue = 0;
		}

		#region Parameters

		/// <summary>The embedded instances of an argument, each of a class of the host derived from <paramref name="baseClass"/>; null when one is not.</summary>
		private static CimData[] Instances(MethodCall call, string parameter, string baseClass)
		{
			try
			{
				var list = call.EmbeddedArgs(parameter);
				return list.All(i => i != null && call.Namespace.FindClass(i.ClassName) != null && i.Class.IsA(baseClass)) ? list : null;
			}
			catch (ManagementException)
			{
				return null;
			}
		}

		private static CimData Instance(MethodCall call, string parameter, string baseClass)
		{
			try
			{
				var i = call.EmbeddedArg(parameter);
				return i != null && call.Namespace.FindClass(i.ClassName) != null && i.Class.IsA(baseClass) ? i : null;
			}
			catch (ManagementException)
			{
				return null;
			}
		}

		/// <summary>Sets the non-key properties the given object has a value for (less the ones named).</summary>
		private static void Apply(CimRepository repo, CimData target, CimData given, params string[] except)
		{
			var changes = new Dictionary<string, object>();
			foreach (var decl in target.Class.AllProperties)
			{
				if (decl.IsKey || except.Contains(decl.Name, StringComparer.OrdinalIgnoreCase) || given.FindProperty(decl.Name) == null) continue;
				object v = given.Get(decl.Name);
				if (v != null) changes[decl.Name] = v;
			}
			repo.Set(target, changes);
		}

		/// <summary>Answers with a job that fails, as the host does for a fault it meets while doing the work.</summary>
		private static CimData Fail(MethodCall call, string description)
		{
			return Jobs.Start(call, description, () => throw new JobFailedException(JobFailed, description));
		}

		private static string Rest(CimData resource)
		{
			string iid = resource.Get("InstanceID") as string ?? "";
			return iid.Substring(iid.IndexOf('\\') + 1);
		}

		private static bool IsDrive(CimData r)
		{
			if (r.Class.IsA("Msvm_StorageAllocationSettingData")) return false;
			ushort t = HyperVModel.ResourceType(r);
			return t == HyperVModel.DiskDrive || t == HyperVModel.DvdDrive || t == HyperVModel.FloppyDrive;
		}

		private static bool IsController(CimData r)
		{
			ushort t = HyperVModel.ResourceType(r);
			return !r.Class.IsA("Msvm_StorageAllocationSettingData") && (t == HyperVModel.IdeController || t == HyperVModel.ScsiController);
		}

		private static bool IsComponentSettings(CimData r) =>
			IntegrationComponents.Any(c => r.Class.IsA(c[0]));

		private static bool IsSwitch(CimRepository repo, CimNamespace ns, string path) =>
			HyperVModel.Find(repo, ns, path)?.Class.IsA("Msvm_VirtualEthernetSwitch") ?? false;

		#endregion

		#region Define and destroy

		private const string SubType1 = "Microsoft:Hyper-V:SubType:1", SubType2 = "Microsoft:Hyper-V:SubType:2";
		private const string ProcessorGuid = "B637F346-6A0E-4DEC-AF52-BD70CB80A21D", MemoryGuid = "4764334D-E001-4176-82EE-5594EC9B530E";

		/// <summary>
		/// The integration services every virtual machine has: the class of their settings, the id
		/// Hyper-V gives them and their name. Guest services start disabled.
		/// </summary>
		private static readonly string[][] IntegrationComponents =
		{
			new[] { "Msvm_ShutdownComponentSettingData", "9F8233AC-BE49-4C79-8EE3-E7E1985B2077", "Shutdown" },
			new[] { "Msvm_TimeSyncComponentSettingData", "2497F4DE-E9FA-4204-80E4-4B75C46419C0", "Time Synchronization" },
			new[] { "Msvm_HeartbeatComponentSettingData", "84EAAE65-2F2E-45F5-9BB5-0E857DC8EB47", "Heartbeat" },
			new[] { "Msvm_KvpExchangeComponentSettingData", "2A34B1C2-FD73-4043-8A5B-DD2159BC743F", "Key-Value Pair Exchange" },
			new[] { "Msvm_VssComponentSettingData", "5CED1297-4598-4915-A5FC-AD21BB4D02A4", "VSS" },
			new[] { "Msvm_GuestServiceInterfaceComponentSettingData", "6C09BB55-D683-4DA0-8931-C9BF705F6480", "Guest Service Interface" }
		};

		// Settings of SystemSettings that name the system rather than configure it.
		private static readonly string[] IdentityProperties =
			{ "InstanceID", "VirtualSystemIdentifier", "VirtualSystemType", "ConfigurationID", "ConfigurationFile", "Caption", "Description", "Parent" };

		/// <summary>
		/// DefineSystem(SystemSettings, ResourceSettings, ReferenceConfiguration): a new virtual
		/// machine, off, with the settings given (or those of the reference configuration) over
		/// the host's defaults, a processor and memory (the host's Default definitions), two IDE
		/// controllers (generation 1) or a SCSI controller (generation 2), the integration
		/// services, its shutdown component and export settings; further resources as
		/// AddResourceSettings adds them. ResultingSystem names it; 4096 and a job.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "DefineSystem")]
		private static void DefineSystem(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = call["SystemSettings"] == null ? null : Instance(call, "SystemSettings", "Msvm_VirtualSystemSettingData");
			var resources = Instances(call, "ResourceSettings", "CIM_ResourceAllocationSettingData");
			var reference = HyperVModel.Find(repo, ns, call["ReferenceConfiguration"]);
			string subType = given?.Get("VirtualSystemSubType") as string ?? reference?.Get("VirtualSystemSubType") as string ?? SubType1;
			if ((call["SystemSettings"] != null && given == null) || resources == null
				|| (call["ReferenceConfiguration"] != null && (reference == null || !reference.Class.IsA("Msvm_VirtualSystemSettingData")))
				|| (subType != SubType1 && subType != SubType2))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}

			string id = HyperVModel.NewId();
			string now = HyperVModel.Now();
			string name = given?.Get("ElementName") as string ?? reference?.Get("ElementName") as string ?? "New Virtual Machine";
			var vm = repo.Create(ns, "Msvm_ComputerSystem", new Dictionary<string, object>
			{
				["Name"] = id, ["ElementName"] = name, ["Caption"] = "Virtual Machine", ["Description"] = "Microsoft Virtual Machine",
				["EnabledState"] = HyperVModel.Off, ["RequestedState"] = HyperVModel.NotApplicable, ["EnabledDefault"] = (ushort)2,
				["HealthState"] = (ushort)5, ["OperationalStatus"] = new ushort[] { 2 }, ["StatusDescriptions"] = new[] { "Operating normally" },
				["ResetCapability"] = (ushort)1, ["OnTimeInMilliseconds"] = 0UL, ["TimeOfLastStateChange"] = now,
				["TimeOfLastConfigurationChange"] = now, ["InstallDate"] = now, ["ReplicationState"] = (ushort)0,
				["ReplicationHealth"] = (ushort)0, ["ReplicationMode"] = (ushort)0, ["EnhancedSessionModeState"] = (ushort)3,
				["NumberOfNumaNodes"] = (ushort)1
			});

			CimData settings;
			if (reference != null)
				settings = HyperVModel.CopySettings(repo, ns, reference, id, HyperVModel.Realized, s =>
				{
					foreach (var kv in DefaultSettings(repo, ns, id, name, subType, now)
						.Where(kv => IdentityProperties.Contains(kv.Key) || kv.Key == "ElementName" || kv.Key == "CreationTime"))
						s.Values[kv.Key] = CimValue.Coerce(kv.Value, s.FindProperty(kv.Key).Type, s.FindProperty(kv.Key).IsArray);
					Overlay(s, given);
				});
			else
			{
				var values = DefaultSettings(repo, ns, id, name, subType, now);
				var s = new CimData(ns.FindClass("Msvm_VirtualSystemSettingData"));
				foreach (var kv in values) s.Values[kv.Key] = CimValue.Coerce(kv.Value, s.FindProperty(kv.Key).Type, s.FindProperty(kv.Key).IsArray);
				Overlay(s, given);
				settings = repo.Add(ns, s);
				var defaults = new List<CimData>
				{
					DefaultResource(repo, ns, "Msvm_ProcessorSettingData", ProcessorGuid, new Dictionary<string, object>
					{
						["ElementName"] = "Processor", ["Caption"] = "Processor", ["Description"] = "Settings for Microsoft Virtual Processor.",
						["ResourceType"] = HyperVModel.Processor, ["ResourceSubType"] = "Microsoft:Hyper-V:Processor",
						["AllocationUnits"] = "percent / 1000", ["VirtualQuantityUnits"] = "count", ["VirtualQuantity"] = 1UL,
						["Reservation"] = 0UL, ["Limit"] = 100000UL, ["Weight"] = 100u, ["LimitCPUID"] = false, ["LimitProcessorFeatures"] = false,
						["MaxProcessorsPerNumaNode"] = 16UL, ["MaxNumaNodesPerSocket"] = 1UL, ["EnableHostResourceProtection"] = false,
						["ExposeVirtualizationExtensions"] = false
					}),
					DefaultResource(repo, ns, "Msvm_MemorySettingData", MemoryGuid, new Dictionary<string, object>
					{
						["ElementName"] = "Memory", ["Caption"] = "Memory", ["Description"] = "Settings for Microsoft Virtual Machine Memory.",
						["ResourceType"] = HyperVModel.Memory, ["ResourceSubType"] = "Microsoft:Hyper-V:Memory",
						["AllocationUnits"] = "byte * 2^20", ["VirtualQuantityUnits"] = "byte * 2^20", ["VirtualQuantity"] = 1024UL,
						["Reservation"] = 1024UL, ["Limit"] = 1048576UL, ["Weight"] = 5000u, ["DynamicMemoryEnabled"] = false,
						["TargetMemoryBuffer"] = 20u, ["IsVirtualized"] = true, ["SwapFilesInUse"] = false, ["HugePagesEnabled"] = false
					})
				};
				if (subType == SubType1)
					for (int i = 0; i < 2; i++)
						defaults.Add(DefaultResource(repo, ns, "Msvm_ResourceAllocationSettingData", HyperVModel.IdeControllerGuid + "\\" + i, Controller($"IDE Controller {i}", HyperVModel.IdeController, "Microsoft:Hyper-V:Emulated IDE Controller", i.ToString())));
				else
					defaults.Add(DefaultResource(repo, ns, "Msvm_ResourceAllocationSettingData", HyperVModel.NewId(), Controller("SCSI Controller", HyperVModel.ScsiController, "Microsoft:Hyper-V:Synthetic SCSI Controller", "")));
				foreach (var r in defaults)
				{
					var g = resources.FirstOrDefault(x => HyperVModel.ResourceType(x) == HyperVModel.ResourceType(r) && x.Class.IsA(r.ClassName)
						&& (HyperVModel.ResourceType(r) == HyperVModel.Processor || HyperVModel.ResourceType(r) == HyperVModel.Memory));
					if (g != null) Overlay(r, g, "InstanceID");
					r.Values["InstanceID"] = "Microsoft:" + id + "\\" + r.Get("InstanceID");
					repo.Add(ns, r);
					HyperVModel.Associate(repo, ns, "Msvm_VirtualSystemSettingDataComponent", "GroupComponent", settings, "PartComponent", r);
				}
			}
			HyperVModel.Associate(repo, ns, "Msvm_SettingsDefineState", "ManagedElement", vm, "SettingData", settings);
			AddSystemParts(repo, ns, vm, settings);
			HyperVModel.AddGuestNetworkConfigurations(repo, ns, settings);

			var further = resources.Where(r => HyperVModel.ResourceType(r) != HyperVModel.Processor && HyperVModel.ResourceType(r) != HyperVModel.Memory).ToArray();
			uint code = AddResources(call, settings, further, new List<CimData>(), out string missing);
			if (code != 0 || missing != null)
			{
				DestroyNow(repo, ns, vm);
				if (code != 0) call.ReturnValue = code;
				else Fail(call, MissingFile(missing));
				return;
			}
			call.SetOut("ResultingSystem", vm.FullPath);
			Jobs.Start(call, "Defining virtual machine " + name, () => { });
		}

		private static Dictionary<string, object> DefaultSettings(CimRepository repo, CimNamespace ns, string id, string name, string subType, string now)
		{
			string root = repo.InstancesOf(ns, "Msvm_VirtualSystemManagementServiceSettingData").FirstOrDefault()?.Get("DefaultExternalDataRoot") as string
				?? @"C:\ProgramData\Microsoft\Windows\Hyper-V";
			// Hyper-V's serial numbers: 26 digits in groups of four.
			string digits = string.Concat(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).Select(b => (b % 10).ToString()));
			string serial = string.Join("-", Enumerable.Range(0, 7).Select(i => digits.Substring(i * 4, i < 6 ? 4 : 2)));
			bool gen2 = subType == SubType2;
			return new Dictionary<string, object>
			{
				["InstanceID"] = "Microsoft:" + id, ["VirtualSystemIdentifier"] = id, ["ElementName"] = name,
				["Caption"] = "Virtual Machine Settings", ["Description"] = "Active settings for the virtual machine.",
				["VirtualSystemType"] = HyperVModel.Realized, ["VirtualSystemSubType"] = subType, ["Version"] = "8.0",
				["Notes"] = new[] { "" }, ["CreationTime"] = now, ["ConfigurationID"] = id,
				["ConfigurationDataRoot"] = root, ["ConfigurationFile"] = root + @"\Virtual Machines\" + id + ".vmcx",
				["SnapshotDataRoot"] = root, ["SuspendDataRoot"] = root, ["SwapFileDataRoot"] = root, ["LogDataRoot"] = root,
				["AutomaticStartupAction"] = (ushort)3, ["AutomaticStartupActionDelay"] = "00000000000000.000000:000",
				["AutomaticStartupActionSequenceNumber"] = (ushort)0, ["AutomaticShutdownAction"] = (ushort)3, ["AutomaticRecoveryAction"] = (ushort)3,
				["AutomaticCriticalErrorAction"] = (ushort)1, ["AutomaticCriticalErrorActionTimeout"] = "00000000003000.000000:000",
				["BIOSGUID"] = "{" + HyperVModel.NewId() + "}", ["BIOSSerialNumber"] = serial, ["BaseBoardSerialNumber"] = serial,
				["ChassisSerialNumber"] = serial, ["ChassisAssetTag"] = serial, ["BIOSNumLock"] = false, ["SecureBootEnabled"] = gen2,
				["UserSnapshotType"] = (ushort)3, ["AutomaticSnapshotsEnabled"] = false, ["IsAutomaticSnapshot"] = false, ["IsSaved"] = false,
				["EnhancedSessionTransportType"] = (ushort)0, ["IncrementalBackupEnabled"] = false, ["VirtualNumaEnabled"] = true,
				["LockOnDisconnect"] = false, ["AllowFullSCSICommandSet"] = false, ["GuestControlledCacheTypes"] = false,
				["LowMmioGapSize"] = 128UL, ["HighMmioGapSize"] = 512UL,
				["BootOrder"] = gen2 ? new ushort[0] : new ushort[] { 1, 2, 3, 0 }, ["BootSourceOrder"] = new string[0]
			};
		}

		/// <summary>The given settings over the defaults: every value given, less the ones that name the system; file paths follow a new data root.</summary>
		private static void Overlay(CimData settings, CimData given, params string[] except)
		{
			if (given == null) return;
			string oldRoot = settings.Get("ConfigurationDataRoot") as string;
			foreach (var decl in settings.Class.AllProperties)
			{
				if (IdentityProperties.Contains(decl.Name) || except.Contains(decl.Name) || given.FindProperty(decl.Name) == null) continue;
				object v = given.Get(decl.Name);
				if (v != null) settings.Values[decl.Name] = CimValue.Coerce(CimValue.Copy(v), decl.Type, decl.IsArray);
			}
			if (!settings.Class.IsA("Msvm_VirtualSystemSettingData")) return;
			string root = settings.Get("ConfigurationDataRoot") as string;
			foreach (var p in new[] { "SnapshotDataRoot", "SuspendDataRoot", "SwapFileDataRoot", "LogDataRoot" })
				if (given.Get(p) == null || string.Equals(given.Get(p) as string, oldRoot, StringComparison.OrdinalIgnoreCase)) settings.Values[p] = root;
			settings.Values["ConfigurationFile"] = root + @"\Virtual Machines\" + HyperVModel.SystemId(settings) + ".vmcx";
		}

		/// <summary>
		/// A new resource from the host's Default definition of it (Microsoft:Definition\&lt;id&gt;\Default),
		/// else from <paramref name="fallback"/> (whose Address a controller keeps either way); InstanceID
		/// holds the part after the system id.
		/// </summary>
		private static CimData DefaultResource(CimRepository repo, CimNamespace ns, string className, string rest, Dictionary<string, object> fallback)
		{
			var cls = ns.FindClass(className);
			string guid = rest.Split('\\')[0];
			var definition = HyperVModel.FindById(repo, ns, className, "Microsoft:Definition\\" + guid + "\\Default");
			CimData r;
			if (definition != null && definition.Class == cls)
			{
				lock (repo.Sync) r = definition.Clone();
				// A controller's number is its own (IDE Controller 0, 1), not the definition's.
				if (fallback.TryGetValue("Address", out object address)) r.Values["Address"] = address;
			}
			else
			{
				r = new CimData(cls);
				foreach (var decl in cls.AllProperties)
					if (decl.Default != null) r.Values[decl.Name] = CimValue.Copy(decl.Default);
				foreach (var kv in new Dictionary<string, object>
				{
					["PoolID"] = "", ["ConsumerVisibility"] = (ushort)3, ["AutomaticAllocation"] = true, ["AutomaticDeallocation"] = true
				}.Concat(fallback))
					r.Values[kv.Key] = CimValue.Coerce(kv.Value, cls.FindProperty(kv.Key).Type, cls.FindProperty(kv.Key).IsArray);
			}
			r.Values["InstanceID"] = rest;
			return r;
		}

		private static Dictionary<string, object> Controller(string name, ushort type, string subType, string address)
		{
			return new Dictionary<string, object>
			{
				["ElementName"] = name, ["Caption"] = name, ["ResourceType"] = type, ["ResourceSubType"] = subType, ["Address"] = address,
				["VirtualQuantity"] = 1UL, ["AllocationUnits"] = "count", ["VirtualQuantityUnits"] = "count"
			};
		}

		/// <summary>What every virtual machine has besides its resources: the integration services' settings, its shutdown component, its keyboard, its export settings and its replication defaults.</summary>
		private static void AddSystemParts(CimRepository repo, CimNamespace ns, CimData vm, CimData settings)
		{
			string id = vm.Get("Name") as string;
			var resources = HyperVModel.ResourcesOf(repo, ns, settings);
			foreach (var c in IntegrationComponents)
			{
				if (HyperVModel.ResourceOfType(resources, c[0]) != null) continue;
				var values = new Dictionary<string, object>
				{
					["InstanceID"] = "Microsoft:" + id + "\\" + c[1], ["ElementName"] = c[2], ["Caption"] = c[2],
					["ResourceType"] = (ushort)1, ["ResourceSubType"] = "Microsoft:Hyper-V:" + c[2] + " Component",
					["EnabledState"] = c[0] == "Msvm_GuestServiceInterfaceComponentSettingData" ? (ushort)3 : (ushort)2
				};
				if (c[0] == "Msvm_KvpExchangeComponentSettingData") values["HostOnlyItems"] = new string[0];
				var component = repo.Create(ns, c[0], values);
				HyperVModel.Associate(repo, ns, "Msvm_VirtualSystemSettingDataComponent", "GroupComponent", settings, "PartComponent", component);
			}
			if (!repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_ShutdownComponent", null, null).Any())
			{
				var shutdown = repo.Create(ns, "Msvm_ShutdownComponent", new Dictionary<string, object>
				{
					["SystemName"] = id, ["DeviceID"] = "Microsoft:" + id + "\\" + IntegrationComponents[0][1], ["Name"] = "Shutdown",
					["ElementName"] = "Shutdown", ["Caption"] = "Shutdown", ["EnabledDefault"] = (ushort)2, ["HealthState"] = (ushort)5,
					["OperationalStatus"] = new ushort[] { 2 },
					["EnabledState"] = HyperVModel.State(vm) == HyperVModel.Running ? HyperVModel.Running : HyperVModel.Off
				});
				HyperVModel.Associate(repo, ns, "Msvm_SystemDevice", "GroupComponent", vm, "PartComponent", shutdown);
			}
			if (!repo.Associators(ns, vm, "Msvm_SystemDevice", "Msvm_Keyboard", null, null).Any())
			{
				var keyboard = repo.Create(ns, "Msvm_Keyboard", new Dictionary<string, object>
				{
					["SystemName"] = id, ["DeviceID"] = "Microsoft:" + id + "\\Keyboard", ["Name"] = "Keyboard", ["ElementName"] = "Keyboard",
					["Caption"] = "Keyboard", ["EnabledState"] = HyperVModel.Running, ["UnicodeSupported"] = false
				});
				HyperVModel.Associate(repo, ns, "Msvm_SystemDevice", "GroupComponent", vm, "PartComponent", keyboard);
			}
			if (!repo.Associators(ns, vm, "Msvm_SystemExportSettingData", "Msvm_VirtualSystemExportSettingData", null, null).Any())
			{
				var export = repo.Create(ns, "Msvm_VirtualSystemExportSettingData", new Dictionary<string, object>
				{
					["InstanceID"] = "Microsoft:" + id + "\\Export", ["ElementName"] = "Export Setting Data", ["Caption"] = "Export Setting Data",
					["CopySnapshotConfiguration"] = (byte)0, ["CopyVmRuntimeInformation"] = true, ["CopyVmStorage"] = true,
					["CreateVmExportSubdirectory"] = true
				});
				HyperVModel.Associate(repo, ns, "Msvm_SystemExportSettingData", "ManagedElement", vm, "SettingData", export);
			}
			Msvm_ReplicationService.AddDefaults(repo, ns, vm);
		}

		/// <summary>
		/// DestroySystem(AffectedSystem): the virtual machine (or planned virtual machine) goes
		/// with its settings, checkpoints, resources and devices, in a job. A machine that runs
		/// gives 32775.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "DestroySystem")]
		private static void DestroySystem(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var system = HyperVModel.Find(repo, ns, call["AffectedSystem"]);
			if (system == null || !(system.Class.IsA("Msvm_ComputerSystem") || system.Class.IsA("Msvm_PlannedComputerSystem"))
				|| (system.Get("Caption") as string) == "Hosting Computer System")
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.IsActive(system) || HyperVModel.IsTransitioning(system))
			{
				call.ReturnValue = InvalidState;
				return;
			}
			Jobs.Start(call, "Deleting virtual machine " + system.Get("ElementName"), () => DestroyNow(repo, ns, system));
		}

		private static void DestroyNow(CimRepository repo, CimNamespace ns, CimData system)
		{
			foreach (var s in repo.Associators(ns, system, "Msvm_SettingsDefineState", "Msvm_VirtualSystemSettingData", null, null)
				.Concat(HyperVModel.SnapshotsOf(repo, ns, system)).Distinct().ToList())
				HyperVModel.RemoveSettings(repo, ns, s);
			foreach (var part in repo.Associators(ns, system, "Msvm_SystemDevice", null, "GroupComponent", "PartComponent")
				.Concat(repo.Associators(ns, system, "Msvm_SystemExportSettingData", null, null, null)).ToList())
				HyperVModel.Remove(repo, ns, part);
			HyperVModel.Remove(repo, ns, system);
		}

		#endregion

		#region Resources

		private static string MissingFile(string path) =>
			$"Failed to add device: '{path}': The system cannot find the file specified. (0x80070002)";

		/// <summary>
		/// AddResourceSettings(AffectedConfiguration, ResourceSettings): adds the resources to the
		/// settings of a virtual machine (not a checkpoint); ResultingResourceSettings names them.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "AddResourceSettings")]
		private static void AddResourceSettings(MethodCall call)
		{
			var settings = HyperVModel.Find(call.Repository, call.Namespace, call["AffectedConfiguration"]);
			var given = Instances(call, "ResourceSettings", "CIM_ResourceAllocationSettingData");
			if (settings == null || !settings.Class.IsA("Msvm_VirtualSystemSettingData") || HyperVModel.IsSnapshot(settings) || given == null || given.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var added = new List<CimData>();
			uint code = AddResources(call, settings, given, added, out string missing);
			if (code != 0) call.ReturnValue = code;
			else if (missing != null) Fail(call, MissingFile(missing));
			else call.SetOut("ResultingResourceSettings", added.Select(a => a.FullPath).ToArray());
		}

		/// <summary>
		/// Checks the resources against the settings they go to, then adds them all (or none):
		/// each gets its InstanceID as Hyper-V forms it, a drive its free address on the
		/// controller its Parent names, a disk image its drive, a port allocation its adapter
		/// (and a switch that exists), a synthetic adapter its guest network configuration.
		/// <paramref name="missingFile"/> is an image file the host does not have (nothing added then).
		/// </summary>
		private static uint AddResources(MethodCall call, CimData settings, CimData[] given, List<CimData> added, out string missingFile)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			missingFile = null;
			var system = HyperVModel.SystemOf(repo, ns, settings);
			bool planned = HyperVModel.Type(settings) == HyperVModel.Planned;
			bool gen2 = settings.Get("VirtualSystemSubType") as string == SubType2;
			bool active = HyperVModel.IsActive(system);
			string id = HyperVModel.SystemId(settings);
			var existing = HyperVModel.ResourcesOf(repo, ns, settings);
			var pending = new List<CimData>();
			foreach (var g in given)
			{
				var r = g.Clone();
				r.Server = repo.HostName;
				r.Namespace = ns.Name;
				ushort type = HyperVModel.ResourceType(r);
				var all = existing.Concat(pending).ToList();
				CimData parent = null;
				if (r.Get("Parent") is string parentPath && parentPath.Length > 0)
				{
					parent = all.FirstOrDefault(x => HyperVModel.IsParent(x, r));
					if (parent == null) return InvalidParameter;
					r.Values["Parent"] = parent.FullPath;
				}

				string rest;
				if (type == HyperVModel.Processor || type == HyperVModel.Memory || r.Class.IsA("Msvm_ProcessorSettingData")
					|| r.Class.IsA("Msvm_MemorySettingData") || IsComponentSettings(r))
					return InvalidParameter; // one of each, made with the machine
				if (r.Class.IsA("Msvm_EthernetPortAllocationSettingData"))
				{
					if (parent == null || !(parent.Class.IsA("Msvm_SyntheticEthernetPortSettingData") || parent.Class.IsA("Msvm_EmulatedEthernetPortSettingData"))
						|| all.Any(x => x.Class.IsA("Msvm_EthernetPortAllocationSettingData") && HyperVModel.IsParent(parent, x)))
						return InvalidParameter;
					string sw = HyperVModel.Connection(r);
					if (!string.IsNullOrEmpty(sw) && !IsSwitch(repo, ns, sw)) return InvalidParameter;
					rest = Rest(parent) + "\\C";
				}
				else if (r.Class.IsA("Msvm_StorageAllocationSettingData"))
				{
					if (parent == null || !IsDrive(parent)
						|| all.Any(x => x.Class.IsA("Msvm_StorageAllocationSettingData") && HyperVModel.IsParent(parent, x)))
						return InvalidParameter;
					string file = HyperVModel.Connection(r);
					if (string.IsNullOrEmpty(file)) return InvalidParameter;
					if (!planned && missingFile == null && !HyperVModel.HostFileExists(repo, file)) missingFile = file;
					string pr = Rest(parent);
					rest = pr.EndsWith("\\D", StringComparison.Ordinal) ? pr.Substring(0, pr.Length - 1) + "L" : pr + "\\L";
				}
				else if (IsController(r))
				{
					if (active) return InvalidState;
					if (type == HyperVModel.IdeController)
					{
						var used = all.Where(x => IsController(x) && HyperVModel.ResourceType(x) == HyperVModel.IdeController).Select(x => x.Get("Address") as string).ToList();
						string address = new[] { "0", "1" }.FirstOrDefault(a => !used.Contains(a));
						if (gen2 || address == null) return InvalidParameter;
						r.Values["Address"] = address;
						rest = HyperVModel.IdeControllerGuid + "\\" + address;
					}
					else
					{
						if (all.Count(x => IsController(x) && HyperVModel.ResourceType(x) == HyperVModel.ScsiController) >= 4) return InvalidParameter;
						rest = HyperVModel.NewId();
					}
				}
				else if (IsDrive(r))
				{
					if (parent == null)
					{
						if (type != HyperVModel.FloppyDrive || gen2) return InvalidParameter;
						rest = HyperVModel.NewId() + "\\0\\0\\D";
					}
					else
					{
						if (!IsController(parent)) return InvalidParameter;
						bool ide = HyperVModel.ResourceType(parent) == HyperVModel.IdeController;
						if (active && ide) return InvalidState;
						var used = all.Where(x => IsDrive(x) && HyperVModel.IsParent(parent, x)).Select(x => x.Get("AddressOnParent") as string).ToList();
						int max = ide ? 2 : 64;
						string address = r.Get("AddressOnParent") as string;
						if (string.IsNullOrEmpty(address))
							address = Enumerable.Range(0, max).Select(i => i.ToString()).FirstOrDefault(a => !used.Contains(a));
						if (address == null || used.Contains(address) || !int.TryParse(address, out int n) || n < 0 || n >= max) return InvalidParameter;
						r.Values["AddressOnParent"] = address;
						rest = Rest(parent) + (ide ? "" : "\\0") + "\\" + address + "\\D";
					}
				}
				else if (r.Class.IsA("Msvm_SyntheticEthernetPortSettingData") || r.Class.IsA("Msvm_EmulatedEthernetPortSettingData"))
				{
					bool emulated = r.Class.IsA("Msvm_EmulatedEthernetPortSettingData");
					if (emulated && gen2) return InvalidParameter;
					if (emulated && active) return InvalidState;
					var ids = r.FindProperty("VirtualSystemIdentifiers") == null ? null : r.Get("VirtualSystemIdentifiers") as string[];
					rest = ids != null && ids.Length > 0 && Guid.TryParse(ids[0], out var adapterId) ? adapterId.ToString().ToUpperInvariant() : HyperVModel.NewId();
					if (!emulated && (ids == null || ids.Length == 0)) r.Values["VirtualSystemIdentifiers"] = new[] { "{" + rest + "}" };
				}
				else
					rest = HyperVModel.NewId();
				r.Values["InstanceID"] = "Microsoft:" + id + "\\" + rest;
				if (all.Any(x => CimValue.SameValue(x.Get("InstanceID"), r.Get("InstanceID"))))
					r.Values["InstanceID"] = "Microsoft:" + id + "\\" + HyperVModel.NewId();
				pending.Add(r);
			}
			if (missingFile != null) return 0;
			foreach (var r in pending)
			{
				repo.Add(ns, r);
				HyperVModel.Associate(repo, ns, "Msvm_VirtualSystemSettingDataComponent", "GroupComponent", settings, "PartComponent", r);
				if (r.Class.IsA("Msvm_SyntheticEthernetPortSettingData") && !planned) HyperVModel.AddGuestNetworkConfiguration(repo, ns, id, r);
				added.Add(r);
			}
			return 0;
		}

		/// <summary>
		/// ModifyResourceSettings(ResourceSettings): the embedded resources name theirs by
		/// InstanceID; their values replace the ones held. A (realized) checkpoint's resources, or
		/// the processor count of a running machine, do not change.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ModifyResourceSettings")]
		private static void ModifyResourceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var given = Instances(call, "ResourceSettings", "CIM_ResourceAllocationSettingData");
			if (given == null || given.Length == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var targets = new List<CimData>();
			string missing = null;
			foreach (var g in given)
			{
				var target = HyperVModel.FindById(repo, ns, g.ClassName, g.Get("InstanceID"));
				var owner = target == null ? null : HyperVModel.OwnerOf(repo, ns, target);
				// A planned machine's checkpoints change (an import points their disks elsewhere); a realized one's do not.
				if (owner == null || HyperVModel.Type(owner) == HyperVModel.SnapshotRealized)
				{
					call.ReturnValue = InvalidParameter;
					return;
				}
				var system = HyperVModel.SystemOf(repo, ns, owner);
				if (HyperVModel.IsActive(system) && HyperVModel.ResourceType(target) == HyperVModel.Processor
					&& g.Get("VirtualQuantity") != null && !CimValue.SameValue(g.Get("VirtualQuantity"), target.Get("VirtualQuantity")))
				{
					call.ReturnValue = InvalidState;
					return;
				}
				string connection = HyperVModel.Connection(g);
				if (target.Class.IsA("Msvm_EthernetPortAllocationSettingData") && !string.IsNullOrEmpty(connection) && !IsSwitch(repo, ns, connection))
				{
					call.ReturnValue = InvalidParameter;
					return;
				}
				if (target.Class.IsA("Msvm_StorageAllocationSettingData") && !string.IsNullOrEmpty(connection) && missing == null
					&& HyperVModel.Type(owner) != HyperVModel.Planned && !HyperVModel.HostFileExists(repo, connection))
					missing = connection;
				targets.Add(target);
			}
			if (missing != null)
			{
				Fail(call, MissingFile(missing));
				return;
			}
			for (int i = 0; i < targets.Count; i++) Apply(repo, targets[i], given[i]);
			call.SetOut("ResultingResourceSettings", targets.Select(t => t.FullPath).ToArray());
		}

		/// <summary>
		/// RemoveResourceSettings(ResourceSettings): references to resources of a virtual machine;
		/// each goes with what depends on it (a drive's disk, an adapter's port allocation).
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "RemoveResourceSettings")]
		private static void RemoveResourceSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var refs = call["ResourceSettings"] as string[];
			var items = new List<Tuple<CimData, CimData>>();
			foreach (var p in refs ?? new string[0])
			{
				var r = HyperVModel.Find(repo, ns, p);
				var owner = r == null || !r.Class.IsA("CIM_ResourceAllocationSettingData") ? null : HyperVModel.OwnerOf(repo, ns, r);
				ushort type = r == null ? (ushort)0 : HyperVModel.ResourceType(r);
				if (owner == null || HyperVModel.IsSnapshot(owner) || type == HyperVModel.Processor || type == HyperVModel.Memory || IsComponentSettings(r))
				{
					call.ReturnValue = InvalidParameter;
					return;
				}
				var system = HyperVModel.SystemOf(repo, ns, owner);
				var siblings = HyperVModel.ResourcesOf(repo, ns, owner);
				var parent = siblings.FirstOrDefault(x => HyperVModel.IsParent(x, r));
				if (HyperVModel.IsActive(system) && (IsController(r) || r.Class.IsA("Msvm_EmulatedEthernetPortSettingData")
					|| (IsDrive(r) && parent != null && HyperVModel.ResourceType(parent) == HyperVModel.IdeController)))
				{
					call.ReturnValue = InvalidState;
					return;
				}
				items.Add(Tuple.Create(r, owner));
			}
			if (items.Count == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			foreach (var item in items)
			{
				var siblings = HyperVModel.ResourcesOf(repo, ns, item.Item2);
				if (siblings.Contains(item.Item1)) HyperVModel.RemoveResource(repo, ns, item.Item1, siblings);
			}
		}

		#endregion

		#region Switch port features

		/// <summary>
		/// AddFeatureSettings(AffectedConfiguration, FeatureSettings): switch port features
		/// (VLAN, bandwidth, security, offload) for a port allocation, one of each kind;
		/// ResultingFeatureSettings names them.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "AddFeatureSettings")]
		private static void AddFeatureSettings(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var port = HyperVModel.Find(repo, ns, call["AffectedConfiguration"]);
			var given = Instances(call, "FeatureSettings", "Msvm_EthernetSwitchFeatureSettingData");
			var owner = port == null ? null : HyperVModel.OwnerOf(repo, ns, port);
			var existing = port == null ? new List<CimData>() : HyperVModel.FeaturesOf(repo, ns, port);
			if (port == null || !port.Class.IsA("Msvm_EthernetPortAllocationSettingData") || owner == null || HyperVModel.IsSnapshot(owner)
				|| given == null || given.Length == 0 || given.GroupBy(g => g.ClassName).Any(x => x.Count() > 1)
				|| given.Any(g => existing.Any(e => e.ClassName == g.ClassName)))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var added = new List<string>();
			foreach (var g in given)
			{
				var feature = g.Clone();
				feature.Values["InstanceID"] = port.Get("InstanceID") + "\\" + HyperVModel.NewId();
				repo.Add(ns, feature);
				HyperVModel.Associate(repo, ns, "Msvm_EthernetPortSettingDataComponent", "GroupComponent", port, "PartComponent", feature);
				added.Add(feature.FullPath);
			}
			call.SetOut("ResultingFeatureSettings", added.ToArray());
		}

		/// <summary>ModifyFeatureSettings(FeatureSettings): features named by InstanceID take the values given.</summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ModifyFeatureSettings")]
		private static void ModifyFeatureSettings(MethodCall call)
		{
			var repo = call.Repository;
			var given = Instances(call, "FeatureSettings", "Msvm_EthernetSwitchFeatureSettingData");
			var targets = given?.Select(g => HyperVModel.FindById(repo, call.Namespace, g.ClassName, g.Get("InstanceID"))).ToList();
			if (targets == null || targets.Count == 0 || targets.Any(t => t == null))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			for (int i = 0; i < targets.Count; i++) Apply(repo, targets[i], given[i]);
			call.SetOut("ResultingFeatureSettings", targets.Select(t => t.FullPath).ToArray());
		}

		/// <summary>RemoveFeatureSettings(FeatureSettings): references to the features to remove.</summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "RemoveFeatureSettings")]
		private static void RemoveFeatureSettings(MethodCall call)
		{
			var targets = (call["FeatureSettings"] as string[] ?? new string[0]).Select(p => HyperVModel.Find(call.Repository, call.Namespace, p)).ToList();
			if (targets.Count == 0 || targets.Any(t => t == null || !t.Class.IsA("Msvm_EthernetSwitchFeatureSettingData")))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			foreach (var t in targets) HyperVModel.Remove(call.Repository, call.Namespace, t);
		}

		#endregion

		#region Service and guest settings

		/// <summary>
		/// SetGuestNetworkAdapterConfiguration(ComputerSystem, NetworkConfiguration): the guest of
		/// a running machine takes the network settings given (by InstanceID), in a job.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "SetGuestNetworkAdapterConfiguration")]
		private static void SetGuestNetworkAdapterConfiguration(MethodCall call)
		{
			var repo = call.Repository;
			var vm = HyperVModel.Find(repo, call.Namespace, call["ComputerSystem"]);
			var given = Instances(call, "NetworkConfiguration", "Msvm_GuestNetworkAdapterConfiguration");
			string prefix = "Microsoft:GuestNetwork\\" + vm?.Get("Name") + "\\";
			var targets = given?.Select(g => HyperVModel.FindById(repo, call.Namespace, "Msvm_GuestNetworkAdapterConfiguration", g.Get("InstanceID"))).ToList();
			if (vm == null || !vm.Class.IsA("Msvm_ComputerSystem") || targets == null || targets.Count == 0
				|| targets.Any(t => t == null || !(t.Get("InstanceID") as string).StartsWith(prefix, StringComparison.OrdinalIgnoreCase)))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.State(vm) != HyperVModel.Running)
			{
				call.ReturnValue = InvalidState;
				return;
			}
			Jobs.Start(call, "Setting the guest network configuration of " + vm.Get("ElementName"), () =>
			{
				for (int i = 0; i < targets.Count; i++) Apply(repo, targets[i], given[i]);
			});
		}

		#endregion
	}
}
