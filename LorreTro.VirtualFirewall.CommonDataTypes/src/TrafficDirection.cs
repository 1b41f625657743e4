/*
 * Traffic directions; Unknown is 0, so an unset field reads as Unknown.
 */
namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public enum TrafficDirection
    {
        Unknown = 0,
        Inbound,
        Outbound,
        Any
    }
}
