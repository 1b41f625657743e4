/*
 * Integration services version state, where zero, the default, reads as Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum IntegrationServicesState : int
    {
        Unknown = 0,
        UpToDate = 1,
        Mismatch = 2
    }
}
