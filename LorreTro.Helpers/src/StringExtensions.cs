/*
 * String extension methods for comparison, splitting, culture-specific formatting, escaping,
 * file-name cleanup, decryption through Secrets, and conversion between string and SecureString.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace LorreTro.Helpers
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null and empty count as equal to each other; otherwise both must be non-null and equal
        /// ordinally, ignoring case. Example: null and "" give true, "Abc" and "aBC" give true, "a"
        /// and null give false.
        /// </summary>
        public static bool CommonEquals(this string str1, string str2)
        {
            return (string.IsNullOrEmpty(str1) && string.IsNullOrEmpty(str2)) ||
                   (!(str1 == null || str2 == null) && str1.Equals(str2, System.StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Yields pieces of maxLength characters with a shorter last one: "abcdefg" with 3 gives
        /// "abc", "def", "g". An empty string yields nothing, and maxLength must be positive. As an
        /// iterator it runs, and a null str throws, only when the result is enumerated.
        /// </summary>
        public static IEnumerable<string> SplitByLength(this string str, int maxLength)
        {
            for (int index = 0; index < str.Length; index += maxLength)
                yield return str.Substring(index, System.Math.Min(maxLength, str.Length - index));
        }

        /// <summary>
        /// Chosen instead of the params overload when exactly one argument is passed.
        /// </summary>
        public static string FormatCurrentCulture(this string format, object arg0)
        {
            return string.Format(CultureInfo.CurrentCulture, format, arg0);
        }

        public static string FormatInvariantCulture(this string format, object arg0)
        {
            return string.Format(CultureInfo.InvariantCulture, format, arg0);
        }

        public static string FormatCurrentCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.CurrentCulture, format, args);
        }

        public static string FormatInvariantCulture(this string format, params object[] args)
        {
            return string.Format(CultureInfo.InvariantCulture, format, args);
        }

        /// <summary>
        /// Without a provider, string.Format uses the current culture, so this formats like
        /// FormatCurrentCulture.
        /// </summary>
        public static string FormatString(this string format, params object[] args)
        {
            return string.Format(format, args);
        }

        /// <summary>
        /// Escapes a path for a quoted WQL string: backslashes are doubled first, then quotes get
        /// a backslash, so C:\a'b becomes C:\\a\'b.
        /// </summary>
        public static string EscapePath(this string path)
        {
            return path.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Replaces each character not allowed in a file name with an underscore.
        /// </summary>
        public static string GetSafeFilename(this string fileName)
        {
            // Split leaves an empty piece between adjacent invalid characters, so each becomes its
            // own underscore: "a//b" gives "a__b".
            return string.Join("_", fileName.Split(System.IO.Path.GetInvalidFileNameChars()));
        }

        /// <summary>
        /// The plain text of a stored (Secrets.Encrypt) password: either form, the fixed-key one
        /// or the machine-protected one, is read. Null and empty stay as they are.
        /// </summary>
        public static string Decrypt(this string value)
        {
            return Secrets.Decrypt(value, true);
        }

        public static SecureString ToSecureString(this string input)
        {
            if (input == null) return null;

            // The SecureString is not made read-only, so the caller can still change it; an empty
            // input gives an empty SecureString.
            var secure = new SecureString();
            char[] chars = input.ToCharArray(0, input.Length);
            foreach (char c in chars)
                secure.AppendChar(c);
            
            return secure;
        }

        public static string ToUnsecureString(this SecureString input)
        {
            if (input == null) return null;

            // The BSTR is an unmanaged copy of the secret; ZeroFreeBSTR clears and frees it once
            // its text has been copied into the managed string.
            var ptr = Marshal.SecureStringToBSTR(input);
            var str = Marshal.PtrToStringBSTR(ptr);
            Marshal.ZeroFreeBSTR(ptr);

            return str;
        }

        public static byte[] ToUtf8Bytes(this SecureString input)
        {
            if (input == null) return null;

            var ptr = Marshal.SecureStringToBSTR(input);
            // The bytes are the UTF-8 encoding of the secret's text; the BSTR copy is cleared and
            // freed afterwards, as in ToUnsecureString.
            var bytes = Encoding.UTF8.GetBytes(Marshal.PtrToStringBSTR(ptr));
            Marshal.ZeroFreeBSTR(ptr);

            return bytes;
        }
    }
}
