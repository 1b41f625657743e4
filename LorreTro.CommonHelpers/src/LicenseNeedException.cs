/*
 * An exception whose parameterless constructor supplies a fixed expired-license message; the other
 * constructor passes the caller's message through.
 */
using System;

namespace LorreTro.CommonHelpers
{
    public class LicenseNeedException:Exception
    {
        public LicenseNeedException():this("License period expired.")
        {
        }

        public LicenseNeedException(string message):base(message)
        {
        }
    }
}
