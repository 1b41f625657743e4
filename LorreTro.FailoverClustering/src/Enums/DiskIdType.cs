/*
 * Kinds of disk identifier; values are explicit and not sequential, with Signature as zero.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    internal enum DiskIdType
    {
        Number = 0x00000FA0,
        SharedVolume = 0x0000109B,
        Signature = 0,
        Unknown = 0x00001388,
        Guid = 0x00000001,
    }
}
