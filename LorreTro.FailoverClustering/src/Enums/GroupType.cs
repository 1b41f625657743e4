namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// The kind of role a cluster group is (MSCluster_ResourceGroup.GroupType).
    /// </summary>
    public enum GroupType
    {
        Cluster = 1,
        AvailableStorage = 2,
        VirtualMachine = 111,
        VMReplicaBroker = 115,
        Unknown = 9999
    }
}
