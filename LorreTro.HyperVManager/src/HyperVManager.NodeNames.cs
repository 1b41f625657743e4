/*
 * Holds the names of hardware and settings nodes shared across the partial HyperVManager class,
 * kept as string constants in one private nested class.
 */
using System;
using LorreTro.Manager.Interfaces;

// ReSharper disable once CheckNamespace

namespace LorreTro.HyperVManager {

    /// <summary>
    /// HyperVManager
    /// </summary>
    public partial class HyperVManager : IHyperVManager, ITaskList, IDisposable {

        /// <summary>
        /// Private and static, so these constants are reachable only from inside HyperVManager and
        /// need no instance; being const, their values are copied into each using call site at
        /// compile time.
        /// </summary>
        private static class NodeName {

            //Shared NodeNames
            public const string AddHardwareNode = "Add Hardware";
            public const string MemoryNode = "Memory";
            public const string ProcessorNode = "Processor";
            public const string BiosNode = "BIOS";
            public const string FirmwareNode = "Firmware";
            public const string ManagementNode = "Management";
            public const string ReplicationNode = "Replication";
            public const string ExtendedReplicationNode = "Extended Replication";
        }
    }
}
