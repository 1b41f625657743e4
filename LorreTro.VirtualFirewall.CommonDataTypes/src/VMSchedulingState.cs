namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents VM scheduling state.
    /// </summary>
    public enum VMSchedulingState
    {
        ///<summary>
        /// Unknown state
        ///</summary>
        Unknown = 0,
        ///<summary>
        /// Is running
        ///</summary>
        Running,
        ///<summary>
        /// Is ready to be started
        ///</summary>
        Ready,
        ///<summary>
        /// Is paused
        ///</summary>
        Paused,
        ///<summary>
        /// Is competed
        ///</summary>
        Completed,
        ///<summary>
        /// Is failed
        ///</summary>
        Failed,
        /// <summary>
        /// Is not enabled
        /// </summary>
        NotEnabled,
        /// <summary>
        /// VM is not running and schedule has been expired
        /// </summary>
        VMIsNotRunningExpired,
        /// <summary>
        /// Failed to start
        /// </summary>
        FailedStartExpired
    }
}
