/*
 * Loads, at construction, the resource setting-data objects linked to one virtual machine settings
 * object through the Msvm_VirtualSystemSettingDataComponent association, and keeps them in a
 * dictionary keyed by WMI class name. Query methods then filter that snapshot in memory by
 * resource type, parent path, instance ID or address. Single-object lookups by ID or address
 * return clones, while the list queries hand back the cached objects themselves. Dispose releases
 * every cached object, and a static helper separately finds a class's default settings through
 * Msvm_AllocationCapabilities.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Management;
using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization {
    public class VirtualSystemManagementResources : IDisposable {
        private const string ResourceTypePropertyName = "ResourceType";
        private const string ResourceSubTypePropertyName = "ResourceSubType";

        private bool _disposed;

        public static VirtualSystemManagementResources GetGeneralResources(ManagementObject vmSettings) {
            return new VirtualSystemManagementResources(vmSettings);
        }

        public static VirtualSystemManagementResources GetSyntheticEthernetResources(ManagementObject vmSettings) {
            return new VirtualSystemManagementResources(vmSettings, "Msvm_SyntheticEthernetPortSettingData");
        }

        public static VirtualSystemManagementResources GetEmulatedEthernetResources(ManagementObject vmSettings) {
            return new VirtualSystemManagementResources(vmSettings, "Msvm_EmulatedEthernetPortSettingData");
        }

        /// <summary>
        /// Each list is owned by this instance and disposed in Dispose.
        /// </summary>
        private readonly Dictionary<string, List<ManagementObject>> _dictResources = new Dictionary<string, List<ManagementObject>>();

        /// <summary>
        /// All WMI queries happen here. Without a class name it loads
        /// Msvm_ResourceAllocationSettingData and, on V2 only, Msvm_StorageAllocationSettingData
        /// too. With a class name it loads just that class.
        /// </summary>
        private VirtualSystemManagementResources(ManagementObject vmSettings, string resourceClassName = null) {
            IsV2 = vmSettings.IsVirtualizationV2NamespaceObject();
            if (String.IsNullOrEmpty(resourceClassName)) {
                ResourceClassName = "Msvm_ResourceAllocationSettingData";
                GetRelatedResources(vmSettings, ResourceClassName);
                // Only V2 supports virtual hard disks as ResourceAllocationSettingData
                if(!IsV2) return;

                GetRelatedResources(vmSettings, "Msvm_StorageAllocationSettingData");
            } else {
                ResourceClassName = resourceClassName;
                GetRelatedResources(vmSettings, ResourceClassName);
            }
            
        }

        public bool IsV2 { get; private set; }

        public string ResourceClassName { get; }

        public static ResourceType GetDiskResourceType(bool isV2Namespace) {
            return isV2Namespace ? ResourceType.Serialport : ResourceType.Disk;
        }
        
        /// <summary>
        /// The key always exists, because the constructor always loads ResourceClassName.
        /// </summary>
        private IEnumerable<ManagementObject> Resources => _dictResources[ResourceClassName];

        /// <summary>
        /// This key is present only for a general-resources instance on V2. Any other instance gets
        /// a KeyNotFoundException here.
        /// </summary>
        private IEnumerable<ManagementObject> StorageResources => _dictResources["Msvm_StorageAllocationSettingData"];

        /// <summary>
        /// The filter is lazy and yields cached instances, not clones. Enumerate the results before
        /// Dispose and do not dispose them yourself.
        /// </summary>
        public IEnumerable<ManagementObject> GetResources(ManagementObject parent) {
            return Resources.Where(mo => ParentEqual(mo, parent.Path));
        }

        public IEnumerable<ManagementObject> GetResources(string parentPath) {
            var manParentPath = new ManagementPath(parentPath);
            return Resources.Where(mo => ParentEqual(mo, manParentPath));
        }

        public IEnumerable<ManagementObject> GetResources(ResourceType resourceType, ManagementObject parent = null) {
            return Resources.Where(mo => GetResourceType(mo) == resourceType && (parent == null || ParentEqual(mo, parent.Path)));
        }

        private ManagementObject GetResourceType(ResourceType resourceType, ManagementObject parent) {
            return Resources.FirstOrDefault(mo => Convert.ToUInt16(mo[ResourceTypePropertyName], CultureInfo.InvariantCulture) == (ushort)resourceType && ParentEqual(mo, parent.Path));
        }

        /// <summary>
        /// Comparing relative paths ignores server and namespace prefixes. An object with a null or
        /// empty Parent never matches.
        /// </summary>
        private static bool ParentEqual(ManagementBaseObject mo, ManagementPath parentPath) {
            var parent = (string)mo["Parent"];
            return !String.IsNullOrEmpty(parent) && new ManagementPath(parent).RelativePath == parentPath.RelativePath;
        }

        private void GetRelatedResources(ManagementObject vmSettings, String resourceClasssName) {
            // Only the returned collection is disposed. The objects copied into the list stay
            // alive until Dispose.
            using (var relatedMos = vmSettings.RetryGetRelated(resourceClasssName, "Msvm_VirtualSystemSettingDataComponent"))             {
                _dictResources[resourceClasssName] = relatedMos.OfType<ManagementObject>().ToList();
            }
        }

        private static ResourceType GetResourceType(ManagementBaseObject mo) {
            return (ResourceType)Convert.ToUInt16(mo[ResourceTypePropertyName], CultureInfo.InvariantCulture);
        }

        public ManagementObject GetResourceByInstanceId(ResourceType resourceType, string instanceId, ManagementObject parent = null) {
            // The clone gives the caller its own copy, which stays valid after this instance is
            // disposed.
            var res = Resources.FirstOrDefault(mo => GetResourceType(mo) == resourceType 
                && mo["InstanceID"] != null 
                && mo["InstanceID"].ToString() == instanceId 
                && (parent == null || ParentEqual(mo, parent.Path)));
            return res?.Clone() as ManagementObject;
        }

        public ManagementObject GetResourceByAddress(ResourceType resourceType, int address, ManagementObject parent = null) {
            // The address property name depends on IsV2, and its string value is parsed with
            // invariant culture, for example "3" becomes 3. First throws InvalidOperationException
            // when nothing matches.
            var res = Resources.First(mo => GetResourceType(mo) == resourceType 
                && (address == Convert.ToInt32(mo.TryGetPropertyValue<string>(VirtCommonHelper.GetAddressProperty(IsV2)), CultureInfo.InvariantCulture)) 
                && (parent == null || ParentEqual(mo, parent.Path)));
            return res?.Clone() as ManagementObject;
        }

        public ManagementObject GetStorageResource(ManagementObject parent) {
            if (parent == null) throw new ArgumentNullException(nameof(parent));
            // On V2 the disk is found among the storage allocation objects by parent. Otherwise it
            // is the StorageExtent-typed entry among the main resources.
            return IsV2 ? StorageResources.FirstOrDefault(mo => ParentEqual(mo, parent.Path)) : GetResourceType(ResourceType.StorageExtent, parent);
        }

        internal static ManagementObject GetDefaultResource(ManagementScope scope, ResourceType resourceType, string resourceSubType, string resourseClassName = "Msvm_ResourceAllocationSettingData") {
            // Backslashes are escaped before quotes so the WQL string literal stays intact. For
            // example, a'b becomes a\'b; escaping quotes first would double the new backslash.
            using (var allocationCapabilitiesObj = scope.GetFirstWmiObject("Msvm_AllocationCapabilities",
                $"{ResourceTypePropertyName} = {(ushort) resourceType} and {ResourceSubTypePropertyName} = '{resourceSubType?.Replace("\\", "\\\\").Replace("'", "\\'")}'"))
            {
                using (var convDefCapabilitiesCol = allocationCapabilitiesObj.RetryGetRelated(resourseClassName, "Msvm_SettingsDefineCapabilities"))
                {
                    // ReSharper disable once PossibleMultipleEnumeration
                    foreach (var mo in convDefCapabilitiesCol.OfType<ManagementObject>()) {
                        // Every enumerated object is disposed, so the match is returned as a clone
                        // that outlives this block.
                        using (mo) {
                            // Picks the capability setting whose InstanceID ends with the name of
                            // DefinitionSetting.Default.
                            if (mo["InstanceID"] != null && mo["InstanceID"].ToString().EndsWith(DefinitionSetting.Default.ToString()))
                                return mo.Clone() as ManagementObject;
                        }
                    }
                }
            }

            // Reached only when no default entry exists. The message lists the scope path, type,
            // subtype and class to aid diagnosis.
            throw new InvalidOperationException(string.Format("Default resource is not found for '{0}', {1}: {2}, ", scope.Path.Path, ResourceTypePropertyName, resourceType)
                                                + string.Format("{0}: '{1}', ResourceClassName: '{2}'", ResourceSubTypePropertyName, resourceSubType, resourseClassName));
        }

        #region IDisposable implementation

        public void Dispose() {
            Dispose(true);
           
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The cached WMI objects are disposed only on an explicit Dispose, never from the
        /// finalizer. The _disposed flag makes any repeated call do nothing.
        /// </summary>
        private void Dispose(bool disposing) {
            if (_disposed) return;

            if (disposing) {
                foreach (var key in _dictResources.Keys) {
                    var oMos = _dictResources[key];
                    oMos?.DisposeMembers();
                }
            }

            _disposed = true;
        }

        /// <summary>
        /// Passing false leaves the cached objects untouched, since they may already have been
        /// finalized.
        /// </summary>
        ~VirtualSystemManagementResources() {
            Dispose(false);
        }

        #endregion
    }
}
