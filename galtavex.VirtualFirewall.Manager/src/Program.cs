/*
 * Entry point that runs ManagementService as a Windows service and logs every exception that
 * reaches the top level.
 */
using System;
using System.ServiceProcess;

using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            try
            {
                // Registered before ServiceBase.Run so that unhandled exceptions from any thread
                // during the service's life are logged; logging does not keep the runtime from
                // ending the process.
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
                
                //prepare service
                ServiceBase[] ServicesToRun = new ServiceBase[] 
			    { 
				    new ManagementService() 
			    };
                //start service thread
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception ex)
            {
                // Reached when setup or ServiceBase.Run throws on this thread; it is logged the
                // same way as exceptions from other threads.
                HandleUnhandled(ex);
            }
        }

        static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandled(e.ExceptionObject);
        }

        static void HandleUnhandled(object exo)
        {
            Exception ex = exo as Exception;
            // Logs the object's string form followed by its stack trace.
            Logger.Write("Unhandled Exception: " + Convert.ToString(exo) + Environment.NewLine + ex.StackTrace);
        }
    }
}
