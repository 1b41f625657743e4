namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents VM states
    /// </summary>
    public enum VMStates
    {
        ///<summary>
        /// Unknown state
        ///</summary>
        UnknownState = 0,
        ///<summary>
        /// Monitoring enabled
        ///</summary>
        MonitoringState = 0x0001,
        ///<summary>
        /// Antivirus is enabled
        ///</summary>
        AVCheckState = 0x0010
    };
}
