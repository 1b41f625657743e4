namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// EnabledState of Msvm_ComputerSystem and other CIM_EnabledLogicalElement objects, also sent
    /// as RequestedState of RequestStateChange. 0-11 are the CIM values (v2: 6 is saved, 9 paused,
    /// 10 starting; as a request 10 is the v1 reboot and 11 the reset); 32768 and up are the Hyper-V
    /// v1 values and the v2 transitional states.
    /// </summary>
    public enum EnabledState : ushort
    {
        Unknown = 0,
        Other = 1,
        Enabled = 2,
        Running = Enabled,
        Disabled = 3,
        ShuttingDown = 4,
        NotApplicable = 5,
        EnabledButOffline = 6,
        InTest = 7,
        Deferred = 8,
        Quiesce = 9,
        StartingUp = 10,
        Reset = 11,
        Paused = 32768,
        Suspended = 32769,
        Starting = 32770,
        Snapshotting = 32771,
        Saving = 32773,
        Stopping = 32774,
        Pausing = 32776,
        Resuming = 32777,
        FastSaved = 32779,
        FastSaving = 32780
    }
}
