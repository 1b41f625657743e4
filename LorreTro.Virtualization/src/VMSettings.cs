namespace LorreTro.Virtualization
{
    using System;
    using System.Management;
    using System.Runtime.Serialization;

    using log4net;

    using LorreTro.Virtualization.Enums;

    /// <summary>
    /// Class represents VM settings.
    /// </summary>
    [DataContract]
    public class VMSettings
    {
        #region .ctors
        /// <summary>
        /// Both public constructors chain here, so any setup shared by every instance belongs in
        /// this body.
        /// </summary>
        private VMSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the VMSettings class.
        /// </summary>
        /// <param name="vmSettings">Vm setting.</param>
        public VMSettings(System.Management.ManagementObject vmSettings)
            : this()
        {
            // Version and generation are both read from the same management object that the
            // settings objects below are built from.
            this.VmVersion = VirtualSystemManagementService.GetVmVersion(vmSettings);
            this.Generation = VirtualSystemManagementService.GetGeneration(vmSettings);

            // Each settings object is built from the same management object, so all parts describe
            // one snapshot of the machine.
            this.ProcessorSettings = new ProcessorSettings(vmSettings);
            this.MemorySettings = new MemorySettings(vmSettings);
            this.IntegrationServices = new IntegrationServices(vmSettings, true);
        }

        /// <summary>
        /// Initializes a new instance of the VMSettings class.
        /// </summary>
        /// <param name="vmVersion">VM version.</param>
        /// <param name="generation">VM sub type.</param>
        /// <param name="processorSettings">Processor settings.</param>
        /// <param name="memorySettings">Memory settings.</param>
        /// <param name="integrationServices">IS settings.</param>
        public VMSettings(
                          Version vmVersion, 
                          VirtualSystemSubType generation, 
                          ProcessorSettings processorSettings,
                          MemorySettings memorySettings,
                          IntegrationServices integrationServices = null)
            : this()
        {
            this.VmVersion = vmVersion;
            this.Generation = generation;

            this.ProcessorSettings = processorSettings;
            this.MemorySettings = memorySettings;
            // Stays null when the caller omits integration services, so readers of
            // IntegrationServices must handle null.
            this.IntegrationServices = integrationServices;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets processor settings.
        /// </summary>
        [DataMember]
        public ProcessorSettings ProcessorSettings
        {
            get;
            // The private setter keeps instances read-only to callers; DataContractSerializer can
            // still restore the value on deserialization because it sets data members regardless
            // of accessibility.
            private set;
        }

        /// <summary>
        /// Gets memory settings.
        /// </summary>
        [DataMember]
        public MemorySettings MemorySettings
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets integration services settings.
        /// </summary>
        [DataMember]
        public IntegrationServices IntegrationServices
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets VM sub type.
        /// </summary>
        [DataMember]
        public VirtualSystemSubType Generation
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets VM version.
        /// </summary>
        [DataMember]
        public Version VmVersion
        {
            // Version is a reference type and may be null when built from given values.
            get;
            private set;
        }
        #endregion
    }
}
