/*
 * States of a shared volume, from unavailable at 0 to active at 2.
 */
namespace LorreTro.FailoverClustering.Enums
{
    public enum ClusterSharedVolumeState
    {
        Unavailable = 0,
        Paused = 1,
        Active = 2,
    }
}
