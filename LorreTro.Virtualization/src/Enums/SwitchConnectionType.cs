/*
 * Switch connection kinds 0–5; None aliases NotConnected, so the two compare equal and ToString
 * may print either name.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum SwitchConnectionType : int
    {
        NotConnected = 0,
        None = NotConnected,
        Private = 1,
        Internal = 2,
        External = 3,
        ExternalOnly = 4,
        NonStandard = 5
    }
}
