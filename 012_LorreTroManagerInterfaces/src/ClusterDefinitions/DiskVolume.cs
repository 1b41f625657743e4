using System;

namespace LorreTro.Manager.Interfaces.ClusterDefinitions
{
	/// <summary>
	/// ToString returns only Name, so two volumes with the same name look the same in lists and
	/// logs.
	/// </summary>
	public class DiskVolume
	{
		public Guid Id { get; set; }
		public string Name { get; set; }
		public string Path { get; set; }
		public string FileSystem { get; set; }
		public ulong FreeSpace { get; set; }
		public ulong Size { get; set; }
		public string FriendlyVolumeName { get; set; }
		public override string ToString()
		{
			return Name;
		}
	}
}
