/*
 * Compares strings with the shell's logical ordering, treating digit runs as numbers, e.g. "a9"
 * before "a10".
 */
using System.Collections.Generic;

// Thanks to https://support.microsoft.com/en-us/kb/913374

namespace LorreTro.Helpers
{
    public sealed class NaturalStringComparer : IComparer<string>
    {
        public int Compare(string a, string b)
        {
            return NativeMethods.StrCmpLogicalW(a, b);
        }
    }
}
