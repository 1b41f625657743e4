/*
 * Defines the numeric codes the clustering code uses for states, object types, versions,
 * priorities, flags, resource kinds, migrations and log levels. The Cluster*State enums start at
 * -1 for unknown and count up from zero. GroupState and NodeState take their values from them, so
 * a cast between a pair keeps its meaning. Several enums also carry a Fetching member of
 * 0x40000000, a single bit well above every other value in its enum.
 */
using System;
using System.Threading.Tasks;

namespace LorreTro.Clustering.Enums {
    public enum ClusterGroupState {
        /// <summary>
        /// -1 keeps the unknown state apart from the valid states, which follow it at 0 (Online)
        /// through 4 (Pending).
        /// </summary>
        ClusterGroupStateUnknown = -1, 
        ClusterGroupOnline, 
        ClusterGroupOffline, 
        ClusterGroupFailed, 
        ClusterGroupPartialOnline, 
        ClusterGroupPending
    }

    public enum ClusterNodeState {
        ClusterNodeStateUnknown = -1, 
        ClusterNodeUp, 
        ClusterNodeDown, 
        ClusterNodePaused, 
        ClusterNodeJoining
    }

    public enum ClusterObjectType {
        Handle, 
        Cluster, 
        Node, 
        Group, 
        Resource, 
        ResourceType, 
        Network, 
        NetworkInterface, 
        Registry, 
        Quorum
    }

    /// <summary>
    /// Holds the same numbers as ClusterGroupState, -1 and 0 to 4, but written out by hand rather
    /// than taken from it, so the two only stay in step if both are edited.
    /// </summary>
    public enum ClusterResourceGroupState {
        StateUnknown = -1, 
        Online, 
        Offline, 
        Failed, 
        PartialOnline, 
        Pending
    }

    public enum ClusterResourceState {
        ClusterResourceStateUnknown   = -1,
        ClusterResourceInherited      = 0,
        ClusterResourceInitializing   = 1,
        ClusterResourceOnline         = 2,
        ClusterResourceOffline        = 3,
        ClusterResourceFailed         = 4,
        /// <summary>
        /// The three pending values share bit 128 (129 is 128|1, 130 is 128|2), and no other
        /// non-negative member sets it, so (state &amp; 128) != 0 picks out exactly those three.
        /// </summary>
        ClusterResourcePending        = 128,
        ClusterResourceOnlinePending  = 129,
        ClusterResourceOfflinePending = 130
    }

    /// <summary>
    /// Unsupported is 0, so an unset field of this type reads as Unsupported.
    /// </summary>
    public enum ClusterVersion {
        Unsupported,
        WindowsServer2008,
        Windows2008R2,
        Windows2012,
        Windows2012R2
    }

    /// <summary>
    /// Priorities rise in steps of 1000 from NoAutoStart at 0, and Unknown at -1 sorts below all of
    /// them.
    /// </summary>
    public enum Priority {
        Unknown = -1,
        NoAutoStart = 0,
        Low = 1000,
        Medium = 2000,
        High = 3000,
        Fetching = 0x40000000
    }

    /// <summary>
    /// Each member is its own power of two, so values combine: Quorum | BroadcastDelete is 1 + 32 =
    /// 33, and a member is tested with a bitwise AND or HasFlag.
    /// </summary>
    [Flags]
    public enum Characteristics {
        None = 0,
        Quorum = 1,
        DeleteRequiresAllNodes = 2 ,
        LocalQuorum = 4,
        LocalQuorumDebug = 8,
        RequiresStateChangeReason = 0x10,           // 16
        BroadcastDelete = 0x20,                     // 32
        SingleClusterInstance = 0x40,
        SingleGroupInstance = 0x80,
        SharedVolumeCompatible = 0x100,
        PlacementAware = 0x200,
        MonitorDetach = 0x0400,                     // 1024
        MonitorReattach = 0x0800,                   // 2048
        OperationContext = 0x1000,                  // 4096 
        Clones = 0x2000,                            // 8192
        NotPreemptable = 0x4000,                    // 16384
        
        Fetching = 0x40000000
    }

    [Flags]
    public enum GroupFlags {
        None = 0,
        Core = 1,
        Fetching = 0x40000000
    }

    /// <summary>
    /// Each member is cast from its ClusterGroupState counterpart, e.g. Failed = 2 and Pending = 4,
    /// so a cast between the two types keeps the state.
    /// </summary>
    public enum GroupState {
        Pending = ClusterGroupState.ClusterGroupPending,
        PartialOnline = ClusterGroupState.ClusterGroupPartialOnline,
        Failed = ClusterGroupState.ClusterGroupFailed,
        Unknown = ClusterGroupState.ClusterGroupStateUnknown,
        Offline = ClusterGroupState.ClusterGroupOffline,
        Online = ClusterGroupState.ClusterGroupOnline
    }
    
    /// <summary>
    /// Paused maps to ClusterNodePaused (2); NotReachable and Maintenance are the Manager's own
    /// states for a host, and neither they nor Fetching have a ClusterNodeState counterpart.
    /// </summary>
    public enum NodeState {
        Unknown = ClusterNodeState.ClusterNodeStateUnknown,
        Up = ClusterNodeState.ClusterNodeUp,
        Down = ClusterNodeState.ClusterNodeDown,
        Paused = ClusterNodeState.ClusterNodePaused,
        Joining = ClusterNodeState.ClusterNodeJoining,
        /// <summary>
        /// 4 and 5 follow Joining (3), so they overlap no ClusterNodeState value.
        /// </summary>
        NotReachable = 4,
        Maintenance = 5,
        Fetching = 0x40000000
    }

    [Flags]
    public enum ResourceClass {
        Unknown = 0,
        Storage = 1,
        Network = 2,
        User = 0x8000,
        Fetching = 0x40000000
    }

    /// <summary>
    /// With None at 0, HasFlag(ResourceFlags.None) is true for any value, so test for Core instead.
    /// </summary>
    [Flags]
    public enum ResourceFlags {
        Core = 1,
        None = 0
    }

    /// <summary>
    /// Values run 1 to 31 with 10 skipped (0xB is 11, 0xF is 15, 0x10 is 16), while Other is 9999
    /// (0x270F) and CsvVolume is 65539 (0x10003), outside that run.
    /// </summary>
    public enum ResourceKind {
        GenericApplication = 1,
        GenericService = 2,
        PhysicalDisk = 3,
        IPAddress = 4,
        IPv6Address = 5,
        IPv6TunnelAddress = 6,
        NetName = 7,
        FileServer = 8,
        FileShareWitness = 9,
        DhcpService = 0xB,
        Msmsq = 0xC,
        MsmsqTrigger = 13,
        Dtc = 14,
        WinsService = 0xF,
        GenericScript = 0x10,
        VolumeShadowCopyServiceTask = 0x11,
        IScsiNameService = 0x12,
        IScsiTarget = 0x13,
        NfsShare = 20,
        VirtualMachine = 21,
        VirtualMachineConfiguration = 22,
        DfsNamespace = 23,
        DfsReplicatedFolder = 24,
        DistributedFileServer = 25,
        DistributedNetworkName = 26,
        VMReplicaBroker = 27,
        NetworkFileSystem = 28,
        StoragePool = 29,
        TaskScheduler = 30,
        ClusterAwareUpdating = 31,
        Other = 0x270F,
        CsvVolume = 0x10003,
        Fetching = 0x40000000
    }

    public enum VmMigrationType {
        TurnOff = 0,
        Quick = 1,
        Shutdown = 2,
        ShutdownForce = 3,
        Live = 4
    }

    /// <summary>
    /// NoMigration is 0, so a default MigrationState means no migration.
    /// </summary>
    public enum MigrationState {
        NoMigration  = 0,
        Setup        = 1,
        DataTransfer = 2,
        Move         = 3,
        Canceled     = 4,
        Failure      = 5
    }

    /// <summary>
    /// Numbered 0 to 4 in declaration order, so level &gt;= LogLevel.Warning matches Warning, Error
    /// and Critical.
    /// </summary>
    public enum LogLevel {
        Verbose,
        Info,
        Warning,
        Error,
        Critical
    }
}
