namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents Reboot Required enum
    /// </summary>
    public enum RebootRequired
    {
        ///<summary>
        /// Reboot is not required
        ///</summary>
        NoRequired = 0,
        ///<summary>
        /// Manual 
        ///</summary>
        Manual,
        ///<summary>
        /// Scheduled
        ///</summary>
        Scheduled,
        ///<summary>
        /// Now
        ///</summary>
        Now
    };
}
