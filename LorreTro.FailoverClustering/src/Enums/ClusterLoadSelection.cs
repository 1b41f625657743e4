/*
 * Combinable flags choosing which parts of a cluster's data to load.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    public enum ClusterLoadSelection
    {
        None = 0x00,
        Basic = 0x01,
        CommonProperties = 0x02,
        PrivateProperties = 0x04,
        VersionInformation = 0x08,
        /// <summary>
        /// All equals 0x0F and leaves Reload unset.
        /// </summary>
        All = Basic | CommonProperties | PrivateProperties | VersionInformation,
        Reload = 1 << 29
    }
}
