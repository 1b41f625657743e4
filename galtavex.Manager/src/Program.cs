using System;
using System.Configuration;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.License.Tools;
using LorreTro.Manager.Tools;
using log4net;
using System.ServiceProcess;

namespace LorreTro.Manager
{
    internal static class Program
    {
        /// <summary>
        /// Runs before Main, so the application data folder and log settings are prepared and the
        /// first log line is written before any handler below can use Log.
        /// </summary>
        static Program()
        {
            ApplicationData.Init(ProductInfo.GetProductFolderName());
            ProductInfo.ConfigureLogFileName();

            // The logger is fetched only after ConfigureLogFileName, so whatever that call sets
            // applies to this session's first entry.
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // The instance part is added only when GetInstanceName returns non-empty text;
            // otherwise the message ends right after the version.
            Log.InfoFormat("Start logging session. Product: '{0}'. Version: '{1}'.{2}",
                ProductInfo.GetProductName(),
                ProductInfo.GetVersionString(),
                !string.IsNullOrEmpty(ProductInfo.GetInstanceName()) ? string.Format(" Instance: '{0}'", ProductInfo.GetInstanceName()) : string.Empty);
        }

        [STAThread]
        private static void Main()
        {
            // Called before any event handler is attached or any form is created.
            CoInit.InitializeSecurity();

            AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;
            AppDomain.CurrentDomain.AssemblyLoad += AssemblyLoad;
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            // CatchException sends UI-thread exceptions to Application.ThreadException instead of
            // ending the process; Windows Forms requires this to be set before any control is
            // created.
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);

            Application.ThreadException += ApplicationOnThreadException;
            Application.Idle += ApplicationOnIdle;
            Application.ApplicationExit += ApplicationOnApplicationExit;

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Mono's WindowsFormsSynchronizationContext posts to the thread that made the first
            // one; made here, before the splash screen's thread, that is the main window's thread.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());

            try
            {
                // A missing key gives a null string, which Convert.ToBoolean turns into false, so
                // no splash screen is shown.
                var showSpashScreen = Convert.ToBoolean(ConfigurationManager.AppSettings["ShowSplashScreen"]);
                if (showSpashScreen)
                    SplashScreen.ShowSplashScreen(string.Format("{0}_{1}", typeof(Program), SplashScreen.StoredFileName));
            }
            catch (InvalidOperationException ex)
            {
                // Main returns here, so the main form is never created when the splash screen
                // cannot be shown.
                Log.Error(ex.Message);
                return;
            }
            // Runs on a pool thread and nobody awaits it, so any exception it throws reaches
            // TaskScheduler_UnobservedTaskException.
            Task.Run(() => LicenseManager.GetMACAddress());

            // Start only requests the service to start and does not wait for it to reach Running.
            if (ProductInfo.IsManagerPlus())
            {
                try
                {
                    using (var service = new ServiceController("galtavex.Antivirus.ManagementService"))
                    {
                        if (service.Status != ServiceControllerStatus.Running)
                            service.Start();
                    }
                }
                catch (Exception ex)
                {
                    // ServiceController raises InvalidOperationException when the service cannot
                    // be found or started; that case is only a warning, and startup goes on either
                    // way.
                    if (ex is InvalidOperationException)
                        Log.Warn(ex.GetDetailedErrorMessage(null));
                    else
                        Log.Error(ex);
                }
            }
            try
            {
                // Stored before Run so the Idle and ApplicationExit handlers can reach the form;
                // they check for null because they can fire before this line.
                _mainForm = new MainForm();
                Application.Run(_mainForm);
            }
            catch (Exception ex)
            {
                Log.Error(ex);
                // The splash screen is closed first so the error box is not shown alongside it.
                SplashScreen.CloseForm();
                MessageBox.Show(ex.GetDetailedErrorMessage("Main form initialization failed. Error: "),
                                ProductInfo.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private static void AssemblyLoad(object sender, AssemblyLoadEventArgs args)
        {
            var message = string.Format("Loaded assembly: {0}", args.LoadedAssembly.GetName().Name);
            Log.DebugFormat(message);
            // Each assembly name is also shown as the splash screen's status text.
            SplashScreen.SetStatus(message);
        }

        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed stops the runtime's unobserved-exception policy from
            // ending the process; it is only logged as a warning.
            e.SetObserved();
            Log.Warn(new Exception("Unobserved Task Exception (see below) !!!!", e.Exception));
        }

        private static void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs args)
        {
            var ex = args.Exception;

            // Cancellations are ignored, and a message is logged only when it differs from the
            // previous one: A, A, B, A logs A, B, A.
            if (!(ex is OperationCanceledException))
            {
                if (ex.Message != _lastThreadExceptionMessage)
                {
                    _lastThreadExceptionMessage = ex.Message;
                    Log.Error(new Exception("Unhandled Thread Exception (see below) !!!!", ex));
                }
            }
        }

        private static void ApplicationOnApplicationExit(object sender, EventArgs eventArgs)
        {
            if (_mainForm != null)
                _mainForm.Dispose();
        }

        private static void ApplicationOnIdle(object sender, EventArgs eventArgs)
        {
            if (_mainForm != null)
                _mainForm.OnIdle();
        }

        private static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var ex = (Exception)args.ExceptionObject;
            // The process may be terminating at this point; the handler only logs.
            Log.Error(new Exception("Unhandled Global Exception (see below) !!!!", ex));
        }

        private static readonly ILog Log;
        private static MainForm _mainForm;
        /// <summary>
        /// Message of the last logged thread exception, kept to suppress back-to-back duplicates.
        /// </summary>
        private static string _lastThreadExceptionMessage;
    }
}
