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
    }
}
