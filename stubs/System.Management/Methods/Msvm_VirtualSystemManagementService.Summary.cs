// Stands in for the Windows WMI service with a Hyper-V host behind it: the read-only methods
// of Msvm_VirtualSystemManagementService (root\virtualization\v2) that report on a virtual
// machine, computed from the host's model: GetSummaryInformation, GetVirtualSystemThumbnailImage
// and GetSizeOfSystemFiles. A running machine shows the processor load its host data gives it
// (HyperVModel.ProcessorLoad), the time since it was started, and its whole memory in use; an
// image is grey while the machine runs, else black.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace System.Management
{
	internal static partial class Msvm_VirtualSystemManagementService
	{
		/// <summary>
		/// GetSummaryInformation(SettingData, RequestedInformation): one Msvm_SummaryInformation per
		/// settings object (all virtual machines when none is named) with the values asked for:
		/// 0 Name, 1 ElementName, 2 CreationTime, 3 Notes, 4 NumberOfProcessors, 5/6/7 thumbnail
		/// 80x60/160x120/320x240, 8 AllocatedGPU, 9 VirtualSwitchNames, 10 Version, 11 Shielded,
		/// 100 EnabledState, 101 ProcessorLoad, 102 ProcessorLoadHistory, 103 MemoryUsage,
		/// 104 Heartbeat, 105 UpTime, 106 GuestOperatingSystem, 107 Snapshots, 108 AsynchronousTasks,
		/// 109 HealthState, 110 OperationalStatus, 111 StatusDescriptions, 112 MemoryAvailable,
		/// 113 AvailableMemoryBuffer, 114-116 ReplicationMode/State/Health, 117 ApplicationHealth,
		/// 118/119 ReplicationStateEx/HealthEx, 120 SwapFilesInUse, 121 IntegrationServicesVersionState,
		/// 122 ReplicationProviderId, 123 MemorySpansPhysicalNumaNodes; and, as this host numbers
		/// them, 130 EnhancedSessionModeState, 132 HostComputerSystemName, 133 VirtualSystemSubType.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "GetSummaryInformation")]
		private static void GetSummaryInformation(MethodCall call)
		{
			var repo = call.Repository;
			var ns = call.Namespace;
			var requested = (call["RequestedInformation"] as uint[] ?? new uint[0]).Distinct().ToArray();
			List<CimData> settingsList;
			if (call["SettingData"] is string[] paths)
			{
				settingsList = paths.Select(p => HyperVModel.Find(repo, ns, p)).ToList();
				if (settingsList.Any(s => s == null || !s.Class.IsA("Msvm_VirtualSystemSettingData")))
				{
					call.ReturnValue = InvalidParameter;
					return;
				}
			}
			else
				settingsList = repo.InstancesOf(ns, "Msvm_VirtualSystemSettingData").Where(s => HyperVModel.Type(s) == HyperVModel.Realized).ToList();
			call.SetOut("SummaryInformation", settingsList.Select(s => Summary(repo, ns, s, requested)).ToArray());
		}

		private static CimData Summary(CimRepository repo, CimNamespace ns, CimData settings, uint[] requested)
		{
			var info = new CimData(ns.FindClass("Msvm_SummaryInformation"));
			void Put(string name, object value)
			{
				var decl = info.FindProperty(name);
				info.Values[decl.Name] = CimValue.Coerce(value, decl.Type, decl.IsArray);
			}

			CimData system, memory, processor;
			List<CimData> resources;
			ushort load = 0;
			ulong upTime = 0;
			lock (repo.Sync)
			{
				settings = settings.Clone();
				system = HyperVModel.SystemOf(repo, ns, settings);
				if (system != null)
				{
					load = HyperVModel.ProcessorLoad(repo, ns, system);
					upTime = HyperVModel.UpTime(system);
				}
				system = system?.Clone();
			}
			resources = HyperVModel.ResourcesOf(repo, ns, settings);
			memory = HyperVModel.ResourceOfType(resources, "Msvm_MemorySettingData");
			processor = HyperVModel.ResourceOfType(resources, "Msvm_ProcessorSettingData");
			// A checkpoint reports its own settings; what runs is the virtual machine's.
			var vm = HyperVModel.IsSnapshot(settings) ? null : system;
			ushort state = vm == null ? HyperVModel.Off : HyperVModel.State(vm);
			bool running = state == HyperVModel.Running || state == HyperVModel.ShuttingDown;
			bool dynamicMemory = memory?.Get("DynamicMemoryEnabled") as bool? ?? false;

			foreach (uint id in requested)
				switch (id)
				{
					case 0: Put("Name", HyperVModel.SystemId(settings)); break;
					case 1: Put("ElementName", settings.Get("ElementName")); break;
					case 2: Put("CreationTime", settings.Get("CreationTime")); break;
					case 3: Put("Notes", string.Join("\n", settings.Get("Notes") as string[] ?? new string[0])); break;
					case 4: Put("NumberOfProcessors", processor?.Get("VirtualQuantity") ?? 0UL); break;
					case 5:
					case 6:
					case 7:
						ushort w = (ushort)(80 << (int)(id - 5)), h = (ushort)(60 << (int)(id - 5));
						Put("ThumbnailImage", Thumbnail(state, w, h));
						Put("ThumbnailImageWidth", w);
						Put("ThumbnailImageHeight", h);
						break;
					case 9:
						Put("VirtualSwitchNames", resources.Where(r => r.Class.IsA("Msvm_EthernetPortAllocationSettingData")
								&& Convert.ToUInt16(r.Get("EnabledState") ?? HyperVModel.Running) == HyperVModel.Running)
							.Select(r => HyperVModel.Find(repo, ns, HyperVModel.Connection(r)))
							.Where(sw => sw != null && sw.Class.IsA("Msvm_VirtualEthernetSwitch"))
							.Select(sw => sw.Get("ElementName") as string).Distinct().ToArray());
						break;
					case 10: Put("Version", settings.Get("Version")); break;
					case 11: Put("Shielded", false); break;
					case 100: if (vm != null) Put("EnabledState", state); break;
					case 101: if (vm != null) Put("ProcessorLoad", load); break;
					case 102: if (vm != null) Put("ProcessorLoadHistory", Enumerable.Repeat(load, running ? 100 : 0).ToArray()); break;
					case 103: if (vm != null) Put("MemoryUsage", running ? memory?.Get("VirtualQuantity") ?? 0UL : 0UL); break;
					case 104: if (running) Put("Heartbeat", IsEnabled(resources, "Msvm_HeartbeatComponentSettingData") ? (ushort)2 : (ushort)12); break;
					case 105: if (vm != null) Put("UpTime", running ? upTime : 0UL); break;
					case 107:
						Put("Snapshots", vm == null ? new CimData[0] : HyperVModel.SnapshotsOf(repo, ns, vm).Select(Embedded).ToArray());
						break;
					case 108:
						Put("AsynchronousTasks", vm == null ? new CimData[0]
							: repo.Associators(ns, vm, "Msvm_AffectedJobElement", "CIM_ConcreteJob", "AffectedElement", "AffectingElement")
								.Where(j => Convert.ToUInt16(j.Get("JobState") ?? (ushort)0) < Jobs.Completed).Select(Embedded).ToArray());
						break;
					case 109: if (vm != null) Put("HealthState", vm.Get("HealthState")); break;
					case 110: if (vm != null) Put("OperationalStatus", vm.Get("OperationalStatus")); break;
					case 111: if (vm != null) Put("StatusDescriptions", vm.Get("StatusDescriptions")); break;
					case 112:
					case 113:
						// The guest reports its memory pressure only under dynamic memory.
						int buffer = running && dynamicMemory ? Convert.ToInt32(memory.Get("TargetMemoryBuffer") ?? 0u) : int.MaxValue;
						Put(id == 112 ? "MemoryAvailable" : "AvailableMemoryBuffer", buffer);
						break;
					case 114: if (vm != null) Put("ReplicationMode", vm.Get("ReplicationMode")); break;
					case 115: if (vm != null) Put("ReplicationState", vm.Get("ReplicationState")); break;
					case 116: if (vm != null) Put("ReplicationHealth", vm.Get("ReplicationHealth")); break;
					case 118: if (vm?.Get("ReplicationState") != null) Put("ReplicationStateEx", new[] { vm.Get("ReplicationState") }); break;
					case 119: if (vm?.Get("ReplicationHealth") != null) Put("ReplicationHealthEx", new[] { vm.Get("ReplicationHealth") }); break;
					case 120: Put("SwapFilesInUse", memory?.Get("SwapFilesInUse") ?? false); break;
					case 121: if (vm != null) Put("IntegrationServicesVersionState", running ? (ushort)1 : (ushort)0); break;
					case 122: Put("ReplicationProviderId", new string[0]); break;
					case 123: Put("MemorySpansPhysicalNumaNodes", false); break;
					case 130: if (vm != null) Put("EnhancedSessionModeState", vm.Get("EnhancedSessionModeState")); break;
					case 132: Put("HostComputerSystemName", repo.HostName); break;
					case 133: Put("VirtualSystemSubType", settings.Get("VirtualSystemSubType")); break;
				}
			return info;
		}

		private static CimData Embedded(CimData instance)
		{
			var copy = instance.Clone();
			copy.Server = null;
			copy.Namespace = null;
			return copy;
		}

		private static bool IsEnabled(IEnumerable<CimData> resources, string componentClass) =>
			Convert.ToUInt16(HyperVModel.ResourceOfType(resources, componentClass)?.Get("EnabledState") ?? HyperVModel.Off) == HyperVModel.Running;

		/// <summary>An RGB565 image (2 bytes a pixel, little-endian) of the screen: grey while the machine runs or is paused, else black.</summary>
		private static byte[] Thumbnail(ushort state, ushort width, ushort height)
		{
			var image = new byte[width * height * 2];
			if (state == HyperVModel.Running || state == HyperVModel.Paused || state == HyperVModel.ShuttingDown)
				for (int i = 0; i < image.Length; i += 2)
				{
					image[i] = 0x10; // 0x8410: mid grey
					image[i + 1] = 0x84;
				}
			return image;
		}

		/// <summary>GetVirtualSystemThumbnailImage(TargetSystem, WidthPixels, HeightPixels): ImageData of the size asked.</summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "GetVirtualSystemThumbnailImage")]
		private static void GetVirtualSystemThumbnailImage(MethodCall call)
		{
			var settings = HyperVModel.Find(call.Repository, call.Namespace, call["TargetSystem"]);
			ushort width = call.Arg<ushort>("WidthPixels"), height = call.Arg<ushort>("HeightPixels");
			if (settings == null || !settings.Class.IsA("Msvm_VirtualSystemSettingData") || width == 0 || height == 0)
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			var system = HyperVModel.IsSnapshot(settings) ? null : HyperVModel.SystemOf(call.Repository, call.Namespace, settings);
			call.SetOut("ImageData", Thumbnail(system == null ? HyperVModel.Off : HyperVModel.State(system), width, height));
		}

		/// <summary>
		/// GetSizeOfSystemFiles(Vssd): the bytes of the machine's (or checkpoint's) files: its
		/// configuration and runtime files where the host has them, and a saved memory image.
		/// </summary>
		[CimMethod("Msvm_VirtualSystemManagementService", "GetSizeOfSystemFiles")]
		private static void GetSizeOfSystemFiles(MethodCall call)
		{
			var repo = call.Repository;
			var settings = HyperVModel.Find(repo, call.Namespace, call["Vssd"]);
			if (settings == null || !settings.Class.IsA("Msvm_VirtualSystemSettingData"))
			{
				call.ReturnValue = InvalidParameter;
				return;
			}
			ulong size = 0;
			string config = settings.Get("ConfigurationFile") as string;
			if (HyperVModel.IsSnapshot(settings) && settings.Get("SnapshotDataRoot") is string snapshotRoot)
				config = snapshotRoot + @"\Snapshots\" + HyperVModel.SystemId(settings) + ".vmcx";
			if (!string.IsNullOrEmpty(config))
				foreach (var file in new[] { config, Path.ChangeExtension(config, ".vmrs") })
				{
					string local = HyperVModel.LocalFile(repo, file);
					if (local != null && File.Exists(local)) size += (ulong)new FileInfo(local).Length;
				}
			var system = HyperVModel.SystemOf(repo, call.Namespace, settings);
			bool saved = HyperVModel.IsSnapshot(settings) ? settings.Get("IsSaved") as bool? ?? false : HyperVModel.State(system) == HyperVModel.Saved;
			var memory = HyperVModel.ResourceOfType(HyperVModel.ResourcesOf(repo, call.Namespace, settings), "Msvm_MemorySettingData");
			if (saved && memory != null) size += Convert.ToUInt64(memory.Get("VirtualQuantity") ?? 0UL) * 1024 * 1024;
			call.SetOut("Size", size);
		}
	}
}
