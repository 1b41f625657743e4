namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// The agent event type.
    /// </summary>
    public enum AgentEventTypeEnum
    {

        /// <summary>
        /// Active protection
        /// </summary>
        ActiveProtection = 0,

        /// <summary>
        /// Un-quarantine of a blocked file
        /// </summary>
        UnQuarantine = 1,

        /// <summary>
        /// Deletion of a blocked file from quarantine
        /// </summary>
        DeleteFromQuarantine = 2,

        /// <summary>
        /// Quarantine of a file
        /// </summary>
        Quarantine = 3,

        /// <summary>
        /// Quarantine is pending
        /// </summary>
        PendingQuarantine = 4,

        /// <summary>
        /// Un-quarantine is pending
        /// </summary>
        PendingUnQuarantine = 5,

        /// <summary>
        /// Deletion from quarantine is pending
        /// </summary>
        PendingDeleteFromQuarantine = 6,

        /// <summary>
        /// The host threat detection
        /// </summary>
        HostThreat = 7
    }
}
