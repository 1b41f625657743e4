namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Which traffic gets logged.
    /// </summary>
    public enum LogLevel
    {
        Filtered,
        Allowed,
        All,
        NoLog,
        // The name the service reads: only dropped packets are logged.
        DropedPackets = Filtered,
    }
}
