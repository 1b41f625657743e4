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
    }
}
