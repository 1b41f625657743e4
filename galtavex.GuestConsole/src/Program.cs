/*
 * Opens a remote desktop window onto one Hyper-V virtual machine and makes sure only one such
 * window exists per server, VM and host. Main reads the target from the command line, either
 * directly or by asking HyperVPlugin.RunGuestConsole. It then claims a named mutex built from that
 * target. A second process that fails to claim it reads the first process's id from shared memory,
 * brings that window forward and exits. The first process publishes its id on a background
 * shared-memory server and runs the RDP window. On application exit the mutex is released, the
 * token is cancelled and the server task is awaited.
 */
namespace LorreTro.VmConsole
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.Reflection;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Helpers;
    using Helpers.Storage;
    using log4net;
    using Manager.Tools;
    using MSTSCLib;
    using Plugin;
    using Properties;

    /// <summary>
    /// Connection settings handed to VmRdpClientWindow; Main fills only Server, VmId and HostId, so
    /// the other properties keep their defaults unless the window sets them.
    /// </summary>
    internal class ServerDetails
    {
        public string Server { get; set; }
        public string HostId { get; set; }
        public string VmId { get; set; }
        public string Domain { get; set; }
        public int Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public int ColorDepth { get; set; }
        public int DesktopWidth { get; set; }
        public int DesktopHeight { get; set; }
        public bool FullScreen { get; set; }
        public string FullScreenTitle { get; set; }
    }

    internal static class Program
    {
        #region Constants and Fields

        private static readonly ILog Log;

        /// <summary>
        /// Cancelled in ApplicationOnApplicationExit so the shared-memory server task started in
        /// Main can finish.
        /// </summary>
        private static readonly CancellationTokenSource StopTokenSource = new CancellationTokenSource();

        private static readonly SharedMemory SharedMemory = new SharedMemory("Local\\", 1024);

        private static Task _taskSharedMemoryServer;

        /// <summary>
        /// Kept in a field so VmRdpclientDisconnected can use the running window as the message box
        /// owner and reconnect or close it.
        /// </summary>
        private static VmRdpClientWindow _vmRdpclient;

        /// <summary>
        /// Held for the whole process lifetime so the single-instance claim lasts until
        /// ApplicationOnApplicationExit releases it.
        /// </summary>
        private static Mutex _mutex;

        private static readonly string BaseMutexName;

        #endregion

        #region Static section

        static Program()
        {
            // With a console title T and instance name N this gives "T_N"; with no instance name
            // it is just "T".
            BaseMutexName = ProductInfo.GetGuestConsoleTitle() + (!string.IsNullOrEmpty(ProductInfo.GetInstanceName()) ? "_" + ProductInfo.GetInstanceName() : string.Empty);
            ApplicationData.Init(ProductInfo.GetProductFolderName());
            // Application data and the log file name are set up before the logger is created and
            // the first entry is written.
            ProductInfo.ConfigureLogFileName(null); // use default log file name for vmconsole
            Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            Log.InfoFormat("Start logging session. Product: '{0}'. Version: '{1}'. Host: {2}", ProductInfo.GetProductName(), ProductInfo.GetVersionString(), Environment.MachineName);
        }

        #endregion

        #region Public methods

        [STAThread]
        private static void Main(string[] args)
        {
            using (TimeMeter tm = new TimeMeter("Starting VMConsole"))
            {
                HyperVPlugin plugin = null;
                try
                {
                    AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;
                    // CatchException sends UI-thread exceptions to ApplicationOnThreadException
                    // instead of ending the process; these handlers are attached before any form
                    // is created.
                    Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
                    Application.ThreadException += ApplicationOnThreadException;
                    Application.ApplicationExit += ApplicationOnApplicationExit;
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);

                    char[] trimmingChars = { ' ', '\t', '\r', '\n' };


                    int argIndex = 0;
                    int argCount = 3;

                    // Checked before args[0] is read; the count is checked again after an
                    // /instance: prefix raises the minimum to four.
                    if (args.Length < argCount)
                        throw new InvalidOperationException($"Invalid count of command line arguments (should be at least {argCount}). Passed command line: {GetCommandLineArgs(args)}");

                    // For "/instance:A srv vm host", argCount becomes 4 and parsing starts at
                    // args[1]; the prefix value itself is not read here.
                    if (args[argIndex].StartsWith("/instance:"))
                    {
                        argCount++;
                        argIndex++;
                    }

                    if (args.Length < argCount)
                        throw new InvalidOperationException($"Invalid count of command line arguments (should be at least {argCount}). Passed command line: {GetCommandLineArgs(args)}");

                    using (new TimeMeter("Create plugin instance"))
                    {
                        plugin = new HyperVPlugin();
                    }

                    string server;
                    string vmId;
                    string hostId;

                    // In the "/console user password" form, user and password sit at argIndex+1
                    // and argIndex+2, and the plugin resolves them to a VM and its host.
                    if (args[argIndex].StartsWith("/console"))
                    {
                        argIndex++;
                        var user = args[argIndex++].TrimEnd(trimmingChars);
                        var password = args[argIndex].TrimEnd(trimmingChars);

                        var vmInfo = plugin.RunGuestConsole(user, password);
                        // No VM selected means no window is opened; the finally block still closes
                        // the plugin.
                        if (vmInfo == null)
                            return;

                        server = vmInfo.Host.ObjectName;
                        vmId = vmInfo.VmId.ToString();
                        hostId = vmInfo.Host.Id.ToString();
                    }
                    else
                    {
                        server = args[argIndex++].TrimEnd(trimmingChars);
                        vmId = args[argIndex++].TrimEnd(trimmingChars);
                        hostId = args[argIndex].TrimEnd(trimmingChars);
                    }

                    // The base name, server, vmId and hostId are joined, so "B", "hv01.lab", "v1"
                    // and "h1" give "B_hv01_lab_v1_h1" because spaces and dots become underscores;
                    // mapName keeps the dots.
                    var mutexName = string.Format("{0}_{1}_{2}_{3}", BaseMutexName, server, vmId, hostId).Replace(' ', '_').Replace('.', '_');
                    var mapName = string.Format("{0}_{1}_{2}", server, vmId, hostId);

                    // In the losing process, the message read from shared memory is the winner's
                    // process id, which is used to activate its main window before returning.
                    if (!IsSingleInstance(mutexName))
                    {
                        var message = SharedMemory.GetServerMessage(mapName);
                        if (!string.IsNullOrEmpty(message))
                        {
                            var processId = Convert.ToInt32(message);
                            var process = Process.GetProcessById(processId);
                            Utils.SetForegroundProcessMainWindow(process);
                        }
                        return;
                    }

                    var sd = new ServerDetails
                    {
                        Server = server,
                        VmId = vmId,
                        HostId = hostId,
                    };
                    try
                    {
                        // Runs on the thread pool and answers with this process's id, formatted
                        // with the invariant culture, until StopTokenSource is cancelled.
                        _taskSharedMemoryServer = Task.Run(() => SharedMemory.Server(mapName, Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture), StopTokenSource.Token));
                        using (_vmRdpclient = new VmRdpClientWindow(sd, plugin))
                        {
                            _vmRdpclient.Disconnected += VmRdpclientDisconnected;
                            // Ends the startup timing before the message loop, so the measurement
                            // leaves out the session itself.
                            tm.Dispose();
                            // Blocks until the RDP window closes, then the using block disposes
                            // it.
                            Application.Run(_vmRdpclient);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex);
                        MessageBox.Show(ex.Message, ProductInfo.GetGuestConsoleTitle(),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
                catch (InvalidOperationException ex) // catch exceptions that can occure while parsing command line args
                {
                    Log.Error(ex);
                    MessageBox.Show(ex.Message, ProductInfo.GetGuestConsoleTitle(),
                            MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                finally
                {
                    plugin?.Close();
                }
            }
        }

        /// <summary>
        /// Builds the command line for error messages, quoting any argument that contains one of
        /// the listed characters; ["srv", "a&amp;b"] becomes "srv \"a&amp;b\"".
        /// </summary>
        private static string GetCommandLineArgs(IEnumerable<string> args)
        {
            var charsToCheck = "!@#$%^&*()".ToCharArray();
            var sb = new StringBuilder();
            foreach (var arg in args)
                sb.Append((arg.IndexOfAny(charsToCheck) != -1 ? $"\"{arg}\"" : arg) + " ");
            return sb.ToString().TrimEnd();
        }

        #endregion

        #region Methods

        private static void VmRdpclientDisconnected(object sender,
            ExtendedDisconnectReasonCode reasonCode, string errorDescription)
        {
            // No-info and API-initiated disconnects are treated as normal ends of the session and
            // bring up no prompt.
            if (reasonCode == ExtendedDisconnectReasonCode.exDiscReasonNoInfo
                || reasonCode == ExtendedDisconnectReasonCode.exDiscReasonAPIInitiatedDisconnect)
                return;

            // Yes reconnects the same window; No closes it, which ends Application.Run in Main.
            if (MessageBox.Show(_vmRdpclient, $"{errorDescription}{Environment.NewLine}{"Do you want to reconnect?"}", _vmRdpclient.Text,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Warning) == DialogResult.Yes)
            {
                _vmRdpclient.Connect();
            }
            else
            {
                _vmRdpclient.Close();
            }
        }

        private static void ApplicationOnThreadException(object sender, ThreadExceptionEventArgs args)
        {
            var exception = args.Exception;
            // Cancellations are dropped silently; every other thread exception is logged and
            // shown.
            if (exception is OperationCanceledException)
                return;

            Log.Error(exception);
            MessageBox.Show(exception.Message, Resources.Unhandled_Thread_Exception, MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        private static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
        {
            var exception = (Exception) args.ExceptionObject;
            Log.Error(exception);

            MessageBox.Show(exception.Message, Resources.Unhandled_UI_Exception, MessageBoxButtons.OK,
                MessageBoxIcon.Error);
        }

        private static void ApplicationOnApplicationExit(object sender, EventArgs eventArgs)
        {
            // ReleaseMutex throws ApplicationException when this thread does not own the mutex,
            // for example after losing the single-instance check, so that case is ignored.
            try
            {
                _mutex?.ReleaseMutex();
            }
            catch (ApplicationException)
            {
            }

            // The token is cancelled before the wait so the server loop can return. A
            // Win32Exception with the one HResult compared here is tolerated, and any other
            // failure is rethrown.
            StopTokenSource.Cancel();
            try
            {
                _taskSharedMemoryServer?.WaitFinished();
            }
            catch (Exception ex)
            {
                var win32Ex = ex as Win32Exception;
                if (win32Ex == null || win32Ex.HResult != Win32Errors.GetHRFromWin32Error(0x80004005u))
                    throw;
            }
        }

        private static bool IsSingleInstance(string mutexName)
        {
            // Created without initial ownership; WaitOne(0) tries to take it without blocking, and
            // true means this process is the first for the name.
            _mutex = new Mutex(false, mutexName);
            GC.KeepAlive(_mutex);

            try
            {
                return _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned wait still grants ownership to this thread, so it is released and
                // taken again with a fresh non-blocking wait.
                _mutex.ReleaseMutex();
                return _mutex.WaitOne(0, false);
            }
        }

        #endregion
    }
}
