namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// The state of a VM as shown to the user, read from the EnabledState (and OtherEnabledState)
    /// of its Msvm_ComputerSystem; the numbers are those of the v2 RequestStateChange states.
    /// </summary>
    public enum VmComputerSystemState : ushort
    {
        Unknown = 0,
        Other = 1,
        Running = 2,
        Off = 3,
        Stopping = 4,
        Saved = 6,
        Paused = 9,
        Starting = 10,
        Reset = 11,
        Snapshotting = 32771,
        Saving = 32773,
        Pausing = 32776,
        Resuming = 32777,
        FastSaved = 32779,
        FastSaving = 32780
    }
}
