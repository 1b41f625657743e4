/*
 * Requested replication states stored as ushort; the codes skip 5, 6 and 8, so those numbers name
 * no member.
 */
namespace LorreTro.Virtualization.Replication
{
    public enum ReplicationRequestedState : ushort
    {
        ReadyToStartInitial = 1,
        WaitingToCompleteInitial = 2,
        Replicating = 3,
        SyncedComplete = 4,
        Suspend = 7,
        CancelResync = 9
    }
}
