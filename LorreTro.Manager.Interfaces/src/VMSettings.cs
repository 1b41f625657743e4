/*
 * Aggregates a virtual machine's disks, network adapters, processor, memory and
 * integration-service settings, plus its generation. The parameterless constructor creates empty
 * processor, memory and integration objects, so those three are non-null by default; DiskList and
 * NetworkAdapters stay null until assigned. CompareSettings treats settings1 as a baseline and
 * settings2 as the target, copying into this instance only the values that differ between them.
 */
using System;
using System.Collections.Generic;
using System.Net;
using LorreTro.Virtualization;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    ///     Container for all virtual machine (VirtualSystemSubType_VirtualMachine) settings
    /// </summary>
    public class VMSettings
    {
        public VMSettings()
        {
            ProcessorSettings = new ProcessorSettings();
            MemorySettings = new MemorySettings();
            IntegrationServices = new IntegrationServices();
        }

        /// <summary>
        /// Chains to this(), which creates defaults, and then overwrites them with the arguments,
        /// so a null argument replaces its default with null.
        /// </summary>
        public VMSettings(ProcessorSettings processorSettings, MemorySettings memorySettings, IntegrationServices integrationServices)
            : this()
        {
            this.ProcessorSettings = processorSettings;
            this.MemorySettings = memorySettings;
            this.IntegrationServices = integrationServices;
        }

        public List<ResourceDiskInfo> DiskList { get; set; }

        public List<Tuple<NetworkAdapterId, NetworkAdapterSetting, string, IEnumerable<IPAddress>>> NetworkAdapters { get; set; }

        /// <summary>
        /// Data Structure reporting desired state of VM
        /// </summary>
        public ProcessorSettings ProcessorSettings { get; set; }

        /// <summary>
        /// Data Structure reporting desired state of VM
        /// </summary>
        public MemorySettings MemorySettings { get; set; }

        public IntegrationServices IntegrationServices { get; set; }

        public VirtualSystemSubType Generation { get; set; }

        /// <summary>
        /// Requires non-null processor, memory and integration objects on settings1 and settings2,
        /// and a non-null MemorySettings on this instance. Processor and integration settings are
        /// replaced by reference with settings2's objects, with no clone, while memory values are
        /// copied field by field into this instance's MemorySettings.
        /// </summary>
        public void CompareSettings(VMSettings settings1, VMSettings settings2)
        {
            if (!settings1.ProcessorSettings.Equals(settings2.ProcessorSettings))
            {
                ProcessorSettings = settings2.ProcessorSettings;
            }

            // The dynamic-memory switch is always taken from settings2 because it decides which
            // memory fields are merged below.
            MemorySettings.UseDynamicMemory = settings2.MemorySettings.UseDynamicMemory;

            // This only ever sets the flag to true; an earlier true is not cleared when the switch
            // later matches.
            if (settings1.MemorySettings.UseDynamicMemory != settings2.MemorySettings.UseDynamicMemory)
                MemorySettings.UseDynamicMemoryChanged = true;

            // Dynamic memory merges minimum, maximum and buffer, while static memory merges only
            // MemoryAvailable. For example, if settings2 is static with 4096 against 2048 in
            // settings1, only MemoryAvailable becomes 4096, and minimum and maximum keep their
            // current values.
            if (MemorySettings.UseDynamicMemory)
            {
                if (settings1.MemorySettings.DynamicMemoryMin != settings2.MemorySettings.DynamicMemoryMin)
                {
                    MemorySettings.DynamicMemoryMin = settings2.MemorySettings.DynamicMemoryMin;
                }

                if (settings1.MemorySettings.DynamicMemoryMax != settings2.MemorySettings.DynamicMemoryMax)
                {
                    MemorySettings.DynamicMemoryMax = settings2.MemorySettings.DynamicMemoryMax;
                }

                if (settings1.MemorySettings.MemoryBuffer != settings2.MemorySettings.MemoryBuffer)
                {
                    MemorySettings.MemoryBuffer = settings2.MemorySettings.MemoryBuffer;
                }
            }
            else
            {
                if (settings1.MemorySettings.MemoryAvailable != settings2.MemorySettings.MemoryAvailable)
                {
                    MemorySettings.MemoryAvailable = settings2.MemorySettings.MemoryAvailable;
                }
            }

            // Weight applies in both memory modes, so it is merged outside the branch.
            if (settings1.MemorySettings.MemoryWeight != settings2.MemorySettings.MemoryWeight)
            {
                MemorySettings.MemoryWeight = settings2.MemorySettings.MemoryWeight;
            }

            if (!settings1.IntegrationServices.Equals(settings2.IntegrationServices))
            {
                IntegrationServices = settings2.IntegrationServices;
            }
        }
    }
}
