/*
 * Target address kinds numbered from zero, with Any as 0.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum TargetAddressType
    {
        Any = 0,
        Broadcast,
        Unicast,
        Multicast
    }
}
