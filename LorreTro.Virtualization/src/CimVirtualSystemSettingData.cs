/*
 * Gives typed, read-only access to a virtual system's settings object. The constructor passes the
 * WMI object to the base class and also keeps its own reference for GetObject and IsV2. Each
 * public property reads a field through Dmo and converts it, and the string properties come back
 * null when the value is not a string.
 */
using LorreTro.Virtualization.Enums;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public abstract class CimVirtualSystemSettingData : WMI.SettingData
    {
        private readonly ManagementObject _wmiInstance;

        protected internal CimVirtualSystemSettingData(ManagementObject wmiInstance) : base(wmiInstance)
        {
            _wmiInstance = wmiInstance;
        }

        /// <summary>
        /// The settings object these properties are read from.
        /// </summary>
        protected ManagementObject GetObject() => _wmiInstance;

        /// <summary>
        /// Computed again on every access rather than cached.
        /// </summary>
        protected bool IsV2 => _wmiInstance.IsVirtualizationV2NamespaceObject();

        /// <summary>
        /// Direct casts, so a value of another type fails here instead of coming back null as it
        /// does for the string properties.
        /// </summary>
        public bool AutoActivate => (bool)Dmo.AutoActivate;
        public string CreationTime => Dmo.CreationTime as string;
        public string OtherVirtualSystemType => Dmo.OtherVirtualSystemType as string;
        public SettingType SettingType => (SettingType)Dmo.SettingType;

        public string SystemName => Dmo.SystemName as string;
        public ushort VirtualSystemType => (ushort)Dmo.VirtualSystemType;
    }
}
