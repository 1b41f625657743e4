/*
 * Holds a virtual machine's memory configuration as a serializable, value-compared, copyable
 * record and moves it to and from the Msvm_MemorySettingData component of a WMI settings object.
 * One constructor takes values directly, and the other reads the component through the shared
 * property-name constants. SaveSettingsAsync writes the record back and, when the dynamic-memory
 * mode and the VM's NUMA setting conflict, sends a separate system modification in an order that
 * keeps the two changes apart.
 */
using System;
using System.Management;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    [DataContract]
    public class MemorySettings : ICloneable
    {
        /// <summary>
        /// Each name is used both for reading in the constructor and for writing in
        /// SaveSettingsAsync, so changing one affects both directions.
        /// </summary>
        internal const string PropertyDynamicMemoryEnabled = "DynamicMemoryEnabled";
        internal const string PropertyTargetMemoryBuffer = "TargetMemoryBuffer";
        internal const string PropertyVirtualQuantity = "VirtualQuantity";
        internal const string PropertyWeight = "Weight";
        internal const string PropertyReservation = "Reservation";
        internal const string PropertyLimit = "Limit";
        internal const string PropertyMaxMemoryBlocksPerNumaNode = "MaxMemoryBlocksPerNumaNode";
        internal const string PropertyVirtualNumaEnabled = "VirtualNumaEnabled";

        [DataMember]
        public uint? MemoryAvailable { get; set; }

        [DataMember]
        public bool UseDynamicMemory { get; set; }

        [DataMember]
        public int? DynamicMemoryMin { get; set; }

        [DataMember]
        public int? DynamicMemoryMax { get; set; }

        [DataMember]
        public int? MemoryWeight { get; set; }

        [DataMember]
        public int? MemoryBuffer { get; set; }

        [DataMember]
        public ulong? MaxMemoryBlocksPerNumaNode { get; set; }

        /// <summary>
        /// MaxMemoryBlocksPerNumaNode stays null here, so SaveSettingsAsync does not write that
        /// property for objects built this way.
        /// </summary>
        public MemorySettings(
            uint memoryAvailable,
            bool useDynamicMemory,
            int dynamicMemoryMin,
            int dynamicMemoryMax,
            int memoryBuffer,
            int memoryWeight)
        {
            MemoryAvailable = memoryAvailable;
            UseDynamicMemory = useDynamicMemory;
            DynamicMemoryMin = dynamicMemoryMin;
            DynamicMemoryMax = dynamicMemoryMax;
            MemoryBuffer = memoryBuffer;
            MemoryWeight = memoryWeight;
        }

        public MemorySettings(ManagementObject settings)
        {
            using (var memSet = GetComponent(settings))
            {
                UseDynamicMemory = memSet.TryGetPropertyValue<bool>(PropertyDynamicMemoryEnabled, false);
                MemoryBuffer = memSet.TryGetPropertyValue<int>(PropertyTargetMemoryBuffer, false);
                MemoryAvailable = memSet.TryGetPropertyValue<uint>(PropertyVirtualQuantity, false);
                MemoryWeight = memSet.TryGetPropertyValue<int>(PropertyWeight, false);
                DynamicMemoryMin = memSet.TryGetPropertyValue<int>(PropertyReservation, false);
                DynamicMemoryMax = memSet.TryGetPropertyValue<int>(PropertyLimit, false);
                // The cast accepts only null or a boxed ulong; a null result leaves the property
                // null.
                MaxMemoryBlocksPerNumaNode = (ulong?)memSet.GetPropertyValueOrDefault(PropertyMaxMemoryBlocksPerNumaNode);
            }
        }

        public async Task SaveSettingsAsync(VirtualSystemManagementService virtualSystemService, string vmPath, ManagementObject settings)
        {
            // numaEnabled is null when settings lacks the property, and then neither NUMA call
            // below runs; for example, saving with UseDynamicMemory true sends only the resource
            // modification.
            var numaEnabled = settings.ContainProperty(PropertyVirtualNumaEnabled) ? (bool?)settings.GetPropertyValue(PropertyVirtualNumaEnabled) : null;
            using (ManagementObject component = GetComponent(settings))
            {
                component[PropertyVirtualQuantity] = MemoryAvailable;
                component[PropertyDynamicMemoryEnabled] = UseDynamicMemory;
                component[PropertyWeight] = MemoryWeight;
                // The block count is written only for a V2 service that has a value; otherwise the
                // component keeps the value it already holds.
                if (virtualSystemService.IsV2 && MaxMemoryBlocksPerNumaNode.HasValue)
                {
                    component[PropertyMaxMemoryBlocksPerNumaNode] = MaxMemoryBlocksPerNumaNode;
                }
                // In static mode Reservation, Limit and TargetMemoryBuffer are not written, so the
                // component's existing values are sent unchanged.
                if (UseDynamicMemory)
                {
                    component[PropertyReservation] = DynamicMemoryMin;
                    component[PropertyLimit] = DynamicMemoryMax;
                    component[PropertyTargetMemoryBuffer] = MemoryBuffer;

                    // disable numa when using dynamic memory
                    if (numaEnabled == true)
                    {
                        // NUMA property can not be changed together with UseDynamicMemory property
                        settings[PropertyVirtualNumaEnabled] = false;
                        // NUMA is switched off in its own call before dynamic memory is turned on,
                        // and the settings object itself is modified, so the caller's object shows
                        // NUMA disabled afterwards.
                        await virtualSystemService.ModifyVirtualSystemAsync(vmPath, settings.GetCimText()).ConfigureAwait(false);
                    }
                    await virtualSystemService.ModifyVirtualSystemResourcesAsync(vmPath, new string[] { component.GetCimText() }).ConfigureAwait(false);
                }
                else
                {
                    // The order is reversed here: dynamic memory is turned off first, and only
                    // then is NUMA turned back on.
                    await virtualSystemService.ModifyVirtualSystemResourcesAsync(vmPath, new string[] { component.GetCimText() }).ConfigureAwait(false);

                    // A VM saved with static memory therefore ends with NUMA on whenever the
                    // property existed and was false.
                    if (numaEnabled == false)
                    {
                        settings[PropertyVirtualNumaEnabled] = true;
                        await virtualSystemService.ModifyVirtualSystemAsync(vmPath, settings.GetCimText()).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// The returned object belongs to the caller, and both callers here dispose it with using.
        /// </summary>
        private static ManagementObject GetComponent(ManagementObject settings)
        {
            return VirtCommonHelper.GetComponent(settings, "Msvm_MemorySettingData");
        }

        #region Equals & HashCode

        /// <summary>
        /// All seven properties are compared with lifted nullable equality, so null matches only
        /// null.
        /// </summary>
        public override bool Equals(object obj)
        {
            var another = obj as MemorySettings;
            if (another == null)
            {
                return false;
            }

            if (UseDynamicMemory == another.UseDynamicMemory
                && DynamicMemoryMax == another.DynamicMemoryMax
                && DynamicMemoryMin == another.DynamicMemoryMin
                && MemoryAvailable == another.MemoryAvailable
                && MemoryBuffer == another.MemoryBuffer
                && MaxMemoryBlocksPerNumaNode == another.MaxMemoryBlocksPerNumaNode
                && MemoryWeight == another.MemoryWeight)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Null properties contribute 0, the same as a zero value, so objects that Equals treats as
        /// equal always produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return UseDynamicMemory.GetHashCode() ^
                (DynamicMemoryMax == null ? 0 : DynamicMemoryMax.GetHashCode()) ^
                (DynamicMemoryMin == null ? 0 : DynamicMemoryMin.GetHashCode()) ^
                (MemoryAvailable == null ? 0 : MemoryAvailable.GetHashCode()) ^
                (MemoryBuffer == null ? 0 : MemoryBuffer.GetHashCode()) ^
                (MaxMemoryBlocksPerNumaNode == null ? 0 : MaxMemoryBlocksPerNumaNode.GetHashCode()) ^
                (MemoryWeight == null ? 0 : MemoryWeight.GetHashCode());
        }

        #endregion

        /// <summary>
        /// All properties are value types, so the shallow copy is independent of the source.
        /// </summary>
        public object Clone()
        {
            return base.MemberwiseClone();
        }
    }
}
