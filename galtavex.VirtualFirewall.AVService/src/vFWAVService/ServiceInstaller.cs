using System.Configuration.Install;
using System.ServiceProcess;
using System.ComponentModel;
using Microsoft.Win32;
using System;
using LorreTro.CommonHelpers;

namespace vFWAVService
{
    /// <summary>
    /// Class defines installer for the AV service
    /// </summary>
    [RunInstaller(true)]
    public class ServiceInstaller : Installer
    {
        private System.ServiceProcess.ServiceInstaller AVServiceInstaller;
        private ServiceProcessInstaller AVServiceProcessInstaller;
        private IContainer components = null;

        /// <summary>
        /// The 1st step constructor in the service installing process
        /// </summary>
        public ServiceInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Process the 1st step in the installation process
        /// Sets the service account from the user and password environment variables
        /// </summary>
        /// <param name="stateSaver"></param>
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // The account comes from the installing process's "user" and "password" variables. If
            // either is missing or empty, the LocalSystem account set in InitializeComponent is
            // kept.
            string user = Environment.GetEnvironmentVariable("user");
            string pass = Environment.GetEnvironmentVariable("password");

            //Setting logon user
            if (!String.IsNullOrEmpty(user) && !String.IsNullOrEmpty(pass))
            {
                AVServiceProcessInstaller.Account = ServiceAccount.User;
                AVServiceProcessInstaller.Username = user ;
                // The variable is passed through Secrets.Decrypt, so it must hold a value that
                // method accepts.
                AVServiceProcessInstaller.Password = Secrets.Decrypt(pass);
            }

            // Install the service
            base.Install(stateSaver);
        }

        /// <summary>
        /// Continue process the 2nd step in the service installing process
        /// Performs the start command for the service
        /// </summary>
        /// <param name="savedState"></param>
        public override void Commit(System.Collections.IDictionary savedState)
        {
            // Commit runs only after every installer's Install has succeeded. A failed start is
            // ignored and does not fail the install.
            StartService();
            base.Commit(savedState);
        }

        /// <summary>
        /// Performs the stop service
        /// Removes the local system registry key for the Antivirus
        /// </summary>
        /// <param name="savedState"></param>
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            // The service is stopped before base.Uninstall removes it.
            StopService();
            base.Uninstall(savedState);
            try{
                // Removing HKLM\Software\galtavex is best effort. If the key or Software is
                // missing, or access is denied, the exception is swallowed.
                RegistryKey root = Registry.LocalMachine.OpenSubKey("Software", true);
                root.DeleteSubKeyTree("galtavex");
            }catch{}
        }

        /// <summary>
        /// Method to start the service
        /// </summary>
        private void StartService()
        {
            try
            {
                ServiceController sr = new ServiceController(AVServiceInstaller.ServiceName);
                // Start is only requested when the service is not running. Errors such as an
                // unregistered service are ignored.
                if (sr.Status != ServiceControllerStatus.Running)
                    sr.Start();
            }
            catch { }
        }

        /// <summary>
        /// Method to stop the service
        /// </summary>
        private void StopService()
        {
            try
            {
                ServiceController sr = new ServiceController(AVServiceInstaller.ServiceName);
                if (sr.Status != ServiceControllerStatus.Stopped)
                    sr.Stop();
            }
            catch { }
        }

        /// <summary>
        /// Virtual disposer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Define ServiceInstaller object parameters
        /// Used for installation the service
        /// </summary>
        private void InitializeComponent()
        {
            this.AVServiceInstaller = new System.ServiceProcess.ServiceInstaller();
            this.AVServiceProcessInstaller = new ServiceProcessInstaller();
            //
            // AVServiceInstaller
            //
            this.AVServiceInstaller.DelayedAutoStart = true;
            this.AVServiceInstaller.Description = "galtavex Cloud Security for Hyper-V Free Edition Antivirus Service";
            this.AVServiceInstaller.DisplayName = "galtaVex Antivirus";
            this.AVServiceInstaller.ServiceName = "galtaVexAntivirus";
            this.AVServiceInstaller.StartType = ServiceStartMode.Automatic;
            //
            // AVServiceProcessInstaller
            //
            this.AVServiceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.AVServiceProcessInstaller.Password = null;
            this.AVServiceProcessInstaller.Username = null;
            //
            // Installers
            //
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.AVServiceInstaller,
            this.AVServiceProcessInstaller});

        }
    }
}
