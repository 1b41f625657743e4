/*
 * Replica snapshot kinds numbered 0–3 by declaration order, starting at Unknown.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicaSnapshotType : int
    {
        Unknown,
        Standard,
        ApplicationConsistent,
        Planned
    }
}
