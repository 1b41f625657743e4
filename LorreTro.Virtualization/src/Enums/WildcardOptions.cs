/*
 * Combinable wildcard flags; each member is a distinct bit, so values can be OR-ed together.
 */
using System;

namespace LorreTro.Virtualization.Enums
{
    [Flags]
    public enum WildcardOptions : int
    {
        None = 0,
        Compiled = 1,
        IgnoreCase = 2,
        CultureInvariant = 4
    }
}
