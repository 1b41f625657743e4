namespace LorreTro.Clustering.Enums
{
    /// <summary>
    /// How a clustered VM moves to another node; the values are the cluster's move types
    /// (1 quick: saved, moved and restored; 4 live). QuickMigration is the same as Quick.
    /// </summary>
    public enum ClusterVmMigrationType
    {
        Quick = 1,
        Live = 4,
        QuickMigration = Quick
    }
}
