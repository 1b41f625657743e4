/*
 * Extended replica availability states 0–3, where an unset value reads as Unknown.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicaExtended : int
    {
        Unknown = 0,
        NotAvailable = 1,
        Available = 2,
        Extending = 3
    }
}
