// Stands in for the Windows WMI service with a Hyper-V host behind it: export and import of
// virtual machines by Msvm_VirtualSystemManagementService (root\virtualization\v2), on the
// host's files (HostDirectory.MapHostPath). ExportSystemDefinition writes
// <folder>\<name>\Virtual Machines\<id>.vmcx, a checkpoint's <folder>\<name>\Snapshots\<id>.vmcx,
// and copies the virtual hard disks into <folder>\<name>\Virtual Hard Disks.
// ImportSystemDefinition reads such a file back as a Msvm_PlannedComputerSystem (with the
// checkpoints found in the snapshot folder), ValidatePlannedSystem checks that the files and
// switches it needs are there, RealizePlannedSystem makes it a virtual machine.
// Windows writes .vmcx in a binary form of its own; this host writes (and reads) the
// definition as CIM-XML: VIRTUALSYSTEM holding the settings INSTANCE, then the resource
// INSTANCEs, then FEATURE PORT="<port allocation InstanceID>" elements each holding a switch
// port feature INSTANCE.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace System.Management
{
	internal static partial class Msvm_VirtualSystemManagementService
	{
		private const string DefinitionElement = "VIRTUALSYSTEM";

		private sealed class Definition
		{
			public CimData Settings;
			public readonly List<CimData> Resources = new List<CimData>();
			public readonly Dictionary<CimData, List<CimData>> Features = new Dictionary<CimData, List<CimData>>();
		}

		// Hyper-V's validation messages (MessageID of the job's errors).
		private const string FileNotFoundMessage = "40010", SwitchNotFoundMessage = "33012";

		/// <summary>
		/// ExportSystemDefinition(ComputerSystem, ExportDirectory, ExportSettingData): a job that
		/// writes the export; Msvm_VirtualSystemExportSettingData tells whether it goes into a
		/// folder named after the machine (CreateVmExportSubdirectory), copies the disks
		/// (CopyVmStorage) and which checkpoints it takes (CopySnapshotConfiguration 0 all, 1 none,
		/// 2 the one SnapshotVirtualSystem names).
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ExportSystemDefinition")]
		private static void ExportSystemDefinition(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var vm = HyperVModel.Find(repo, ns, call["ComputerSystem"]);
			string folder = (call["ExportDirectory"] as string)?.TrimEnd('\\');
			var options = call["ExportSettingData"] == null ? null : Instance(call, "ExportSettingData", "Msvm_VirtualSystemExportSettingData");
			if (vm == null || !vm.Class.IsA("Msvm_ComputerSystem") || (vm.Get("Caption") as string) == "Hosting Computer System"
				|| HyperVModel.LocalFile(repo, folder) == null || (call["ExportSettingData"] != null && options == null))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			if (HyperVModel.IsTransitioning(vm))
			{
				call.ReturnValue = InvalidState;
				return;
			}
			string name = vm.Get("ElementName") as string;
			bool subfolder = options?.Get("CreateVmExportSubdirectory") as bool? ?? true;
			bool storage = options?.Get("CopyVmStorage") as bool? ?? true;
			byte which = Convert.ToByte(options?.Get("CopySnapshotConfiguration") ?? (byte)0);
			string one = options?.Get("SnapshotVirtualSystem") as string;
			string target = subfolder ? folder + "\\" + name : folder;
			var job = Jobs.Start(call, "Exporting virtual machine " + name, () => Export(repo, ns, vm, target, storage, which, one));
			repo.Set(job, new Dictionary<string, object> { ["Cancellable"] = true });
		}

		private static void Export(CimRepository repo, CimNamespace ns, CimData vm, string target, bool copyStorage, byte which, string oneSnapshot)
		{
			string name = vm.Get("ElementName") as string;
			var settings = HyperVModel.SettingsOf(repo, ns, vm);
			var snapshots = which == 1 ? new List<CimData>()
				: which == 2 ? new[] { HyperVModel.Find(repo, ns, oneSnapshot) }.ToList()
				: HyperVModel.SnapshotsOf(repo, ns, vm);
			if (snapshots.Any(s => s == null || !HyperVModel.IsSnapshot(s)))
				throw new JobFailedException(JobFailed, $"Failed to export virtual machine '{name}': the checkpoint to export was not found.");
			string vmFile = HyperVModel.LocalFile(repo, target + @"\Virtual Machines\" + vm.Get("Name") + ".vmcx");
			if (File.Exists(vmFile))
				throw new JobFailedException(JobFailed, $"Failed to export virtual machine '{name}': '{target}' already holds an export of it. The file exists. (0x80070050)");

			var disks = new List<string>();
			foreach (var s in new[] { settings }.Concat(snapshots))
				foreach (var r in HyperVModel.ResourcesOf(repo, ns, s))
					if (r.Class.IsA("Msvm_StorageAllocationSettingData") && HyperVModel.ResourceType(r) == HyperVModel.LogicalDisk
						&& HyperVModel.Connection(r) is string disk && disk.Length > 0 && !disks.Contains(disk, StringComparer.OrdinalIgnoreCase))
						disks.Add(disk);
			if (copyStorage)
				foreach (var disk in disks.Where(d => !HyperVModel.HostFileExists(repo, d)))
					throw new JobFailedException(JobFailed, $"Failed to export virtual machine '{name}': '{disk}': The system cannot find the file specified. (0x80070002)");

			WriteDefinition(repo, ns, settings, vmFile);
			foreach (var s in snapshots)
				WriteDefinition(repo, ns, s, HyperVModel.LocalFile(repo, target + @"\Snapshots\" + HyperVModel.SystemId(s) + ".vmcx"));
			if (copyStorage)
				foreach (var disk in disks)
					File.Copy(HyperVModel.LocalFile(repo, disk), HyperVModel.LocalFile(repo, target + @"\Virtual Hard Disks\" + disk.Substring(disk.LastIndexOf('\\') + 1)), true);
		}

		private static void WriteDefinition(CimRepository repo, CimNamespace ns, CimData settings, string localFile)
		{
			var root = new XElement(DefinitionElement);
			XElement Text(CimData d)
			{
				lock (repo.Sync) return XElement.Parse(CimXml.InstanceText(Embedded(d), TextFormat.CimDtd20));
			}
			root.Add(Text(settings));
			var resources = HyperVModel.ResourcesOf(repo, ns, settings);
			foreach (var r in resources) root.Add(Text(r));
			foreach (var r in resources)
				foreach (var f in HyperVModel.FeaturesOf(repo, ns, r))
					root.Add(new XElement("FEATURE", new XAttribute("PORT", r.Get("InstanceID")), Text(f)));
			new XDocument(root).Save(localFile);
		}

		private static Definition ReadDefinition(CimRepository repo, CimNamespace ns, string hostPath)
		{
			string local = HyperVModel.LocalFile(repo, hostPath);
			if (local == null || !File.Exists(local)) return null;
			try
			{
				var root = XDocument.Load(local).Root;
				if (root?.Name.LocalName != DefinitionElement) return null;
				var instances = root.Elements("INSTANCE").Select(e => CimXml.ReadInstance(e, ns.FindClass)).ToList();
				if (instances.Count == 0 || instances.Any(i => ns.FindClass(i.ClassName) == null) || !instances[0].Class.IsA("Msvm_VirtualSystemSettingData"))
					return null;
				var definition = new Definition { Settings = instances[0] };
				foreach (var r in instances.Skip(1))
				{
					definition.Resources.Add(r);
					definition.Features[r] = new List<CimData>();
				}
				foreach (var fe in root.Elements("FEATURE"))
				{
					var port = definition.Resources.FirstOrDefault(r => CimValue.SameValue(r.Get("InstanceID"), (string)fe.Attribute("PORT")));
					var feature = fe.Element("INSTANCE") == null ? null : CimXml.ReadInstance(fe.Element("INSTANCE"), ns.FindClass);
					if (port != null && feature != null && ns.FindClass(feature.ClassName) != null) definition.Features[port].Add(feature);
				}
				return definition;
			}
			catch (XmlException)
			{
				return null;
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}

		/// <summary>
		/// ImportSystemDefinition(SystemDefinitionFile, SnapshotFolder, GenerateNewSystemIdentifier):
		/// the definition as a planned virtual machine (ImportedSystem), with the checkpoints of
		/// that machine found in the snapshot folder; with a new identifier its checkpoints get
		/// new ones too. Disk paths stay as the definition has them. 4096 and a job.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ImportSystemDefinition")]
		private static void ImportSystemDefinition(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var definition = ReadDefinition(repo, ns, call["SystemDefinitionFile"] as string);
			if (definition == null)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string oldId = HyperVModel.SystemId(definition.Settings);
			bool newIdentifier = call.Arg<bool>("GenerateNewSystemIdentifier");
			string id = newIdentifier ? HyperVModel.NewId() : oldId;
			string name = definition.Settings.Get("ElementName") as string;
			if (repo.InstancesOf(ns, "CIM_ComputerSystem").Any(s => CimValue.SameValue(s.Get("Name"), id)))
			{
				Fail(call, $"Failed to import virtual machine '{name}': a virtual machine with the identifier '{id}' already exists.");
				return;
			}

			var snapshots = new List<Definition>();
			string snapshotFolder = (call["SnapshotFolder"] as string)?.TrimEnd('\\');
			string localFolder = string.IsNullOrEmpty(snapshotFolder) ? null : HyperVModel.LocalFile(repo, snapshotFolder);
			if (localFolder != null && Directory.Exists(localFolder))
				foreach (var file in Directory.GetFiles(localFolder, "*.vmcx").OrderBy(f => f, StringComparer.Ordinal))
				{
					var s = ReadDefinition(repo, ns, snapshotFolder + "\\" + Path.GetFileName(file));
					if (s != null && CimValue.SameValue(s.Settings.Get("ConfigurationID"), oldId)) snapshots.Add(s);
				}
			var ids = snapshots.ToDictionary(s => HyperVModel.SystemId(s.Settings), s => newIdentifier ? HyperVModel.NewId() : HyperVModel.SystemId(s.Settings), StringComparer.OrdinalIgnoreCase);
			ids[oldId] = id;

			var planned = repo.Create(ns, "Msvm_PlannedComputerSystem", new Dictionary<string, object>
			{
				["Name"] = id, ["ElementName"] = name, ["Caption"] = "Virtual Machine", ["Description"] = "Microsoft Planned Virtual Machine",
				["EnabledState"] = HyperVModel.Off, ["RequestedState"] = HyperVModel.NotApplicable, ["EnabledDefault"] = (ushort)2,
				["HealthState"] = (ushort)5, ["OperationalStatus"] = new ushort[] { 2 }, ["InstallDate"] = HyperVModel.Now()
			});
			var added = new Dictionary<string, CimData>(StringComparer.OrdinalIgnoreCase);
			foreach (var d in new[] { definition }.Concat(snapshots))
			{
				bool isVm = ReferenceEquals(d, definition);
				string newId = ids[HyperVModel.SystemId(d.Settings)];
				var s = d.Settings.Clone();
				s.Values["InstanceID"] = "Microsoft:" + newId;
				s.Values["VirtualSystemIdentifier"] = newId;
				s.Values["ConfigurationID"] = id;
				s.Values["VirtualSystemType"] = isVm ? HyperVModel.Planned : HyperVModel.SnapshotPlanned;
				s.Values["Parent"] = null;
				repo.Add(ns, s);
				HyperVModel.AddResources(repo, ns, s, d.Resources.Select(r => Tuple.Create(r, d.Features[r])).ToList(), newId);
				if (isVm) HyperVModel.Associate(repo, ns, "Msvm_SettingsDefineState", "ManagedElement", planned, "SettingData", s);
				else HyperVModel.Associate(repo, ns, "Msvm_SnapshotOfVirtualSystem", "Antecedent", planned, "Dependent", s);
				added[HyperVModel.SystemId(d.Settings)] = s;
			}
			// The checkpoint tree: each settings object's Parent, as the definitions name it.
			foreach (var d in new[] { definition }.Concat(snapshots))
			{
				if (!(d.Settings.Get("Parent") is string parent) || parent.Length == 0) continue;
				var keys = new ManagementPath(parent).Keys;
				string parentId = keys.Count == 1 && keys[0].Value is string pid && pid.StartsWith("Microsoft:", StringComparison.Ordinal) ? pid.Substring("Microsoft:".Length) : null;
				if (parentId == null || !added.TryGetValue(parentId, out var p)) continue;
				var child = added[HyperVModel.SystemId(d.Settings)];
				repo.Set(child, new Dictionary<string, object> { ["Parent"] = p.FullPath });
				HyperVModel.Associate(repo, ns, "Msvm_ParentChildSettingData", "Antecedent", p, "Dependent", child);
				if (ReferenceEquals(d, definition))
					HyperVModel.Associate(repo, ns, "Msvm_MostCurrentSnapshotInBranch", "Antecedent", planned, "Dependent", p);
			}
			call.SetOut("ImportedSystem", planned.FullPath);
			var job = Jobs.Start(call, "Importing virtual machine " + name, () => { });
			repo.Set(job, new Dictionary<string, object> { ["Cancellable"] = true });
		}

		/// <summary>What keeps a planned virtual machine from being realized: disk and image files the host lacks, switches it lacks.</summary>
		private static List<Tuple<string, string>> PlannedSystemProblems(CimRepository repo, CimNamespace ns, CimData planned)
		{
			var problems = new List<Tuple<string, string>>();
			var settings = new[] { HyperVModel.SettingsOf(repo, ns, planned) }.Concat(HyperVModel.SnapshotsOf(repo, ns, planned)).Where(s => s != null);
			foreach (var r in settings.SelectMany(s => HyperVModel.ResourcesOf(repo, ns, s)))
			{
				string connection = HyperVModel.Connection(r);
				if (string.IsNullOrEmpty(connection)) continue;
				if (r.Class.IsA("Msvm_StorageAllocationSettingData") && !HyperVModel.HostFileExists(repo, connection))
					problems.Add(Tuple.Create(FileNotFoundMessage, $"Could not find the file '{connection}' of '{planned.Get("ElementName")}'. The system cannot find the file specified. (0x80070002)"));
				else if (r.Class.IsA("Msvm_EthernetPortAllocationSettingData") && !IsSwitch(repo, ns, connection)
					&& Convert.ToUInt16(r.Get("EnabledState") ?? HyperVModel.Running) == HyperVModel.Running)
					problems.Add(Tuple.Create(SwitchNotFoundMessage, $"Could not find Ethernet switch '{connection}' for '{planned.Get("ElementName")}'."));
			}
			return problems;
		}

		/// <summary>A job that fails with the problems found, each an error of the job (GetErrorEx).</summary>
		private static void FailWithProblems(MethodCall call, string description, List<Tuple<string, string>> problems)
		{
			var job = Fail(call, description + " failed. " + string.Join(" ", problems.Select(p => p.Item2)));
			Msvm_ConcreteJob.SetErrors(job, problems);
		}

		/// <summary>ValidatePlannedSystem(PlannedSystem): a job that fails when the planned virtual machine could not be realized.</summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "ValidatePlannedSystem")]
		private static void ValidatePlannedSystem(MethodCall call)
		{
			var planned = HyperVModel.Find(call.Repository, call.Namespace, call["PlannedSystem"]);
			if (planned == null || !planned.Class.IsA("Msvm_PlannedComputerSystem"))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string description = "Validating planned virtual machine " + planned.Get("ElementName");
			var problems = PlannedSystemProblems(call.Repository, call.Namespace, planned);
			if (problems.Count > 0) FailWithProblems(call, description, problems);
			else Jobs.Start(call, description, () => { });
		}

		/// <summary>
		/// RealizePlannedSystem(PlannedSystem): the planned virtual machine becomes a virtual
		/// machine (off) of the same id with its settings and checkpoints; ResultingSystem names
		/// it. A planned machine that does not validate gives a job that fails.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "RealizePlannedSystem")]
		private static void RealizePlannedSystem(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var planned = HyperVModel.Find(repo, ns, call["PlannedSystem"]);
			if (planned == null || !planned.Class.IsA("Msvm_PlannedComputerSystem"))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			string name = planned.Get("ElementName") as string;
			string description = "Realizing planned virtual machine " + name;
			var problems = PlannedSystemProblems(repo, ns, planned);
			if (problems.Count > 0)
			{
				FailWithProblems(call, description, problems);
				return;
			}
			if (repo.InstancesOf(ns, "Msvm_ComputerSystem").Any(s => CimValue.SameValue(s.Get("Name"), planned.Get("Name"))))
			{
				Fail(call, $"{description} failed: a virtual machine with the identifier '{planned.Get("Name")}' already exists.");
				return;
			}

			var settings = HyperVModel.SettingsOf(repo, ns, planned);
			var snapshots = HyperVModel.SnapshotsOf(repo, ns, planned);
			var mostCurrent = repo.Associators(ns, planned, "Msvm_MostCurrentSnapshotInBranch", "Msvm_VirtualSystemSettingData", null, null).FirstOrDefault();
			var vmClass = ns.FindClass("Msvm_ComputerSystem");
			var values = new Dictionary<string, object>();
			lock (repo.Sync)
				foreach (var kv in planned.Values)
					if (kv.Value != null && vmClass.FindProperty(kv.Key) != null && !kv.Key.Equals("CreationClassName", StringComparison.OrdinalIgnoreCase))
						values[kv.Key] = CimValue.Copy(kv.Value);
			values["Description"] = "Microsoft Virtual Machine";
			values["StatusDescriptions"] = new[] { "Operating normally" };
			values["TimeOfLastStateChange"] = values["TimeOfLastConfigurationChange"] = HyperVModel.Now();
			values["OnTimeInMilliseconds"] = 0UL;
			HyperVModel.Remove(repo, ns, planned);
			var vm = repo.Create(ns, "Msvm_ComputerSystem", values);

			string root = settings.Get("ConfigurationDataRoot") as string;
			repo.Set(settings, new Dictionary<string, object>
			{
				["VirtualSystemType"] = HyperVModel.Realized,
				["ConfigurationFile"] = root + @"\Virtual Machines\" + vm.Get("Name") + ".vmcx"
			});
			HyperVModel.Associate(repo, ns, "Msvm_SettingsDefineState", "ManagedElement", vm, "SettingData", settings);
			foreach (var s in snapshots)
			{
				repo.Set(s, new Dictionary<string, object> { ["VirtualSystemType"] = HyperVModel.SnapshotRealized });
				HyperVModel.Associate(repo, ns, "Msvm_SnapshotOfVirtualSystem", "Antecedent", vm, "Dependent", s);
			}
			if (mostCurrent != null)
				HyperVModel.Associate(repo, ns, "Msvm_MostCurrentSnapshotInBranch", "Antecedent", vm, "Dependent", mostCurrent);
			AddSystemParts(repo, ns, vm, settings);
			HyperVModel.AddGuestNetworkConfigurations(repo, ns, settings);
			call.SetOut("ResultingSystem", vm.FullPath);
			Jobs.Start(call, description, () => { });
		}
	}
}
