/*
 * Installs an MSI package on another Windows machine from a worker thread. StartInstall starts
 * InstallingCore, which, impersonating the configured user if needed, copies the package to the
 * target's c$ share, calls Win32_Product.Install over WMI, maps the return code to a message and
 * deletes the copy. Progress text goes to AdditionalData, and each state change raises
 * StateChanged on whichever thread makes it. StopInstall sets a flag the worker checks between
 * steps and aborts the thread if it has not ended within three seconds.
 */
using System;
using System.Management;
using System.Security.Principal;
using System.Threading;
using System.IO;
using System.Net;

namespace LorreTro.CommonHelpers.Installer
{
    public class RemoteInstaller
    {
        private RemoteInstallerSettings _TargetMachineSettings;
        private string _PackagePath;
        private InstallState _CurrentState;
        private Thread WorkingThread;
        /// <summary>
        /// Set by StopInstall and read by the worker between steps; once seen, the worker returns
        /// without setting Complete or Failed.
        /// </summary>
        private bool IsStopped;
 
        public string AdditionalData
        {
            get
            {
                return _AdditionalData;
            }
        }

        public string TargetMachineName
        {
            get { return _TargetMachineSettings.ServerName; }
        }

        public RemoteInstallerSettings InstallerSettings
        {
            get { return _TargetMachineSettings; }
        }

        public InstallState CurrentState
        {
            get
            {
                return _CurrentState;
            }
            // Every assignment, even of the same value, raises StateChanged, so during an install
            // subscribers are called on the worker thread.
            private set
            {
                _CurrentState = value;
                SendUpdateStateNotification();
            }
        }

        private string _AdditionalData = string.Empty;

        public event InstallStateChangedDelegate StateChanged;
        public RemoteInstaller(RemoteInstallerSettings targetMachineSettings, string packagePath)
        {
            _TargetMachineSettings = targetMachineSettings;
            _PackagePath = packagePath;
            CurrentState = InstallState.Idle;
        }

        public void StartInstall()
        {
            IsStopped = false;
            // The state is Processing before the thread starts, so a StopInstall called right
            // after can already cancel it.
            CurrentState = InstallState.Processing;
            WorkingThread = new Thread(InstallingCore);
            WorkingThread.Start();
        }

        public void StopInstall()
        {
            // Only a running install can be stopped; in any other state the call does nothing.
            if (_CurrentState == InstallState.Processing)
            {
                IsStopped = true;
                // Waits up to 3000 ms for the worker to see IsStopped; after the join or the abort
                // the state becomes Canceled either way.
                if (!WorkingThread.Join(3000))
                {
                    WorkingThread.Abort();
                }
                CurrentState = InstallState.Canceled;
            }
        }
        private void SendUpdateStateNotification()
        {
            if (StateChanged != null)
            {
                StateChanged(this);
            }
        }

        /// <summary>
        /// Doubles each double quote so a value can sit inside the quoted pairs built below, e.g.
        /// a"b becomes a""b; null stays null.
        /// </summary>
        protected static string EscapeMsiValue(string value)
        {
            return value == null ? null : value.Replace("\"", "\"\"");
        }

        /// <summary>
        /// The MSI properties passed to Win32_Product.Install as Options: one string with each
        /// pair separated by a trailing space, e.g. DataSource="x" SrvUserName="y" . A package
        /// that takes other properties overrides this.
        /// </summary>
        protected virtual string GetInstallOptions()
        {
            string inputParameters = string.Empty;
            // Only the user name and password pass through EscapeMsiValue; DataSource and
            // EnableWFPAudit are inserted in their plain string form.
            inputParameters = string.Format(@"{0}=""{1}"" ", 
                "DataSource",
                _TargetMachineSettings.DBConnectionSettings.GetInstallerParameter());  
            inputParameters += string.Format(@"{0}=""{1}"" ",
                "SrvUserName",
                EscapeMsiValue(_TargetMachineSettings.ManagementServiceCredentials.UserName));
            inputParameters += string.Format(@"{0}=""{1}"" ",
                "SrvPassword",
                EscapeMsiValue(_TargetMachineSettings.ManagementServiceCredentials.Password));
            inputParameters += string.Format(@"{0}=""{1}"" ",
                "EnableWFPAudit",
                _TargetMachineSettings.EnableWFPAudit);
            return inputParameters;
        }

        private void InstallingCore()
        {
            // Declared outside the try so the finally block can delete the copied file and close
            // the token whichever step failed.
            IntPtr impersonationtoken = IntPtr.Zero;
            string path = string.Empty;

            bool IsInstalled = false;
            string message = string.Empty;
            try
            {   
                _AdditionalData = "Copying files to destination server.";
                SendUpdateStateNotification();    

                // The target name is compared, ignoring case, with the host name that "localhost"
                // resolves to; a match ends as Failed with a message asking for a local install,
                // and nothing is copied.
                if (string.Compare(_TargetMachineSettings.ServerName, System.Net.Dns.GetHostEntry("localhost").HostName, true) == 0)
                {
                    IsInstalled = false;
                    message = "Can't use remote installer for local machine. Please continue to complete local installation.";
                }
                else
                {
                    // Impersonation is used only when a connection user name is given and differs
                    // from the current Windows identity name; otherwise the copy runs as the
                    // current user.
                    if (_TargetMachineSettings.ConnectionSettings != null && !string.IsNullOrEmpty(_TargetMachineSettings.ConnectionSettings.UserName)
                        && string.Compare(WindowsIdentity.GetCurrent().Name, _TargetMachineSettings.ConnectionSettings.UserName, true) != 0)
                    {
                        impersonationtoken = UserRights.ImpersonateAsUser(_TargetMachineSettings.ConnectionSettings.UserName, _TargetMachineSettings.ConnectionSettings.Password);
                        if (impersonationtoken == IntPtr.Zero)
                        {
                            throw new Exception(string.Format("Package installation failed because can't impersonate with user {0}", _TargetMachineSettings.ConnectionSettings.UserName));
                        }
                    }

                    // An early return still runs the finally block but skips the final state
                    // update, so the Canceled state set by StopInstall stays.
                    if (IsStopped)
                    {
                        return;
                    }
                    // The package goes to the root of the target's administrative C share under
                    // its own file name, e.g. \\srv01\c$\setup.msi, and this same path is later
                    // passed as PackageLocation.
                    path = @"\\" + _TargetMachineSettings.ServerName + @"\c$\" + Path.GetFileName(_PackagePath);

                    //Copy setup to destination server.
                    if (impersonationtoken != IntPtr.Zero)
                    {
                        // The impersonation ends when the using block disposes the context, so
                        // only the copy runs as the other user.
                        using (WindowsIdentity.Impersonate(impersonationtoken))
                        {
                            File.Copy(_PackagePath, path, true);
                            if (IsStopped)
                            {
                                return;
                            }
                        }                                       
                    }
                    else
                    {
                        File.Copy(_PackagePath, path, true);
                        if (IsStopped)
                        {
                            return;
                        }
                    }

                    _AdditionalData = "Executing installation on target server.";
                    SendUpdateStateNotification();                    

                    //Checking the connection
                    //Install-package silently
                    //Checking connect settings
                    ConnectionOptions options = new ConnectionOptions();
                    if (_TargetMachineSettings.ConnectionSettings != null)
                    {
                        options.Username = _TargetMachineSettings.ConnectionSettings.UserName;
                        options.Password = _TargetMachineSettings.ConnectionSettings.Password;
                    }
                    else
                    {
                        options.Username = string.Empty;
                        options.Password = string.Empty;
                    }
                    // Impersonate lets the remote provider act as the connecting user, and
                    // PacketPrivacy encrypts the WMI traffic, which carries the service password
                    // inside Options.
                    options.Impersonation = ImpersonationLevel.Impersonate;
                    options.Authentication = AuthenticationLevel.PacketPrivacy;
                    ManagementScope managementScope = new ManagementScope(@"\\" + _TargetMachineSettings.ServerName + @"\root\CIMV2", options);
                    ManagementPath path1 = new ManagementPath("Win32_Product");
                    ManagementClass installer = new ManagementClass(managementScope, path1, null);

                    // An unreachable host or rejected credentials throw here and are reported as
                    // Failed through the catch block.
                    managementScope.Connect();

                    ManagementBaseObject inParams = installer.GetMethodParameters("Install");
                    // AllUsers true asks for a per-machine install; Options carries the property
                    // string from GetInstallOptions and PackageLocation the copied file.
                    inParams["AllUsers"] = true;
                    inParams["Options"] = GetInstallOptions();
                    inParams["PackageLocation"] = path;


                    if (IsStopped)
                    {
                        return;
                    }
                    // The call blocks until the remote installer returns, and IsStopped is not
                    // checked again while it runs.
                    ManagementBaseObject outParams = installer.InvokeMethod("Install", inParams, null);
                    string returnValue = outParams["ReturnValue"].ToString();
                    foreach (PropertyData outputProperty in outParams.Properties)
                    {
                        string.Format("{0} = {1}",outputProperty.Name, outputProperty.Value);
                    }
                    IsInstalled = false;
                    // 0, 1641 and 3010 are Windows Installer success codes, the latter two for a
                    // restart started or required; every other code leaves IsInstalled false and
                    // sets a message.
                    switch (returnValue)
                    {
                        case "0":
                        case "1641":
                        case "3010":
                            message = "The installation completed successfully.";
                            IsInstalled = true;
                            break;

                        case "2":
                            message = "2 The system cannot find the specified file. \n\r\n\r" + _PackagePath;
                            break;
                        case "3":
                            message = "3 The system cannot find the path specified. \n\r\n\r" + _PackagePath;
                            break;
                        case "1619":
                            message = "This installation package \n\r\n\r " + _PackagePath + "\n\r\n\rcould not be opened, please verify that it is accessible. Error 1619.";
                            break;
                        case "1620":
                            message = "This installation package \n\r\n\r " + _PackagePath + "\n\r\n\rcould not be opened, please verify that it is a valid MSI package. Error 1620.";
                            break;
                        case "1638":
                            message = "Another version of product is already installed on target machine. Error 1638.";
                            break;

                        default:
                            message = "Installation failed. Error code: " + returnValue;
                            break;

                    }
                }


            }
            catch (Exception exc)
            {
                // Any exception, such as a failed copy or WMI call, sets Failed at once with its
                // text; message is still empty then, so the code after finally sets no second
                // state.
                _AdditionalData = exc.Message;
                CurrentState = InstallState.Failed;
                
            }
            finally
            {
                // Cleanup errors are swallowed, so a file that cannot be deleted, or an empty path
                // when nothing was copied, does not change the reported state.
                try
                {
                    if (impersonationtoken != IntPtr.Zero)
                    {
                        using (WindowsIdentity.Impersonate(impersonationtoken))
                        {
                            File.Delete(path);
                        }
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                catch
                {
                }
                if (impersonationtoken != IntPtr.Zero)
                {
                    // The token from ImpersonateAsUser is closed here on every path where one was
                    // obtained.
                    NativeMethods.CloseHandle(impersonationtoken);
                }
            }
            if (IsInstalled)
            {
                _AdditionalData = string.Empty;
                CurrentState = InstallState.Complete;
            }
            else
            {
                // With no message, as after a caught exception or a cancel, the state already set
                // is kept.
                if (!string.IsNullOrEmpty(message))
                {
                    _AdditionalData = message;
                    CurrentState = InstallState.Failed;
                }
            }
        }
    }
}
