/*
 * Reasons attached to log entries, numbered in declared order up to Max; PacketIsMatched is
 * another name for Block, so the two share one value.
 */
namespace LorreTro.CommonHelpers.CommonData
{
    public enum LogReason
    {
        Allow,
        Block,
        NotMatch,
        NoRule,
        DefaultAllow,
        BadSize,
        InvalidData,
        UnknownPacket,
        NotVM,
        InvalidState,
        LowMemory,
        NullScan,
        FinScan,
        XmasScan,
        InvalidFlags,
        Max,
        // Event 5152: the packet matched a blocking filter.
        PacketIsMatched = Block,
    }
}
