namespace LorreTro.WMI
{
    /// <summary>
    /// Return codes of WMI virtualization methods. A value of 4096 means an asynchronous job was
    /// started and must be awaited. Success is the spelling some callers use for Completed.
    /// </summary>
    public enum WmiReturnCode : uint
    {
        Completed = 0,
        Success = Completed,
        Started = 4096,
        Failed = 32768,
        AccessDenied = 32769,
        NotSupported = 32770,
        Unknown = 32771,
        Timeout = 32772,
        InvalidParameter = 32773,
        SystemInUse = 32774,
        InvalidState = 32775,
        IncorrectDataType = 32776,
        SystemNotAvailable = 32777,
        OutOfMemory = 32778
    }
}
