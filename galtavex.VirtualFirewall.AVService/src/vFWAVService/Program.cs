using System.ServiceProcess;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.Threading;
using System;

namespace vFWAVService
{
    static class Program
    {
        /// <summary>
        /// ServiceBase.Run blocks until the service stops.
        /// </summary>
        static void Main()
        {
            try
            {
                Logger.Write("Starting vFw Antivirus Service");
                // Hooked before Run so that exceptions escaping on any thread are logged before
                // the process ends.
                AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                ServiceBase[] ServicesToRun;
                // Antivirus Service
                ServicesToRun = new ServiceBase[]
                {
                    new AVService()
                };
                ServiceBase.Run(ServicesToRun);
            }
            catch (Exception e)
            {
                // Only failures thrown synchronously during startup or Run reach this catch.
                HandleUnhandled(e);
            }

        }

        /// <summary>
        /// Handler for unhandled exceptions
        /// </summary>
        /// <param name="sender">handler sender</param>
        /// <param name="e">Event arguments object</param>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            HandleUnhandled(e.ExceptionObject);
        }

        /// <summary>
        /// Handler for unhandled exceptions in UI
        /// </summary>
        /// <param name="sender">handler sender</param>
        /// <param name="e">Event arguments object</param>
        private static void OnGuiUnhandledException(object sender, ThreadExceptionEventArgs e)
        {
            HandleUnhandled(e.Exception);
        }

        /// <summary>
        /// Handler for unhandled exceptions for logging
        /// </summary>
        /// <param name="exo">exception object</param>
        private static void HandleUnhandled(object exo)
        {
            var ex = exo as Exception;
            Logger.Write("Unhandled Exception: " + Convert.ToString(exo) + Environment.NewLine + ex.StackTrace);
        }
    }
}
