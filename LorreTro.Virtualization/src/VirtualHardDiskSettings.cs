/*
 * Describes a disk for a storage move (source path and pool, size, destination) and gives display
 * names for disk types.
 */
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
	public class VirtualHardDisk
	{
		public VirtualHardDisk(string path, string poolId)
		{
			Path = path;
			Size = 0;
			// A null poolId is stored as empty, which IsInPrimordialPool counts as the primordial
			// pool.
			PoolId = poolId ?? string.Empty;
		}

		public string Path { get; }

		public ulong Size { get; set; }

		public string PoolId { get; }

		public string DestinationPath { get; set; }

		public string DestinationPoolId { get; set; }

		public bool IsInPrimordialPool => PoolId == string.Empty;
	}

	public static class VirtualHardDiskTypeExt
	{
		public static string AsString(this VirtualHardDiskType diskType)
		{
			switch (diskType)
			{
				case VirtualHardDiskType.FixedSize: return "Fixed Size";
				case VirtualHardDiskType.DynamicallyExpanding: return "Dynamically Expanding";
				case VirtualHardDiskType.Differencing: return "Differencing";
				// Other values fall back to their enum member name.
				default: return diskType.ToString();
			}
		}
	}
}
