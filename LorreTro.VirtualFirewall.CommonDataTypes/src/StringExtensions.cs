using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public static class StringExtensions
    {
        /// <summary>
        /// Lazy: nothing runs until enumeration, and that includes the null check on str. maxLength
        /// must be above zero; with zero the index never advances. Example: "abcdefg" with 3 gives
        /// "abc", "def", "g". An empty string gives nothing.
        /// </summary>
        public static IEnumerable<string> SplitByLength(this string str, int maxLength)
        {
            for (int index = 0; index < str.Length; index += maxLength)
            {
                yield return str.Substring(index, Math.Min(maxLength, str.Length - index));
            }
        }

        #region FormatInvariant

        /// <summary>
        /// Formats a string with the current culture. Equivalent to <see cref="string.Format(string,object[])"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="arg0">The first argument.</param>
        /// <returns>A formatted string.</returns>
        public static string FormatCurrentCulture(this string format, object arg0)
        {
            return string.Format(CultureInfo.CurrentCulture, format, arg0);
        }

        /// <summary>
        /// Formats a string with the invariant culture. Equivalent to <see cref="string.Format(string,object[])"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="arg0">The first argument.</param>
        /// <returns>A formatted string.</returns>
        public static string FormatInvariantCulture(this string format, object arg0)
        {
            return string.Format(CultureInfo.InvariantCulture, format, arg0);
        }

        /// <summary>
        /// Formats a string with the current culture. Equivalent to <see cref="string.Format(string,object[])"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A formatted string.</returns>
        public static string FormatCurrentCulture(this string format, params object[] args)
        {
            // A single argument binds to the object overload above rather than to this one.
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        /// <summary>
        /// Formats a string with the invariant culture. Equivalent to <see cref="string.Format(string,object[])"/>.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>A formatted string.</returns>
        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        #endregion // Format


        /// <summary>
        /// Marshals data from an unmanaged block of memory to a managed string.
        /// </summary>
        /// <param name="input">
        /// The input string value that is to be marshaled to secure string
        /// </param>
        /// <returns>
        /// A SecureString object representing the same value as inputString
        /// </returns>
        public static SecureString ToSecureString(this string input)
        {
            if (input == null)
            {
                return null;
            }
            var secureString = new SecureString();
            var chars = input.ToCharArray(0, input.Length);
            
            
            foreach (char element in chars)
            {
                secureString.AppendChar(element);
            }

            return secureString;
        }

        /// <summary>
        /// The BSTR copy is zeroed and freed at once. The returned managed string stays in memory
        /// until it is collected.
        /// </summary>
        public static string ToUnsecureString(this SecureString input)
        {
            if (input == null)
            {
                return null;
            }
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            var result = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);

            return result;
        }

        /// <summary>
        /// Null gives null, and an empty SecureString gives an empty array. The caller owns the
        /// returned bytes.
        /// </summary>
        public static byte[] ToUtf8Bytes(this SecureString input)
        {
            if (input == null)
            {
                return null;
            }
            IntPtr ptr = Marshal.SecureStringToBSTR(input);
            var bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringBSTR(ptr));
            Marshal.ZeroFreeBSTR(ptr);

            return bytes;
        }
    }
}
