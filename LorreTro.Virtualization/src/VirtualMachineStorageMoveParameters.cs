using System.Collections.Generic;

namespace LorreTro.Virtualization
{
	/// <summary>
	/// Destination folders for the VM's own files when moving its storage; each disk carries its
	/// own destination.
	/// </summary>
	public class VirtualMachineStorageMoveParameters
	{
		public string SnapshotFolder { get; set; }

		public string PageFileFolder { get; set; }

		public string ConfigurationFolder { get; set; }

		public List<VirtualHardDisk> VirtualHardDisks { get; } = new List<VirtualHardDisk>();

		// The rest are defined as destination path in VirtualHardDisk class
	}
}
