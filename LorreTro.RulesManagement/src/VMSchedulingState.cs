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
        FailedStartExpired,
        /// <summary>
        /// Taken into the antivirus queue, waiting for its scan to start and end.
        /// </summary>
        Initial,
        /// <summary>
        /// The machine is gone or its scan can no longer be followed.
        /// </summary>
        Deactivated,

        // The states galtavex.VirtualFirewall.Manager's per-VM antivirus check (Helpers/Antivirus.cs) sets.
        Disabled,
        Starting,
        Pausing,
        Disabling,

        // Names the schedule passes and the antivirus scheduler use for the states above. A new
        // activity is Idle until the scheduler takes it (OffByAgent); Initial (Pending) keeps its
        // schedule running until the scan ends.
        Idle = Ready,
        OffByAgent = Ready,
        Pending = Initial,
        Active = Running,
        NotActive = NotEnabled,
        Skipped = AlreadyRunning,
        Expired = VMIsNotRunningExpired,
        Error = Failed
    }
}
