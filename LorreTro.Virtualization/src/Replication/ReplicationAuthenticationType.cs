/*
 * Authentication codes stored as ushort; None and Certificate alias NotDefined and
 * CertificateBased, and Both is 3, the numeric OR of 1 and 2.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationAuthenticationType : ushort
    {
        NotDefined = 0,
        None = NotDefined,
        Kerberos = 1,
        CertificateBased = 2,
        Certificate = CertificateBased,
        Both = 3
    }
}
