/*
 * Combinable fault flags for a shared volume, grouped into local, client-derived and internal
 * bits; zero means no faults.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    internal enum ClusterSharedVolumeFaultState
    {
        NoFaults = 0,
        #region Local
        NoDirectIo = 1,
        NoAccess = 2,
        InMaintenance = 4,
        #endregion
        #region Client Derived
        Dismounted = 8,
        #endregion
        #region Internal
        Fetching = 1 << 30,
        #endregion
    }
}
