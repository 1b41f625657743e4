/*
 * Holds WMI class names as string constants, so code can name each class through one symbol
 * instead of repeating a literal. Names with the Msvm_ prefix belong to the Hyper-V WMI provider,
 * and the last three carry the CIM_ prefix of the DMTF base schema. Because every member is const,
 * its value is copied into each referencing assembly at compile time. A changed string therefore
 * reaches those assemblies only after they are rebuilt.
 */
namespace LorreTro.Virtualization
{
	/// <summary>
	/// Keep all virtualization classes name in one place.
	/// </summary>
	public static class VirtualClassName
	{
		/// <summary>
		/// Each value must match the provider's class name character for character, prefix
		/// included, because a misspelt value names no class and a query built on it finds nothing.
		/// This group covers failover adapter settings and the internal, external and Wi-Fi port
		/// classes.
		/// </summary>
		public const string FailoverNetworkAdapterSettingData = "Msvm_FailoverNetworkAdapterSettingData";
		public const string InternalEthernetPort = "Msvm_InternalEthernetPort";
		public const string ExternalEthernetPort = "Msvm_ExternalEthernetPort";
		public const string WiFiPort = "Msvm_WiFiPort";
		/// <summary>
		/// These five per-port feature settings (bandwidth, security, ACL, profile and offload)
		/// share the EthernetSwitchPort prefix with the generic port feature class further down, so
		/// each is a distinct class and not a subtype name.
		/// </summary>
		public const string EthernetSwitchPortBandwidthSettingData = "Msvm_EthernetSwitchPortBandwidthSettingData";
		public const string EthernetSwitchPortSecuritySettingData = "Msvm_EthernetSwitchPortSecuritySettingData";
		public const string EthernetSwitchPortAclSettingData = "Msvm_EthernetSwitchPortAclSettingData";
		public const string EthernetSwitchPortProfileSettingData = "Msvm_EthernetSwitchPortProfileSettingData";
		public const string EthernetSwitchPortOffloadSettingData = "Msvm_EthernetSwitchPortOffloadSettingData";

		/// <summary>
		/// These switch-wide settings carry the VirtualEthernetSwitch prefix and differ from the
		/// port-level names above. The SettingDataComponent name differs from SettingData only in
		/// its suffix, so take care to pick the right one.
		/// </summary>
		public const string VirtualEthernetSwitchBandwidthSettingData = "Msvm_VirtualEthernetSwitchBandwidthSettingData";
		public const string VirtualEthernetSwitchSettingData = "Msvm_VirtualEthernetSwitchSettingData";
		public const string VirtualEthernetSwitchSettingDataComponent = "Msvm_VirtualEthernetSwitchSettingDataComponent";
		

		/// <summary>
		/// EthernetSwitchPortFeatureSettingData and EthernetSwitchFeatureSettingData differ only by
		/// the Port segment, so mistaking one constant for the other targets a different class.
		/// </summary>
		public const string EthernetSwitchPortFeatureSettingData = "Msvm_EthernetSwitchPortFeatureSettingData";
		public const string EthernetPortSettingDataComponent = "Msvm_EthernetPortSettingDataComponent";
		public const string EthernetSwitchFeatureSettingData = "Msvm_EthernetSwitchFeatureSettingData";
		public const string EthernetSwitchExtension = "Msvm_EthernetSwitchExtension";
		/// <summary>
		/// The VLAN endpoint and its setting data are kept as a pair of separate classes.
		/// </summary>
		public const string VLANEndpoint = "Msvm_VLANEndpoint";
		public const string VLANEndpointSettingData = "Msvm_VLANEndpointSettingData";
		public const string PlannedComputerSystem = "Msvm_PlannedComputerSystem";
		public const string EthernetSwitchPortVlanSettingData = "Msvm_EthernetSwitchPortVlanSettingData";
		/// <summary>
		/// Msvm_VmLANEndpoint is a different string from both CIM_LANEndpoint at the end of this
		/// class and SwitchLANEndpoint further down.
		/// </summary>
		public const string VmLANEndpoint = "Msvm_VmLANEndpoint";
		public const string SyntheticEthernetPort = "Msvm_SyntheticEthernetPort";

		/// <summary>
		/// These are the core virtual system names: the computer system, its snapshot and export
		/// services, its settings and the management service.
		/// </summary>
		public const string ComputerSystem = "Msvm_ComputerSystem";
		public const string CollectionSnapshotService = "Msvm_CollectionSnapshotService";
		public const string VirtualSystemExportSettingData = "Msvm_VirtualSystemExportSettingData";
		public const string VirtualSystemManagementServiceSettingData = "Msvm_VirtualSystemManagementServiceSettingData";
		public const string VirtualSystemSnapshotService = "Msvm_VirtualSystemSnapshotService";
		public const string VirtualSystemSettingData = "Msvm_VirtualSystemSettingData";
		public const string VirtualSystemGlobalSettingData = "Msvm_VirtualSystemGlobalSettingData";
		/// <summary>
		/// As with the switch names above, the SettingDataComponent name differs from the plain
		/// SettingData name only by its suffix.
		/// </summary>
		public const string VirtualSystemSettingDataComponent = "Msvm_VirtualSystemSettingDataComponent";
		public const string SyntheticEthernetPortSettingData = "Msvm_SyntheticEthernetPortSettingData";
		public const string EmulatedEthernetPortSettingData = "Msvm_EmulatedEthernetPortSettingData";
		/// <summary>
		/// Storage and general resource allocation settings are separate classes, so a disk's
		/// storage settings are not found under the resource allocation name.
		/// </summary>
		public const string StorageAllocationSettingData = "Msvm_StorageAllocationSettingData";
		public const string ResourceAllocationSettingData = "Msvm_ResourceAllocationSettingData";
		public const string ImageManagementService = "Msvm_ImageManagementService";
		public const string MountedStorageImage = "Msvm_MountedStorageImage";
		public const string VirtualSystemManagementService = "Msvm_VirtualSystemManagementService";
		public const string DiskDrive = "Msvm_DiskDrive";
		public const string BootSourceSettingData = "Msvm_BootSourceSettingData";


		/// <summary>
		/// These switch names lack the Ethernet segment used in the group below. The two groups are
		/// distinct strings and are not interchangeable.
		/// </summary>
		public const string VirtualSwitchManagementService = "Msvm_VirtualSwitchManagementService";
		public const string SwitchPort = "Msvm_SwitchPort";
		public const string VirtualSwitch = "Msvm_VirtualSwitch";
		public const string SwitchLANEndpoint = "Msvm_SwitchLANEndpoint";

		/// <summary>
		/// The Ethernet switch service, port and switch names each differ from the shorter names in
		/// the group above.
		/// </summary>
		public const string VirtualEthernetSwitchManagementService = "Msvm_VirtualEthernetSwitchManagementService";
		public const string EthernetSwitchPort = "Msvm_EthernetSwitchPort";
		public const string VirtualEthernetSwitch = "Msvm_VirtualEthernetSwitch";

		/// <summary>
		/// The migration job and the replication classes are grouped here. Setting data,
		/// authorization and relationship are each separate classes of the replication service.
		/// </summary>
		public const string MigrationJob = "Msvm_MigrationJob";
		public const string ReplicationService = "Msvm_ReplicationService";
		public const string ReplicationServiceSettingData = "Msvm_ReplicationServiceSettingData";
		public const string ReplicationAuthorizationSettingData = "Msvm_ReplicationAuthorizationSettingData";
		public const string ReplicationSettingData = "Msvm_ReplicationSettingData";
		public const string ReplicationRelationship = "Msvm_ReplicationRelationship";
		public const string ReplicaSystemDependency = "Msvm_ReplicaSystemDependency";

		/// <summary>
		/// These are the capability, terminal connection and migration service names. The four
		/// migration setting data names differ only in their middle segment.
		/// </summary>
		public const string VirtualSystemCapabilities = "Msvm_VirtualSystemCapabilities";
		public const string VirtualSystemManagementCapabilities = "Msvm_VirtualSystemManagementCapabilities";
		public const string TerminalConnection = "Msvm_TerminalConnection";
		public const string SystemTerminalConnection = "Msvm_SystemTerminalConnection";
		public const string TerminalService = "Msvm_TerminalService";
		public const string TerminalServiceSettingData = "Msvm_TerminalServiceSettingData";
		public const string VirtualSystemMigrationService = "Msvm_VirtualSystemMigrationService";
		public const string VirtualSystemMigrationServiceSettingData = "Msvm_VirtualSystemMigrationServiceSettingData";
		public const string VirtualSystemMigrationNetworkSettingData = "Msvm_VirtualSystemMigrationNetworkSettingData";
		public const string VirtualSystemMigrationServiceSettingDataComponent = "Msvm_VirtualSystemMigrationServiceSettingDataComponent";
		public const string VirtualSystemMigrationCapabilities = "Msvm_VirtualSystemMigrationCapabilities";
		public const string VirtualSystemMigrationSettingData = "Msvm_VirtualSystemMigrationSettingData";
		/// <summary>
		/// These names relate settings, capabilities, state and devices to elements. They are kept
		/// apart from the element classes they connect.
		/// </summary>
		public const string ElementSettingData = "Msvm_ElementSettingData";
		public const string AllocationCapabilities = "Msvm_AllocationCapabilities";
		public const string SettingsDefineCapabilities = "Msvm_SettingsDefineCapabilities";
		public const string SettingsDefineState = "Msvm_SettingsDefineState";
		public const string ElementCapabilities = "Msvm_ElementCapabilities";
		public const string SystemDevice = "Msvm_SystemDevice";
		public const string Keyboard = "Msvm_Keyboard";
		/// <summary>
		/// The key-value exchange classes are the data item, the component and its setting data.
		/// Two members of KvpFailReason refer to this component.
		/// </summary>
		public const string KvpExchangeDataItem = "Msvm_KvpExchangeDataItem";
		public const string KvpExchangeComponent = "Msvm_KvpExchangeComponent";
		public const string KvpExchangeComponentSettingData = "Msvm_KvpExchangeComponentSettingData";
		/// <summary>
		/// These are the integration component classes and their setting data. Only VSS and
		/// shutdown also have a component name here without the SettingData suffix.
		/// </summary>
		public const string VssComponent = "Msvm_VssComponent";
		public const string VssComponentSettingData = "Msvm_VssComponentSettingData";
		public const string ShutdownComponentSettingData = "Msvm_ShutdownComponentSettingData";
		public const string HeartbeatComponentSettingData = "Msvm_HeartbeatComponentSettingData";
		public const string TimeSyncComponentSettingData = "Msvm_TimeSyncComponentSettingData";
		public const string GuestServiceInterfaceComponentSettingData = "Msvm_GuestServiceInterfaceComponentSettingData";
		public const string GuestNetworkAdapterConfiguration = "Msvm_GuestNetworkAdapterConfiguration";
		public const string VirtualHardDiskSettingData = "Msvm_VirtualHardDiskSettingData";
		public const string ShutdownComponent = "Msvm_ShutdownComponent";
		public const string ProcessorSettingData = "Msvm_ProcessorSettingData";
		/// <summary>
		/// The constant is named MemoryData, but its value is Msvm_Memory with no Data suffix,
		/// while MemorySettingData keeps the suffix in both. Go by the string value when matching
		/// class names.
		/// </summary>
		public const string MemoryData = "Msvm_Memory";
		public const string MemorySettingData = "Msvm_MemorySettingData";

		/// <summary>
		/// These are the job classes, with port allocation settings placed between them.
		/// </summary>
		public const string AffectedJobElement = "Msvm_AffectedJobElement";
		public const string EthernetPortAllocationSettingData = "Msvm_EthernetPortAllocationSettingData";
		public const string ConcreteJob = "Msvm_ConcreteJob";
		

		/// <summary>
		/// These are the Fibre Channel port, switch and endpoint classes, followed by the resource
		/// pool classes and the external Fibre Channel port.
		/// </summary>
		public const string SyntheticFcPortSettingData = "Msvm_SyntheticFcPortSettingData";
		public const string FcPortAllocationSettingData = "Msvm_FcPortAllocationSettingData";
		public const string VirtualFcSwitch = "Msvm_VirtualFcSwitch";
		public const string FcEndpoint = "Msvm_FcEndpoint";
		public const string ResourcePool = "Msvm_ResourcePool";
		public const string ResourcePoolSettingData = "Msvm_ResourcePoolSettingData";
		public const string ResourcePoolConfigurationService = "Msvm_ResourcePoolConfigurationService";
		public const string ExternalFcPort = "Msvm_ExternalFcPort";

		/// <summary>
		/// These are the only names with the CIM_ prefix, classes of the DMTF base schema rather
		/// than the provider's own; CIM_ManagedElement is the root of that schema's class
		/// hierarchy.
		/// </summary>
		public const string ManagedElement = "CIM_ManagedElement";
		public const string EthernetPort = "CIM_EthernetPort";
		public const string LANEndpoint = "CIM_LANEndpoint";
	}
}
