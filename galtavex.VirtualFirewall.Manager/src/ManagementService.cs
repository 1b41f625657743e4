/*
 * Windows service that on start opens a WCF host for SecurityManagerService and starts monitoring
 * the local Hyper-V host, and on stop closes the WCF host, stops and disposes the monitor and
 * shuts down logging. The monitor is created with the service object, so OnStart only registers
 * the local host and starts it.
 */
using System;
using System.ServiceProcess;
using System.ServiceModel;
using LorreTro.VirtualFirewall.Helpers;
using LorreTro.VirtualFirewall.vFWWCFLibrary;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Net;

namespace LorreTro.VirtualFirewall
{
    public class ManagementService : ServiceBase
    {
        private LorreTro.VirtualFirewall.Helpers.HostsMonitoring HostsMonitor =
            new LorreTro.VirtualFirewall.Helpers.HostsMonitoring();
        private const string baseUrn = "net.pipe://localhost/LorreTroVFWManager";
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) { components.Dispose(); }
            base.Dispose(disposing);
        }

        private System.ServiceModel.ServiceHost SMService;
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "59vFWManager";
        }

        public ManagementService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            Tracer.TraceVerbose("ManagementService.OnStart: entry");

            try
            {       
                string hostName = Dns.GetHostName();

                SMService = new ServiceHost(typeof(SecurityManagerService));
                SMService.Open();

                // The local machine is identified by its DNS host name and registered before Start
                // is called.
                this.HostsMonitor.AddHostToMonitoring(new HyperVInformationEx(this.HostsMonitor, hostName));
                this.HostsMonitor.Start();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
                // After the policy handles the error it is rethrown, so the service fails to start
                // rather than running half set up.
                throw;
            }

            Tracer.TraceVerbose("ManagementService.OnStart: exit");
        }

        protected override void OnStop()
        {
            try
            {
                Tracer.TraceVerbose("ManagementService.OnStop: entry");

                // The WCF host is closed before the monitor is stopped and disposed.
                this.SMService.Close();
                this.HostsMonitor.Stop();
                this.HostsMonitor.Dispose();

                Tracer.TraceVerbose("ManagementService.OnStop: exit");
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex);
            }
            // Placed outside the try, so logging shuts down even when closing or stopping fails.
            Logger.Shutdown();
        }
    }
}
