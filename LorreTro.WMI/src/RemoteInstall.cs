using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.WMI.Exceptions;
using log4net;

namespace LorreTro.WMI
{
    public class RemoteInstall
    {
        private const string AdminShareName = "ADMIN$";
        private const string PathInsideAdminShare = "Temp";

        private readonly ManagementScope _cimScope;
        private readonly string _hostName;
        private const string PsAdapterDllFileName = "galtavex.PSAdapter.dll";
        private const string PowerShellInstallNanoAgentHelper = "LorreTro.PSAdapter.InstallNanoAgentHelper";

        public RemoteInstall(ManagementScope scope)
        {
            _hostName = scope.GetServer();
            _cimScope = scope.GetScope(WmiConnectionType.CimV2);
        }

        public event StatusUpdateDelegate StatusUpdate;

        protected void OnStatusUpdate(string message)
        {
            StatusUpdate?.Invoke(this, new RemoteInstallEventArgs(message));
        }

        private string GetAdminSharePath()
        {
            OnStatusUpdate($"Get admin share on machine '{_hostName}' ...");
            var adminShare = NetShare.GetSharePath(_cimScope, AdminShareName);
            OnStatusUpdate($"Get admin share on machine '{_hostName}' completed");
            return adminShare;
        }

        private void RemoveFile(string localFilePath)
        {
            try
            {
                if (_cimScope.CheckFilePath(localFilePath)) 
                {
                    _cimScope.DeleteFile(localFilePath);
                    OnStatusUpdate($@"Installation file '{localFilePath}' removed on machine '{_hostName}'");
                }
            }
            catch
            {
                // No matter
            }
        }

        /// <summary>
        /// Copies the setup file into the Temp folder of the remote ADMIN$ share, removes any
        /// installed product whose package name matches msiFileName, then starts the copied file as
        /// a remote process. The copied file is deleted on the remote host whether or not the
        /// install succeeds.
        /// </summary>
        public void InstallSetup(string setupPath, string msiFileName)
        {
            // Local path of ADMIN$ as the remote host sees it, used to build the path the remote
            // process will start; copyPath below is the UNC path this machine writes to. Both must
            // point at the same Temp folder.
            var pathToTemp = Path.Combine(GetAdminSharePath(), PathInsideAdminShare);
            var adminSharePath = $@"\\{_hostName}\{AdminShareName}";
            var setupFilename = Path.GetFileName(setupPath);
            // Path.GetFileName returns null only for a null path, so this guards a null setupPath;
            // an empty name would still pass.
            if (setupFilename == null)  throw new ArgumentException("Incorrect path of setup file specified", nameof(setupPath));
            var copyPath = Path.Combine($@"{adminSharePath}\{PathInsideAdminShare}", setupFilename);
            OnStatusUpdate($"Copy setup file on machine '{_hostName}' ...");
            // The share connection is opened only for the copy and released before the remote
            // process starts, since the process reads the file through the local path.
            using (new NetworkConnectionHelper(_cimScope, adminSharePath))
            {
                // Overwrite is true, so a file left behind by an earlier failed run is replaced
                // instead of failing the copy.
                File.Copy(setupPath, copyPath, true);
            }
            OnStatusUpdate($"Copy setup file on machine '{_hostName}' completed");

            var msiFilePath = Path.Combine(pathToTemp, setupFilename);

            try
            {
                OnStatusUpdate(string.Format("Installing setup on machine {0} ...", _hostName));
                // The lookup uses msiFileName and not the name of the copied setup file, so the
                // product removed is the one installed from that MSI package.
                using (var productToReplace = FindProductByPackageName(msiFileName))
                {
                    if (productToReplace != null)
                    {
                        OnStatusUpdate("Another version of this product is already installed. Removing ...");
                        OnStatusUpdate("Uninstalling previous version ...");
                        productToReplace.RetryInvokeMethod("Uninstall");
                        OnStatusUpdate("Installing new version ...");
                    }
                }

                var commandLine = $@"""{msiFilePath}""";
                // The process is given a one-hour limit; the copied file is removed only after
                // CreateProcess returns.
                using (WmiProcess process = new WmiProcess(_cimScope, commandLine, false, TimeSpan.FromHours(1), false))
                {
                    process.CreateProcess(default(CancellationToken), default(TimeSpan), null, true);
                }
                OnStatusUpdate("Installation of setup completed");
            }
            finally
            {
                RemoveFile(msiFilePath);
            }
        }

        /// <summary>
        /// Copies the appx package to the remote Temp folder and installs it through the PowerShell
        /// adapter assembly, which is loaded at run time from the folder of this assembly.
        /// </summary>
        public void InstallAppx(string appxFileName, CancellationToken ct = default(CancellationToken))
        {
            string temporaryLocationOnTargetMachine = CopyToAdminShare(appxFileName, ct);
            var version = new Version(new AssemblyInfoHelper(typeof (WmiHelper)).AssemblyVersion);
            OnStatusUpdate(string.Format("Try installing version '{0}' on machine '{1}' ...", version, _hostName));
            var directoryName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // When the executing assembly has no directory, the adapter is looked up by file name
            // alone, relative to the current directory.
            var psAdapterAssembly = Assembly.LoadFrom(Path.Combine(directoryName ?? string.Empty, PsAdapterDllFileName));
            var type = psAdapterAssembly.GetType(PowerShellInstallNanoAgentHelper);
            // The adapter type is reached through dynamic, so its constructor and InstallAgent
            // signature are checked only at run time; a mismatch fails here and not at build time.
            dynamic dynamicTypeInstance = Activator.CreateInstance(type, _cimScope.GetCredential(), false);
            using (dynamicTypeInstance)
            {
                Task task = dynamicTypeInstance.InstallAgent(temporaryLocationOnTargetMachine, ct);
                // Cancellation is checked after the task has finished, so a cancel requested
                // during the install still lets the adapter finish before the exception is raised.
                task.WaitFinished();
                ct.ThrowIfCancellationRequested();
            }
        }

        /// <summary>
        /// Copies a file into ADMIN$\Temp on the remote host and returns the path of the copy as
        /// the remote host sees it, for use in WMI calls that run there.
        /// </summary>
        private string CopyToAdminShare(string fileName, CancellationToken ct = default(CancellationToken))
        {
            var pathToTemp = Path.Combine(GetAdminSharePath(), PathInsideAdminShare);
            var adminSharePath = $@"\\{_hostName}\{AdminShareName}";
            var msiFilename = Path.GetFileName(fileName);
            if (msiFilename == null) throw new ArgumentException("Incorrect path of msi file specified", nameof(fileName));
            var copyPath = Path.Combine($@"{adminSharePath}\{PathInsideAdminShare}", msiFilename);
            // Cancellation is checked before and after the copy but not during it, so a started
            // copy always runs to the end.
            ct.ThrowIfCancellationRequested();
            OnStatusUpdate($"Copy setup file on machine '{_hostName}' ...");
            using (new NetworkConnectionHelper(_cimScope, adminSharePath))
            {
                File.Copy(fileName, copyPath, true);
            }
            OnStatusUpdate($"Copy setup file on machine '{_hostName}' completed");
            ct.ThrowIfCancellationRequested();

            var msiFilePath = Path.Combine(pathToTemp, Path.GetFileName(fileName));
            return msiFilePath;
        }

        /// <summary>
        /// Installs an MSI through Win32_Product. When the first attempt fails with 1638 or 1603,
        /// the product with the same package name is uninstalled and the install is tried once
        /// more. With force false, an already installed product of the same version is left
        /// untouched.
        /// </summary>
        public void InstallMsi(string msiPath, string installOptions, bool allUsers, bool force = true, CancellationToken ct = default(CancellationToken))
        {
            if (!_cimScope.ClassExists("Win32_Product")) throw new PlatformNotSupportedException("Install MSI is not supported on this operating system");
            // The package name is taken before the copy because FindProductByPackageName matches
            // on file name only, not on the remote path.
            string packageName = Path.GetFileName(msiPath); //PackageName - Path.GetFileName used to support special characters in the file name
            var msiFilePath = CopyToAdminShare(msiPath, ct);
            try
            {
                // The version compared against the installed product is the version of this
                // assembly, not a version read from the MSI package.
                var version = new Version(new AssemblyInfoHelper(typeof(WmiHelper)).AssemblyVersion);
                using (var managementClass = _cimScope.CreateManagementClass("Win32_Product"))
                {
                    ct.ThrowIfCancellationRequested();
                    uint returnValue;
                    using (var inParams = managementClass.GetMethodParameters("Install"))
                    {
                        OnStatusUpdate(string.Format("Try installing version '{0}' on machine '{1}' ...", version, _hostName));
                        inParams["PackageLocation"] = msiFilePath;
                        inParams["Options"] = installOptions;
                        inParams["AllUsers"] = allUsers;
                        // inParams is kept alive so the retry below can send the same arguments
                        // again.
                        using (var outParams = managementClass.RetryInvokeMethod("Install", inParams))
                        {
                            returnValue = outParams.GetReturnValue();
                        }

                        ct.ThrowIfCancellationRequested();

                        // Insufficient privileges or another product from the same family is already installed. Check the installed version.
                        if (returnValue == 1638 || returnValue == 1603)
                        {
                            OnStatusUpdate(string.Format("Check installed version on machine '{0}' ...", _hostName));
                            using (var productToReplace = FindProductByPackageName(packageName))
                            {
                                ct.ThrowIfCancellationRequested();
                                if (productToReplace != null)
                                {
                                    // Version parsing throws when the installed product has no
                                    // Version or one that cannot be parsed, ending the method
                                    // before the retry.
                                    var installedVersion = new Version(productToReplace.TryGetPropertyValue<string>("Version", false));
                                    if (installedVersion == version && !force)
                                    {
                                        OnStatusUpdate(string.Format("Already installed version '{0}'", version));
                                        // The early return still runs the finally block, so the
                                        // copied package is removed even when nothing is
                                        // installed.
                                        return;
                                    }
                                    OnStatusUpdate(string.Format("Uninstalling previous version '{0}' ...", installedVersion));
                                    productToReplace.RetryInvokeMethod("Uninstall");
                                    ct.ThrowIfCancellationRequested();
                                }
                            }
                            OnStatusUpdate(string.Format("Retry installing version '{0}' on machine '{1}' ...", version, _hostName));
                            ct.ThrowIfCancellationRequested();
                            using (var outParams = managementClass.RetryInvokeMethod("Install", inParams))
                            {
                                returnValue = outParams.GetReturnValue();
                            }
                        }
                    }
                    ct.ThrowIfCancellationRequested();
                    // Codes 1641 and 3010 are successes with a restart started or required.
                    if (returnValue != 0 && returnValue != 1641 && returnValue != 3010) throw new RemoteInstallException(GetErrorMessage(returnValue, msiFilePath), returnValue);
                    OnStatusUpdate("Installation of new version completed");
                }
            }
            finally
            {
                RemoveFile(msiFilePath);
            }
        }

        /// <summary>
        /// Returns the first Win32_Product whose PackageName equals the given name, or null.
        /// Backslashes are escaped before quotes so the escape characters added for quotes are not
        /// doubled; for example, a'b becomes a\'b inside the WQL string.
        /// </summary>
        private ManagementObject FindProductByPackageName(string packageName)
        {
            var escapedPackageName = packageName?.Replace("\\", "\\\\").Replace("'", "\\'");
            return WmiHelper.GetFirstOrDefaultWmiObject(_cimScope, "Win32_Product", $"PackageName = '{escapedPackageName}'");
        }

        /// <summary>
        /// Turns a Windows Installer return code into a readable message. Messages for codes about
        /// the package file include the remote path of the copy.
        /// </summary>
        private static string GetErrorMessage(uint errorCode, string msiFilePath)
        {
            switch (errorCode)
            {
                case 0:
                    return "The installation completed successfully.";
                case 2:
                    return string.Format("The system cannot find the specified file. {0}", msiFilePath);
                case 3:
                    return string.Format("The system cannot find the path specified. {0}", msiFilePath);
                case 13:
                    return "The data is invalid.";
                case 87:
                    return "One of the parameters was invalid.";
                case 120:
                    return "This value is returned when a custom action attempts to call a function that cannot be called from custom actions. The function returns the value ERROR_CALL_NOT_IMPLEMENTED. Available beginning with Windows Installer version 3.0.";
                case 1259:
                    return string.Format("The MSI {0} is incompatible with current operating system installed on this machine.", msiFilePath);
                case 1601:
                    return "Unable to access MSI service in this machine.";
                case 1602:
                    return "The user cancels installation.";
                case 1603:
                    return "A fatal error occurred during installation.";
                case 1604:
                    return "Installation suspended, incomplete.";
                case 1605:
                    return "This action is only valid for products that are currently installed.";
                case 1606:
                    return "The feature identifier is not registered.";
                case 1607:
                    return "The component identifier is not registered. ";
                case 1608:
                    return "This is an unknown property. ";
                case 1609:
                    return "The handle is in an invalid state.";
                case 1610:
                    return "The configuration data for this product is corrupt. Contact your support personnel.";
                case 1611:
                    return "The component qualifier is not present.";
                case 1612:
                    return "The installation source for this product is not available. Verify that the source exists and that you can access it.";
                case 1613:
                    return "This installation package cannot be installed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";
                case 1614:
                    return "The product is un-installed.";
                case 1615:
                    return "The SQL query syntax is invalid or unsupported.";
                case 1616:
                    return "The record field does not exist.";
                case 1618:
                    return "An installer already running on the machine.";
                case 1619:
                    return string.Format("This installation package {0} could not be opened, please verify that it is accessible.", msiFilePath);
                case 1620:
                    return string.Format("This installation package {0} could not be opened, please verify that it is a valid MSI package.", msiFilePath);
                case 1621:
                    return "There was an error when starting the Windows Installer service user interface. Contact your support personnel.";
                case 1622:
                    return "There was an error opening installation log file. Verify that the specified log file location exists and is writable.";
                case 1623:
                    return "This language of this installation package is not supported by your system.";
                case 1624:
                    return "There was an error applying transforms. Verify that the specified transform paths are valid.";
                case 1625:
                    return "This installation is forbidden by system policy. Contact your system administrator.";
                case 1626:
                    return "The function could not be executed.";
                case 1627:
                    return "The function failed during execution.";
                case 1628:
                    return "An invalid or unknown table was specified.";
                case 1629:
                    return "The data supplied is the wrong type.";
                case 1630:
                    return "Data of this type is not supported.";
                case 1631:
                    return "The Windows Installer service failed to start. Contact your support personnel.";
                case 1632:
                    return "The Temp folder is either full or inaccessible. Verify that the Temp folder exists and that you can write to it.";
                case 1633:
                    return "This installation package is not supported on this platform. Contact your application vendor.";
                case 1634:
                    return "Component is not used on this machine.";
                case 1635:
                    return "This patch package could not be opened. Verify that the patch package exists and is accessible, or contact the application vendor to verify that this is a valid Windows Installer patch package.";
                case 1636:
                    return "This patch package could not be opened. Contact the application vendor to verify that this is a valid Windows Installer patch package.";
                case 1637:
                    return "This patch package cannot be processed by the Windows Installer service. You must install a Windows service pack that contains a newer version of the Windows Installer service.";
                case 1638:
                    return "Another version of this product is already installed. Installation of this version cannot continue. To configure or remove the existing version of this product, use Add/Remove Programs on the Control Panel.";
                case 1639:
                    return "Invalid command line argument. Consult the Windows Installer SDK for detailed command line help.";
                case 1640:
                    return "Installation from a Terminal Server client session is not permitted for the current user.";
                case 1641:
                    return "The installer has initiated a restart. This message is indicative of a success.";
                case 1642:
                    return "The installer cannot install the upgrade patch because the program being upgraded may be missing or the upgrade patch updates a different version of the program. Verify that the program to be upgraded exists on your computer and that you have the correct upgrade patch.";
                case 1643:
                    return "The patch package is not permitted by system policy.";
                case 1644:
                    return "One or more customizations are not permitted by system policy.";
                case 1645:
                    return "Windows Installer does not permit installation from a Remote Desktop Connection.";
                case 1646:
                    return "The patch package is not a removable patch package.";
                case 1647:
                    return "The patch is not applied to this product.";
                case 1648:
                    return "No valid sequence could be found for the set of patches.";
                case 1649:
                    return "Patch removal was disallowed by policy.";
                case 1650:
                    return "The XML patch data is invalid.";
                case 1651:
                    return "Administrative user failed to apply patch for a per-user managed or a per-machine application that is in advertise state.";
                case 3010:
                    return "A restart is required to complete the install. This message is indicative of a success. This does not include installs where the ForceReboot action is run.";
                default:
                    return string.Format("Unknown error code: {0}. Please see {1} for details.", errorCode, "http://msdn.microsoft.com/en-us/library/windows/desktop/aa368542.aspx");
            }
        }

        #region Nested type: StatusUpdateDelegate
        public delegate void StatusUpdateDelegate(object sender, RemoteInstallEventArgs e);
        #endregion
    }
}
