/*
 * Type tags for cluster property values, numbered 1 to 12 in sequence, with 0 for unknown.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    public enum ClusterPropertyType
    {
        Unknown = 0,
        Binary = 1,
        UnsignedInt = 2,
        String = 3,
        ExpandString = 4,
        StringCollection = 5,
        UnsignedInt64 = 6,
        Int = 7,
        ExpandedString = 8,
        SecurityDescriptor = 9,
        Int64 = 10,
        UnsignedShort = 11,
        DateTime = 12,
        /// <summary>
        /// UserFormat is 32768, bit 15, well above the sequential codes.
        /// </summary>
        UserFormat = 32768
    }
}
