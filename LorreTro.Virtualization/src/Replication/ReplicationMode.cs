/*
 * Replication roles stored as ushort codes 0–4, so an unset value reads as None.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationMode : ushort
    {
        None = 0,
        Primary = 1,
        Recovery = 2,
        Replica = 3,
        ExtendedReplica = 4
    }
}
