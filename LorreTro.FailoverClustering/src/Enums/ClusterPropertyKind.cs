/*
 * Distinguishes common from private cluster properties, numbered 0 and 1.
 */
namespace LorreTro.FailoverClustering.Enums
{
    public enum ClusterPropertyKind
    {
        Common = 0,
        Private = 1
    }
}
