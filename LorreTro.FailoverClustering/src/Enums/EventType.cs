/*
 * Event codes for cluster object notifications: connection, loading, errors, and per-object
 * changes for groups, nodes, resources, virtual machines and storage.
 */
using System.Security.Policy;

namespace LorreTro.FailoverClustering.Enums
{
    internal enum EventType
    {
        Disconnected = 0,
        Loaded = 1,
        Information = 2,
        Error = 3,
        ForwardPayload = 4, //Final message delivered by WMI Provider
        IdChanged = 5,
        Refreshed = 6,

        ClusterRefresh = 7,

        Created = 8,

        Gained = 9,
        /// <summary>
        /// From here values count up implicitly from Gained at 9, so inserting or reordering
        /// members shifts every later number.
        /// </summary>
        Lost,
        StatusChanged,
        Processing,

        Opened,
        Closed,
        Renamed,
        Removed,
        PropertiesChanged,

        GroupStateChanged,
        GroupPriorityChanged,
        GroupTypeChanged,
        GroupOwnerNodeChanged,
        GroupPreferredOwnersChanged,
        GroupIsCoreChanged,
        GroupFlagsChanged,

        NodeStateChanged,

        ResourceStateChanged,
        ResourceOwnerGroupChanged,
        ResourceClassChanged,
        ResourceFlagsChanged,
        ResourceCharacteristicsChanged,
        ResourceStoragePropertiesChanged,

        GroupVirtualMachineLiveMigrateState,
        ResourceTypeIsStorageChanged,

        ResourceDependencyRelationshipChanged,
        ResourceRequiredDependenciesChanged,

        ResourceDependenciesChanged,
        ResourceDependentsChanged,
        ResourceIsQuorumChanged,
        ResourcePossibleOwnersChanged,
        ResourceTypePossibleOwnersChanged,
        ResourceStoragePoolInfoChanged,

        ResourceTypeChanged,

        FileShareChanged,
        NetworkInterfacesChanged,

        BatchChanges,

        VirtualMachineDesktopThumbnailChanged,
        VirtualMachineGuestStatusChanged,
        VirtualMachineReplicationSummaryChanged,
        VirtualMachineGuestSummaryChanged,
        VirtualMachineStorageSummaryChanged,

        VirtualMachineReplicationHealthChanged,

        GroupVirtualMachineQuickMigrateState,

        /// <summary>
        /// QuorumResourceChanged lands on 53 by counting, just below the explicit FatalError at 54;
        /// one more member above it would share 54 with FatalError.
        /// </summary>
        QuorumResourceChanged,

        FatalError = 54,
        FileShareError = 55,

        /// <summary>
        /// Counting resumes after FileShareError, so VMServiceChanged is 56 and
        /// PoolPhysicalDisksInfoChanged is 57.
        /// </summary>
        VMServiceChanged,
        PoolPhysicalDisksInfoChanged,
    }
}
