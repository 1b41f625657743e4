using System;

namespace LorreTro.Manager.Interfaces.ClusterDefinitions
{
	/// <summary>
	/// ToString returns only Name, so two volumes with the same name look the same in lists and
	/// logs.
	/// </summary>
	public class DiskVolume
	{
		public DiskVolume()
		{
		}

		/// <summary>
		/// A volume of a cluster disk (the failover cluster manager gives the sizes in MB).
		/// </summary>
		public DiskVolume(Guid id, string name, string path, string fileSystem, ulong freeSpace, ulong size)
		{
			Id = id;
			Name = name;
			Path = path;
			FileSystem = fileSystem;
			FreeSpace = freeSpace;
			Size = size;
		}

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
