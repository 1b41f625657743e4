using System.Linq;
using System.Management;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Settings of a v2 virtual switch (Msvm_VirtualEthernetSwitchSettingData), and the ports
    /// (EthernetPortAllocationSettingData texts) to create one with.
    /// </summary>
    public class SwitchSettings
    {
        public SwitchSettings(string notes, string[] ports = null, VmSwitchBandwidthMode bandwidthMode = VmSwitchBandwidthMode.Default, bool iovPrefered = false)
        {
            Notes = notes;
            Ports = ports;
            BandwidthMode = bandwidthMode;
            IOVPrefered = iovPrefered;
        }

        public SwitchSettings(ManagementBaseObject switchSettings)
        {
            Notes = switchSettings.TryGetPropertyValue<string[]>("Notes")?.FirstOrDefault();
            IOVPrefered = switchSettings.TryGetPropertyValue<bool>("IOVPreferred");
            BandwidthMode = (VmSwitchBandwidthMode)switchSettings.TryGetPropertyValue<uint>("BandwidthReservationMode");
        }

        public string Notes { get; }

        public bool IOVPrefered { get; }

        public VmSwitchBandwidthMode BandwidthMode { get; }

        public string[] Ports { get; }
    }
}
