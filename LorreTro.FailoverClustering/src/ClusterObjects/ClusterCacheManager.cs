using LorreTro.FailoverClustering.ClusterAdapters;

namespace LorreTro.FailoverClustering.ClusterObjects
{
    /// <summary>
    /// The names and ids of the cluster's nodes, groups and resources that the connection keeps
    /// (WmiAdapter.Mapping*), filled when the connection opens and again when invalidated.
    /// </summary>
    internal class ClusterCacheManager
    {
        private WmiAdapter _adapter;

        public bool NodeCacheLoaded { get; private set; }
        public bool GroupCacheLoaded { get; private set; }
        public bool ResourceCacheLoaded { get; private set; }
        public bool ResourceTypeCacheLoaded { get; private set; }

        public void Fill(WmiAdapter adapter)
        {
            _adapter = adapter;
            adapter.Nodes.Load();
            NodeCacheLoaded = true;
            adapter.Groups.Load();
            GroupCacheLoaded = true;
            adapter.Resources.Load();
            ResourceCacheLoaded = true;
            adapter.ResourceTypes.Load();
            ResourceTypeCacheLoaded = true;
        }

        /// <summary>
        /// Reads everything again (after events were lost or an object was not where the cache
        /// said).
        /// </summary>
        public void Invalidate()
        {
            NodeCacheLoaded = GroupCacheLoaded = ResourceCacheLoaded = ResourceTypeCacheLoaded = false;
            if (_adapter != null)
                Fill(_adapter);
        }
    }
}
