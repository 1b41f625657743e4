/*
 * Two helpers for transfer disks: one reports whether the WMI virtualization v2 namespace can be
 * reached on this machine, the other creates a dynamically expanding .vhdx file through the image
 * management service. Creation failures reach the caller as InvalidOperationException with the
 * cause kept inside.
 */
using System;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using LorreTro.WMI.Exceptions;

namespace LorreTro.Manager.Interfaces
{
    public static class TransferDiskHelper
    {
        public static bool IsVirtualizationV2NamespaceExist()
        {
            // Hosts older than Windows Server 2012 get false without any WMI connection attempt.
            if (!Environment.OSVersion.Version.IsAtLeastWin2012())
                return false;

            try
            {
                // Only whether the scope can be obtained matters; the scope itself is discarded,
                // and exceptions other than WmiManagementException propagate.
                WmiHelper.GetScope(null, WmiConnectionType.VirtualizationV2);
                return true;
            }
            catch (WmiManagementException)
            {
                return false;
            }
        }

        public static void CreateVhdxDisk(string transferDiskPath, int diskSizeGb = 128)
        {
            try
            {
                using (var imageManagementService = new ImageManagementService(WmiHelper.GetLocalVirtualizationScope()))
                {
                    // Create new .vhdx disk
                    var diskInfo = new ResourceDiskInfo(transferDiskPath, diskSizeGb, VirtualHardDiskFormat.Vhdx, VirtualHardDiskType.DynamicallyExpanding);
                    // Blocks until the WMI job ends; any return code other than Completed counts
                    // as failure.
                    var result = imageManagementService.CreateVirtualHardDiskAsync(diskInfo).GetResult();
                    if (result.WmiReturnCode != WmiReturnCode.Completed)
                        throw new System.InvalidOperationException(string.Format("CreateVirtualHardDiskAsync failed with error: {0}", result.WmiReturnCode));
                }
            }
            catch (Exception e)
            {
                // Also catches the exception thrown just above and wraps it again, so every
                // message names the disk path.
                throw new System.InvalidOperationException(string.Format("Failed to create vhdx transfer disk: '{0}'. Error: {1}", transferDiskPath, e.Message), e);
            }
        }
    }
}
