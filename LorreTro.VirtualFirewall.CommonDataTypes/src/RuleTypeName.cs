namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents Rule type enum name value
    /// </summary>
    public enum RuleTypeName
    {
        ///<summary>
        /// IP address rule
        ///</summary>
        IP,
        ///<summary>
        /// ARP address rule
        ///</summary>
        ARP,
        ///<summary>
        /// Broadcast rule
        ///</summary>
        BroadcastIP,
        ///<summary>
        /// Default rule.
        ///</summary>
        Default
    };
}
