namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Values are the standard IP protocol numbers carried in packet headers. Any (0) matches all.
    /// </summary>
    public enum Protocol
    {
        Any = 0,
        ICMP = 1,
        IGMP = 2,
        TCP = 6,
        UDP = 17,
        /// <summary>
        /// Generic routing encapsulation protocol
        /// </summary>
        GRE = 47,
        ICMPv6 = 58
    }
}
