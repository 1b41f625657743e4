using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using LorreTro.WMI.Cluster;

using LorreTro.Helpers;
using LorreTro.FileLogger;
using LorreTro.WMI;
using LorreTro.SysPrepUtils;
using static LorreTro.SysPrepUtils.SysPrepPrepare;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;

using log4net;
using log4net.Config;

namespace LorreTro.SysPrepHelper
{
    using static LorreTro.SysPrepUtils.SysPrepPrepare.ExitCodeHelper;

    internal class Program
    {
        /* 14.30.СЕНТ.201413.2.6.08 */
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static Mutex _mutex;

        internal static int Main(string[] args)
        {
            #region установка обработчика для всех неотловленных исключений (делегата AppDomain.UnhandledException)
            AppDomain.CurrentDomain.UnhandledException += GlobalExceptionHandler;
            #endregion

            #region log file path init
            var logsFolder = Path.Combine(Utils.GetExecutingPath(), Constants.LogsFolderName);

            if (!Directory.Exists(logsFolder))
                Directory.CreateDirectory(logsFolder);

            GlobalContext.Properties["LogFileDir"] = logsFolder;
            GlobalContext.Properties["LogFileName"] = Path.Combine(logsFolder, Constants.LogFileName + ".txt");
            GlobalContext.Properties["Pid"] = Process.GetCurrentProcess().Id;
            #endregion

            #region - /* 20.18.АПР.201612.4.00.14 */ for prevent optimize assembly away directive in release build:
            var asm = new AssemblyInfoHelper(typeof(ExtendedLog4NetRollingFileAppender));
            XmlConfigurator.Configure();
            #endregion /* 20.18.АПР.201612.4.00.14 */

            var version = new AssemblyInfoHelper(typeof(Program));
            var runningProductName = version.Product;
            Log.InfoFormat("Start logging session on '{0}'. Product: '{1}'. Version: '{2}'", Environment.MachineName, runningProductName, version.AssemblyVersion);

            var exitCode = ExitCodeHelper.Ok;

            // NOTE: /* 30.СДУ.201417.1.2.02 */ - trimming parameters:
            var ignoredChars = new[] { ' ', '\t', '\r', '\n' };

            if (args.Length == 0)
                return Shutdown(exitCode);

            try
            {
                if (args.Length > 2)
                {
                    // NOTE: /* 30.СДУ.201417.1.2.02 */ - trimming parameters:
                    var vmIdParamName = args[0].Trim(ignoredChars);
                    var uid = new Guid(args[1].Trim(ignoredChars));
                    var accessObject = args[2].Trim(ignoredChars);

                    Log.Debug($"Session id: {uid}");

                    var cts = new CancellationTokenSource();
                    var ctsCompleted = new CancellationTokenSource();

                    /* 01.СДУ.201417.2.3.48 */
                    if (string.Compare(vmIdParamName, "/AddNode", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var nodeNameAsErrorMessage = $"node '{accessObject}'";
                        var opMessage = $"Add node to cluster {nodeNameAsErrorMessage}";
                        var opMessageErr = $"{opMessage} failed";

                        try
                        {
                            // попытаться подключить узел кластера:
                            if (ClusterHelper.AddNode(accessObject))
                            {
                                Log.Debug($"{opMessage} success.");
                                return Shutdown(exitCode);
                            }
                        }
                        catch (Exception ex)
                        {
                            var errorMessage = ErrorHelper.GetDetailedErrorMessage(ex, null).TrimEnd('\r', '\n');
                            Log.Debug(opMessageErr, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.ClusterAddNode, new[] { "Node", accessObject, "Error", errorMessage, $"{opMessageErr}. Error: {errorMessage}" }), ex);
                        }

                        // The cluster refused the node.
                        throw new LorreTroException(new ErrorInfo(ErrorCode.ClusterAddNode, new[] { "Node", accessObject, opMessageErr }));
                    }

                    /* 01.СДУ.201417.2.3.48 */
                    if (string.Compare(vmIdParamName, "/RemoveNode", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var nodeNameAsErrorMessage = $"node '{accessObject}'";
                        var opMessage = $"Remove node to cluster {nodeNameAsErrorMessage}";
                        var opMessageErr = $"{opMessage} failed";

                        try
                        {
                            // попытаться отключить узел кластера:
                            if (ClusterHelper.RemoveNode(accessObject))
                            {
                                Log.Debug($"{opMessage} success.");
                                return Shutdown(exitCode);
                            }
                        }
                        catch (Exception ex)
                        {
                            var errorMessage = ErrorHelper.GetDetailedErrorMessage(ex, null).TrimEnd('\r', '\n');
                            Log.Debug(opMessageErr, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.ClusterRemoveNode, new[] { "Node", accessObject, "Error", errorMessage, $"{opMessageErr}. Error: {errorMessage}" }), ex);
                        }

                        // The cluster refused the node.
                        throw new LorreTroException(new ErrorInfo(ErrorCode.ClusterRemoveNode, new[] { "Node", accessObject, opMessageErr }));
                    }

                    /* 01.СДУ.201417.2.3.60 */
                    if (string.Compare(vmIdParamName, "/CheckAccess", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        var pathAsErrorMessage = $"object '{accessObject}'";
                        var opMessage = $"Check access to {pathAsErrorMessage}";
                        var opMessageErr = $"{opMessage} failed";

                        try
                        {
                            var createFolderIfNotExists = args.Skip(3).Any(a => string.Compare(a.Trim(ignoredChars), "/createDir", StringComparison.OrdinalIgnoreCase) == 0);

                            if (createFolderIfNotExists && !Directory.Exists(accessObject))
                                Directory.CreateDirectory(accessObject);

                            // проверить доступ (наличие) файла или папки
                            if (createFolderIfNotExists && Directory.Exists(accessObject) || !createFolderIfNotExists && File.Exists(accessObject))
                            {
                                Log.Debug($"{opMessage} success.");
                                return Shutdown(exitCode);
                            }

                            // file or directory not found, check access to parent dir:
                            var parentDir = Path.GetDirectoryName(accessObject);
                            if (!string.IsNullOrEmpty(parentDir) && Directory.Exists(parentDir))
                            {
                                var errorMessage = $"{opMessageErr}, but can access parent directory '{parentDir}'.";
                                Log.Debug(errorMessage);
                                throw new LorreTroException(new ErrorInfo(ErrorCode.ObjectNotFoundParentOk, new[] { "Path", accessObject, errorMessage }));
                            }
                            else
                            {
                                var errorMessage = $"{opMessageErr}. Object not found.";
                                Log.Debug(errorMessage);
                                throw new LorreTroException(new ErrorInfo(ErrorCode.ObjectNotFound, new[] { "Path", accessObject, errorMessage }));
                            }
                        }
                        catch (LorreTroException exc)
                        {
                            Log.Debug($"{exc.ErrorMessage}. Return code: {exc.LorreTroError}");
                            throw;
                        }
                        catch (Exception ex)
                        {
                            var errorMessage = ErrorHelper.GetDetailedErrorMessage(ex, null).TrimEnd('\r', '\n');
                            Log.Debug(opMessageErr, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.ObjectNotAccessible, new[] { "Path", accessObject, "Error", errorMessage, $"{opMessageErr}. Error: {errorMessage}" }), ex);
                        }
                    }

                    var stopFile = Environment.ExpandEnvironmentVariables(SysPrepPrepare.GetUidStopFileName(uid));
                    if (File.Exists(stopFile))
                        File.Delete(stopFile);

                    var verifyStopFileIsCreated = Task.Run(async () =>
                    {
                        try
                        {
                            while (true)
                            {
                                await Task.Delay(300, ctsCompleted.Token); /* 16/06/2016 */

                                /* check "stop file" created by VMS_SetupTask.Dispose(): */
                                if (SysPrepPrepare.CheckStopFile(uid))
                                {
                                    Log.DebugFormat("Stop file for '{0}' present. Cancel processing...", uid);

                                    cts.Cancel();

                                    break;
                                }
                            }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                    // No token here: work that ends before this task starts must not make it a cancel.
                    });

                    if (string.Compare(vmIdParamName, "/CopyFile", StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        if (args.Length < 4)
                            throw new LorreTroException(new ErrorInfo(ErrorCode.InvalidParameters, new[] { "Operation", "Copy file", "Count of arguments", args.Length.ToString(CultureInfo.InvariantCulture) }));

                        try
                        {
                            var progress = new Progress<int>();
                            var curProgress = 0;

                            progress.ProgressChanged += (sender, percent) =>
                            {
                                if (percent <= curProgress)
                                    return;

                                curProgress = percent;

                                SysPrepPrepare.ReportProgress(uid, curProgress);
                            };

                            var copyFile = Task.Run(() =>
                            {
                                try
                                {
                                    // NOTE: /* 30.СДУ.201417.1.2.02 */ - trimming parameters:
                                    var sourceFileName = accessObject;
                                    var destinationFileName = args[3].Trim(ignoredChars);

                                    if (!File.Exists(Environment.ExpandEnvironmentVariables(sourceFileName)))
                                        throw new FileNotFoundException(string.Format("Source file for copy operation: '{0}' is not found", sourceFileName), sourceFileName);

                                    var sourceFileInfo = new FileInfo(Environment.ExpandEnvironmentVariables(sourceFileName));
                                    var destFileInfo = new FileInfo(Environment.ExpandEnvironmentVariables(destinationFileName));

                                    Log.InfoFormat("Copying file from: '{0}' to '{1}'", sourceFileInfo.FullName, destFileInfo.FullName);
                                    if (!string.IsNullOrEmpty(destFileInfo.DirectoryName) && !Directory.Exists(destFileInfo.DirectoryName))
                                        Directory.CreateDirectory(destFileInfo.DirectoryName);

                                    FileUtilities.CopyFile(sourceFileInfo, destFileInfo, CopyFileFlags.FailIfExists, cts.Token, progress);

                                    Log.InfoFormat("File copied from: '{0}' to '{1}'", sourceFileInfo.FullName, destFileInfo.FullName);
                                }
                                catch (Exception ex)
                                {
                                    ErrorCode detailedErrorCode = ErrorCode.CopyFileFailed;
                                    var opMessageErr = "Copying file " + (ex is OperationCanceledException ? "canceled" : "failed");
                                    if (ex is OperationCanceledException)
                                        exitCode = ExitCodeHelper.Canceled;
                                    else if (ex is FileNotFoundException)
                                    {
                                        detailedErrorCode = ErrorCode.SourceFileNotExists;
                                        Log.ErrorFormat("{0} Error: {1}", opMessageErr, ex.Message);
                                    }
                                    else if (ex is UnauthorizedAccessException || ex is IOException)
                                    {
                                        var ex1 = ex as IOException;
                                        detailedErrorCode = ex1 != null ? ExitCodeHelper.GetDetailedIoErrorCode(ex1) : ErrorCode.IoError;
                                        Log.ErrorFormat("{0} Error: {1}", opMessageErr, ex.Message);
                                    }
                                    else
                                    {
                                        Log.Error(opMessageErr, ex);
                                    }
                                    exitCode = GetFailedExitCode(detailedErrorCode);
                                }
                                finally
                                {
                                    ctsCompleted.Cancel();
                                }
                            }, ctsCompleted.Token);

                            Task.WhenAll(verifyStopFileIsCreated, copyFile).WaitFinished();
                            cts.Token.ThrowIfCancellationRequested();
                        }
                        catch (OperationCanceledException)
                        {
                            exitCode = ExitCodeHelper.Canceled;
                        }
                        finally
                        {
                            SysPrepPrepare.ReportProgress(uid, SysPrepPrepare.SysPrepareProgress.NotStarted);
                        }
                        return Shutdown(exitCode);
                    }
                    
                    var sysPrepOnly = args.Skip(3).Any(a => string.Compare(a.Trim(ignoredChars), "/SysPrepOnly", StringComparison.OrdinalIgnoreCase) == 0);
                    var skipRearm = args.Skip(3).Any(a => string.Compare(a.Trim(ignoredChars), "/skipRearm", StringComparison.OrdinalIgnoreCase) == 0);
                    var skipSysPrep = args.Skip(3).Any(a => string.Compare(a.Trim(ignoredChars), "/skipSysPrep", StringComparison.OrdinalIgnoreCase) == 0);

                    var vmId = new Guid(vmIdParamName);
                    var scope = WmiHelper.GetLocalVirtualizationScope();

                    #region проверка доступа к папке задонной в параметрах запуска
                    if (!sysPrepOnly && !string.IsNullOrEmpty(accessObject))
                    {
                        Log.InfoFormat("Check access to template folder '{0}'", accessObject);

                        try
                        {
                            if (!Directory.Exists(accessObject))
                                Directory.CreateDirectory(accessObject);

                            var accessFile = Path.Combine(accessObject, $"{uid:B}.check.access");

                            using (File.Create(accessFile))
                            { }

                            try
                            {
                                if (File.Exists(accessFile))
                                    File.Delete(accessFile);
                            }
// ReSharper disable once EmptyGeneralCatchClause
                            catch
                            { }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            var err = "Access denied to template storage";
                            Log.Debug(err, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.ObjectAccessDenied, new[] { "Path", accessObject, "Error", ex.Message, "VMId", vmId.ToString("B"), "Account", Utils.GetCurrentUserAccount(), $"{err} '{accessObject}' using account '{Utils.GetCurrentUserAccount()}'. Possible trusted delegation for second hop is not allowed." }), ex);
                        }
                        catch (IOException ex)
                        {
                            const string err = "IO error during access to template storage";
                            Log.Debug(err, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.TemplateStorageIoError, new[] { "Path", accessObject, "Error", ex.Message, "VMId", vmId.ToString("B"), "Account", Utils.GetCurrentUserAccount(), $"{err} '{accessObject}' using account '{Utils.GetCurrentUserAccount()}'. Error: {ex.Message}" }), ex);
                        }
                        catch (Exception ex)
                        {
                            var err = "Failed to access template storage";
                            Log.Debug(err, ex);
                            throw new LorreTroException(new ErrorInfo(ErrorCode.TemplateStorageNotAccessible, new[] { "Path", accessObject, "Error", ex.Message, "VMId", vmId.ToString("B"), $"{err} '{accessObject}'. Error: {ex.Message}" }), ex);
                        }
                    }
                    #endregion

                    #region защита от повторного вызова
                    var singleInstance = $"{runningProductName}_{vmId}".Replace(' ', '_').Replace('.', '_');
                    if (!IsSingleInstance(singleInstance))
                        throw new LorreTroException(new ErrorInfo(ErrorCode.SysPrepInProgress, new[] { "Error", $"System preparation already runned for VM Id: '{vmId:B}'" }));
                    #endregion

                    Log.InfoFormat("VM Id: '{0:B}' system preparation started", vmId);

                    var vmPrepareImage = Task.Run(() =>
                    {
                        try
                        {
                            VmPrepareImage.Make(scope, vmId, uid, sysPrepOnly, skipRearm, skipSysPrep, cts.Token, accessObject);
                        }
                        catch (IOException ex)
                        {
                            throw new LorreTroException(new ErrorInfo(ErrorCode.VmIoError, new[] { "Error", ex.Message, "VMId", vmId.ToString("B"), $"IO error occurred during VM preparation. Error: {ex.Message}" }), ex);
                        }
                        finally
                        {
                            ctsCompleted.Cancel();
                        }
                    }, ctsCompleted.Token);

                    Task.WhenAll(verifyStopFileIsCreated, vmPrepareImage).WaitFinished();
                    cts.Token.ThrowIfCancellationRequested();

                    Log.InfoFormat("VM Id: '{0:B}' system preparation completed", vmId);
                }
                else
                {
                    throw new LorreTroException(new ErrorInfo(ErrorCode.InvalidParameters, new[] { "Count of arguments", args.Length.ToString(CultureInfo.InvariantCulture) }));
                }
            }
            catch (Exception ex)
            {
                var exLorreTro = ex as LorreTroException;
                var detailedErrorCode = exLorreTro?.Error.Code ?? ErrorCode.GenericError;

                var opMessageErr = $"System preparation {(ex is OperationCanceledException ? "cancelled" : "failed")}";
                if (ex is OperationCanceledException)
                    Log.Info(opMessageErr);
                else if (exLorreTro != null || ex is HyperVException || ex is InvalidOperationException)
                    Log.ErrorFormat("{0}. Error: {1}", opMessageErr, ErrorHelper.GetDetailedErrorMessage(ex, null).TrimEnd('\r', '\n'));
                else
                    Log.Error(ex);

                exitCode = ex is OperationCanceledException ? ExitCodeHelper.Canceled : GetFailedExitCode(detailedErrorCode);
            }

            return Shutdown(exitCode);
        }

        // ReSharper disable once InconsistentNaming
        private static int Shutdown(int exitCode)
        {
            Log.DebugFormat("Process exit code: {0} (0x{0:X8})", exitCode);
            LogManager.Shutdown();
            return exitCode;
        }

        private static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)  // Глобальный обработчик исключений
        {
            var ex = (Exception)args.ExceptionObject;
            Log.Error(ex);
        }

        private static bool IsSingleInstance(string mutexName)
        {
            _mutex = new Mutex(false, mutexName);
            GC.KeepAlive(_mutex);
            try
            {
                return _mutex.WaitOne(0, false);
            }
            catch (AbandonedMutexException)
            {
                _mutex.ReleaseMutex();
                return _mutex.WaitOne(0, false);
            }
        }
    }
}
