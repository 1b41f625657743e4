namespace LorreTro.Clustering.Enums
{
    /// <summary>
    /// What a resumed cluster node does with the roles drained from it (the FailbackType of
    /// MSCluster_Node.Resume). NoFailback is the same as DoNotFailbackGroups.
    /// </summary>
    public enum ClusterNodeResumeFailbackType
    {
        DoNotFailbackGroups = 0,
        FailbackGroupsImmediately = 1,
        FailbackGroupsPerPolicy = 2,
        NoFailback = DoNotFailbackGroups
    }
}
