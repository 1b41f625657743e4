/*
 * Combinable flags choosing what data to load.
 */
using System;

namespace LorreTro.FailoverClustering.Enums
{
    [Flags]
    public enum CommonLoadSelection
    {
        None = 0x00,
        Basic = 0x01,
        CommonProperties = 0x02,
        PrivateProperties = 0x04,
        BasicExtended = Basic | CommonProperties | PrivateProperties,
        /// <summary>
        /// All is a separate bit, not the union of the lower flags.
        /// </summary>
        All = 1 << 28,
        Reload = 1 << 29
    }
}
