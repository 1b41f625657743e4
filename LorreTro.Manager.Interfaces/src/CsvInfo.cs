using System;

namespace LorreTro.Manager.Interfaces
{
	/// <summary>
	/// Shows volume name, friendly name, size, free space and percent free in the debugger.
	/// </summary>
	[System.Diagnostics.DebuggerDisplay("{VolumeName}\\{FriendlyName}[{Size}:{FreeSpace}:{PercentFree}]")]
	public class CsvInfo
	{
		public string ResourceName { get; set; }
		public string VolumeName { get; set; }
		public string FriendlyName { get; set; }
		public Guid PoolId { get; set; }
		public ulong FreeSpace { get; set; }
		public float PercentFree { get; set; }
		public ulong Size { get; set; }
		public override string ToString()
		{
			// Without a volume name only the friendly name is shown, e.g. "Vol1 (Data)" as against
			// "Data".
			if (!string.IsNullOrEmpty(this.VolumeName))
				return string.Format( "{0} ({1})", VolumeName, this.FriendlyName);
			else
				return this.FriendlyName;
		}
	}
}
