using System;
using System.Collections.Generic;
using System.Linq;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// One sample of a host's load: the host's counters (indexed by CounterType: processor,
    /// memory, disk, network, guest processor), each running VM's counters and the host's volumes.
    /// A sample made with the host id alone has no data: the host could not be read.
    /// </summary>
    public class MonitorData
    {
        public MonitorData(Guid hostUuid)
        {
            HostUuid = hostUuid;
            Timestamp = DateTime.Now;
        }

        public MonitorData(Guid hostUuid, float[] performanceData, IEnumerable<VmMonitorData> vmData, List<DiskInfo> volumes)
            : this(hostUuid)
        {
            PerformanceData = performanceData;
            VmData = vmData?.ToList();
            Volumes = volumes;
        }

        public Guid HostUuid { get; }

        public DateTime Timestamp { get; set; }

        public float[] PerformanceData { get; }

        public List<VmMonitorData> VmData { get; }

        public List<DiskInfo> Volumes { get; }
    }
}
