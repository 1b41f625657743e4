/*
 * Resource creation flags; VALID_FLAGS equals the single defined bit, so it masks allowed values.
 */
namespace LorreTro.FailoverClustering.Enums
{
    public enum CLUSTER_RESOURCE_CREATE_FLAGS
    {
        CLUSTER_RESOURCE_DEFAULT_MONITOR =  0x00000000,
        CLUSTER_RESOURCE_SEPARATE_MONITOR = 0x00000001,
        CLUSTER_RESOURCE_VALID_FLAGS =      0x00000001,
    }
}
