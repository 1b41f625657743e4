namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// The state of a cluster resource (MSCluster_Resource.State): the numbers are the cluster's,
    /// Unknown -1 and the pending states from 128 on.
    /// </summary>
    public enum ResourceState
    {
        Unknown = -1,
        Inherited = 0,
        Initializing = 1,
        Online = 2,
        Offline = 3,
        FailedState = 4,
        Pending = 128,
        OnlinePending = 129,
        OfflinePending = 130
    }
}
