using System;
using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces.ClusterDefinitions
{
	/// <summary>
	/// ToString returns only Name; Volumes is not created here and stays null until it is set.
	/// </summary>
	public class PhysicalDiskInfo
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public ResourceState State { get; set; }
		public string OwnerNode { get; set; }
		public ulong Capacity { get; set; }
		public List<DiskVolume> Volumes { get; set; }
		public override string ToString()
		{
			return Name;
		}
	}
}
