/*
 * Orders files by Name the way Windows Explorer does, so digit runs compare numerically: "file2"
 * before "file10".
 */
using System.Collections.Generic;
using System.IO;

// Thanks to https://support.microsoft.com/en-us/kb/913374

namespace LorreTro.Helpers
{
    public sealed class NaturalFileInfoNameComparer : IComparer<FileInfo>
    {
        public int Compare(FileInfo a, FileInfo b)
        {
            return NativeMethods.StrCmpLogicalW(a.Name, b.Name);
        }
    }
}
