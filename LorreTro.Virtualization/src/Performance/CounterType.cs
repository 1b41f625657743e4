using System;

namespace LorreTro.Virtualization.Performance
{
	/// <summary>
	/// Type of performance counter (length specifies first free index).
	/// </summary>
	public enum CounterType : int
	{
		/// <summary>
		/// CPU/Memory/Network counters are common for all VMs, and has fixed indices.
		/// </summary>
		CPU = 0,
		/// <summary>
		/// These fixed indices run from 0 to Length - 1, so a new fixed counter goes before Length
		/// and Length moves up by one.
		/// </summary>
		Memory = 1,
		Disk = 2,
		Network = 3,
		CpuGuest = 4,
		/// <summary>
		/// Length marks the first free fixed index; with five fixed counters it is 5.
		/// </summary>
		Length = 5,
		
		/// <summary>
		/// Dynamic counters has different settings and depend on number of devices.
		/// </summary>
		DiskStart = 100,

		/// <summary>
		/// The Monitor's name for the dynamic counters as one group: every counter from DiskStart
		/// on shares the thresholds kept under it.
		/// </summary>
		Total = DiskStart,
	}
}
