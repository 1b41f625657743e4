/*
 * Works out which management product edition is installed on the local machine. It checks the
 * 64-bit Uninstall registry entries first, by display name or product key, and then looks for a
 * service. Registry access that is denied counts as not installed, and so does a missing service.
 */
using System;
using System.Linq;

using Microsoft.Win32;

namespace LorreTro.Scanner
{
    static class SecurityManager
    {
        public static SecurityManagerVersion InstalledVersion
        {
            get
            {
                // The order sets precedence: when several editions are present, DataCenter wins,
                // then Free, then Essentials.
                if (CheckUninstallName("galtavex Cloud Security for Hyper-V Host Management Service") ||
                    CheckUninstallKey("{7FA4DEF9-6446-4CAE-9C2C-46D670FC6A1B}"))
                {
                    return SecurityManagerVersion.DataCenter;
                }

                if (CheckUninstallKey("{642A4ED7-1EBD-438E-9C92-93A35E029057}"))
                {
                    return SecurityManagerVersion.Free;
                }

                // Essentials has no registry check here; its presence is judged only by whether
                // its service exists.
                try
                {
                    // Essentials
                    var ctrl = new System.ServiceProcess.ServiceController("galtavex.Manager.Host");
                    // Reading ServiceName makes the controller look up the service, which throws
                    // InvalidOperationException when it is not installed (NotImplementedException
                    // where services cannot be queried, as on Mono); the value itself is unused.
                    var name = ctrl.ServiceName;
                    return SecurityManagerVersion.Essentials;
                }
                catch (Exception ex) when (ex is InvalidOperationException || ex is NotImplementedException)
                {
                    return SecurityManagerVersion.None;
                }
            }
        }

        static bool CheckUninstallKey(string guid)
        {
            try
            {
                // Registry64 reads the 64-bit view, so a 32-bit process still sees 64-bit product
                // entries.
                using (var productCodes = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var products = productCodes.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\" + guid))
                {
                    return products != null;
                }
            }
            catch (Exception ex)
            {
                // Only access-denied errors mean "not installed"; any other exception is rethrown
                // to the caller.
                if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    return false;
                }

                throw;
            }
        }

        static bool CheckUninstallName(string name)
        {
            try
            {
                using (var productCodes = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                using (var products = productCodes.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\"))
                {
                    // A registry without the Uninstall key (Mono's) has nothing installed.
                    if (products == null) return false;
                    // Each product entry's DisplayName is read as a string; a missing or
                    // non-string value gives null, which never equals a non-null name, and Any
                    // stops at the first match.
                    return products.GetSubKeyNames()
                        .Select(c => products.OpenSubKey(c).GetValue("DisplayName") as string)
                        .Any(dn => dn == name);
                }
            }
            catch (Exception ex)
            {
                if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
                {
                    return false;
                }

                throw;
            }
        }
    }
}
