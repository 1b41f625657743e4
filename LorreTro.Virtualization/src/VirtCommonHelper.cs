using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Management.Instrumentation;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Lookups shared by the Hyper-V object model: services, the host and its VMs, settings and
    /// their resources, and the property names and values that differ between the v1
    /// (root\virtualization) and v2 (root\virtualization\v2) schemas.
    /// </summary>
    public static class VirtCommonHelper
    {
        private const string ComputerSystemClassName = "Msvm_ComputerSystem";
        private const string PlannedComputerSystemClassName = "Msvm_PlannedComputerSystem";
        private const string VirtualSystemSettingDataClassName = "Msvm_VirtualSystemSettingData";
        private const string HostDescription = "Microsoft Hosting Computer System";
        private const string MicrosoftPrefix = "Microsoft:";
        private const string SubTypePrefix = "Microsoft:Hyper-V:SubType:";
        private const string ReplicaSnapshotTypePrefix = "Microsoft:Hyper-V:Snapshot:Replica";

        /// <summary>
        /// Hyper-V has no host setting for how long a guest may take to shut down; this is the
        /// wait used when the caller gives none.
        /// </summary>
        private static readonly TimeSpan DefaultShutdownTimeout = TimeSpan.FromMinutes(5);

        /// <summary>
        /// The resource ids in the InstanceID of the memory and processor settings and of their
        /// capability definitions ("Microsoft:Definition\{id}\Default").
        /// </summary>
        public static readonly Guid MemoryGuid = new Guid("4764334D-E001-4176-82EE-5594EC9B530E");
        public static readonly Guid ProcesorGuid = new Guid("B637F346-6A0E-4DEC-AF52-BD70CB80A21D");

        #region Services and host

        /// <summary>
        /// The single instance of the service class; on a v2 scope <paramref name="v2ServiceClassName"/>
        /// where the service has another name there.
        /// </summary>
        /// <exception cref="ArgumentException">The host has no such service.</exception>
        public static ManagementObject GetServiceObject(this ManagementScope scope, string serviceClassName, string v2ServiceClassName = null)
        {
            var className = v2ServiceClassName != null && scope.IsVirtualizationV2NamespaceScope() ? v2ServiceClassName : serviceClassName;
            return scope.GetFirstWmiObject(className);
        }

        public static ManagementObject GetVirtualMachineManagementServiceSettings(ManagementScope scope)
        {
            return scope.GetFirstWmiObject("Msvm_VirtualSystemManagementServiceSettingData");
        }

        /// <summary>
        /// The Msvm_ComputerSystem of the host itself.
        /// </summary>
        public static ManagementObject GetHostComputerSystem(ManagementScope scope)
        {
            return scope.GetFirstWmiObject(ComputerSystemClassName, $"Description = '{HostDescription}'");
        }

        #endregion

        #region Virtual machines

        /// <exception cref="VmNotFoundException">The host has no VM with this id.</exception>
        public static ManagementObject GetVmById(ManagementScope scope, Guid vmId, string className = ComputerSystemClassName)
        {
            var vm = scope.GetFirstOrDefaultWmiObject(className, $"Name = '{vmId.ToUpperString()}'");
            if (vm == null) throw new VmNotFoundException(vmId, scope.GetServer());
            return vm;
        }

        /// <summary>
        /// The VM bound by its object path on the host and namespace of <paramref name="basePath"/>
        /// (the host's Msvm_ComputerSystem path), read from the host.
        /// </summary>
        /// <exception cref="VmNotFoundException">The host has no VM with this id.</exception>
        public static ManagementObject GetVmById(ManagementScope scope, ManagementPath basePath, Guid vmId)
        {
            var server = string.IsNullOrEmpty(basePath?.Server) ? scope.Path.Server : basePath.Server;
            var namespacePath = string.IsNullOrEmpty(basePath?.NamespacePath) ? scope.Path.NamespacePath : basePath.NamespacePath;
            var vm = scope.CreateManagementObject(
                $@"\\{server}\{namespacePath}:{ComputerSystemClassName}.CreationClassName=""{ComputerSystemClassName}"",Name=""{vmId.ToUpperString()}""");
            try
            {
                vm.RetryGet();
            }
            catch (ManagementException ex) when (ex.ErrorCode == ManagementStatus.NotFound)
            {
                vm.Dispose();
                throw new VmNotFoundException(vmId, null, scope.GetServer(), ex);
            }
            return vm;
        }

        /// <summary>
        /// The first VM with this display name; null when there is none unless
        /// <paramref name="throwIfNotFound"/>.
        /// </summary>
        public static ManagementObject GetVmByName(ManagementScope scope, string vmName, string className = ComputerSystemClassName, bool throwIfNotFound = false)
        {
            var vm = scope.GetFirstOrDefaultWmiObject(className, $"ElementName = '{vmName.EscapePath()}'");
            if (vm == null && throwIfNotFound) throw new VmNotFoundException(vmName, scope.GetServer());
            return vm;
        }

        /// <summary>
        /// Every VM of the host: the computer systems whose Name is a VM id (the host's own is
        /// its machine name).
        /// </summary>
        public static IList<ComputerSystem> GetAllVm(ManagementScope scope)
        {
            var vms = new List<ComputerSystem>();
            using (var systems = scope.GetWmiObjects(ComputerSystemClassName))
            {
                foreach (ManagementObject system in systems)
                {
                    using (system)
                    {
                        if (Guid.TryParse(system.TryGetPropertyValue<string>("Name"), out _))
                            vms.Add(new ComputerSystem(scope, system));
                    }
                }
            }
            return vms;
        }

        public static bool VmIsPlanned(ManagementObject vm)
        {
            return string.Equals(vm.Path.ClassName, PlannedComputerSystemClassName, StringComparison.OrdinalIgnoreCase);
        }

        public static bool VmIsDisabled(this ManagementObject vm)
        {
            return (EnabledState)vm.TryGetPropertyValue<ushort>("EnabledState") == EnabledState.Disabled;
        }

        public static ManagementObject GetComputerKeyboard(ManagementObject vm)
        {
            return vm.RetryGetFirstOrDefaultRelated("Msvm_Keyboard", "Msvm_SystemDevice");
        }

        public static TimeSpan GetShutdownTimeout(ManagementScope scope)
        {
            return DefaultShutdownTimeout;
        }

        /// <summary>
        /// The state shown for an EnabledState of Msvm_ComputerSystem (v2 CIM values, v1 values
        /// from 32768).
        /// </summary>
        public static VmComputerSystemState ConvertVmComputerSystemEnabledState(EnabledState enabledState)
        {
            switch (enabledState)
            {
                case EnabledState.Other:
                    return VmComputerSystemState.Other;
                case EnabledState.Enabled:
                    return VmComputerSystemState.Running;
                case EnabledState.Disabled:
                    return VmComputerSystemState.Off;
                case EnabledState.ShuttingDown:
                case EnabledState.Stopping:
                    return VmComputerSystemState.Stopping;
                case EnabledState.EnabledButOffline:
                case EnabledState.Suspended:
                    return VmComputerSystemState.Saved;
                case EnabledState.Quiesce:
                case EnabledState.Paused:
                    return VmComputerSystemState.Paused;
                case EnabledState.StartingUp:
                case EnabledState.Starting:
                    return VmComputerSystemState.Starting;
                case EnabledState.Reset:
                    return VmComputerSystemState.Reset;
                case EnabledState.Snapshotting:
                    return VmComputerSystemState.Snapshotting;
                case EnabledState.Saving:
                    return VmComputerSystemState.Saving;
                case EnabledState.Pausing:
                    return VmComputerSystemState.Pausing;
                case EnabledState.Resuming:
                    return VmComputerSystemState.Resuming;
                case EnabledState.FastSaved:
                    return VmComputerSystemState.FastSaved;
                case EnabledState.FastSaving:
                    return VmComputerSystemState.FastSaving;
                default:
                    return VmComputerSystemState.Unknown;
            }
        }

        /// <summary>
        /// The state an OtherEnabledState text names ("Saving", "Fast Saved"...); Other for a text
        /// that names none.
        /// </summary>
        public static VmComputerSystemState ConvertVmComputerSystemOtherState(string otherEnabledState)
        {
            var name = otherEnabledState?.Replace(" ", string.Empty);
            return !string.IsNullOrEmpty(name) && !char.IsDigit(name[0]) &&
                   Enum.TryParse(name, true, out VmComputerSystemState state)
                ? state
                : VmComputerSystemState.Other;
        }

        #endregion

        #region Settings

        /// <summary>
        /// The current settings of the VM (Msvm_SettingsDefineState), the one of
        /// <paramref name="virtualSystemType"/> where the schema has types (v2).
        /// </summary>
        /// <exception cref="InvalidOperationException">The VM has no settings.</exception>
        public static ManagementObject GetVirtualSystemSettingData(this ManagementObject vm, string virtualSystemType)
        {
            using (var related = vm.RetryGetRelated(VirtualSystemSettingDataClassName, "Msvm_SettingsDefineState"))
            {
                var settings = related.Cast<ManagementObject>().ToList();
                var result = settings.FirstOrDefault(s => string.Equals(s.GetPropertyValueOrDefault("VirtualSystemType") as string,
                                 virtualSystemType, StringComparison.OrdinalIgnoreCase))
                             ?? settings.FirstOrDefault();
                foreach (var other in settings.Where(s => !ReferenceEquals(s, result))) other.Dispose();
                if (result == null) throw new InvalidOperationException($"Settings of VM '{vm}' not found");
                return result;
            }
        }

        public static string GetVirtualSystemSettingDataPath(this ManagementObject vm)
        {
            using (var settings = GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
            {
                return settings.Path.Path;
            }
        }

        /// <summary>
        /// All settings of the VM, its current ones and those of its checkpoints, each once.
        /// </summary>
        public static AutoCollection<ManagementObject, List<ManagementObject>> GetVmAndSnapshotSettings(ManagementObject vm)
        {
            var settings = new List<ManagementObject>();
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var related = vm.RetryGetRelated(VirtualSystemSettingDataClassName))
            {
                foreach (ManagementObject setting in related)
                {
                    if (paths.Add(setting.Path.Path)) settings.Add(setting);
                    else setting.Dispose();
                }
            }
            return new AutoCollection<ManagementObject, List<ManagementObject>>(settings);
        }

        /// <summary>
        /// Whether the settings are a checkpoint of <paramref name="snapshotType"/> (v2
        /// VirtualSystemType, e.g. "Microsoft:Hyper-V:Snapshot:Realized"); v1 settings tell it by
        /// their SettingType.
        /// </summary>
        public static bool IsSnapshot(this ManagementBaseObject settings, string snapshotType)
        {
            var type = settings.GetPropertyValueOrDefault("VirtualSystemType") as string;
            if (type != null) return string.Equals(type, snapshotType, StringComparison.OrdinalIgnoreCase);
            return settings.TryGetPropertyValue<ushort>("SettingType", true) == (ushort)SettingType.VirtualSystemSnapshot;
        }

        /// <summary>
        /// Whether the VM has checkpoints: realized checkpoint settings among its settings.
        /// </summary>
        public static bool HasSnapshots(this ManagementObject vm)
        {
            using (var settings = GetVmAndSnapshotSettings(vm))
            {
                return settings.Any(s => s.IsSnapshot("Microsoft:Hyper-V:Snapshot:Realized"));
            }
        }

        /// <summary>
        /// The checkpoint type of the settings; Standard where the schema has none.
        /// </summary>
        public static UserSnapshotType GetSnapshotType(ManagementBaseObject settings)
        {
            return settings.ContainProperty("UserSnapshotType")
                ? (UserSnapshotType)settings.TryGetPropertyValue<ushort>("UserSnapshotType")
                : UserSnapshotType.Standard;
        }

        /// <summary>
        /// The instance id Hyper-V gives the VM or checkpoint with this id: "Microsoft:" and the
        /// id in capitals.
        /// </summary>
        public static string GetMicrosoftInstanceId(this Guid id)
        {
            return MicrosoftPrefix + id.ToUpperString();
        }

        /// <summary>
        /// The id in an instance id "Microsoft:{id}[...]"; Guid.Empty for one without.
        /// </summary>
        public static Guid GetMicrosoftInstanceId(string instanceId)
        {
            if (instanceId == null || !instanceId.StartsWith(MicrosoftPrefix, StringComparison.OrdinalIgnoreCase) ||
                instanceId.Length < MicrosoftPrefix.Length + WmiConstants.GuidStringLength)
                return Guid.Empty;

            return Guid.TryParse(instanceId.Substring(MicrosoftPrefix.Length, WmiConstants.GuidStringLength), out var id) ? id : Guid.Empty;
        }

        /// <summary>
        /// The instance id of the host's definition of the settings of a VM of this configuration
        /// version.
        /// </summary>
        public static string GetMicrosoftDefinitionVirtualSystem(this Version version)
        {
            return $@"Microsoft:Definition\{version.Major}.{version.Minor}\Default";
        }

        public static string GetSubTypeName(VirtualSystemSubType generation)
        {
            return SubTypePrefix + (generation == VirtualSystemSubType.Generation2 ? "2" : "1");
        }

        /// <summary>
        /// The generation a VirtualSystemSubType names ("Microsoft:Hyper-V:SubType:2"); Unknown
        /// for another text.
        /// </summary>
        public static VirtualSystemSubType GetGenerationFromSubTypeName(this string subTypeName)
        {
            if (string.Equals(subTypeName, SubTypePrefix + "1", StringComparison.OrdinalIgnoreCase)) return VirtualSystemSubType.Generation1;
            if (string.Equals(subTypeName, SubTypePrefix + "2", StringComparison.OrdinalIgnoreCase)) return VirtualSystemSubType.Generation2;
            return VirtualSystemSubType.Unknown;
        }

        /// <summary>
        /// The setting of the VM's settings of this class (Msvm_MemorySettingData,
        /// Msvm_ShutdownComponentSettingData...).
        /// </summary>
        /// <exception cref="InstanceNotFoundException">The settings have none.</exception>
        public static ManagementObject GetComponent(this ManagementObject settings, string className)
        {
            var component = settings.RetryGetFirstOrDefaultRelated(className, "Msvm_VirtualSystemSettingDataComponent");
            if (component == null) throw InstanceNotFound.Create($"{className} of '{settings}' not found");
            return component;
        }

        /// <exception cref="InstanceNotFoundException">The settings have no such component.</exception>
        public static bool IsComponentEnabled(ManagementObject settings, string className)
        {
            using (var component = GetComponent(settings, className))
            {
                return (EnabledState)component.TryGetPropertyValue<ushort>("EnabledState") == EnabledState.Enabled;
            }
        }

        /// <summary>
        /// The host's definition of a resource setting: its default, minimum, maximum or
        /// increment ("Microsoft:Definition\{resource id}\Default").
        /// </summary>
        public static ManagementObject GetResourceAllocationSettingData(ManagementScope scope, string className, Guid resourceId, DefinitionSetting definition)
        {
            var instanceId = $@"Microsoft:Definition\{resourceId.ToUpperString()}\{definition}";
            return scope.GetFirstWmiObject(className, $"InstanceID = '{instanceId.EscapePath()}'");
        }

        public static ulong GetRasdDefinitionVirtualQuantity(ManagementScope scope, string className, Guid resourceId, DefinitionSetting definition)
        {
            using (var setting = GetResourceAllocationSettingData(scope, className, resourceId, definition))
            {
                return setting.TryGetPropertyValue<ulong>("VirtualQuantity");
            }
        }

        /// <summary>
        /// Recovery points of a replica VM: its checkpoints of the replica types.
        /// </summary>
        public static AutoCollection<ManagementObject, List<ManagementObject>> GetReplicaRecoveryPoints(ManagementScope scope, Guid vmId)
        {
            var points = new List<ManagementObject>();
            using (var vm = GetVmById(scope, vmId))
            using (var settings = GetVmAndSnapshotSettings(vm))
            {
                foreach (var setting in settings)
                {
                    var type = setting.GetPropertyValueOrDefault("VirtualSystemType") as string;
                    if (type != null && type.StartsWith(ReplicaSnapshotTypePrefix, StringComparison.OrdinalIgnoreCase))
                        points.Add((ManagementObject)setting.Clone());
                }
            }
            return new AutoCollection<ManagementObject, List<ManagementObject>>(points);
        }

        public static bool HasReplicaRecoveryPoints(ManagementScope scope, Guid vmId)
        {
            using (var points = GetReplicaRecoveryPoints(scope, vmId))
            {
                return points.Count > 0;
            }
        }

        #endregion

        #region Resources

        /// <summary>
        /// The VHD settings of the VM settings (their disks' media).
        /// </summary>
        public static AutoCollection<ManagementObject, List<ManagementObject>> GetVhdSettingsCollectionFromVirtualMachineSettings(ManagementObject vmSettings)
        {
            var isV2 = vmSettings.IsVirtualizationV2NamespaceObject();
            var subType = GetResourceSubType(BaseResourceSubType.VHD, isV2);
            var disks = new List<ManagementObject>();
            using (var related = vmSettings.RetryGetRelated(isV2 ? "Msvm_StorageAllocationSettingData" : "Msvm_ResourceAllocationSettingData",
                       "Msvm_VirtualSystemSettingDataComponent"))
            {
                foreach (ManagementObject resource in related)
                {
                    if (string.Equals(resource.TryGetPropertyValue<string>("ResourceSubType"), subType, StringComparison.OrdinalIgnoreCase))
                        disks.Add(resource);
                    else
                        resource.Dispose();
                }
            }
            return new AutoCollection<ManagementObject, List<ManagementObject>>(disks);
        }

        /// <summary>
        /// The files of the VM's virtual hard disks, with those of its checkpoints unless
        /// <paramref name="includeSnapshots"/> is false; each once.
        /// </summary>
        public static IReadOnlyList<string> GetVmHardDiskPaths(ManagementScope scope, Guid vmId, bool includeSnapshots = true)
        {
            var paths = new List<string>();
            using (var vm = GetVmById(scope, vmId))
            using (var settings = includeSnapshots
                       ? GetVmAndSnapshotSettings(vm)
                       : new AutoCollection<ManagementObject, List<ManagementObject>>(new List<ManagementObject>
                       {
                           GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized")
                       }))
            {
                foreach (var setting in settings)
                {
                    using (var disks = GetVhdSettingsCollectionFromVirtualMachineSettings(setting))
                    {
                        paths.AddRange(disks.Select(GetConnection).Where(p => !string.IsNullOrEmpty(p)));
                    }
                }
            }
            return paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The files of the VM besides its virtual hard disks: the configuration file of the VM and
        /// of each checkpoint, with the runtime state (.vmrs) and guest state (.vmgs) files that lie
        /// beside a .vmcx configuration; each once.
        /// </summary>
        public static IReadOnlyList<string> GetAllVmConfigRelatedFiles(this ManagementObject vm)
        {
            var paths = new List<string>();
            using (var settings = GetVmAndSnapshotSettings(vm))
            {
                foreach (var configurationFile in settings.Select(p => p.GetPropertyValueOrDefault("ConfigurationFile") as string).Where(p => !string.IsNullOrEmpty(p)))
                {
                    paths.Add(configurationFile);
                    if (configurationFile.EndsWith(".vmcx", StringComparison.OrdinalIgnoreCase))
                    {
                        var name = configurationFile.Substring(0, configurationFile.Length - ".vmcx".Length);
                        paths.Add(name + ".vmrs");
                        paths.Add(name + ".vmgs");
                    }
                }
            }
            return paths.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// The ResourceSubType of a resource in the schema: "Microsoft:Hyper-V:{name}" in v2,
        /// "Microsoft {name}" in v1.
        /// </summary>
        public static string GetResourceSubType(string baseResourceSubType, bool isV2)
        {
            return (isV2 ? BaseResourceSubType.V2Prefix : BaseResourceSubType.V1Prefix) + baseResourceSubType;
        }

        /// <summary>
        /// The parameter of Add/Modify/RemoveResourceSettings (v2) and their v1 forms that takes the
        /// resources.
        /// </summary>
        public static string GetResourceSettingsProperty(bool isV2)
        {
            return isV2 ? "ResourceSettings" : "ResourceSettingData";
        }

        /// <summary>
        /// The property with a drive's position on its controller.
        /// </summary>
        public static string GetAddressProperty(bool isV2)
        {
            return isV2 ? "AddressOnParent" : "Address";
        }

        /// <summary>
        /// What the resource is connected to: the media file of a disk or DVD, the switch of a
        /// port (v2 HostResource; v1 Connection).
        /// </summary>
        public static string GetConnection(this ManagementBaseObject resource)
        {
            return GetConnection(IsV2Object(resource), resource);
        }

        public static string GetConnection(bool isV2, ManagementBaseObject resource)
        {
            var connections = resource?.GetPropertyValueOrDefault(isV2 ? "HostResource" : "Connection") as string[];
            return connections?.FirstOrDefault();
        }

        public static void SetConnection(this ManagementBaseObject resource, string connection)
        {
            SetConnection(IsV2Object(resource), resource, connection);
        }

        public static void SetConnection(bool isV2, ManagementBaseObject resource, string connection)
        {
            resource[isV2 ? "HostResource" : "Connection"] = string.IsNullOrEmpty(connection) ? null : new[] { connection };
        }

        public static ControllerType GetControllerType(ManagementBaseObject controller)
        {
            switch ((ResourceType)controller.TryGetPropertyValue<ushort>("ResourceType"))
            {
                case ResourceType.IDEController:
                    return ControllerType.IDE;
                case ResourceType.ParallelSCSIHBA:
                    return ControllerType.SCSI;
                case ResourceType.USBController:
                    return ControllerType.USB;
                default:
                    return ControllerType.Unknown;
            }
        }

        public static ResourceType GetResourceType(this ControllerType controllerType)
        {
            switch (controllerType)
            {
                case ControllerType.IDE:
                    return ResourceType.IDEController;
                case ControllerType.SCSI:
                    return ResourceType.ParallelSCSIHBA;
                case ControllerType.USB:
                    return ResourceType.USBController;
                default:
                    return ResourceType.Other;
            }
        }

        /// <summary>
        /// The number of an IDE controller (its Address); -1 for none.
        /// </summary>
        public static int GetControllerAddress(this ManagementBaseObject controller)
        {
            return int.TryParse(controller.TryGetPropertyValue<string>("Address"), out var address) ? address : -1;
        }

        /// <summary>
        /// Whether the object is of the v2 schema: by the namespace of its scope, else of its
        /// class (an instance parsed from text has neither and counts as v2).
        /// </summary>
        private static bool IsV2Object(ManagementBaseObject resource)
        {
            var mo = resource as ManagementObject;
            var namespacePath = mo?.Scope?.Path?.NamespacePath;
            if (string.IsNullOrEmpty(namespacePath)) namespacePath = resource.ClassPath?.NamespacePath;
            return string.IsNullOrEmpty(namespacePath) ||
                   string.Equals(namespacePath, WmiConnectionType.RootVirtualV2.GetNamespaceName(), StringComparison.OrdinalIgnoreCase);
        }

        #endregion

        #region Definition

        /// <summary>
        /// Defines a system (a VM, or a switch on the switch service) from its settings and
        /// resources, CIM-XML texts, and returns it read from the host (v2 DefineSystem, v1
        /// DefineVirtualSystem).
        /// </summary>
        public static async Task<ManagementObject> DefineSystemAsync(ManagementObject service, string systemSettings, string[] resourceSettings = null)
        {
            var isV2 = service.IsVirtualizationV2NamespaceObject();
            var methodName = isV2 ? "DefineSystem" : "DefineVirtualSystem";
            using (var inParams = service.RetryGetMethodParameters(methodName))
            {
                inParams[isV2 ? "SystemSettings" : "SystemSettingData"] = systemSettings;
                inParams[GetResourceSettingsProperty(isV2)] = resourceSettings;
                var result = await ManagementServiceBase.InvokeMethodAsync(service, methodName, inParams).ConfigureAwait(false);
                if (result.WmiReturnCode != WmiReturnCode.Completed)
                    throw new InvokeMethodException(methodName, service.Scope, result.WmiReturnCode);

                var systemPath = result.OutParameters[isV2 ? "ResultingSystem" : "DefinedSystem"].Value as string;
                if (string.IsNullOrEmpty(systemPath))
                    throw new InvalidOperationException($"{methodName} on '{service.GetServer()}' returned no system");

                var system = service.Scope.CreateManagementObject(systemPath);
                system.RetryGet();
                return system;
            }
        }

        #endregion
    }
}
