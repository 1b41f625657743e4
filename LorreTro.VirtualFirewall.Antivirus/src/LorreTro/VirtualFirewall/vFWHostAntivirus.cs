using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Threading;
using LorreTro.CommonHelpers;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// The scan of the Hyper-V host: every file of its local fixed drives is swept by the engine,
    /// and an infected one is moved into the quarantine folder at the root of its drive, under
    /// the same path.
    /// </summary>
    public unsafe partial class vFWHostAntivirus
    {
        int FilesScanned;
        int ThreatsFound;

        /// <summary>The roots of the host's local fixed drives.</summary>
        List<string> GetHostDrives()
        {
            List<string> drives = new List<string>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(HVInfo.CIMScope, new ObjectQuery("SELECT DeviceID FROM Win32_LogicalDisk WHERE DriveType = 3")))
            using (ManagementObjectCollection disks = searcher.Get())
            {
                foreach (ManagementObject disk in disks)
                    drives.Add(disk["DeviceID"] + "\\");
            }
            return drives;
        }

        /// <summary>
        /// Scans the files of a directory and then its subdirectories, but for the quarantine and
        /// reparse points; false once a stop is asked for.
        /// </summary>
        bool ScanDirectory(string drive, string directory, string extensions)
        {
            foreach (string file in Directory.GetFiles(directory))
            {
                if (!Proceed()) return false;
                ScanFile(drive, file, extensions);
            }
            foreach (string subdirectory in Directory.GetDirectories(directory))
            {
                if (subdirectory.Contains(QARStorage()) || (File.GetAttributes(subdirectory) & FileAttributes.ReparsePoint) != 0) continue;
                if (!ScanDirectory(drive, subdirectory, extensions)) return false;
            }
            return true;
        }

        void ScanFile(string drive, string file, string extensions)
        {
            if (!CheckExtension(file, extensions)) return;
            try
            {
                int threats;
                using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    threats = Anti.CAntivir.SweepStream(AVEngine, file, stream);
                }
                FilesScanned++;
                if (threats == 0) return;

                ThreatsFound++;
                string quarantined = Path.Combine(Path.Combine(drive, QARStorage()), file.Substring(drive.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(quarantined));
                if (File.Exists(quarantined)) File.Delete(quarantined);
                File.Move(file, quarantined);
                WriteLog(string.Format("File {0} moved to quarantine: {1}", file, quarantined));
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException) throw;
                ExceptionPolicy.HandleException(ex);
                WriteLog(string.Format("Could not scan file {0}. {1}", file, ex.Message));
            }
        }

        bool Proceed() => ScanSteps.Proceed(ref CurrentState, StopEvent, PauseEvent, PausedEvent, ResumeEvent, ResumedEvent);

        void WriteLog(string text) => ScanSteps.WriteLog(LogBuffer, text);

        void OutputAllLogs(string message, string details) =>
            ScanSteps.OutputAllLogs(LogBuffer, string.Format("Host: {0}.", HVInfo.Name), HVInfo.ComputerId, message, details);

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

        ~vFWHostAntivirus()
        {
            Dispose(false);
        }
    }
}
