/*
 * Boot device codes 0–3 stored as ushort, so an unset value means Floppy.
 */
using System;

namespace LorreTro.Virtualization.Enums
{
    /// <summary>
    /// Enum class </summary>
    public enum BootOrder : ushort
    {
        Floppy = 0,
        CD = 1,
        IDE = 2,
        Network = 3
    }
}
