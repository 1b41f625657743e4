/*
 * Reads a host's default, minimum and maximum memory settings for virtual machines from the
 * Msvm_MemorySettingData definitions. The memory amounts come from WMI in every case. Buffer and
 * weight come from WMI only in the V2 virtualization namespace, and so does the NUMA block limit;
 * other namespaces use fixed fallback values. The maximum memory is finally capped by the default
 * definition's Limit when that is non-zero.
 */
using System;
using System.Management;

using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    public class HostMemorySettings
    {
        public ulong DefaultMb { get; }
        public ulong MinMb { get; }
        public ulong MaxMb { get; }
        public ulong LimitMb { get; }

        public ulong MinWeight { get; }
        public ulong MaxWeight { get; }
        public ulong DefaultWeight { get; }
        public ulong MinBuffer { get; }
        public ulong MaxBuffer { get; }
        public ulong DefaultBuffer { get; }
        public ulong DefaultMaxMemoryBlocksPerNumaNode { get; }

        public HostMemorySettings(ManagementScope scope)
        {
            // Decides whether the buffer and weight values, plus the NUMA block limit, come from
            // WMI or from the constants below.
            bool isV2 = scope.IsVirtualizationV2NamespaceScope();

            using (ManagementObject definitionSetting = VirtCommonHelper.GetResourceAllocationSettingData(scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Default))
            {
                // Limit and the default size come from the Default definition. Limit is applied to
                // MaxMb at the end.
                LimitMb = definitionSetting.TryGetPropertyValue<ulong>("Limit");
                DefaultMb = definitionSetting.TryGetPropertyValue<ulong>("VirtualQuantity");
                // For non-V2 namespaces the fallbacks are used: buffer 20, weight 5000 and 32
                // blocks per NUMA node.
                DefaultBuffer = isV2 ? definitionSetting.TryGetPropertyValue<UInt32>("TargetMemoryBuffer") : 20;
                DefaultWeight = isV2 ? definitionSetting.TryGetPropertyValue<UInt32>("Weight") : 5000;
                DefaultMaxMemoryBlocksPerNumaNode = isV2 ? definitionSetting.TryGetPropertyValue<UInt64>("MaxMemoryBlocksPerNumaNode") : 32;
            }

            using (ManagementObject minimumSetting = VirtCommonHelper.GetResourceAllocationSettingData(scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Minimum))
            {
                // The minimum size is the Reservation of the Minimum definition. Outside V2 the
                // buffer falls back to 5 and the weight to 0.
                MinMb = minimumSetting.TryGetPropertyValue<ulong>("Reservation");
                MinBuffer = isV2 ? minimumSetting.TryGetPropertyValue<UInt32>("TargetMemoryBuffer") : 5;
                MinWeight = isV2 ? minimumSetting.TryGetPropertyValue<UInt32>("Weight") : 0;
            }

            using (ManagementObject maximumSetting = VirtCommonHelper.GetResourceAllocationSettingData(scope, "Msvm_MemorySettingData", VirtCommonHelper.MemoryGuid, DefinitionSetting.Maximum))
            {
                // The maximum size is the Reservation of the Maximum definition. Outside V2 the
                // buffer falls back to 2000 and the weight to 10000.
                MaxMb = maximumSetting.TryGetPropertyValue<ulong>("Reservation");
                MaxBuffer = isV2 ? maximumSetting.TryGetPropertyValue<UInt32>("TargetMemoryBuffer") : 2000;
                MaxWeight = isV2 ? maximumSetting.TryGetPropertyValue<UInt32>("Weight") : 10000;
            }

            // A Limit of 0 leaves MaxMb as read. Otherwise the smaller value wins, e.g. Limit
            // 1048576 and Reservation 12582912 give MaxMb 1048576.
            if (LimitMb != 0)
                MaxMb = Math.Min(LimitMb, MaxMb); //making sure MaxMb not passing the limit.
        }
    }
}
