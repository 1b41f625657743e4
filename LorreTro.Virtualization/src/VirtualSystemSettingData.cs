using System.Linq;
using System.Management;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Read-only view of a virtual machine's settings; every property reads the wrapped management
    /// instance on each access and nothing is cached here.
    /// </summary>
    public abstract class VirtualSystemSettingData : CimVirtualSystemSettingData
    {
        protected internal VirtualSystemSettingData(ManagementObject wmiInstance)
            :
            base(wmiInstance)
        {
        }

        // BaseBoardSerialNumber - Serial number for the system board.
        public string BaseBoardSerialNumber
        {
            get
            {
                // The "as" cast returns null both when the value is missing and when it is not a
                // string.
                return Dmo.BaseBoardSerialNumber as string;
            }
        }

        // BiosGuid - Globally unique identifier for the BIOS settings in a virtual computer system.
        public string BiosGuid
        {
            get
            {
                return Dmo.BiosGuid as string;
            }
        }

        // BiosNumLock - Retains NumLock state across all boots.
        public bool BiosNumLock
        {
            get
            {
                // The cast requires a boolean value; a null property makes this throw instead of
                // defaulting to false.
                return (bool)Dmo.BiosNumLock;
            }
        }

        // BiosSerialNumber - Serial number for the BIOS.
        public string BiosSerialNumber
        {
            get
            {
                return Dmo.BiosSerialNumber as string;
            }
        }

        // BootOrder - Device numbers of boot order for the boot source, selected in the boot order setting.
        public ushort[] BootOrder
        {
            get
            {
                // A null property yields a null array, not an empty one, so callers must check
                // before indexing.
                return (ushort[])Dmo.BootOrder;
            }
        }

        // ChassisAssetTag - Identifying number of the physical chassis.
        public string ChassisAssetTag
        {
            get
            {
                return Dmo.ChassisAssetTag as string;
            }
        }

        // ChassisSerialNumber - Serial number on the chassis.
        public string ChassisSerialNumber
        {
            get
            {
                return Dmo.ChassisSerialNumber as string;
            }
        }

        // Notes - Administrator comments for a virtual system.
        public string Notes
        {
            get
            {
                // Notes is not read from Dmo like the other properties; it goes through the
                // management service, with IsV2 passed along to choose the variant.
                return VirtualSystemManagementService.GetNotes(GetObject(), IsV2);
            }
        }

        // NumaNodeList - NUMA node-device identifier to memory slot assignments.
        public ushort[] NumaNodeList
        {
            get
            {
                return (ushort[])Dmo.NumaNodeList;
            }
        }

        // NumaNodesAreRequired - Indicates whether the virtual NUMA node settings must be satisfied in order for the virtual machine to successfully start.
        public bool NumaNodesAreRequired
        {
            get
            {
                // As with BiosNumLock, a null value throws here rather than reading as false.
                return (bool)Dmo.NumaNodesAreRequired;
            }
        }

        // Parent - object that the setting data object derives from.
        public string Parent
        {
            get
            {
                return Dmo.Parent as string;
            }
        }
    }
}
