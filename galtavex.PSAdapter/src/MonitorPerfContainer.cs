using System.Collections.Generic;
using LorreTro.Virtualization.Performance;

namespace LorreTro.PSAdapter
{
    /// <summary>
    /// One performance sample: the host's figures (processor, memory, disk, network, guest
    /// processor; null when they could not be read) and those of each virtual machine.
    /// </summary>
    public class MonitorPerfContainer
    {
        public float[] HostData { get; set; }
        public List<VmMonitorData> VmData { get; set; }
    }
}
