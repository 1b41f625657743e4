namespace LorreTro.RulesManagement
{
    public enum VMSchedulingState
    {
        /// <summary>
        /// Unknown is value 0, the default for an unset field.
        /// </summary>
        Unknown,
        Running,
        Ready,
        Paused,
        Completed,
        Failed,
        NotEnabled,
        AlreadyRunning,
        VMIsNotRunningExpired,
        FailedStartExpired
    }
}
