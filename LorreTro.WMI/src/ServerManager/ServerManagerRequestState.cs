namespace LorreTro.WMI.ServerManager
{
    /// <summary>
    /// Server Manager request states.
    /// </summary>
    public enum ServerManagerRequestState : byte
    {
        /// <summary>
        /// The values are explicit and fit in a byte. Adding members must not shift existing
        /// numbers.
        /// </summary>
        InProgress = 0,
        Completed = 1,
        Failed = 2
    }
}
