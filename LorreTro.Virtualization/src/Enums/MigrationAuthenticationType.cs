/*
 * Migration authentication stored as uint; zero is CredSSP, so an unset value reads as CredSSP,
 * not Unknown.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum MigrationAuthenticationType : uint
    {
        CredSSP = 0,
        Kerberos = 1,
        Unknown = 2
    }
}
