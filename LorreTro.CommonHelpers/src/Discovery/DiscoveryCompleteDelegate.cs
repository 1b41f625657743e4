/*
 * Callback signature for discovery completion, receiving the discovery object that finished.
 */
namespace LorreTro.CommonHelpers.Discovery
{
    public delegate void DiscoveryCompleteDelegate(DiscoveryBase invoker);
}
