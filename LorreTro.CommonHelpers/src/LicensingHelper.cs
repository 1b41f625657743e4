/*
 * Static licensing state: a 90-day span, a 10-minute span, cached install-date and license-file
 * values, and a lock object. GetInstallDate reads a stored install time from the local machine
 * registry.
 */
using System;
using Microsoft.Win32;

namespace LorreTro.CommonHelpers
{
    public class LicensingHelper
    {
        private static TimeSpan LicensePeriod = new TimeSpan(90, 0, 0, 0);
        private static bool InstallDateChecked = false;
        private static DateTime InstallDate = DateTime.MinValue;
        private static bool IsLicenseFileExists = false;
        private static object LicenseSync = new object();
        private static DateTime LastLicenseCheck = DateTime.MinValue;
        private static TimeSpan LicenseCheckPeriod = new TimeSpan(0, 10, 0);

        /// <summary>
        /// Opens three nested keys under HKEY_LOCAL_MACHINE\Software with write access; a missing
        /// key or a zero value yields DateTime.MinValue.
        /// </summary>
        private static DateTime GetInstallDate()
        {
            DateTime res = DateTime.MinValue;
            RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
            if (softwareKey != null)
            {
                RegistryKey companyKey = softwareKey.OpenSubKey("galtavex", true);
                if (companyKey != null)
                {
                    RegistryKey productKey = companyKey.OpenSubKey("Security Manager", true);
                    if (productKey != null)
                    {
                        // The value must be a 64-bit QWORD, since unboxing another type to long
                        // throws; nonzero values are decoded by DateTime.FromBinary.
                        long value = (long)productKey.GetValue("InstallDate", 0L);
                        if (value != 0L)
                        {
                            res = DateTime.FromBinary(value);
                        }
                    }
                }
            }
            return res;
        }
    }
}
