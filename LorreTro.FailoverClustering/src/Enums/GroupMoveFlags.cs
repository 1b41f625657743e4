/*
 * Group move options, one bit each, combinable; no member names zero.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    public enum GroupMoveFlags
    {
        IgnoreResourceStatus = 0x00000001,
        ReturnToSourceNodeOnError = 0x00000002,
        Queued = 0x00000004,
        HighPriority = 0x00000008,
        Failback = 0x00000010
    }
}
