/*
 * Combinable flags choosing which parts of a group's data to load.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    public enum GroupLoadSelection
    {
        None = 0x00,
        Basic = 0x01,
        CommonProperties = 0x02,
        PrivateProperties = 0x04,
        PreferredOwners = 0x08,
        /// <summary>
        /// All is 0x0F and leaves Reload unset.
        /// </summary>
        All = Basic | CommonProperties | PrivateProperties | PreferredOwners,
        Reload = 1 << 29
    }
}
