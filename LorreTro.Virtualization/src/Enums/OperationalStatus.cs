namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// OperationalStatus values of CIM_ManagedSystemElement as Hyper-V reports them (guest
    /// services and VMs); 32768 and up are Hyper-V's own.
    /// </summary>
    public enum OperationalStatus : ushort
    {
        Unknown = 0,
        Other = 1,
        Ok = 2,
        Degraded = 3,
        Stressed = 4,
        PredictiveFailure = 5,
        Error = 6,
        NonRecoverableError = 7,
        Starting = 8,
        Stopping = 9,
        Stopped = 10,
        InService = 11,
        NoContact = 12,
        LostCommunication = 13,
        Aborted = 14,
        Dormant = 15,
        SupportingEntityInError = 16,
        Completed = 17,
        CreatingSnapshot = 32768,
        ApplyingSnapshot = 32769,
        DeletingSnapshot = 32770,
        WaitingToStart = 32771,
        MergingDisks = 32772,
        ExportingVirtualMachine = 32773,
        MigratingVirtualMachine = 32774
    }
}
