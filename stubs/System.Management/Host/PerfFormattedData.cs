// Stands in for the Windows WMI service with a Hyper-V host behind it: the formatted performance
// counters of root\cimv2 (Win32_PerfFormattedData_*) that the Optimizer's sampler reads, made
// afresh from the host's model each time a query or path names them. The model holds what runs
// and the load of each machine's processors but no traffic: the host's processor time (and its
// guests' run time) is the share of its logical processors that the running virtual machines keep
// busy (their virtual processors times their load, HyperVModel.ProcessorLoad); committed memory is
// what the host's own system uses (Win32_OperatingSystem) plus the running machines' memory; disk
// and network rates (and the disks' busy time) are 0, with one instance a running machine's disk
// and network adapter; a physical adapter's bandwidth is its speed.
using System.Collections.Generic;
using System.Linq;

namespace System.Management
{
	internal static class PerfFormattedData
	{
		private const string Prefix = "Win32_PerfFormattedData";
		private const string Total = "_Total";

		/// <summary>Puts the counters of the model in the place of those the namespace had, when <paramref name="cls"/> is a counter class.</summary>
		internal static void Refresh(CimRepository repo, CimNamespace ns, CimClass cls)
		{
			if (cls == null || !cls.IsA(Prefix)) return;
			var found = new List<CimData>();
			CimData Add(string className, string name, params object[] values)
			{
				var data = new CimData(ns.FindClass(className)) { Server = repo.HostName, Namespace = ns.Name };
				if (name != null) data.Values["Name"] = name;
				for (int i = 0; i < values.Length; i += 2)
				{
					var decl = data.FindProperty((string)values[i]);
					data.Values[decl.Name] = CimValue.Coerce(values[i + 1], decl.Type, decl.IsArray);
				}
				found.Add(data);
				return data;
			}

			CimData computer, os;
			List<CimData> adapters;
			lock (repo.Sync)
			{
				computer = ns.Instances.FirstOrDefault(i => i.Class.IsA("Win32_ComputerSystem"))?.Clone();
				os = ns.Instances.FirstOrDefault(i => i.Class.IsA("Win32_OperatingSystem"))?.Clone();
				adapters = ns.Instances.Where(i => i.Class.IsA("Win32_NetworkAdapter") && (i.Get("PhysicalAdapter") as bool? ?? false)).Select(i => i.Clone()).ToList();
			}

			// What the running virtual machines are given.
			ulong busyPercent = 0, memoryMb = 0;
			var disks = new List<string>();
			var nics = new List<string>();
			var virt = repo.FindNamespace(@"root\virtualization\v2");
			if (virt != null)
			{
				List<CimData> running;
				lock (repo.Sync)
					running = virt.Instances.Where(i => i.Class.IsA("Msvm_ComputerSystem") && (i.Get("Caption") as string) == "Virtual Machine" && HyperVModel.IsActive(i))
						.Select(i => i.Clone()).ToList();
				foreach (var vm in running)
				{
					var settings = HyperVModel.SettingsOf(repo, virt, vm);
					if (settings == null) continue;
					var resources = HyperVModel.ResourcesOf(repo, virt, settings);
					busyPercent += Convert.ToUInt64(HyperVModel.ResourceOfType(resources, "Msvm_ProcessorSettingData")?.Get("VirtualQuantity") ?? 0UL)
						* HyperVModel.ProcessorLoad(repo, virt, vm);
					memoryMb += Convert.ToUInt64(HyperVModel.ResourceOfType(resources, "Msvm_MemorySettingData")?.Get("VirtualQuantity") ?? 0UL);
					string vmName = vm.Get("ElementName") as string;
					// A virtual disk's counters are named by its file's path, '\' as '-'.
					disks.AddRange(resources.Where(r => r.Class.IsA("Msvm_StorageAllocationSettingData") && HyperVModel.ResourceType(r) == HyperVModel.LogicalDisk)
						.Select(HyperVModel.Connection).Where(p => !string.IsNullOrEmpty(p)).Select(p => p.Replace('\\', '-')));
					// An adapter's counters are named "<machine>_<adapter>_<adapter id>".
					nics.AddRange(resources.Where(r => r.Class.IsA("Msvm_SyntheticEthernetPortSettingData") || r.Class.IsA("Msvm_EmulatedEthernetPortSettingData"))
						.Select(r => $"{vmName}_{r.Get("ElementName")}_{(r.Get("InstanceID") as string)?.Split('\\').Last()}"));
				}
			}

			ulong logical = Convert.ToUInt64(computer?.Get("NumberOfLogicalProcessors") ?? 1U);
			ulong processorTime = Math.Min(100UL, logical == 0 ? 0 : busyPercent / logical);
			Add("Win32_PerfFormattedData_PerfOS_Processor", Total, "PercentProcessorTime", processorTime);
			Add("Win32_PerfFormattedData_HvStats_HyperVHypervisorLogicalProcessor", Total, "PercentGuestRunTime", processorTime, "PercentTotalRunTime", processorTime);

			ulong totalKb = Convert.ToUInt64(os?.Get("TotalVisibleMemorySize") ?? 0UL), freeKb = Convert.ToUInt64(os?.Get("FreePhysicalMemory") ?? 0UL);
			ulong usedKb = Math.Min(totalKb, totalKb - Math.Min(totalKb, freeKb) + memoryMb * 1024);
			Add("Win32_PerfFormattedData_PerfOS_Memory", null,
				"PercentCommittedBytesInUse", (uint)(totalKb == 0 ? 0 : usedKb * 100 / totalKb), "AvailableMBytes", (totalKb - usedKb) / 1024);

			Add("Win32_PerfFormattedData_PerfDisk_PhysicalDisk", Total, "DiskBytesPersec", 0UL, "PercentDiskTime", 0UL);
			// An interface is named after its adapter, with the characters counter instance names cannot hold replaced.
			foreach (var adapter in adapters)
				Add("Win32_PerfFormattedData_Tcpip_NetworkInterface", (adapter.Get("Name") as string ?? adapter.Get("DeviceID") as string)
						.Replace('(', '[').Replace(')', ']').Replace('#', '_').Replace('/', '_'),
					"BytesTotalPersec", 0UL, "CurrentBandwidth", adapter.Get("Speed") ?? 0UL);
			foreach (var disk in disks.Distinct())
				Add("Win32_PerfFormattedData_Counters_HyperVVirtualStorageDevice", disk, "ReadBytesPersec", 0UL, "WriteBytesPersec", 0UL);
			foreach (var nic in nics.Distinct())
				Add("Win32_PerfFormattedData_NvspNicStats_HyperVVirtualNetworkAdapter", nic, "BytesPersec", 0UL);

			lock (repo.Sync)
			{
				ns.Instances.RemoveAll(i => i.Class.IsA(Prefix));
				ns.Instances.AddRange(found);
			}
		}
	}
}
