/*
 * Replication kinds numbered 0–3 by declaration order, with zero as None.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationType : int
    {
        None,
        Regular,
        ApplicationConsistent,
        Planned
    }
}
