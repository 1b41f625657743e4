using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DiscUtils;
using LorreTro.Helpers;
using LorreTro.SysPrepUtils.ConfigHelpers;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using log4net;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Prepares the Windows of a stopped VM to generalize itself (sysprep) on its next start, and
    /// keeps the channel with the process that started the helper: a progress file (the percent
    /// done, as text) that it reads, and a stop file that it makes to cancel; both in the temp
    /// folder, named by the session id.
    /// </summary>
    public static class SysPrepPrepare
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Runs at the VM's next start, before logon (Setup\CmdLine with SetupType 2); sysprep
        /// turns the VM off when it is done.
        /// </summary>
        private const string SysprepCommandLine = @"cmd.exe /c %SystemRoot%\System32\Sysprep\sysprep.exe /generalize /oobe /shutdown /quiet";

        /// <summary>
        /// Written by sysprep into its folder when it generalized the system.
        /// </summary>
        private const string SysprepSucceededTag = "Sysprep_succeeded.tag";

        private static readonly TimeSpan SysprepTimeout = TimeSpan.FromHours(1);

        /// <summary>
        /// The percent reached at each step of a preparation.
        /// </summary>
        public enum SysPrepareProgress
        {
            NotStarted = 0,
            StatusReporterStart = 1,
            WindowsDetected = 5,
            DiskCopyStart = 50,
            DiskCopyCompleted = 100
        }

        /// <summary>
        /// The exit code of the helper: 0, ERROR_CANCELLED, or the ErrorCode of the failure.
        /// </summary>
        public static class ExitCodeHelper
        {
            public const int Ok = 0;
            public const int Canceled = 1223;

            public static int GetFailedExitCode(ErrorCode errorCode)
            {
                return (int)errorCode;
            }

            public static ErrorCode GetDetailedIoErrorCode(IOException ex)
            {
                if (ex.IsDiskFull())
                    return ErrorCode.CopyFilesIODiskFull;
                if (ex.IsSharingViolation())
                    return ErrorCode.CopyFilesIOSharingViolation;
                if (ex.IsLockViolation())
                    return ErrorCode.CopyFilesIOLockViolation;
                if (ex.IsFileNotFound())
                    return ErrorCode.CopyFilesIOFileNotFound;
                if (ex.IsFileExists())
                    return ErrorCode.CopyFilesIOFileExists;
                return ErrorCode.CopyFilesIOFailed;
            }
        }

        public static string GetUidStopFileName(Guid uid)
        {
            return Path.Combine(Path.GetTempPath(), $"{uid:B}.stop");
        }

        public static string GetUidProgressFileName(Guid uid)
        {
            return Path.Combine(Path.GetTempPath(), $"{uid:B}.progress");
        }

        public static bool CheckStopFile(Guid uid)
        {
            return File.Exists(Environment.ExpandEnvironmentVariables(GetUidStopFileName(uid)));
        }

        public static void ReportProgress(Guid uid, SysPrepareProgress progress)
        {
            ReportProgress(uid, (int)progress);
        }

        public static void ReportProgress(Guid uid, int percent)
        {
            try
            {
                File.WriteAllText(GetUidProgressFileName(uid), percent.ToString(CultureInfo.InvariantCulture));
            }
            catch (IOException ex)
            {
                // The reader may hold the file for a moment; the next report writes it again.
                Log.DebugFormat("Progress {0}% not written: {1}", percent, ex.Message);
            }
        }

        /// <summary>
        /// Shuts the guest down, or turns the VM off when the guest does not shut down.
        /// </summary>
        public static void ShutdownOrStopVm(Guid uid, ManagementObject vm, CancellationToken ct)
        {
            var virtualMachine = new VirtualMachine(vm);
            bool stopped;
            try
            {
                stopped = virtualMachine.ShutdownVmAsync("System preparation", default(TimeSpan), ct).GetResult();
            }
            catch (InvalidOperationException ex)
            {
                Log.WarnFormat("Guest shutdown of VM '{0}' failed: {1}", virtualMachine.VmId, ex.Message);
                stopped = false;
            }

            if (stopped)
                return;

            Log.InfoFormat("VM '{0}' did not shut down; turning it off", virtualMachine.VmId);
            if (!virtualMachine.RunActionAndWaitForState(virtualMachine.StopVmAsync(), state => state.IsPowerOff(), ct).GetResult())
                throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepVmCouldNotBeTurnedOff, "VMId", virtualMachine.VmId.ToString("B")));
        }

        /// <summary>
        /// Sets the Windows on the volume to run sysprep at its next start, starts the VM and waits
        /// until sysprep has turned it off.
        /// </summary>
        public static void SystemPrepare(Guid uid, IReadOnlyList<string> vhds, Guid diskGuid, Guid volumeId, string winDir, ManagementObject vm, bool skipRearm, CancellationToken ct, bool templateStorage)
        {
            var first = (int)SysPrepareProgress.WindowsDetected;
            var last = (int)(templateStorage ? SysPrepareProgress.DiskCopyStart : SysPrepareProgress.DiskCopyCompleted);
            var step = (last - first) / 4;

            // Paths in the image, relative to its root.
            var windows = winDir.Trim('\\', '/');
            var configDir = Path.Combine(windows, "System32", "config");
            var sysprepDir = Path.Combine(windows, "System32", "Sysprep");
            var localDir = Path.Combine(Path.GetTempPath(), uid.ToString("N"));
            Directory.CreateDirectory(localDir);
            try
            {
                List<ImageFileInfo> system = null, software = null;
                OnWindowsVolume(vhds, diskGuid, volumeId, fs =>
                {
                    if (!fs.FileExists(Path.Combine(sysprepDir, "sysprep.exe")))
                        throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepExeIsNotAvailabeOnGuestMachine, "Path", Path.Combine(sysprepDir, "sysprep.exe")));
                    system = DownloadRegistry(fs, configDir, "SYSTEM", localDir, ErrorCode.DownloadSystemRegistry);
                    software = DownloadRegistry(fs, configDir, "SOFTWARE", localDir, ErrorCode.DownloadSoftwareRegistry);
                    if (fs.FileExists(Path.Combine(sysprepDir, SysprepSucceededTag)))
                        fs.DeleteFile(Path.Combine(sysprepDir, SysprepSucceededTag));
                });
                ReportProgress(uid, first + step);
                ct.ThrowIfCancellationRequested();

                PrepareRegistry(uid, system[0].LocalFileName, software[0].LocalFileName, skipRearm);
                OnWindowsVolume(vhds, diskGuid, volumeId, fs =>
                {
                    fs.UploadRegistryFiles(system);
                    if (skipRearm)
                        fs.UploadRegistryFiles(software);
                });
                ReportProgress(uid, first + 2 * step);
                ct.ThrowIfCancellationRequested();

                RunSysprep(vm, ct);
                ReportProgress(uid, first + 3 * step);

                var succeeded = false;
                OnWindowsVolume(vhds, diskGuid, volumeId, fs => succeeded = fs.FileExists(Path.Combine(sysprepDir, SysprepSucceededTag)));
                if (!succeeded)
                    throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepFailedSeeLogForDetails, "Log", Path.Combine(sysprepDir, "Panther", "setuperr.log")));
                ReportProgress(uid, last);
            }
            finally
            {
                Directory.Delete(localDir, true);
            }
        }

        /// <summary>
        /// Copies the VM's virtual hard disks into the folder, the progress going from start to end.
        /// </summary>
        public static void CopyDiskFiles(string dir, Guid vmId, Guid uid, SysPrepareProgress start, SysPrepareProgress end, CancellationToken ct)
        {
            var disks = VirtCommonHelper.GetVmHardDiskPaths(WmiHelper.GetLocalVirtualizationScope(), vmId, false);
            ReportProgress(uid, start);
            for (var i = 0; i < disks.Count; i++)
            {
                ct.ThrowIfCancellationRequested();
                var source = new FileInfo(disks[i]);
                var destination = new FileInfo(Path.Combine(dir, source.Name));
                var number = i + 1;
                var progress = new Progress<int>(p => ReportProgress(uid, (int)start + ((int)end - (int)start) * LorreTro.Helpers.Utils.CalcCurrentProgress(p, number, disks.Count) / 100));
                Log.InfoFormat("Copying disk '{0}' to '{1}'", source.FullName, destination.FullName);
                try
                {
                    FileUtilities.CopyFile(source, destination, CopyFileFlags.FailIfExists, ct, progress);
                }
                catch (IOException ex)
                {
                    throw new LorreTroException(new ErrorInfo(ExitCodeHelper.GetDetailedIoErrorCode(ex), ex, "Source", source.FullName, "Destination", destination.FullName, "Error", ex.Message), ex);
                }
            }
            ReportProgress(uid, end);
        }

        private static void OnWindowsVolume(IReadOnlyList<string> vhds, Guid diskGuid, Guid volumeId, Action<IFileSystem> action)
        {
            var found = false;
            SystemInformation.PerformActionOnVolume(vhds, diskGuid, volumeId, (fs, file) =>
            {
                found = true;
                action(fs);
            });
            if (!found)
                throw new LorreTroException(new ErrorInfo(ErrorCode.WindowsNotFound, "DiskGuid", diskGuid.ToString("B"), "VolumeGuid", volumeId.ToString("B")));
        }

        private static List<ImageFileInfo> DownloadRegistry(IFileSystem fs, string configDir, string hive, string localDir, ErrorCode errorCode)
        {
            try
            {
                return new List<ImageFileInfo>(fs.DownloadRegistryFiles(configDir, hive, localDir, true));
            }
            catch (IOException ex)
            {
                throw new LorreTroException(new ErrorInfo(errorCode, ex, "Path", Path.Combine(configDir, hive), "Error", ex.Message), ex);
            }
        }

        /// <summary>
        /// Loads the image's hives: checks its Windows can run sysprep and is not in setup, sets
        /// sysprep to run at the next start and, with skipRearm, keeps the activation clock.
        /// </summary>
        private static void PrepareRegistry(Guid uid, string systemFile, string softwareFile, bool skipRearm)
        {
            try
            {
                using (var software = new OfflineRegistryHive(softwareFile, $"SysPrep_SOFTWARE_{uid:N}"))
                {
                    using (var currentVersion = software.OpenSubKey(@"Microsoft\Windows NT\CurrentVersion", false))
                    {
                        Version version;
                        if (!currentVersion.ExistsKey() || !Converter.TryParseVersion(currentVersion.GetNullableValue("CurrentVersion") as string, out version))
                            throw new LorreTroException(new ErrorInfo(ErrorCode.VersionNotDetected, "File", softwareFile));
                        if (version < new Version(6, 0))
                            throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepUnsupportedWindowsVersion, "Version", version.ToString()));
                    }

                    if (skipRearm)
                        using (var protection = software.OpenSubKey(@"Microsoft\Windows NT\CurrentVersion\SoftwareProtectionPlatform", true))
                            protection.SetValue("SkipRearm", 1);
                }

                using (var system = new OfflineRegistryHive(systemFile, $"SysPrep_SYSTEM_{uid:N}"))
                using (var setup = system.OpenSubKey("Setup", true))
                {
                    if (Convert.ToInt32(setup.GetNullableValue("SystemSetupInProgress") ?? 0) != 0)
                        throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepSetupInProgress, "File", systemFile));
                    if (Convert.ToInt32(setup.GetNullableValue("OOBEInProgress") ?? 0) != 0)
                        throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepOOBEInProgress, "File", systemFile));
                    setup.SetValue("SetupType", 2);
                    setup.SetValue("CmdLine", SysprepCommandLine);
                }
            }
            catch (Exception ex) when (ex is Win32Exception || ex is TypeLoadException)
            {
                // The hive did not load (no privilege, not a hive, or no Windows registry API).
                throw new LorreTroException(new ErrorInfo(ErrorCode.RegistryFileNotMounted, ex, "Error", ex.Message), ex);
            }
        }

        /// <summary>
        /// Starts the VM and waits until sysprep turns it off.
        /// </summary>
        private static void RunSysprep(ManagementObject vm, CancellationToken ct)
        {
            var virtualMachine = new VirtualMachine(vm);
            if (!virtualMachine.StartVmAsync().GetResult())
                throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepStartVmFailed, "VMId", virtualMachine.VmId.ToString("B")));

            var timeout = Task.Delay(SysprepTimeout, ct).ContinueWith(t => false, TaskContinuationOptions.ExecuteSynchronously);
            if (!virtualMachine.RunActionAndWaitForState(timeout, state => state.IsPowerOff(), ct).GetResult())
                throw new LorreTroException(new ErrorInfo(ErrorCode.SysprepTimeout, "VMId", virtualMachine.VmId.ToString("B")));
        }
    }
}
