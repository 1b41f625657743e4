/*
 * Reasons a Kvp exchange check fails, from a missing component to not operational.
 */
namespace LorreTro.CommonHelpers
{
    public enum KVPFailReason
    {
        KvpExchangeComponentNotFound,
        KvpNotEnabled,
        KvpExchangeComponentInvalid,
        NotOperational,
    }
}
