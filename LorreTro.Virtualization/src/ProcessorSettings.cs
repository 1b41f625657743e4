/*
 * Holds a virtual machine's processor configuration from its Msvm_ProcessorSettingData component
 * and gives the class value equality, hashing and shallow copying. SaveSettingsAsync writes
 * non-null values back through the virtual system management service. The reading constructor
 * fetches the component once and copies eight properties. If the failure matches
 * InstanceNotFound.Is, the constructor logs a warning and leaves any property not yet read at null
 * instead of throwing. For saving, the component is fetched again, the non-null fields are laid
 * over it, and the result is serialized to CIM DTD 2.0 text and submitted, so a null field keeps
 * the value the virtual machine already has.
 */
using System;
using System.Management;
using System.Management.Instrumentation;
using System.Threading.Tasks;
using LorreTro.WMI;
using log4net;

namespace LorreTro.Virtualization
{
    /// <summary>
    ///     Container for virtual machine (VirtualSystemSubType_VirtualMachine) processor settings
    ///     Msvm_ProcessorSettingData class
    /// </summary>
    public class ProcessorSettings : ICloneable
    {
        /// <summary>
        /// Logger named after the declaring type; the constructor writes its instance-not-found
        /// warnings here.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///     Virtual Quantity
        /// </summary>
        public ulong? NumberOfProccesors { get; set; }

        /// <summary>
        ///     CPU units reservation (Reservation)
        /// </summary>
        public ulong? ResourceReserve { get; set; }

        /// <summary>
        ///     CPU units limitation (Limit)
        /// </summary>
        public ulong? ResourceLimit { get; set; }

        /// <summary>
        ///     CPU weight (Weight)
        /// </summary>
        public uint? ResourceWeight { get; set; }

        /// <summary>
        ///     Maximum number of processors (MaxProcessorsPerNumaNode)
        /// </summary>
        public ulong? MaxNumaProcessors { get; set; }

        /// <summary>
        ///     Maximum number of NUMA nodes (MaxNumaNodesPerSocket)
        /// </summary>
        public ulong? MaxNumaNodes { get; set; }

        /// <summary>
        /// Null means the value was never read or set; SaveSettingsAsync then leaves the stored
        /// setting unchanged.
        /// </summary>
        public bool? LimitProcessorFeatures { get; set; }

        public bool? LimitCpuId { get; set; }

        public override bool Equals(object obj)
        {
            var processorSettings = obj as ProcessorSettings;
            if (processorSettings == null)
            {
                return false;
            }

            // Uses non-short-circuit & so all eight comparisons run; nullable fields match only
            // when both are null or both hold the same value.
            return (NumberOfProccesors == processorSettings.NumberOfProccesors) &
                   (ResourceReserve == processorSettings.ResourceReserve) &
                   (ResourceLimit == processorSettings.ResourceLimit) &
                   (ResourceWeight == processorSettings.ResourceWeight) &
                   (LimitProcessorFeatures == processorSettings.LimitProcessorFeatures) &
                   (LimitCpuId == processorSettings.LimitCpuId) &
                   (MaxNumaProcessors == processorSettings.MaxNumaProcessors) &
                    (MaxNumaNodes == processorSettings.MaxNumaNodes);
        }

        public override int GetHashCode()
        {
            // Null fields contribute 0, so equal objects always produce equal hashes.
            return (NumberOfProccesors.HasValue ? NumberOfProccesors.GetHashCode() : 0) ^
                   (ResourceReserve.HasValue ? ResourceReserve.GetHashCode() : 0) ^
                   (ResourceLimit.HasValue ? ResourceLimit.GetHashCode() : 0) ^
                   (ResourceWeight.HasValue ? ResourceWeight.GetHashCode() : 0) ^
                   (MaxNumaProcessors.HasValue ? MaxNumaProcessors.GetHashCode() : 0) ^
                   (MaxNumaNodes.HasValue ? MaxNumaNodes.GetHashCode() : 0) ^
                   (LimitProcessorFeatures.HasValue ? LimitProcessorFeatures.GetHashCode() : 0) ^
                   (LimitCpuId.HasValue ? LimitCpuId.GetHashCode() : 0);
        }

        public object Clone()
        {
            // All properties are nullable value types, so the shallow copy is fully independent of
            // the original.
            return MemberwiseClone();
        }

        public ProcessorSettings()
        {
            
        }

        public ProcessorSettings(ManagementObject settings)
            : this()
        {
            // Only exceptions for which InstanceNotFound.Is returns true are caught and logged;
            // any other failure propagates out of the constructor.
            try
            {
                using (var processorSettings = settings.GetComponent("Msvm_ProcessorSettingData"))
                {
                    NumberOfProccesors = processorSettings.TryGetPropertyValue<ulong>("VirtualQuantity");
                    ResourceWeight = processorSettings.TryGetPropertyValue<uint>("Weight");
                    ResourceReserve = processorSettings.TryGetPropertyValue<ulong>("Reservation");
                    ResourceLimit = processorSettings.TryGetPropertyValue<ulong>("Limit");
                    LimitProcessorFeatures = processorSettings.TryGetPropertyValue<bool>("LimitProcessorFeatures");
                    LimitCpuId = processorSettings.TryGetPropertyValue<bool>("LimitCPUID");
                    // The ulong? cast unboxes the returned object, so it succeeds only if the
                    // stored value is null or a boxed ulong.
                    MaxNumaProcessors = (ulong?)processorSettings.GetPropertyValueOrDefault("MaxProcessorsPerNumaNode");
                    MaxNumaNodes = (ulong?)processorSettings.GetPropertyValueOrDefault("MaxNumaNodesPerSocket");
                }
            }
            catch (Exception ex) when (InstanceNotFound.Is(ex))
            {
                // If we cannot read Processor Setting then we will return default values
                Log.Warn(ex);
            }
        }

        /// <summary>
        /// The component is fetched fresh here rather than taken from the constructor, so current
        /// WMI values fill every field left null on this instance.
        /// </summary>
        public Task SaveSettingsAsync(VirtualSystemManagementService virtualSystemService, string vmPath, ManagementObject settings)
        {
            using (var processorSettings = settings.GetComponent("Msvm_ProcessorSettingData"))
            {
                // Each null check keeps the existing value; for example, setting only
                // NumberOfProccesors to 4 changes VirtualQuantity and nothing else.
                if (NumberOfProccesors != null)
                {
                    processorSettings["VirtualQuantity"] = NumberOfProccesors;
                }
                if (ResourceLimit != null)
                {
                    processorSettings["Limit"] = ResourceLimit;
                }
                if (ResourceReserve != null)
                {
                    processorSettings["Reservation"] = ResourceReserve;
                }
                if (ResourceWeight != null)
                {
                    processorSettings["Weight"] = ResourceWeight;
                }
                if (LimitProcessorFeatures != null)
                {
                    processorSettings["LimitProcessorFeatures"] = LimitProcessorFeatures;
                }
                if (LimitCpuId != null)
                {
                    processorSettings["LimitCPUID"] = LimitCpuId;
                }
                if (MaxNumaProcessors != null)
                {
                    processorSettings["MaxProcessorsPerNumaNode"] = MaxNumaProcessors;
                }
                if (MaxNumaNodes != null)
                {
                    processorSettings["MaxNumaNodesPerSocket"] = MaxNumaNodes;
                }
                // GetText serializes the component before the using block disposes it, so the
                // returned task receives a string instead of the disposed object.
                return virtualSystemService.ModifyVirtualSystemResourcesAsync(vmPath, new [] { processorSettings.GetText(TextFormat.CimDtd20) });
            }
        }
    }
}
