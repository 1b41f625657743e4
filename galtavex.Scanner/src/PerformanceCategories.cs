/*
 * Names of Windows performance counter categories for the Hyper-V host, its logical and virtual
 * processors, memory, network and disks, kept as constants so each string is written once. A
 * lookup by category name only works when the text matches the name the system registers, so these
 * strings must not be reworded or translated.
 */
namespace LorreTro.Scanner
{
	internal static class PerformanceCategories
    {
		public const string HyperVVirtualMachineHealthSummary = "Hyper-V Virtual Machine Health Summary";
		public const string Hypervisor = "Hyper-V Hypervisor";
		public const string HypervisorLogicalProcessor = "Hyper-V Hypervisor Logical Processor";
		public const string HypervisorVirtualProcessor = "Hyper-V Hypervisor Virtual Processor";
		public const string Memory = "Memory";
		public const string NetworkInterface = "Network Interface";
		public const string HyperVVirtualSwitch = "Hyper-V Virtual Switch";
		public const string PhysicalDisk = "PhysicalDisk";
		public const string LogicalDisk = "LogicalDisk";
		public const string HyperVVirtualNetworkAdapter = "Hyper-V Virtual Network Adapter";
		public const string HyperVVirtualStorageDevice = "Hyper-V Virtual Storage Device";
	}
}
