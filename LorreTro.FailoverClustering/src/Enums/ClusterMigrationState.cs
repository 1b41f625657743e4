namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// Where the cluster is in moving a virtual machine between nodes (the MigrationState private
    /// property of its "Virtual Machine" resource). Order matters: None, then the running states,
    /// then Timeout and the other end states; a move that ran goes back to None. Not the Hyper-V
    /// migration state of LorreTro.Virtualization.Enums.MigrationState.
    /// </summary>
    public enum ClusterMigrationState
    {
        None = 0,
        Starting = 1,
        InProgress = 2,
        Timeout = 3,
        Failed = 4,
        Completed = 5
    }
}
