namespace LorreTro.Virtualization.Replication
{
    /// <summary>
    /// Display texts of replication states and health, from ReplicationResources.
    /// </summary>
    public static class ReplicationStateExt
    {
        public static string AsString(this ReplicationState state)
        {
            switch (state)
            {
                case ReplicationState.Disabled:
                    return ReplicationResources.ReplicationStateNotEnabled;
                case ReplicationState.ReadyForInitialReplication:
                    return ReplicationResources.ReplicationStateReadyForInitialReplication;
                case ReplicationState.WaitingToCompleteInitialReplication:
                    return ReplicationResources.ReplicationStatePendingInitialReplication;
                case ReplicationState.Replicating:
                    return ReplicationResources.ReplicationStateReplicationEnabled;
                case ReplicationState.SyncedReplicationComplete:
                    return ReplicationResources.ReplicationStatePrimarySyncedReplicationComplete;
                case ReplicationState.Recovered:
                    return ReplicationResources.ReplicationStateFailOverWaitingCompletion;
                case ReplicationState.Committed:
                    return ReplicationResources.ReplicationStateFailoverComplete;
                case ReplicationState.Suspended:
                    return ReplicationResources.ReplicationStateReplicationPaused;
                case ReplicationState.Critical:
                    return ReplicationResources.ReplicationStateReplicationError;
                case ReplicationState.WaitingToStartResynchronization:
                    return ReplicationResources.ReplicationStateResynchronizationRequired;
                case ReplicationState.Resynchronizing:
                    return ReplicationResources.ReplicationStateResynchronizing;
                case ReplicationState.ResynchronizationSuspended:
                    return ReplicationResources.ReplicationStateResynchronizeSuspended;
                case ReplicationState.FailoverInProgress:
                case ReplicationState.FailbackInProgress:
                    return ReplicationResources.ReplicationStateInProgress;
                default:
                    return state.ToString();
            }
        }

        public static string AsString(this ReplicationHealth health)
        {
            switch (health)
            {
                case ReplicationHealth.NotApplicable:
                    return ReplicationResources.ReplicationHealthNotApplicable;
                case ReplicationHealth.Ok:
                    return ReplicationResources.ReplicationHealthOk;
                case ReplicationHealth.Warning:
                    return ReplicationResources.ReplicationHealthWarning;
                case ReplicationHealth.Critical:
                    return ReplicationResources.ReplicationHealthError;
                default:
                    return health.ToString();
            }
        }
    }
}
