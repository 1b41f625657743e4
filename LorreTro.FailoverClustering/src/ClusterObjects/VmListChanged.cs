/*
 * Callback signature that receives only a node name string.
 */
namespace LorreTro.FailoverClustering.ClusterObjects
{
    internal delegate void VmListChanged(string nodeName);
}
