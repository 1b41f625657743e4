/*
 * Network states, ordered from unknown at -1 up to 3 for up.
 */
namespace LorreTro.FailoverClustering.Enums
{
    public enum ClusterNetworkState
    {
        ClusterNetworkStateUnknown = -1,
        ClusterNetworkUnavailable = 0,
        ClusterNetworkDown = 1,
        ClusterNetworkPartitioned = 2,
        ClusterNetworkUp = 3
    }
}
