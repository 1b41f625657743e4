/*
 * Exception raised when licenses run short, with a default message telling the user to activate
 * more.
 */
using System;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class LicenseNeedException : Exception
    {
        public const string LicenseExpiredMessage = "You have exceeded license limit. Please activate more licenses.";
        public LicenseNeedException() : this(LicenseExpiredMessage) { }
        public LicenseNeedException(string message) : base(message) { }
    } // classs
}
