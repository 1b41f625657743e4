using System;
using System.IO;
using System.Management;
using System.Reflection;
using System.Threading;
using LorreTro.Helpers;
using LorreTro.SysPrepUtils;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;
using log4net;

namespace LorreTro.SysPrepHelper
{
    public static class VmPrepareImage
    {
        /* 14.30.СЕНТ.201413.2.6.08 */
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static void Make(ManagementScope scope, Guid vmId, Guid uid, bool sysPrepOnly, bool skipRearm, bool skipSysPrep, CancellationToken ct, string templateFolder)
        {
            using (var vm = VirtCommonHelper.GetVmById(scope, vmId, "Msvm_ComputerSystem"))
            using (var virtualMachine = new VirtualMachine(vm))
                if (!virtualMachine.IsStopped)
                {
                    SysPrepPrepare.ShutdownOrStopVm(uid, vm, ct);

                    SysPrepPrepare.ReportProgress(uid, SysPrepPrepare.SysPrepareProgress.StatusReporterStart);
                }

            // Disk files are copied only when sysPrepOnly is false and templateFolder is
            // non-empty; the same flag also goes to SystemPrepare.
            var templateStorageAvailable = !sysPrepOnly && !string.IsNullOrEmpty(templateFolder);

            if (!skipSysPrep)
            {
                var vmDiskList = new VmDiskList(scope, VirtCommonHelper.GetVmHardDiskPaths(scope, vmId, false));
                var vmSystem = new VmSystem(vmDiskList);
                try
                {
                    vmSystem.DiscoverWindows(true);
                }
                catch (IOException iex)
                {
                    Log.ErrorFormat("DiscoverWindows failed: {0}", iex.Message);
                    // Rethrow keeps the original stack after logging.
                    throw;
                }
                catch (WindowsNotFoundException wnex)
                {
                    Log.ErrorFormat("DiscoverWindows failed: {0}", wnex.LorreTroError);
                    throw;
                }

                // report progress:
                SysPrepPrepare.ReportProgress(uid, SysPrepPrepare.SysPrepareProgress.WindowsDetected);

                // A cancellation is honoured after detection and before any preparation step.
                ct.ThrowIfCancellationRequested();

                if (vmSystem.IsWindowsDetected)
                {
                    // If Windows is detected but the disk GUID or volume GUID is empty,
                    // SystemPrepare is skipped without an error.
                    if (Guid.Empty != vmSystem.WindowsDiskGuid && !string.IsNullOrEmpty(vmSystem.WindowsVolumeGuid))
                    {
                        // The VM handle from the first using block is already disposed here, so it
                        // is fetched again for SystemPrepare.
                        using (var vm = VirtCommonHelper.GetVmById(scope, vmId, "Msvm_ComputerSystem"))
                            SysPrepPrepare.SystemPrepare(uid, vmDiskList.VhdList, vmSystem.WindowsDiskGuid, Utils.GetVolumeIDFromVolumeName(vmSystem.WindowsVolumeGuid), vmSystem.WindowsDir, vm, skipRearm, ct, templateStorageAvailable);
                    }
                }
                else
                    throw new LorreTroException(new ErrorInfo(ErrorCode.WindowsNotFound, (Exception)null));
            }

            // This copy runs even when skipSysPrep skips detection and preparation.
            if (templateStorageAvailable)
            {
                // report progress:
                SysPrepPrepare.CopyDiskFiles(templateFolder, vmId, uid, SysPrepPrepare.SysPrepareProgress.DiskCopyStart, SysPrepPrepare.SysPrepareProgress.DiskCopyCompleted, ct);
            }
        }
    }
}
