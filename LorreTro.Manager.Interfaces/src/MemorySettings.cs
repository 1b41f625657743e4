/*
 * Holds a virtual machine's memory configuration, copied from its Msvm_MemorySettingData
 * component, and gives the class value equality, hashing and shallow copying. The reading
 * constructor fetches the component once, copies seven properties from it, and disposes it.
 * UseDynamicMemoryChanged is not loaded from WMI and takes no part in Equals or GetHashCode; only
 * VMSettings.CompareSettings sets it.
 */
using System;
using System.Management;
using LorreTro.Virtualization;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    ///     Container for virtual machine (VirtualSystemSubType_VirtualMachine) memory settings
    ///     Msvm_MemorySettingData class
    /// </summary>
    public class MemorySettings : ICloneable
    {
        public uint? MemoryAvailable { get; set; }
        /// <summary>
        /// Set to true by VMSettings.CompareSettings when the dynamic-memory switch differs between
        /// two settings; it is not compared, hashed or loaded here.
        /// </summary>
        public bool UseDynamicMemoryChanged { get; set; }

        public bool UseDynamicMemory { get; set; }
        public int? DynamicMemoryMin { get; set; }
        public int? DynamicMemoryMax { get; set; }
        public int? MemoryWeight { get; set; }
        public int? MemoryBuffer { get; set; }

        /// <summary>
        /// Maximum number of memory blocks (MaxMemoryBlocksPerNumaNode)
        /// </summary>
        public ulong? MaxMemoryBlocksPerNumaNode { get; set; }

        public MemorySettings()
        {
        }

        public MemorySettings(ManagementObject settings)
            : this()
        {
            // The using block disposes the component object as soon as its properties have been
            // copied.
            using (var memorySettings = settings.GetComponent("Msvm_MemorySettingData"))
            {
                UseDynamicMemory = memorySettings.TryGetPropertyValue<bool>("DynamicMemoryEnabled");
                MemoryBuffer = memorySettings.TryGetPropertyValue<int>("TargetMemoryBuffer");
                MemoryAvailable = memorySettings.TryGetPropertyValue<uint>("VirtualQuantity");
                MemoryWeight = memorySettings.TryGetPropertyValue<int>("Weight");
                DynamicMemoryMin = memorySettings.TryGetPropertyValue<int>("Reservation");
                DynamicMemoryMax = memorySettings.TryGetPropertyValue<int>("Limit");
                // The ulong? cast unboxes the returned object, so it succeeds only if the stored
                // value is null or a boxed ulong.
                MaxMemoryBlocksPerNumaNode = (ulong?)memorySettings.GetPropertyValueOrDefault("MaxMemoryBlocksPerNumaNode");
            }
        }

        public override bool Equals(object obj)
        {
            var memorySettings = obj as MemorySettings;
            if (memorySettings == null)
                return false;

            // Uses non-short-circuit & so all seven comparisons run, with the same result as &&;
            // nullable fields match only when both are null or both hold the same value.
            return
                UseDynamicMemory == memorySettings.UseDynamicMemory &
                DynamicMemoryMax == memorySettings.DynamicMemoryMax &
                DynamicMemoryMin == memorySettings.DynamicMemoryMin &
                MemoryAvailable == memorySettings.MemoryAvailable &
                MemoryBuffer == memorySettings.MemoryBuffer &
                MaxMemoryBlocksPerNumaNode == memorySettings.MaxMemoryBlocksPerNumaNode &
                MemoryWeight == memorySettings.MemoryWeight;
        }

        public override int GetHashCode()
        {
            // Null fields contribute 0, so equal objects always produce equal hashes.
            return UseDynamicMemory.GetHashCode() ^
                (DynamicMemoryMax.HasValue ? DynamicMemoryMax.GetHashCode() : 0) ^
                (DynamicMemoryMin.HasValue ? DynamicMemoryMin.GetHashCode() : 0) ^
                (MemoryAvailable.HasValue ? MemoryAvailable.GetHashCode() : 0) ^
                (MemoryBuffer.HasValue ? MemoryBuffer.GetHashCode() : 0) ^
                (MaxMemoryBlocksPerNumaNode.HasValue ? MaxMemoryBlocksPerNumaNode.GetHashCode() : 0) ^
                (MemoryWeight.HasValue ? MemoryWeight.GetHashCode() : 0);
        }

        public object Clone()
        {
            // Every property is a value type or nullable value type, so the copy is independent,
            // and it also copies UseDynamicMemoryChanged.
            return MemberwiseClone();
        }
    }
}
