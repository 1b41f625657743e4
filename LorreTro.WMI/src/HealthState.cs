namespace LorreTro.WMI
{
    /// <summary>
    /// CIM HealthState values. The order matters: the Extensions checks treat everything between
    /// Ok and NonCriticalFailure as a warning and everything from CriticalFailure upward as critical.
    /// </summary>
    public enum HealthState : ushort
    {
        Unknown = 0,
        Ok = 5,
        Warning = 10,
        NonCriticalFailure = 15,
        MajorFailure = 20,
        CriticalFailure = 25,
        NonRecoverableError = 30
    }
}
