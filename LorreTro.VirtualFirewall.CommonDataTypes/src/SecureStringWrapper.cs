using System;
using System.Security;
using System.Runtime.InteropServices;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Static conversions between string and SecureString.
    /// </summary>
    public class SecureStringWrapper
    {
        /// <summary>
        /// Null gives null, and an empty string gives an empty SecureString. The caller owns the
        /// result and should dispose it.
        /// </summary>
        public static SecureString StringToSecureString(string input)
        {
            if (input == null)
            {
                return null;
            }
            SecureString ss = new System.Security.SecureString();
            int len = input.Length;
            char[] chars = input.ToCharArray(0, len);
            foreach (char c in chars)
            {
                ss.AppendChar(c);
            }
            return ss;
        }

        /// <summary>
        /// Null input goes straight to Marshal.SecureStringToBSTR, which throws
        /// ArgumentNullException. PtrToStringBSTR frees the BSTR, so the pointer is dead after that
        /// call.
        /// </summary>
        public static string SecureStringToString(SecureString input)
        {
            string newString = "";

            // create a pointer and make it zero
            IntPtr ptr = new IntPtr();
            ptr = SecureStringToBSTR(input);
            newString = PtrToStringBSTR(ptr);
            return newString;
        }

        /// <summary>
        /// The returned unmanaged memory holds the plain text. The caller must release it with
        /// ZeroFreeBSTR.
        /// </summary>
        public static IntPtr SecureStringToBSTR(SecureString ss)
        {
            IntPtr ptr;
            ptr = new System.IntPtr();
            ptr = System.Runtime.InteropServices.Marshal.SecureStringToBSTR(ss);
            return ptr;
        }
        
        /// <summary>
        /// Marshals data from an unmanaged block of memory to a managed string.
        /// </summary>
        /// <param name="ptr">
        /// If you do not work with strings in unmanaged binary string (BSTR) format, .NET Framework allows you to copy the value of this SecureString into a string (System.String). 
        /// You should do this only when you must work with the string you are returning as a System.String class.   
        /// For example, you have to call a method that requires System.String as a parameter.   
        /// System.String is immutable and not guaranteed to be pinned in memory, so use a System.String only when unavoidable. 
        /// To copy the contents of a SecureString to a string, use System.Runtime.InteropServices.Marshal.PtrToStringBSTR 
        /// together with System.Runtime.InteropServices.Marshal.SecureStringToBSTR. 
        /// PtrToStringBSTR marshals the bstr returned by SecureStringToBSTR to a string. 
        /// </param>
        /// <returns>A System.String that holds a copy of the unmanaged string</returns>
        public static string PtrToStringBSTR(IntPtr ptr)
        {
            string value = System.Runtime.InteropServices.Marshal.PtrToStringBSTR(ptr);
            // The managed copy is taken first; swapping these two lines would read freed memory.
            System.Runtime.InteropServices.Marshal.ZeroFreeBSTR(ptr);
            return value;
        }
    }
}
