namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// Status of a guest integration component (Heartbeat and ApplicationHealth of
    /// Msvm_SummaryInformation, OperationalStatus of the components). Unknow is the spelling
    /// some callers use for Unknown.
    /// </summary>
    public enum VmIntegrationComponentOperationalStatus : ushort
    {
        Unknown = 0,
        Unknow = Unknown,
        Ok = 2,
        Degraded = 3,
        Error = 6,
        NonRecoverableError = 7,
        NoContact = 12,
        LostCommunication = 13,
        Dormant = 15,
        ApplicationCritical = 32782,
        Disabled = 32896
    }
}
