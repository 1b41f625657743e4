/*
 * Replication protocol codes stored as ushort; the IP kinds at 4096–4098 use the same numbers as
 * ProtocolType.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ProtocolIfType : ushort
    {
        Unknown = 0,
        Other = 1,
        IpV4 = 4096,
        IpV6 = 4097,
        IpV4V6 = 4098
    }
}
