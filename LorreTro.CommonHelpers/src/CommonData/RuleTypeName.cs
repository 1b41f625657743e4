namespace LorreTro.CommonHelpers.CommonData
{
    /// <summary>
    /// Kind of firewall rule.
    /// </summary>
    public enum RuleTypeName
    {
        IP,
        ARP,
        BroadcastIP,
        Default,
        // No rule type known, e.g. a drop read from the Security log; stays within the byte the event encodes.
        Invalid,
    }
}
