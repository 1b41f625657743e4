/*
 * Connection phases numbered from zero in declaration order, ending with Max after Close.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum ConnectionPhase
    {
        None,
        SynSent,
        SynRecv,
        Established,
        FinWait,
        CloseWait,
        LastAck,
        TimeWait,
        Close,
        Max
    };
}
