/*
 * Wraps a WMI object as a unitary computer system. The constructor chain runs CIM_System, then
 * CIM_ComputerSystem, then this class, so the inherited properties are already filled when the
 * eight properties here are read. Codes such as power state stay raw ushort values and are not
 * mapped to names.
 */
using System.Management;

namespace LorreTro.WMI.CIMObjects
{
    /// <summary>
    /// CIM_UnitaryComputerSystem
    /// </summary>
    public class CIM_UnitaryComputerSystem : CIM_ComputerSystem
    {
        public CIM_UnitaryComputerSystem(ManagementBaseObject baseObject)
            : base(baseObject)
        {
            // Dedicated, PowerState and ResetCapability are kept as the raw numeric codes from
            // WMI.
            Dedicated = baseObject.TryGetPropertyValue<ushort>("Dedicated");
            InitialLoadInfo = baseObject.TryGetPropertyValue<string>("InitialLoadInfo");
            LastLoadInfo = baseObject.TryGetPropertyValue<string>("LastLoadInfo");
            OtherIdentifyingInfo = baseObject.TryGetPropertyValue<string[]>("OtherIdentifyingInfo");
            // PowerManagementCapabilities holds a list of codes, read separately from the single
            // PowerManagementSupported flag.
            PowerManagementCapabilities = baseObject.TryGetPropertyValue<ushort[]>("PowerManagementCapabilities");
            PowerManagementSupported = baseObject.TryGetPropertyValue<bool>("PowerManagementSupported");
            PowerState = baseObject.TryGetPropertyValue<ushort>("PowerState");
            ResetCapability = baseObject.TryGetPropertyValue<ushort>("ResetCapability");
        }

        public ushort Dedicated { get; private set; }

        public string InitialLoadInfo { get; private set; }

        public string LastLoadInfo { get; private set; }

        public string[] OtherIdentifyingInfo { get; private set; }

        public ushort[] PowerManagementCapabilities { get; private set; }

        public bool PowerManagementSupported { get; private set; }

        public ushort PowerState { get; private set; }

        public ushort ResetCapability { get; private set; }
    }
}
