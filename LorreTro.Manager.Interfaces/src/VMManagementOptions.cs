using System;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    ///     Virtual machine (VirtualSystemSubType_VirtualMachine) common properties or management hints
    ///     In Hyper-V 2012 CreateVirtualSystem accept ManagementObject of the VirtualMachineGlobalSettingData class
    ///     that contain this information in Hyper-V 2012 is no longer ManagementObject. This class was introduced to
    ///     keep this information in one place. see Msvm_VirtualSystemSettingData
    /// </summary>
    public class VmManagementOptions : ICloneable
    {
        public string VmGlobalSettingsPath { get; private set; }

        public bool VmHasSnaphot { get; private set; }

        /// <summary>
        ///     VM automatic start action, VirtualSystemAutomaticStartupAction
        ///     For Hyper-V 2012 <para />
        ///     uint16 CimAutomaticStartupAction; The property value MUST be one of the following ValueMap qualifier values and may
        ///     be modified using the Modified method.
        /// </summary>
        public AutomaticStartupAction StartupAction { get; set; }

        /// <summary>
        ///     VM automatic shut down action, VirtualSystemAutomaticShutdownAction.
        ///     For Hyper-V 2012 <para />
        ///     uint16 AutomaticShutdownAction; The property value MUST be one of the following ValueMap qualifier values and may
        ///     be modified using the Modified method.
        /// </summary>
        public AutomaticShutdownAction ShutdownAction { get; set; }

        /// <summary>
        ///     Delay before VM will start automatically
        /// </summary>
        public TimeSpan StartupDelay { get; set; }

        /// <summary>
        ///     Virtual machine name <para />
        ///     User can change VirtualMachine Name as for Cluster so for as can have different VM names on different hosts
        /// </summary>
        public string VmName { get; set; }

        /// <summary>
        ///     External data root for Virtual Machine properties
        /// </summary>
        public string ConfigurationDataRoot { get; set; }

        /// <summary>
        ///     SwapFileDataRoot
        /// </summary>
        public string SwapFilePath { get; set; }

        /// <summary>
        ///     External data root for VM checkpoints
        /// </summary>
        public string CheckpointPath { get; set; }

        public IntegrationServices IntegrationServices { get; set; }

        public object Clone()
        {
            // VmGlobalSettingsPath and VmHasSnaphot are not copied, since their setters are
            // private to the reading constructor, so clones have them null and false.
            // IntegrationServices is cloned so edits do not reach the original.
            return new VmManagementOptions
            {
                IntegrationServices = IntegrationServices != null ? (IntegrationServices)IntegrationServices.Clone() : null,
                ConfigurationDataRoot = ConfigurationDataRoot,
                CheckpointPath = CheckpointPath,
                VmName = VmName,
                SwapFilePath = SwapFilePath,
                StartupAction = StartupAction,
                ShutdownAction = ShutdownAction,
                StartupDelay = StartupDelay
            };
        }

        /// <summary>
        /// A direct cast is used, so a non-VmManagementOptions argument throws InvalidCastException
        /// and a null argument throws NullReferenceException, not false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = (VmManagementOptions)obj;
            // StartupDelay is compared only when a startup action is active; with
            // AutomaticStartupAction.None any delay counts as equal.
            return (other.IntegrationServices != null ? other.IntegrationServices.Equals(IntegrationServices) : null == IntegrationServices) &&
                          String.Equals(other.ConfigurationDataRoot, ConfigurationDataRoot) &&
                          String.Equals(other.CheckpointPath, CheckpointPath) &&
                          String.Equals(other.VmName, VmName) &&
                          String.Equals(other.SwapFilePath, SwapFilePath) &&
                          StartupAction == other.StartupAction &&
                          ShutdownAction == other.ShutdownAction &&
                        (StartupAction == AutomaticStartupAction.None || StartupDelay.Equals(other.StartupDelay));
        }

        public VmManagementOptions()
        {
        }

        /// <summary>
        /// The integration service read runs on a pool thread in parallel with the snapshot and
        /// global settings queries. It is awaited only at the end, so its exceptions surface there
        /// wrapped in AggregateException.
        /// </summary>
        public VmManagementOptions(ManagementObject vm, ManagementObject settings, bool loadIntegrationServices = true)
        {
            var integrationServicesTask = new Task<IntegrationServices>(() => new IntegrationServices(settings));

            if (loadIntegrationServices)
            {
                integrationServicesTask.Start();
            }

            using (var related = vm.RetryGetRelated("Msvm_VirtualSystemSettingData"))
            {
                // Only realized snapshots count; other setting data related to the machine is
                // ignored.
                VmHasSnaphot = related.Cast<ManagementObject>().Any(s => s.IsSnapshot("Microsoft:Hyper-V:Snapshot:Realized"));
            }

            // hyper-V 2012
            if (settings.IsVirtualizationV2NamespaceObject())
            {
                // new virtual machine global settings moved to the virtual machine settings properties
                GetData(settings);
            }
            else
            {
                // Older namespace: the startup, shutdown and data root values live in a separate
                // global settings object instead of the system settings.
                using (var global = vm.RetryGetFirstRelated("Msvm_VirtualSystemGlobalSettingData"))
                {
                    VmGlobalSettingsPath = global.ToString();
                    GetData(global, false);  
                }
            }

            IntegrationServices = loadIntegrationServices ? integrationServicesTask.Result : null;
        }

        /// <summary>
        /// isV2 selects both property names and numbering: the legacy object uses ExternalDataRoot
        /// and has no SwapFileDataRoot. Its startup and shutdown action codes are shifted by 2 to
        /// line up with the V2 enums, for example legacy 0 becomes 2.
        /// </summary>
        private void GetData(ManagementBaseObject managementSettings, bool isV2 = true)
        {
            if (isV2)
            {
                SwapFilePath = managementSettings.TryGetPropertyValue<string>("SwapFileDataRoot");
            }

            ConfigurationDataRoot = managementSettings.TryGetPropertyValue<string>(isV2 ? "ConfigurationDataRoot" : "ExternalDataRoot");
            StartupAction = (AutomaticStartupAction)(ushort)(managementSettings.TryGetPropertyValue<ushort>("AutomaticStartupAction") + (isV2 ? 0 : 2));
            ShutdownAction = (AutomaticShutdownAction)(ushort)(managementSettings.TryGetPropertyValue<ushort>("AutomaticShutdownAction") + (isV2 ? 0 : 2));
            // The delay arrives as a DMTF interval string, for example "00000000000030.000000:000"
            // for 30 seconds.
            StartupDelay = ManagementDateTimeConverter.ToTimeSpan(managementSettings.TryGetPropertyValue<string>("AutomaticStartupActionDelay"));
            CheckpointPath = managementSettings.TryGetPropertyValue<string>("SnapshotDataRoot");
            VmName =  managementSettings.TryGetPropertyValue<string>("ElementName");
        }

        /// <summary>
        /// Writes these options into the VM's settings (the system settings on V2, the global
        /// settings object before it, numbered as GetData reads them) and has the management
        /// service apply them.
        /// </summary>
        public Task<InvokeResult> ModifyVmManagementOptionsAsync(ManagementObject vm, ManagementObject managementSettings, VirtualSystemManagementService vsms)
        {
            var isV2 = managementSettings.IsVirtualizationV2NamespaceObject();
            if (isV2)
            {
                managementSettings["SwapFileDataRoot"] = SwapFilePath;
            }

            managementSettings[isV2 ? "ConfigurationDataRoot" : "ExternalDataRoot"] = ConfigurationDataRoot;
            managementSettings["AutomaticStartupAction"] = (ushort)((ushort)StartupAction - (isV2 ? 0 : 2));
            managementSettings["AutomaticShutdownAction"] = (ushort)((ushort)ShutdownAction - (isV2 ? 0 : 2));
            managementSettings["AutomaticStartupActionDelay"] = ManagementDateTimeConverter.ToDmtfTimeInterval(StartupDelay);
            managementSettings["SnapshotDataRoot"] = CheckpointPath;
            managementSettings["ElementName"] = VmName;

            return vsms.ModifyVirtualSystemAsync(vm, managementSettings);
        }

        /// <summary>
        /// ConfigurationDataRoot, CheckpointPath and VmName must be non-null or this throws
        /// NullReferenceException. StartupDelay is always hashed, although Equals ignores it when
        /// StartupAction is None.
        /// </summary>
        public override int GetHashCode()
        {
            return (IntegrationServices != null ? IntegrationServices.GetHashCode() : 0)
                ^ ConfigurationDataRoot.GetHashCode()
                ^ CheckpointPath.GetHashCode()
                ^ VmName.GetHashCode()
                ^ (SwapFilePath != null ? SwapFilePath.GetHashCode() : 0)
                ^ StartupDelay.GetHashCode()
                ^ StartupAction.GetHashCode()
                ^ ShutdownAction.GetHashCode();
        }
    }
}
