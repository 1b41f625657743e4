namespace LorreTro.VirtualFirewall.CommonDataTypes.Updater
{
    /// <summary>
    /// Represents Server (Administrator, UI) to the service updater task.
    /// </summary>
    public enum UpdaterTaskState
    {
        /// <summary>
        /// Task is pending
        /// </summary>
        Pending = 0,

        /// <summary>
        /// Task is executing
        /// </summary>
        Executing = 1
    };
}
