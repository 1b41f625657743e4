namespace LorreTro.FailoverClustering.Enums
{
    public enum ClusterNetInterfaceState
    {
        /// <summary>
        /// Unknown is negative so it never collides with a reported state from 0 to 3.
        /// </summary>
        ClusterNetInterfaceStateUnknown = -1, // Not configured.
        ClusterNetInterfaceUnavailable = 0,
        ClusterNetInterfaceFailed = 1, //Network adapter or firmware problem.
        ClusterNetInterfaceUnreachable = 2, //Network cable problem.
        ClusterNetInterfaceUp = 3
    }
}
