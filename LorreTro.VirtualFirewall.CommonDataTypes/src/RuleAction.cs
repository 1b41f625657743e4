namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Rule action type
    /// </summary>
    public enum RuleAction
    {
        /// <summary>
        /// Is the same as allow rule
        /// </summary>
        Passthru = 0,

        /// <summary>
        /// Block rule
        /// </summary>
        Block,

        /// <summary>
        /// Allow rule
        /// </summary>
        Allow
    };
}
