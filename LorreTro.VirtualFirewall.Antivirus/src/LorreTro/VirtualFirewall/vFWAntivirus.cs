using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using DiscUtils;
using DiscUtils.Ntfs;
using LorreTro.CommonHelpers;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The scan of a VM: its virtual hard disks are opened on the host, every NTFS volume on them
    /// is walked, and each selected file is swept by the engine. An infected file is moved into
    /// the volume's quarantine folder under the same path. A running machine holds its disks, so
    /// they are read from a checkpoint taken for the scan, and nothing on them is moved; the
    /// checkpoint is removed afterwards when asked for.
    /// </summary>
    public unsafe partial class vFWAntivirus
    {
        int FilesScanned;
        int ThreatsFound;

        static vFWAntivirus()
        {
            // The VHD and VHDX formats are assemblies of their own, which VirtualDisk.OpenDisk finds
            // only once registered.
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhdx.Disk).Assembly);
        }

        public static void SetUnhandledExceptionHandler()
        {
            AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
                ExceptionPolicy.HandleException(e.ExceptionObject as Exception ?? new Exception(Convert.ToString(e.ExceptionObject)));
        }

        void WorkingThreadMethod(object obj)
        {
            VMInformation vm = (VMInformation)obj;
            bool completed = true;
            FilesScanned = ThreatsFound = 0;
            try
            {
                ManagementObject snapshot = null;
                bool inUse = vm.Running;
                IEnumerable<string> disks;
                if (inUse)
                {
                    if (vm.CreateSnapshot() && vm.RenameLastVirtualSystemSnapshot(null, "Anti-Malware Scan " + DateTime.Now))
                        snapshot = vm.GetLastVirtualSystemSnapshot(null);
                    disks = snapshot != null ? vm.GetSnapshotDrivesPaths(snapshot) : new List<string>();
                }
                else
                {
                    disks = vm.GetVirtualDisksPath(null);
                }

                foreach (string vhd in disks)
                {
                    if (!(completed = ScanDisk(vhd, inUse ? FileAccess.Read : FileAccess.ReadWrite, vm.Extensions)))
                        break;
                }

                if (snapshot != null && vm.RemoveSnapshot)
                    vm.RemoveVirtualSystemSnapshot(snapshot);
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException) return;
                ExceptionPolicy.HandleException(ex);
                WriteLog("Scan failed: " + ex.Message);
            }

            // A stopped scan was reported by Stop.
            if (completed)
            {
                CurrentState = AVState.Completed;
                OutputAllLogs("Anti-Malware Scan completed.", string.Format("{0} files scanned, {1} threats found.", FilesScanned, ThreatsFound));
            }
            if (OnScanComplete != null) OnScanComplete(vm.Id);
        }

        /// <summary>
        /// Scans the NTFS volumes of one disk; false once a stop is asked for.
        /// </summary>
        bool ScanDisk(string vhd, FileAccess access, string extensions)
        {
            try
            {
                using (VirtualDisk disk = VirtualDisk.OpenDisk(HostFiles.LocalPath(VMInfo.HVInfo.Name, vhd), access))
                {
                    if (disk == null)
                    {
                        WriteLog(string.Format("Could not open vhd: {0}", vhd));
                        return true;
                    }
                    foreach (LogicalVolumeInfo volume in new VolumeManager(disk).GetLogicalVolumes())
                    {
                        using (Stream volumeStream = volume.Open())
                        {
                            if (!NtfsFileSystem.Detect(volumeStream)) continue;
                            using (NtfsFileSystem fs = new NtfsFileSystem(volumeStream))
                            {
                                fs.NtfsOptions.HideHiddenFiles = false;
                                fs.NtfsOptions.HideSystemFiles = false;
                                if (!ScanFileSystem(fs, vhd, volume.Identity, extensions)) return false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException) throw;
                ExceptionPolicy.HandleException(ex);
                WriteLog(string.Format("Could not scan vhd: {0}. {1}", vhd, ex.Message));
            }
            return true;
        }

        /// <summary>
        /// Scans the files of a directory and then its subdirectories, but for the quarantine and
        /// reparse points; false once a stop is asked for. The lists are read before anything is
        /// moved into the quarantine.
        /// </summary>
        bool ScanFileSystem(IFileSystem fs, string vhd, string volumeIdentity, string root, string Extensions)
        {
            foreach (string entry in fs.GetFileSystemEntries(root).ToList())
            {
                if (!Proceed()) return false;
                ScanFileInfo(vhd, new LorreTro.ImageTools.Ntfs.NtfsFileInfo(fs, volumeIdentity, entry), Extensions);
            }
            foreach (string directory in fs.GetDirectories(root).ToList())
            {
                if (directory.Contains(QARStorage()) || (fs.GetAttributes(directory) & FileAttributes.ReparsePoint) != 0) continue;
                if (!ScanFileSystem(fs, vhd, volumeIdentity, directory, Extensions)) return false;
            }
            return true;
        }

        bool ScanFile(IFileSystem fs, string vhd, string volumeIdentity, string path, string extension)
        {
            if (!CheckExtension(path, extension)) return true;

            int threats;
            using (Stream stream = fs.OpenFile(path, FileMode.Open, FileAccess.Read))
            {
                threats = Anti.CAntivir.SweepStream(AVEngine, path, stream);
            }
            FilesScanned++;
            if (threats == 0) return true;

            ThreatsFound++;
            string quarantined = Path.Combine(QARStorage(), path.TrimStart('\\', '/'));
            if (fs.CanWrite)
            {
                fs.CreateDirectory(Path.GetDirectoryName(quarantined));
                fs.MoveFile(path, quarantined, true);
                WriteLog(string.Format("File {2} on vhd: {0}, volume: {1} moved to quarantine: {3}", vhd, volumeIdentity, path, quarantined));
            }
            else
            {
                WriteLog(string.Format("File {2} on vhd: {0}, volume: {1} left in place: the disk is in use", vhd, volumeIdentity, path));
            }
            return true;
        }

        bool Proceed() => ScanSteps.Proceed(ref CurrentState, StopEvent, PauseEvent, PausedEvent, ResumeEvent, ResumedEvent);

        void WriteLog(string text) => ScanSteps.WriteLog(LogBuffer, text);

        void OutputAllLogs(string message, string details) =>
            ScanSteps.OutputAllLogs(LogBuffer, string.Format("VM: {0} ({1}).", VMInfo.Name, VMInfo.Id), VMInfo.Id, message, details);

        protected virtual void Dispose(bool disposing)
        {
            if (AVEngine != null)
            {
                UnsafeNativeMethods.DestructAntivir(AVEngine);
                UnsafeNativeMethods.delete(AVEngine);
                AVEngine = null;
            }
            if (disposing)
            {
                foreach (EventWaitHandle handle in new[] { StopEvent, PauseEvent, PausedEvent, ResumeEvent, ResumedEvent })
                    handle.Close();
            }
        }

        ~vFWAntivirus()
        {
            Dispose(false);
        }
    }
}
