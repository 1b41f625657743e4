/*
 * Loads the virtual system management service setting data WMI object into editable properties,
 * keeps a snapshot of the values as read, and writes edited values back. Both constructors end in
 * GetVmmsSettings, which fills the properties and then stores a copy in InitialSettings.
 * ModifyVmmsSettingsAsync fetches the live instance again, copies the current values onto it and
 * passes it to the service's modify call. Equals can compare the current object with
 * InitialSettings to detect edits.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class VmmsSettings
    {
        public bool Enabled { get; private set; }

        public VmmsSettings InitialSettings { get; private set; }
        public string DefaultExternalDataRoot { get; set; }
        public string DefaultVirtualHardDiskPath { get; set; }
        public bool EnhancedSessionModeEnabled { get; set; }
        public bool NumaSpanningEnabled { get; set; }
        public string MinimumMacAddress { get; set; }
        public string MaximumMacAddress { get; set; }

        public VmmsSettings(ManagementScope scope)
        {
            using (var vmms = scope.GetFirstOrDefaultWmiObject("Msvm_VirtualSystemManagementServiceSettingData"))
                GetVmmsSettings(vmms);
        }

        public VmmsSettings(ManagementBaseObject vmms)
        {
            GetVmmsSettings(vmms);
        }

        private void GetVmmsSettings(ManagementBaseObject vmms)
        {
            // A null object, meaning no settings instance was found, marks the settings disabled
            // and leaves every other property at its default.
            if (vmms == null)
                Enabled = false;
            else
            {
                Enabled = true;

                DefaultExternalDataRoot = vmms.TryGetPropertyValue<string>("DefaultExternalDataRoot");
                DefaultVirtualHardDiskPath = vmms.TryGetPropertyValue<string>("DefaultVirtualHardDiskPath");
                // The property is read only when the object has it, so it stays false otherwise.
                // The write path applies the same check.
                EnhancedSessionModeEnabled = vmms.ContainProperty("EnhancedSessionModeEnabled") && vmms.TryGetPropertyValue<bool>("EnhancedSessionModeEnabled");
                NumaSpanningEnabled = vmms.TryGetPropertyValue<bool>("NumaSpanningEnabled");
                MinimumMacAddress = vmms.TryGetPropertyValue<string>("MinimumMacAddress");
                MaximumMacAddress = vmms.TryGetPropertyValue<string>("MaximumMacAddress");
            }

            // The copy is shallow, but every copied value is a string or a bool, so later setter
            // calls do not change the snapshot. The copy is taken before InitialSettings is
            // assigned, so on first load the snapshot's own InitialSettings is null.
            InitialSettings = (VmmsSettings) MemberwiseClone();
        }

        public Task ModifyVmmsSettingsAsync(VirtualSystemManagementService vsms)
        {
            using (var vmms = vsms.Scope.GetFirstWmiObject("Msvm_VirtualSystemManagementServiceSettingData"))
            {
                // There is no instance to modify, so the method throws instead of sending anything
                // to the service.
                if (vmms == null)
                    throw InstanceNotFound.Create("Virtual Machine Management service is disabled");

                vmms["DefaultExternalDataRoot"] = DefaultExternalDataRoot;
                vmms["DefaultVirtualHardDiskPath"] = DefaultVirtualHardDiskPath;
                if (vmms.ContainProperty("EnhancedSessionModeEnabled"))
                    vmms["EnhancedSessionModeEnabled"] = EnhancedSessionModeEnabled;
                vmms["NumaSpanningEnabled"] = NumaSpanningEnabled;
                vmms["MinimumMacAddress"] = MinimumMacAddress;
                vmms["MaximumMacAddress"] = MaximumMacAddress;

                return vsms.ModifyServiceSettingsAsync(vmms);
            }
        }

        public override bool Equals(object obj)
        {
            var to = obj as VmmsSettings;

            if (to == null)
                return false;

            // When this object is disabled, any non-null VmmsSettings counts as equal, whatever
            // its values.
            if(!Enabled)
                return true;

            return string.Equals(DefaultExternalDataRoot, to.DefaultExternalDataRoot) &&
                string.Equals(DefaultVirtualHardDiskPath, to.DefaultVirtualHardDiskPath) &&
                EnhancedSessionModeEnabled == to.EnhancedSessionModeEnabled &&
                NumaSpanningEnabled == to.NumaSpanningEnabled &&
                string.Equals(MinimumMacAddress, to.MinimumMacAddress) &&
                string.Equals(MaximumMacAddress, to.MaximumMacAddress);
        }

        public override int GetHashCode()
        {
            // Null strings contribute 0 to the XOR.
            return (DefaultExternalDataRoot?.GetHashCode() ?? 0) ^
                   (DefaultVirtualHardDiskPath?.GetHashCode() ?? 0) ^
                   EnhancedSessionModeEnabled.GetHashCode() ^
                   NumaSpanningEnabled.GetHashCode() ^
                   (MinimumMacAddress?.GetHashCode() ?? 0) ^
                   (MaximumMacAddress?.GetHashCode() ?? 0);
        }
    }
}
