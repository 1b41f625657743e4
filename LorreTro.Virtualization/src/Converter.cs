using System;
using System.Globalization;
using System.Linq;
using LorreTro.Virtualization.Exceptions;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Text forms of versions and MAC addresses as Windows reports them.
    /// </summary>
    public static class Converter
    {
        public static bool TryParseVersion(string text, out Version version)
        {
            return Version.TryParse(text?.Trim(), out version);
        }

        /// <summary>
        /// The six bytes of a MAC address written as 12 hex digits, with or without ':' or '-'
        /// between the bytes ("00155D0A0B0C", "00:15:5D:0A:0B:0C").
        /// </summary>
        /// <exception cref="LorreTroException">InvalidArgument: the text is not a MAC address.</exception>
        public static byte[] ParseMACAddress(string text)
        {
            var hex = (text ?? string.Empty).Replace(":", string.Empty).Replace("-", string.Empty).Trim();
            if (hex.Length != 12 || !hex.All(Uri.IsHexDigit))
                throw new LorreTroException(new ErrorInfo(ErrorCode.InvalidArgument, "MACAddress", text));
            return Enumerable.Range(0, 6).Select(i => byte.Parse(hex.Substring(i * 2, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>
        /// The hex form Hyper-V uses, e.g. "00155D0A0B0C".
        /// </summary>
        public static string FormatMACAddress(byte[] address)
        {
            return address == null ? null : string.Concat(address.Select(b => b.ToString("X2", CultureInfo.InvariantCulture)));
        }
    }
}
