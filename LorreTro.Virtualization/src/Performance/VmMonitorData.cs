using System;

namespace LorreTro.Virtualization.Performance
{
	/// <summary>
	/// The performance figures of one virtual machine in a sample, indexed by CounterType.
	/// </summary>
	public class VmMonitorData
	{
		public VmMonitorData(Guid vmId, double[] performance)
		{
			VmId = vmId;
			Performance = performance;
		}

		public Guid VmId { get; set; }

		public double[] Performance { get; set; }
	}
}
