/*
 * Wraps PowerShell objects that describe a virtual switch and a virtual network adapter in
 * read-only snapshots. Each internal constructor reads named properties from the PSObject once and
 * casts them to typed values. A missing property or a value of an unexpected type therefore throws
 * during construction rather than later.
 */
using System;
using System.Management.Automation;
using LorreTro.Virtualization.Enums;

namespace LorreTro.PSAdapter
{
    public class SwitchInformation
    {        
        internal SwitchInformation(PSObject psObj)
        {
            AllowManagementOS = (bool)psObj.Properties["AllowManagementOS"].Value;
            Id = (Guid)psObj.Properties["Id"].Value;
            Name = (string)psObj.Properties["Name"].Value;
            // SwitchType and BandwidthReservationMode arrive as text and are parsed by member
            // name, case-sensitively. A name absent from the enum throws ArgumentException.
            SwitchType = (SwitchConnectionType)Enum.Parse(typeof(SwitchConnectionType), (string)psObj.Properties["SwitchType"].Value);
            NetAdapterInterfaceDescription = (string)psObj.Properties["NetAdapterInterfaceDescription"].Value;
            BandwidthReservationMode = (VmSwitchBandwidthMode)Enum.Parse(typeof(VmSwitchBandwidthMode), (string)psObj.Properties["BandwidthReservationMode"].Value);
            // Convert.ChangeType accepts any convertible number or numeric string, so an Int32 10
            // becomes 10u. A negative value throws OverflowException.
            BandwidthPercentage = (uint)Convert.ChangeType(psObj.Properties["BandwidthPercentage"].Value, typeof(uint));
        }

        public bool AllowManagementOS { get; }
        public Guid Id { get; }
        public string Name { get; }
        public SwitchConnectionType SwitchType { get; }
        public string NetAdapterInterfaceDescription { get; }
        public VmSwitchBandwidthMode BandwidthReservationMode { get; }
        public uint BandwidthPercentage { get; }
    }

    public class VmNetAdapterInfo
    {
        internal VmNetAdapterInfo(PSObject psObj)
        {
            Id = (string) psObj.Properties["Id"].Value;
            IsManagementOs = (bool) psObj.Properties["IsManagementOs"].Value;
            DeviceId = (string)psObj.Properties["DeviceId"].Value;
            MacAddress = (string)psObj.Properties["MacAddress"].Value;
            Name = (string)psObj.Properties["Name"].Value;

            // Unboxing as Guid throws if the value is null.
            SwitchId = (Guid)psObj.Properties["SwitchId"].Value;
            SwitchName = (string)psObj.Properties["SwitchName"].Value;

            // Convert.ToInt32 maps a null value to 0 rather than throwing.
            BandwidthPercentage = Convert.ToInt32(psObj.Properties["BandwidthPercentage"].Value);
            var setting = (PSObject) psObj.Properties["BandwidthSetting"].Value;
            // Without a BandwidthSetting object the three bandwidth limits stay null. With one,
            // each limit must be a boxed long, since the casts unbox exactly.
            if (setting != null)
            {
                MaximumBandwidth = (long) setting.Properties["MaximumBandwidth"].Value;
                MinimumBandwidthAbsolute = (long) setting.Properties["MinimumBandwidthAbsolute"].Value;
                MinimumBandwidthWeight = (long) setting.Properties["MinimumBandwidthWeight"].Value;
            }

            // These features are kept as their ToString text rather than as typed values. A null
            // value throws NullReferenceException.
            MacAddressSpoofing = psObj.Properties["MacAddressSpoofing"].Value.ToString();
            AllowTeaming = psObj.Properties["AllowTeaming"].Value.ToString();
            RouterGuard = psObj.Properties["RouterGuard"].Value.ToString();
            DhcpGuard = psObj.Properties["DhcpGuard"].Value.ToString();
            PortMirroringMode = psObj.Properties["PortMirroringMode"].Value.ToString();
        }

        #region AdvancedFeatures
        public string MacAddressSpoofing { get; }
        
        public string AllowTeaming { get; }
        
        public string RouterGuard { get; }
        
        public string DhcpGuard { get; }
        
        public string PortMirroringMode { get; }
        #endregion

        #region BandwidthManagement
        /// <summary>
        /// Nullable so that an absent BandwidthSetting can be told apart from a zero limit.
        /// </summary>
        public Int64? MaximumBandwidth { get; }
        public Int64? MinimumBandwidthAbsolute { get; }
        public Int64? MinimumBandwidthWeight { get; }
        public int BandwidthPercentage { get; }
        #endregion
        public string Id { get; }
        public bool IsManagementOs { get; }
        public string DeviceId { get; }
        public string MacAddress { get; }
        public string Name { get; }
        public Guid SwitchId { get; }
        public string SwitchName { get; }
    }
}
