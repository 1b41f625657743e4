namespace LorreTro.CommonHelpers
{
    /// <summary>
    /// State of a schedule entry.
    /// </summary>
    public enum SchedulingState
    {
        Unknown,
        Running,
        Ready,
        Expired,
    }
}
