/*
 * Declares the handler signature for events reporting a cluster VM added or removed.
 */
using LorreTro.FailoverClustering.Enums;
using LorreTro.FailoverClustering.Helpers;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    internal delegate void ClusterVmAddedOrRemoved(object sender, EventsHelpers.ClusterVmAddedOrRemovedEventArgs eventArgs);
}
