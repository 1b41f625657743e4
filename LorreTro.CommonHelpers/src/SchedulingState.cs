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
        // Names the schedule passes use: waiting for the next run, and no run left.
        Idle = Ready,
        Ended = Expired,
    }
}
