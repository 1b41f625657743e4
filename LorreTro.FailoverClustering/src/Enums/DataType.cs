/*
 * Data type codes 0 through 7; the assigned numbers, not declaration order, fix each value.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    internal enum DataType
    {
        DateTime = 6,
        String = 0,
        BinaryBlob = 7,
        UInt64 = 5,
        Int64 = 4,
        UInt32 = 3,
        Int32 = 2,
        MultiString = 1,
    }
}
