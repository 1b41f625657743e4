using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// What a VM state means to callers: which state group it is in.
    /// </summary>
    public static class VmComputerSystemStateExt
    {
        public static bool IsUnknown(this VmComputerSystemState state) => state == VmComputerSystemState.Unknown;

        public static bool IsRunning(this VmComputerSystemState state) => state == VmComputerSystemState.Running;

        public static bool IsPowerOff(this VmComputerSystemState state) => state == VmComputerSystemState.Off;

        public static bool IsSaved(this VmComputerSystemState state) => state == VmComputerSystemState.Saved || state == VmComputerSystemState.FastSaved;

        public static bool IsPaused(this VmComputerSystemState state) => state == VmComputerSystemState.Paused;

        public static bool IsStarting(this VmComputerSystemState state) => state == VmComputerSystemState.Starting || state == VmComputerSystemState.Reset;

        public static bool IsStopping(this VmComputerSystemState state) => state == VmComputerSystemState.Stopping;

        public static bool IsSaving(this VmComputerSystemState state) => state == VmComputerSystemState.Saving || state == VmComputerSystemState.FastSaving;

        public static bool IsPausing(this VmComputerSystemState state) => state == VmComputerSystemState.Pausing;

        public static bool IsResuming(this VmComputerSystemState state) => state == VmComputerSystemState.Resuming;

        /// <summary>
        /// A state the VM passes through on its way to another (starting, stopping, saving...).
        /// </summary>
        public static bool IsTemporaryState(this VmComputerSystemState state)
        {
            return state.IsStarting() || state.IsStopping() || state.IsSaving() || state.IsPausing() || state.IsResuming() ||
                   state == VmComputerSystemState.Snapshotting;
        }
    }
}
