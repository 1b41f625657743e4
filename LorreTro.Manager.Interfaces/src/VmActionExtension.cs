/*
 * Turns a VmAction into display text. Actions whose names run words together get spaced captions,
 * and every other value falls back to its enum member name.
 */
namespace LorreTro.Manager.Interfaces
{
    public static class VmActionExtension
    {
        /// <summary>
        /// Uses no state, so a given action always maps to the same string.
        /// </summary>
        public static string AsString(this VmAction action)
        {
            // Each explicit case returns a fixed caption, and that caption is exactly what the
            // user sees for the action.
            switch(action)
            {
                case VmAction.TurnOff:
                    return "Turn Off";
                case VmAction.DeleteCheckpoint:
                    return "Delete Checkpoint";
                case VmAction.DeleteSavedState:
                    return "Delete Saved State";
                // ConnectViaRdp gets its own caption here, while plain Connect falls through to
                // the enum name "Connect".
                case VmAction.ConnectViaRdp:
                    return "Connect via RDP";
                case VmAction.EnableReplication:
                    return "Enable Replication";
                case VmAction.RemoveReplication:
                    return "Remove Replication";
                case VmAction.ReplicationStats:
                    return "Get Replication Statisitcs";
                case VmAction.MoveWizard:
                    return "Move Wizard";
                case VmAction.IntegrationServices:
                    return "Insert Integration Services Setup Disk";
                case VmAction.MountTransferDisk:
                    return "Mount Transfer Disk";
                case VmAction.UnmountTransferDisk:
                    return "Unmount Transfer Disk";
                case VmAction.MoveVmStorage:
                    return "Move VM Storage";
                case VmAction.AddVmToCluster:
                    return "Add VM To Cluster";
                case VmAction.RemoveVmFromCluster:
                    return "Remove VM From Cluster";
                // UpdateVm is captioned as an update from the cluster, not as a plain VM update.
                case VmAction.UpdateVm:
                    return "Update VM From Cluster";
                case VmAction.SetIpAddress:
                    return "Set IP Address";
                // These cases share one body with default, so they return the member name, for
                // example Start gives "Start". Any enum member added later without its own case is
                // handled the same way.
                case VmAction.Start:
                case VmAction.Shutdown:
                case VmAction.Save:
                case VmAction.Pause:
                case VmAction.Reset:
                case VmAction.Resume:
                case VmAction.Checkpoint:
                case VmAction.Revert:
                case VmAction.Rename:
                case VmAction.Delete:
                case VmAction.Connect:
                case VmAction.Edit:
                case VmAction.Export:
                case VmAction.Clone:
                case VmAction.Move:
                case VmAction.SysPrep:
                default:
                    return action.ToString();
            }
        }
    }
}
