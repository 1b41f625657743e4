namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Status of antiviris protection
    /// </summary>
    public enum ApStatus
    {
        ///<summary>
        /// Unknown status
        ///</summary>
        Unknown = 0,
        ///<summary>
        /// Installed
        ///</summary>
        Installed,
        ///<summary>
        /// Working
        ///</summary>
        WorkingUnspecified,
        ///<summary>
        /// Working but disabled
        ///</summary>
        WorkingDisabled,
        ///<summary>
        /// Working and enabled
        ///</summary>
        WorkingEnabled,
        ///<summary>
        /// Working and snoozed
        ///</summary>
        WorkingSnoozed,
        /// <summary>
        /// Is installing
        /// </summary>
        Installing,
        /// <summary>
        /// Is not installed
        /// </summary>
        Uninstalled,
        /// <summary>
        /// Is being uninstalled.
        /// </summary>
        Uninstalling
    };
}
