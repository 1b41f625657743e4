/*
 * Combinable bit flags naming kinds of cluster objects, each kind in its own bit.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    public enum ClusterEnum : uint
    {
        Node = 0x00000001,
        ResType = 0x00000002,
        Resource = 0x00000004,
        Group = 0x00000008,
        Network = 0x00000010,
        NetInterface = 0x00000020,
        InternalNetwork = 0x80000000,
    }
}
