/*
 * Converts a managed string into the native counted Unicode string that LSA calls take.
 */
#region

using System;
using System.Runtime.InteropServices;

#endregion

namespace LorreTro.Helpers {
    internal sealed class Win32Sec {
        public static NativeMethods.LSA_UNICODE_STRING string2LSAUS(string myString) {
            var lsaus = new NativeMethods.LSA_UNICODE_STRING();
            lsaus.Buffer = Marshal.StringToHGlobalUni(myString);
            // Lengths count bytes: "abc" gives Length 6, and MaximumLength 8 with the terminator.
            lsaus.Length = (UInt16) (myString.Length*2);
            lsaus.MaximumLength = (UInt16) ((myString.Length + 1)*2);
            return lsaus;
        }
    }
}
