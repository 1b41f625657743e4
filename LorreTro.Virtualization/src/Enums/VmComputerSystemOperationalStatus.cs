namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// OperationalStatus of Msvm_ComputerSystem: the first item is the health (Ok, Degraded...),
    /// a second item tells the operation in progress. SnapshottingInProcess, SavedState and
    /// MethodCodeInProgress are the spellings of LorreTro.VmConsole.Plugin, which reads them together
    /// as "a checkpoint operation runs" (creating, applying, deleting).
    /// </summary>
    public enum VmComputerSystemOperationalStatus : ushort
    {
        Unknown = 0,
        Ok = 2,
        Degraded = 3,
        PredictiveFailure = 5,
        Stopped = 10,
        InService = 11,
        Dormant = 15,
        CreatingSnapshot = 32768,
        SnapshottingInProcess = CreatingSnapshot,
        ApplyingSnapshot = 32769,
        SavedState = ApplyingSnapshot,
        DeletingSnapshot = 32770,
        MethodCodeInProgress = DeletingSnapshot,
        WaitingToStart = 32771,
        MergingDisks = 32772,
        ExportingVirtualMachine = 32773,
        MigratingVirtualMachine = 32774
    }
}
