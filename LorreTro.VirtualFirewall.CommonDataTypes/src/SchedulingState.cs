namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents scheduling state of a host.
    /// </summary>
    public enum SchedulingState
    {
        ///<summary>
        /// Unknown scheduling state
        ///</summary>
        Unknown = 0,
        ///<summary>
        /// Host is running
        ///</summary>
        Running,
        ///<summary>
        /// Host is ready
        ///</summary>
        Ready,
        ///<summary>
        /// Schedule has been expired
        ///</summary>
        Expired
    };
}
