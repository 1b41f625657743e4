namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationAuthenticationType : ushort
    {
        /// <summary>
        /// Both is 3, which equals Kerberos | CertificateBased.
        /// </summary>
        NotDefined = 0,
        Kerberos = 1,
        CertificateBased = 2,
        Both = 3
    }
}
