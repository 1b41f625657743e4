/*
 * Implements the installer's custom actions for choosing and checking a license file, writing it
 * to disk, and adding or removing the Run-key autostart entry. Browse puts the chosen path in
 * LICENSEFILEPATH. CheckLicense reads that file into LICENSE and reports the result through
 * ISVALIDLICENSE and INVALIDLICENSEMESSAGE. CreateLicense then reads LICENSE from CustomActionData
 * and writes it out. Every action returns Success, so results reach the installer UI only through
 * session properties, and errors are logged or ignored.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools;
using LorreTro.UI;
using LorreTro.WMI;
using Timer = System.Timers.Timer;

namespace Installators
{
    public class CustomActions
    {
        #region Constants

        const string InstallLocationPropertyName = "INSTALLLOCATION";

        const string LicenseFilePathProperty = "LICENSEFILEPATH";
        const string LicenseProperty = "LICENSE";

        const string IsValidLicenseProperty = "ISVALIDLICENSE";
        const string InvalidLicenseMessageProperty = "INVALIDLICENSEMESSAGE";

        const string CoreProperty = "CORE";

        const string RegistryRunSubKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run\";

        #endregion

        [CustomAction]
        public static ActionResult Browse(Session session)
        {
            session.Log(string.Format("Begin {0}", "Browse"));

            bool isFullGui = SystemHelpers.IsFullGui();

            // CORE is "1" when the system lacks a full GUI and "0" otherwise, so the installer UI
            // can read it.
            session[CoreProperty] = isFullGui ? "0" : "1";

            // The dialogs run on a dedicated STA thread because Windows Forms dialogs need a
            // single-threaded apartment. Join blocks the custom action until the user closes the
            // dialog.
            var thread = new Thread(() =>
                                        {
                                            try
                                            {
                                                // The WindowWrapper is built from a window class
                                                // name and is used as the owner for whichever dialog
                                                // is shown.
                                                using (var window = new WindowWrapper("MsiDialogCloseClass"))
                                                {
                                                    string existingFilePath = session[LicenseFilePathProperty];

                                                    // The dialog starts in the folder of the previous
                                                    // choice, or in the system root when no path is set.
                                                    // For example, "C:\Lic\key.txt" gives "C:\Lic".
                                                    string dir = string.IsNullOrEmpty(existingFilePath)
                                                                     ? Utils.GetSystemRootPath()
                                                                     : Path.GetDirectoryName(existingFilePath);

                                                    // GetDirectoryName can return null or empty, for
                                                    // example for a bare root path, so the system-root
                                                    // fallback is applied again.
                                                    if (string.IsNullOrEmpty(dir))
                                                        dir = Utils.GetSystemRootPath();

                                                    // Without a full GUI the standard OpenFileDialog is
                                                    // not used, and the WMI-based dialog with a txt-only
                                                    // filter takes its place.
                                                    if (!isFullGui)
                                                    {
                                                        FileExtensions[] filters = {
                                                                                       new FileExtensions {Description = "txt files", Extensions = new[] {"txt"}}
                                                                                   };

                                                        using (var openFileDialog = new WmiOpenFileDialog(dir, OpenDialogMode.File, filters))
                                                        {
                                                            openFileDialog.Text = "Select license file";
                                                            // If the user cancels, LICENSEFILEPATH keeps its
                                                            // previous value.
                                                            if (openFileDialog.ShowDialog(window) == DialogResult.OK)
                                                                session[LicenseFilePathProperty] = openFileDialog.FilePath;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        using (var openFileDialog = new OpenFileDialog())
                                                        {
                                                            openFileDialog.InitialDirectory = dir;
                                                            openFileDialog.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
                                                            openFileDialog.Title = "Select license file";

                                                            if (openFileDialog.ShowDialog(window) == DialogResult.OK)
                                                                session[LicenseFilePathProperty] = openFileDialog.FileName;
                                                        }
                                                    }
                                                }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Exceptions are only logged, so a failed dialog
                                                // leaves the properties as they were and the action
                                                // still succeeds.
                                                session.Log(ex.Message);
                                            }
                                        })
            {
                Name = "BrowseThread"
            };

            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            return ActionResult.Success;
        }

        /// <summary>
        /// Each line read overwrites LICENSE, so the property ends up with the file's last line. An
        /// empty file leaves LICENSE unchanged, and a missing path makes StreamReader throw, which
        /// CheckLicense catches.
        /// </summary>
        private static void SaveLicense(Session session)
        {
            using (var sr = new StreamReader(session[LicenseFilePathProperty]))
            {
                while (!sr.EndOfStream)
                    session[LicenseProperty] = sr.ReadLine();
            }
        }

        [CustomAction]
        public static ActionResult CheckLicense(Session session) // Проверка лицензии
        {
            try
            {
                SaveLicense(session);

                var licenseManager = new LicenseManager(ProductInfo.GetProductConstants(), 1.0, ProductInfo.SilentTrialValidation);

                licenseManager.CheckLicense(session[LicenseProperty]);

                session[IsValidLicenseProperty] = "1";
            }
            catch (Exception ex)
            {
                // Only a LicenseException's own text is shown to the user. Any other failure, such
                // as an unreadable file, gets a generic message.
                string message = ex is LicenseException ? ex.Message : "License is not valid";

                // A leading "License:" prefix is removed, so "License: expired" becomes "expired".
                if (message.StartsWith("License:"))
                    message = message.Substring("License:".Length).Trim();

                session[InvalidLicenseMessageProperty] = message;
                session[IsValidLicenseProperty] = "0";
                // LICENSE is cleared on failure, so CreateLicense later finds it empty and writes
                // no file.
                session[LicenseProperty] = string.Empty;
            }

            // Success is returned even for an invalid license, and the UI decides what to do from
            // ISVALIDLICENSE.
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult CreateLicense(Session session)
        {
            session.Log(string.Format("Begin {0}", "CreateLicense"));

            string licenseDir = ProductInfo.GetLicenseDir(true);

            try
            {
                // The license text comes from CustomActionData, so this action needs LICENSE to be
                // passed to it as action data.
                string licenseTxt = session.CustomActionData[LicenseProperty];

                // Nothing is written when the text is empty or, after trimming, equals "license"
                // in any case. For example, " License " is skipped.
                if (!string.IsNullOrEmpty(licenseTxt) && string.Compare(licenseTxt.Trim(), "license", StringComparison.OrdinalIgnoreCase) != 0)
                {
                    string licenseFilePath = Path.Combine(licenseDir, "license.txt");

                    // StreamWriter creates or overwrites license.txt in the license folder.
                    using (var sw = new StreamWriter(licenseFilePath))
                    {
                        sw.Write(licenseTxt);
                    }
                }
            }
            catch
            {
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult AutoStart(Session session)
        {
            session.Log("Begin AutoStart");

            try
            {
                // The Run key is opened writable under HKLM, so the entry applies to every user.
                // If the key is missing, null is returned and nothing is written.
                using (RegistryKey regkey = Registry.LocalMachine.OpenSubKey(RegistryRunSubKey, true))
                {
                    if (regkey != null)
                    {
                        // The value name is the product name, and DeleteRegistryValue removes it
                        // by that name. The exe name is appended directly, so INSTALLLOCATION must
                        // end with a path separator.
                        regkey.SetValue(ProductInfo.GetProductName(), session.CustomActionData[InstallLocationPropertyName] + "galtavex.Manager.exe");
                        regkey.Close();
                    }
                }
            }
            catch
            {
            }

            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult DeleteRegistryValue(Session session)
        {
            try
            {
                RegistryKey regkey = Registry.LocalMachine.OpenSubKey(RegistryRunSubKey, true);

                if (regkey != null)
                {
                    // DeleteValue throws when the value does not exist, and the catch below
                    // ignores that, so uninstalling without an autostart entry still succeeds.
                    regkey.DeleteValue(ProductInfo.GetProductName());
                    regkey.Close();
                }
            }
            catch
            {
            }

            return ActionResult.Success;
        }
    }
}
