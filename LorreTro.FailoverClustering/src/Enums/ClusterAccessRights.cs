using System;

namespace LorreTro.FailoverClustering.Enums
{
    /// <summary>
    /// Cluster access rights to cluster API
    /// </summary>
    [Flags]
    public enum ClusterAccessRights : uint
    {
        None = 0,
        GenericAll = 0x10000000,
        /// <summary>
        /// Asks for whatever access the caller is granted rather than a fixed set.
        /// </summary>
        MaximumAllowed = 0x02000000,
        /// <summary>
        /// 0x80000000 exceeds int.MaxValue, which is why the base type is uint.
        /// </summary>
        GenericRead = 0x80000000,
    }
}
