/*
 * Works out which VM commands are offered for a selected VM and maps commands to toolbar icons.
 * UpdateVmCommandState clears a per-action flag array and sets each flag from the VM's state, its
 * health and the capabilities of its host. Callers then query single actions with IsAvailable.
 * Actions never set since the last reset read as unavailable.
 */
using LorreTro.Manager.Tools;
using static LorreTro.Manager.Tools.Images;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Replication;

namespace LorreTro.Manager.Interfaces
{
    public class VmCommandState
    {
        /// <summary>
        /// Sets the length of the flag array, indexed by the integer value of VmAction. An action
        /// whose value is 33 or more would throw IndexOutOfRangeException in AddVmAction or
        /// IsAvailable.
        /// </summary>
        private const int VmActionCount = 33;

        /// <summary>
        /// Holds one flag per action, replaced wholesale by Reset.
        /// </summary>
        private bool[] _vmActions;
        /// <summary>
        /// Calling Reset here ensures the array exists before any query, with every action
        /// unavailable.
        /// </summary>
        public VmCommandState()
        {
            Reset();
        }

        /// <summary>
        /// Allocates a fresh all-false array, so every action becomes unavailable until it is set
        /// again.
        /// </summary>
        public void Reset()
        {
            _vmActions = new bool[VmActionCount];
        }

        /// <summary>
        /// Static and independent of the flags. ConnectViaRdp shares the Connect icon, and both
        /// transfer disk actions share MountTransfer. Actions without a case, such as SysPrep, Move
        /// or the replication actions, get IconToolbar.None.
        /// </summary>
        public static IconToolbar GetImageKey(VmAction vmAction)
        {
            switch(vmAction)
            {
                case VmAction.Start:
                    return IconToolbar.Start;
                case VmAction.Shutdown:
                    return IconToolbar.Shutdown;
                case VmAction.Save:
                    return IconToolbar.Save;
                case VmAction.Pause:
                    return IconToolbar.Pause;
                case VmAction.Reset:
                    return IconToolbar.Reset;
                case VmAction.Resume:
                    return IconToolbar.Resume;
                case VmAction.Checkpoint:
                    return IconToolbar.Checkpoint;
                case VmAction.Revert:
                    return IconToolbar.Revert;
                case VmAction.Rename:
                    return IconToolbar.Rename;
                case VmAction.Delete:
                    return IconToolbar.Delete;
                case VmAction.DeleteSavedState:
                    return IconToolbar.DeleteSavedState;
                case VmAction.Connect:
                    return IconToolbar.Connect;
                case VmAction.ConnectViaRdp:
                    return IconToolbar.Connect;
                case VmAction.Edit:
                    return IconToolbar.VMEdit;
                case VmAction.Export:
                    return IconToolbar.Export;
                case VmAction.Clone:
                    return IconToolbar.Clone;
                case VmAction.MoveWizard:
                    return IconToolbar.LiveMigrate;
                case VmAction.IntegrationServices:
                    return IconToolbar.AttachDVD;
                case VmAction.MountTransferDisk:
                case VmAction.UnmountTransferDisk:
                    return IconToolbar.MountTransfer;
                case VmAction.TurnOff:
                    return IconToolbar.TurnOff;
                case VmAction.MoveVmStorage:
                    return IconToolbar.MoveVmStorage;
                default:
                    return IconToolbar.None;
            }
        }

        /// <summary>
        /// Overwrites the flag, so a later call for the same action replaces the earlier one.
        /// </summary>
        public void AddVmAction(VmAction vmAction, bool condition)
        {
            _vmActions[(int)vmAction] = condition;
        }

        /// <summary>
        /// Returns false for any action not set since the last Reset.
        /// </summary>
        public bool IsAvailable(VmAction vmAction)
        {
            return _vmActions[(int) vmAction];
        }

        /// <summary>
        /// The result depends only on the VM and the host state read here, plus whether the local
        /// machine has a full GUI, which is needed for RDP.
        /// </summary>
        public void UpdateVmCommandState(VMInfo vmInfo, bool localIsFullGui)
        {
            // Clearing first keeps flags from a previously selected VM from carrying over to this
            // one.
            Reset();

            bool vmIsDegraded = vmInfo.IsDegraded;
            bool vmIsUnknown = vmInfo.IsUnknown;
            bool hostIsNanoServer = vmInfo.Host.IsNanoServer;
            bool vmIsWindowsGuest = vmInfo.IsWindowsBasedGuestOperatingSystem();

            // A VM that is in service only gets Connect from this branch. Power-state actions
            // below are still evaluated for it.
            if (!vmInfo.IsInService)
            {
                VmComputerSystemState state = vmInfo.State;
                // Unknown or degraded VMs are treated as inaccessible, which blocks editing and
                // most management actions.
                bool stateIsNotAccessable = vmIsUnknown || vmIsDegraded;
                bool vmIsClustered = vmInfo.IsClustered;
                // Any replication health other than Unset counts as replicated. This choice
                // switches between EnableReplication and the stats and removal actions.
                bool vmIsReplicated = vmInfo.ReplicationHealth != ReplicationHealth.Unset;
                // Every action in the block below also needs the host reachable with its
                // management service running.
                bool vmHostAvailableAndRunning = vmInfo.Host.IsAvailable() && vmInfo.Host.IsVmmsRunning;

                AddVmAction(VmAction.Edit, !stateIsNotAccessable);
                // Offered only on hosts older than Windows Server 2016, and it does not depend on
                // the nested host check.
                AddVmAction(VmAction.IntegrationServices, (!stateIsNotAccessable) && vmHostAvailableAndRunning && !vmInfo.Host.IsAtLeastWin2016);

                if (vmHostAvailableAndRunning)
                {
                    bool vmAtLeastWin2012 = vmInfo.Host.IsAtLeastWin2012;
                    bool vmAtLeastWin2012R2 = vmInfo.Host.IsAtLeastWin2012R2;
                    // Cluster actions also need the host to be at least Windows Server 2012.
                    bool vmHostIsCluster = vmInfo.Host.IsCluster() && vmAtLeastWin2012;

                    AddVmAction(VmAction.Connect, !vmIsUnknown);
                    // Example: a running Windows guest viewed from a full GUI gives true. The same
                    // guest viewed from a machine without a full GUI gives false.
                    AddVmAction(VmAction.ConnectViaRdp, (localIsFullGui && VmComputerSystemStateExt.IsRunning(state)) && vmIsWindowsGuest);
                    AddVmAction(VmAction.EnableReplication, !stateIsNotAccessable && vmAtLeastWin2012 && !vmIsReplicated);
                    AddVmAction(VmAction.ReplicationStats, !stateIsNotAccessable && vmAtLeastWin2012 && vmIsReplicated);
                    AddVmAction(VmAction.RemoveReplication, !stateIsNotAccessable && vmAtLeastWin2012 && vmIsReplicated);
                    AddVmAction(VmAction.MoveWizard, !stateIsNotAccessable && vmAtLeastWin2012);
                    // Always false from this method. UpdateVm below is handled the same way.
                    AddVmAction(VmAction.MoveVmStorage, false);
                    // On a 2012 R2 or later host, export is allowed in any accessible state. On
                    // older hosts the VM must be powered off. Clone uses the same rule.
                    AddVmAction(VmAction.Export, !stateIsNotAccessable && (vmAtLeastWin2012R2 || VmComputerSystemStateExt.IsPowerOff(state)));
                    AddVmAction(VmAction.Clone, !stateIsNotAccessable && (vmAtLeastWin2012R2 || VmComputerSystemStateExt.IsPowerOff(state)));
                    AddVmAction(VmAction.AddVmToCluster, !stateIsNotAccessable && vmHostIsCluster && !vmIsClustered);
                    // Unlike AddVmToCluster, removal does not require the VM to be accessible, so
                    // a degraded clustered VM can still be removed.
                    AddVmAction(VmAction.RemoveVmFromCluster, vmHostIsCluster && vmIsClustered);
                    AddVmAction(VmAction.UpdateVm, false);
                    AddVmAction(VmAction.SetIpAddress, !stateIsNotAccessable && vmAtLeastWin2012);
                    AddVmAction(VmAction.Revert, !stateIsNotAccessable && vmInfo.HasSnapshots());
                    // Needs a local-scope host and a VM that is not clustered.
                    AddVmAction(VmAction.MountTransferDisk, !stateIsNotAccessable && !vmIsClustered && vmInfo.Host.IsLocalScope);
                    AddVmAction(VmAction.SysPrep, !stateIsNotAccessable && !hostIsNanoServer);
                }
            }
            else
            {
                AddVmAction(VmAction.Connect, !vmIsUnknown);
            }
            
            // Each state flag excludes degraded VMs, so a degraded VM gets none of the power
            // actions that depend on these flags.
            bool isRunning = !vmIsDegraded && vmInfo.IsRunning;
            bool isPaused = !vmIsDegraded && vmInfo.IsPaused;
            bool isSaved = !vmIsDegraded && vmInfo.IsSaved;
            bool isStopped = !vmIsDegraded && vmInfo.IsStopped;

            AddVmAction(VmAction.Save,              isPaused || isRunning);
            AddVmAction(VmAction.Reset,             isPaused || isRunning);
            AddVmAction(VmAction.Resume,            isPaused);
            AddVmAction(VmAction.Start,             isSaved  || isStopped);
            // && binds tighter than ||, so this reads as (!degraded && saved) || running ||
            // stopped.
            AddVmAction(VmAction.Checkpoint,        !vmIsDegraded && isSaved || isRunning || isStopped);
            // This line reads vmInfo.IsPaused and vmInfo.IsRunning directly, so a degraded VM that
            // reports paused or running can still be renamed.
            AddVmAction(VmAction.Rename,            vmInfo.IsPaused || isSaved || vmInfo.IsRunning || isStopped);
            // Degraded VMs can be deleted regardless of state. Deletion is never offered when
            // ProductInfo.IsCyleno() returns true.
            AddVmAction(VmAction.Delete,            (vmIsDegraded || isStopped || isSaved) && !ProductInfo.IsCyleno());
            AddVmAction(VmAction.DeleteSavedState,  isSaved);
            AddVmAction(VmAction.TurnOff,           isRunning || isPaused);
            AddVmAction(VmAction.Shutdown,          isRunning);
            AddVmAction(VmAction.Pause,             isRunning);
            // Depends only on the cluster and the VM's move setting, so it is evaluated even when
            // the VM is in service.
            AddVmAction(VmAction.Move,              vmInfo.Host.IsCluster() && vmInfo.IsClusterMoveEnabled);
        }
    }
}
