// Stands in for the Windows WMI service with a Hyper-V host behind it: the virtual machine
// model of root\virtualization\v2 that the management and snapshot methods share. A system
// (Msvm_ComputerSystem or Msvm_PlannedComputerSystem) has its settings through
// Msvm_SettingsDefineState and its checkpoints through Msvm_SnapshotOfVirtualSystem; a settings
// object (Msvm_VirtualSystemSettingData) has its resources through
// Msvm_VirtualSystemSettingDataComponent, a port allocation its switch port features through
// Msvm_EthernetPortSettingDataComponent. Instance ids are "Microsoft:<system id>" for settings
// and "Microsoft:<system id>\<rest>" for what belongs to them.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace System.Management
{
	internal static class HyperVModel
	{
		public const string Realized = "Microsoft:Hyper-V:System:Realized";
		public const string Planned = "Microsoft:Hyper-V:System:Planned";
		public const string SnapshotRealized = "Microsoft:Hyper-V:Snapshot:Realized";
		public const string SnapshotPlanned = "Microsoft:Hyper-V:Snapshot:Planned";

		// EnabledState of a virtual machine.
		public const ushort Running = 2, Off = 3, ShuttingDown = 4, Saved = 6, Paused = 9, NotApplicable = 12;

		// ResourceType values (CIM_ResourceAllocationSettingData).
		public const ushort Processor = 3, Memory = 4, IdeController = 5, ScsiController = 6, EthernetAdapter = 10,
			FloppyDrive = 14, DvdDrive = 16, DiskDrive = 17, LogicalDisk = 31, EthernetConnection = 33;

		public const string IdeControllerGuid = "83F8638B-8DCA-4152-9EDA-2CA8B33039B4";

		public static string Now() => ManagementDateTimeConverter.ToDmtfDateTime(DateTime.Now);

		public static string NewId() => Guid.NewGuid().ToString().ToUpperInvariant();

		/// <summary>The instance a reference names; null for no reference or one that names nothing.</summary>
		public static CimData Find(CimRepository repo, CimNamespace ns, object reference)
		{
			if (!(reference is string path) || path.Trim().Length == 0 || path.TrimStart().StartsWith("<", StringComparison.Ordinal)) return null;
			try
			{
				return repo.Find(ns, path);
			}
			catch (ManagementException)
			{
				return null;
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>The instance of the class (or a class derived from it) with this InstanceID.</summary>
		public static CimData FindById(CimRepository repo, CimNamespace ns, string className, object instanceId)
		{
			if (!(instanceId is string id)) return null;
			return repo.InstancesOf(ns, className).FirstOrDefault(i => string.Equals(i.Get("InstanceID") as string, id, StringComparison.OrdinalIgnoreCase));
		}

		public static CimData Associate(CimRepository repo, CimNamespace ns, string className, string role1, CimData end1, string role2, CimData end2)
		{
			return repo.Create(ns, className, new Dictionary<string, object> { [role1] = end1.FullPath, [role2] = end2.FullPath });
		}

		public static ushort State(CimData system) => Convert.ToUInt16(system?.Get("EnabledState") ?? (ushort)0);

		public static bool IsActive(CimData system)
		{
			ushort s = State(system);
			return s == Running || s == Paused || s == ShuttingDown;
		}

		/// <summary>When each virtual machine was last started (Msvm_ComputerSystem.RequestStateChange records it).</summary>
		private static readonly ConditionalWeakTable<CimData, StrongBox<DateTime>> Starts = new ConditionalWeakTable<CimData, StrongBox<DateTime>>();

		/// <summary>Records that the virtual machine starts now.</summary>
		public static void Started(CimData system)
		{
			Starts.Remove(system);
			Starts.Add(system, new StrongBox<DateTime>(DateTime.Now));
		}

		/// <summary>
		/// OnTimeInMilliseconds of a virtual machine: the time since it was started while it runs
		/// (or is paused), else 0. A machine that ran when its host was read had run for the
		/// OnTimeInMilliseconds its data gives when it is first asked about.
		/// </summary>
		public static ulong UpTime(CimData system) => IsActive(system) ? SinceStart(system) : 0UL;

		/// <summary>The milliseconds since the virtual machine was last started.</summary>
		public static ulong SinceStart(CimData system)
		{
			var start = Starts.GetValue(system, s => new StrongBox<DateTime>(DateTime.Now.AddMilliseconds(-Convert.ToDouble(s.Get("OnTimeInMilliseconds") ?? 0UL))));
			return (ulong)Math.Max(0, (DateTime.Now - start.Value).TotalMilliseconds);
		}

		/// <summary>The uptime of each virtual machine in the place of the one it had, when <paramref name="cls"/> is a class of computer systems.</summary>
		public static void RefreshUpTimes(CimRepository repo, CimNamespace ns, CimClass cls)
		{
			if (cls == null || !(ns.FindClass("Msvm_ComputerSystem")?.IsA(cls.Name) ?? false)) return;
			lock (repo.Sync)
				foreach (var vm in ns.Instances.Where(i => i.Class.IsA("Msvm_ComputerSystem") && i.Get("OnTimeInMilliseconds") != null))
					vm.Values["OnTimeInMilliseconds"] = UpTime(vm);
		}

		/// <summary>
		/// The processor load of a virtual machine (percent): while it runs, the mean LoadPercentage
		/// its guest puts on its virtual processors (Msvm_Processor), else 0.
		/// </summary>
		public static ushort ProcessorLoad(CimRepository repo, CimNamespace ns, CimData system)
		{
			ushort state = State(system);
			if (state != Running && state != ShuttingDown) return 0;
			var loads = repo.InstancesOf(ns, "Msvm_Processor").Where(p => CimValue.SameValue(p.Get("SystemName"), system.Get("Name")))
				.Select(p => Convert.ToDouble(p.Get("LoadPercentage") ?? (ushort)0)).ToList();
			return loads.Count == 0 ? (ushort)0 : (ushort)Math.Round(loads.Average());
		}

		public static bool IsTransitioning(CimData system)
		{
			object t = system?.Get("TransitioningToState");
			return t != null && Convert.ToUInt16(t) != NotApplicable;
		}

		public static string Type(CimData settings) => settings?.Get("VirtualSystemType") as string;

		public static bool IsSnapshot(CimData settings) =>
			Type(settings) == SnapshotRealized || Type(settings) == SnapshotPlanned;

		/// <summary>The id of the system (or checkpoint) a settings object stands for.</summary>
		public static string SystemId(CimData settings)
		{
			if (settings.Get("VirtualSystemIdentifier") is string id && id.Length > 0) return id;
			string iid = settings.Get("InstanceID") as string ?? "";
			return iid.StartsWith("Microsoft:", StringComparison.Ordinal) ? iid.Substring("Microsoft:".Length) : iid;
		}

		/// <summary>"Microsoft:OLD\rest" as "Microsoft:NEW\rest".</summary>
		public static string Rebase(string instanceId, string newSystemId)
		{
			int cut = instanceId?.IndexOf('\\') ?? -1;
			return "Microsoft:" + newSystemId + (cut < 0 ? "" : instanceId.Substring(cut));
		}

		/// <summary>The current settings of a system (realized or planned).</summary>
		public static CimData SettingsOf(CimRepository repo, CimNamespace ns, CimData system)
		{
			return repo.Associators(ns, system, "Msvm_SettingsDefineState", "Msvm_VirtualSystemSettingData", null, null)
				.FirstOrDefault(s => !IsSnapshot(s));
		}

		/// <summary>The system a settings object or checkpoint belongs to.</summary>
		public static CimData SystemOf(CimRepository repo, CimNamespace ns, CimData settings)
		{
			return repo.Associators(ns, settings, "Msvm_SettingsDefineState", "CIM_ComputerSystem", null, null).FirstOrDefault()
				?? repo.Associators(ns, settings, "Msvm_SnapshotOfVirtualSystem", "CIM_ComputerSystem", null, null).FirstOrDefault();
		}

		public static List<CimData> SnapshotsOf(CimRepository repo, CimNamespace ns, CimData system)
		{
			return repo.Associators(ns, system, "Msvm_SnapshotOfVirtualSystem", "Msvm_VirtualSystemSettingData", null, null);
		}

		public static List<CimData> ResourcesOf(CimRepository repo, CimNamespace ns, CimData settings)
		{
			return repo.Associators(ns, settings, "Msvm_VirtualSystemSettingDataComponent", null, "GroupComponent", "PartComponent");
		}

		/// <summary>The settings object a resource belongs to.</summary>
		public static CimData OwnerOf(CimRepository repo, CimNamespace ns, CimData resource)
		{
			return repo.Associators(ns, resource, "Msvm_VirtualSystemSettingDataComponent", "Msvm_VirtualSystemSettingData", "PartComponent", "GroupComponent").FirstOrDefault();
		}

		public static List<CimData> FeaturesOf(CimRepository repo, CimNamespace ns, CimData port)
		{
			return repo.Associators(ns, port, "Msvm_EthernetPortSettingDataComponent", null, "GroupComponent", "PartComponent");
		}

		public static CimData ResourceOfType(IEnumerable<CimData> resources, string className) =>
			resources.FirstOrDefault(r => r.Class.IsA(className));

		public static ushort ResourceType(CimData resource) => Convert.ToUInt16(resource.Get("ResourceType") ?? (ushort)0);

		/// <summary>Whether the Parent of a resource names this instance.</summary>
		public static bool IsParent(CimData parent, CimData child)
		{
			if (!(child.Get("Parent") is string p) || p.Length == 0) return false;
			try
			{
				var path = new ManagementPath(p);
				return parent.Class.IsA(path.ClassName) && parent.MatchesKeys(path.Keys);
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>Deletes an instance and every association that refers to it.</summary>
		public static void Remove(CimRepository repo, CimNamespace ns, CimData instance)
		{
			foreach (var assoc in repo.References(ns, instance, null, null)) repo.Delete(assoc);
			repo.Delete(instance);
		}

		/// <summary>Deletes a resource with what hangs off it: its features, the resources whose Parent it is, a guest network configuration.</summary>
		public static void RemoveResource(CimRepository repo, CimNamespace ns, CimData resource, List<CimData> siblings)
		{
			foreach (var child in siblings.Where(s => !ReferenceEquals(s, resource) && IsParent(resource, s)).ToList())
				RemoveResource(repo, ns, child, siblings);
			foreach (var feature in FeaturesOf(repo, ns, resource)) Remove(repo, ns, feature);
			foreach (var config in repo.Associators(ns, resource, "Msvm_SettingDataComponent", "Msvm_GuestNetworkAdapterConfiguration", null, null))
				Remove(repo, ns, config);
			Remove(repo, ns, resource);
		}

		/// <summary>Deletes a settings object (current settings or checkpoint) with all its resources.</summary>
		public static void RemoveSettings(CimRepository repo, CimNamespace ns, CimData settings)
		{
			var resources = ResourcesOf(repo, ns, settings);
			foreach (var r in resources) RemoveResource(repo, ns, r, resources);
			Remove(repo, ns, settings);
		}

		/// <summary>
		/// Copies a settings object and its resources (with their features) as the settings of
		/// <paramref name="newSystemId"/>: ids rebased, Parent references pointed at the copies.
		/// <paramref name="adjust"/> changes the settings copy before it is added.
		/// </summary>
		public static CimData CopySettings(CimRepository repo, CimNamespace ns, CimData source, string newSystemId, string type, Action<CimData> adjust)
		{
			var copy = source.Clone();
			copy.Values["InstanceID"] = "Microsoft:" + newSystemId;
			copy.Values["VirtualSystemType"] = type;
			adjust?.Invoke(copy);
			repo.Add(ns, copy);
			var resources = ResourcesOf(repo, ns, source);
			var features = resources.ToDictionary(r => r, r => FeaturesOf(repo, ns, r));
			AddResources(repo, ns, copy, resources.Select(r => Tuple.Create(r, features[r])).ToList(), newSystemId);
			return copy;
		}

		/// <summary>
		/// Adds copies of resources (each with its features) to a settings object, ids rebased to
		/// <paramref name="newSystemId"/> and Parent references pointed at the copies.
		/// </summary>
		public static List<CimData> AddResources(CimRepository repo, CimNamespace ns, CimData settings, List<Tuple<CimData, List<CimData>>> resources, string newSystemId)
		{
			var byId = new Dictionary<string, CimData>(StringComparer.OrdinalIgnoreCase);
			var added = new List<CimData>();
			foreach (var r in resources)
			{
				var rc = r.Item1.Clone();
				rc.Values["InstanceID"] = Rebase(r.Item1.Get("InstanceID") as string, newSystemId);
				byId[r.Item1.Get("InstanceID") as string ?? ""] = rc;
				added.Add(rc);
			}
			// Parents are pointed at the copies before the copies are added, so each is added whole.
			foreach (var rc in added)
				if (rc.Get("Parent") is string parent && parent.Length > 0)
				{
					var keys = new ManagementPath(parent).Keys;
					if (keys.Count == 1 && keys[0].Value is string pid && byId.TryGetValue(pid, out var p))
					{
						p.Server = repo.HostName;
						p.Namespace = ns.Name;
						rc.Values["Parent"] = p.FullPath;
					}
				}
			for (int i = 0; i < added.Count; i++)
			{
				repo.Add(ns, added[i]);
				Associate(repo, ns, "Msvm_VirtualSystemSettingDataComponent", "GroupComponent", settings, "PartComponent", added[i]);
				foreach (var feature in resources[i].Item2)
				{
					var fc = feature.Clone();
					fc.Values["InstanceID"] = Rebase(feature.Get("InstanceID") as string, newSystemId);
					repo.Add(ns, fc);
					Associate(repo, ns, "Msvm_EthernetPortSettingDataComponent", "GroupComponent", added[i], "PartComponent", fc);
				}
			}
			return added;
		}

		/// <summary>The guest's network settings of a synthetic adapter, as the guest reports them (DHCP until set).</summary>
		public static void AddGuestNetworkConfiguration(CimRepository repo, CimNamespace ns, string systemId, CimData port)
		{
			string iid = port.Get("InstanceID") as string ?? "";
			var config = repo.Create(ns, "Msvm_GuestNetworkAdapterConfiguration", new Dictionary<string, object>
			{
				["InstanceID"] = "Microsoft:GuestNetwork\\" + systemId + "\\" + iid.Substring(iid.IndexOf('\\') + 1),
				["ElementName"] = "Guest Network Adapter Configuration", ["ProtocolIFType"] = (ushort)4096, ["DHCPEnabled"] = true,
				["IPAddresses"] = new string[0], ["Subnets"] = new string[0], ["DefaultGateways"] = new string[0],
				["DNSServers"] = new string[0], ["IPAddressOrigins"] = new ushort[0]
			});
			Associate(repo, ns, "Msvm_SettingDataComponent", "GroupComponent", port, "PartComponent", config);
		}

		/// <summary>A guest network configuration for each synthetic adapter of the settings that has none.</summary>
		public static void AddGuestNetworkConfigurations(CimRepository repo, CimNamespace ns, CimData settings)
		{
			foreach (var port in ResourcesOf(repo, ns, settings).Where(r => r.Class.IsA("Msvm_SyntheticEthernetPortSettingData")))
				if (!repo.Associators(ns, port, "Msvm_SettingDataComponent", "Msvm_GuestNetworkAdapterConfiguration", null, null).Any())
					AddGuestNetworkConfiguration(repo, ns, SystemId(settings), port);
		}

		/// <summary>The local file of a host path (see HostDirectory.MapHostPath); null for no path.</summary>
		public static string LocalFile(CimRepository repo, string hostPath)
		{
			if (string.IsNullOrEmpty(hostPath)) return null;
			try
			{
				return HostDirectory.MapHostPath(repo, hostPath);
			}
			catch (ArgumentException)
			{
				return null;
			}
		}

		/// <summary>Whether a file of the host exists (a path that is no full Windows path does not).</summary>
		public static bool HostFileExists(CimRepository repo, string hostPath)
		{
			string local = LocalFile(repo, hostPath);
			return local != null && IO.File.Exists(local);
		}

		/// <summary>The first host resource of a resource (a disk image path, a switch path).</summary>
		public static string Connection(CimData resource) => (resource.Get("HostResource") as string[])?.FirstOrDefault();
	}
}
