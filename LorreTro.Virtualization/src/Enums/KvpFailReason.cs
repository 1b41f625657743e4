/*
 * Reasons why key-value exchange failed; zero means the component was not found, not "no failure".
 */
namespace LorreTro.Virtualization.Enums
{
    public enum KvpFailReason : int
    {
        KvpExchangeComponentNotFound = 0,
        KvpNotEnabled = 1,
        KvpExchangeComponentInvalid = 2,
        NotOperational = 3
    }
}
