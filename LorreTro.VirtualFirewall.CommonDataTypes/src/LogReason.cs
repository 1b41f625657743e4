/*
 * Log reason codes as int values counting up from Allow at 0; Max is declared last and equals 15.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum LogReason : int
    {
        Allow = 0,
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
        Max
    }
}
