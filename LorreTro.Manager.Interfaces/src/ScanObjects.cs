using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// What a scan path ("datacenter\cluster\node\VM[id]", several separated by commas) names:
    /// the machines, and the hosts and datacenters they are on.
    /// </summary>
    public class ScanObjects
    {
        public List<VMInfo> VmList { get; set; } = new List<VMInfo>();

        public List<Host> HostList { get; set; } = new List<Host>();

        public List<Datacenter> DCList { get; set; } = new List<Datacenter>();
    }
}
