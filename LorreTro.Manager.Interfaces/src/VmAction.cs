using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// List of actions that can be executed upon a virtual machine.
    /// </summary>
    [Obfuscation(Exclude = true, ApplyToMembers = false)]
    public enum VmAction
    {
        /// <summary>
        /// The action cannot be recognized.
        /// </summary>
        Unknown = 0,

        #region Power actions

        /// <summary>
        /// Start executing of a virtual machine.
        /// </summary>
        Start = 1,

        /// <summary>
        /// Turn off virtual machine.
        /// </summary>
        TurnOff,

        /// <summary>
        /// Request operating system to shut down.
        /// </summary>
        Shutdown,

        /// <summary>
        /// Request saving of execution state.
        /// </summary>
        Save,

        /// <summary>
        /// Pause execution of a virtual machine.
        /// </summary>
        Pause, 

        /// <summary>
        /// Perform a hard reset of a virtual machine.
        /// </summary>
        Reset,

        /// <summary>
        /// Resume execution of a virtual machine.
        /// </summary>
        Resume,

        #endregion

        /// <summary>
        /// Take current execution state snapshot of a virtual machine.
        /// </summary>
        Checkpoint,

        /// <summary>
        /// Revert current configuration of a virtual machine back to last snapshot.
        /// </summary>
        Revert,

        /// <summary>
        /// Change name of a virtual machine.
        /// </summary>
        Rename,
        
        /// <summary>
        /// Remove virtual machine from the system.
        /// </summary>
        Delete,

        /// <summary>
        /// Remove saved state of a virtual machine.
        /// </summary>
        DeleteSavedState,

        /// <summary>
        /// Edit virtual machine configuration.
        /// </summary>
        Edit,

        /// <summary>
        /// Connect to a virtual machine through Hyper-V Console.
        /// </summary>
        Connect,

        /// <summary>
        /// Connect to a virtual machine by RDP client.
        /// </summary>
        ConnectViaRdp,

        /// <summary>
        /// Delete a checkpoint.
        /// </summary>
        DeleteCheckpoint,

        /// <summary>
        /// Export a virtual machine to a folder.
        /// </summary>
        Export,

        /// <summary>
        /// Clone an existing machine.
        /// </summary>
        Clone,

        /// <summary>
        /// Configure replica server for a virtual machine.
        /// </summary>
        EnableReplication,

        /// <summary>
        /// Remove replica server configuration for a virtual machine.
        /// </summary>
        RemoveReplication,

        /// <summary>
        /// View replication statistics.
        /// </summary>
        ReplicationStats,

        /// <summary>
        /// Start a wizard which helps with virtual machine migration.
        /// </summary>
        MoveWizard,

        /// <summary>
        /// Generalize a virtual machine.
        /// </summary>
        SysPrep,

        /// <summary>
        /// Mark integration services disk for mounting.
        /// </summary>
        IntegrationServices,

        /// <summary>
        /// Mount a disk which transfers utilities to a virtual machine.
        /// </summary>
        MountTransferDisk,

        /// <summary>
        /// Remove transfer disk from a virtual machine.
        /// </summary>
        UnmountTransferDisk,

        /// <summary>
        /// Migrate a virtual machine to another host.
        /// </summary>
        Move,

        /// <summary>
        /// Move virtual machine storage.
        /// </summary>
        MoveVmStorage,

        /// <summary>
        /// Add virtual machine to failover cluster.
        /// </summary>
        AddVmToCluster,

        /// <summary>
        /// Remove virtual machine from failover cluster.
        /// </summary>
        RemoveVmFromCluster,

        /// <summary>
        /// Refresh VM configuration.
        /// </summary>
        UpdateVm,

        /// <summary>
        /// Sets the IP address for the VM.
        /// </summary>
        SetIpAddress,


        /// <summary>
        /// Total number of actions supported.
        /// </summary>
        Count
    }
}
