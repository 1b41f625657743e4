namespace LorreTro.Virtualization.Replication
{
    /// <summary>
    /// ReplicationState of Msvm_ComputerSystem and Msvm_ReplicationRelationship. The second names
    /// are the spellings of LorreTro.HyperVManager.Plugin for the same states: a planned failover
    /// is prepared once the replication is synced, a failed-over replica waits for completion while
    /// recovered and is failed over once committed, a suspended replication is paused and a
    /// critical one in error.
    /// </summary>
    public enum ReplicationState : ushort
    {
        Disabled = 0,
        ReadyForInitialReplication = 1,
        WaitingToCompleteInitialReplication = 2,
        Replicating = 3,
        SyncedReplicationComplete = 4,
        WaitingForPlannedFailOver = SyncedReplicationComplete,
        Recovered = 5,
        FailedOverWaitingCompletion = Recovered,
        Committed = 6,
        FailedOver = Committed,
        Suspended = 7,
        Paused = Suspended,
        Critical = 8,
        Error = Critical,
        WaitingToStartResynchronization = 9,
        Resynchronizing = 10,
        ResynchronizationSuspended = 11,
        FailoverInProgress = 12,
        FailbackInProgress = 13,
        FailbackComplete = 14
    }
}
