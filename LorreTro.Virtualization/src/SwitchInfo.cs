using System.Collections.Generic;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// What a virtual switch is (VirtualSwitchManagementService.GetSwitchInfo): its id and kind,
    /// the VLAN of its host port, the physical adapter it is bound to, its settings and ports.
    /// </summary>
    public class SwitchInfo
    {
        public NetworkSwitchId SwitchId { get; set; }

        public string Description { get; set; }

        public SwitchConnectionType Type { get; set; }

        public int VlanId { get; set; }

        public ExternalAdapter ExternalAdapter { get; set; }

        public SwitchSettings Settings { get; set; }

        public List<VirtualSwitchManagementService.PortInfo> PortList { get; set; }
    }
}
