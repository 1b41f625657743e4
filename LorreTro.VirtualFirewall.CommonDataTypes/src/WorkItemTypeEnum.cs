namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents work item type
    /// </summary>
    public enum WorkItemTypeEnum
    {
        /// <summary>
        /// Un-quarantine item
        /// </summary>
        UNQ = 0x0001,

        /// <summary>
        /// Deleted from quarantine item
        /// </summary>
        DFQ = 0x0002,

        /// <summary>
        /// Threat update item
        /// </summary>
        ThreatUpdate = 0x0004
    }
}
