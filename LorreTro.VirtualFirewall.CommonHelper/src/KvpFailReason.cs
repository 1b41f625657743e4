/*
 * Gives four Kvp failure reasons fixed numeric values 0 to 3.
 */
namespace LorreTro.VirtualFirewall.CommonHelper
{
    public enum KvpFailReason
    {
        KvpExchangeComponentNotFound = 0,
        KvpNotEnabled = 1,
        KvpExchangeComponentInvalid = 2,
        NotOperational = 3
    }
}
