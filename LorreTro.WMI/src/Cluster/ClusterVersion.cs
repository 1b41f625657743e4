namespace LorreTro.WMI.Cluster
{
    /// <summary>
    /// The Windows Server release a failover cluster runs on, in release order.
    /// </summary>
    public enum ClusterVersion
    {
        Unknown = 0,
        V2008 = 1,
        V2008R2 = 2,
        V2012 = 3,
        V2012R2 = 4,
        V2016 = 5
    }
}
