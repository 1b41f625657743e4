/*
 * Runs an anti-malware scan of a guest VM on a background thread, using the same kind of unmanaged
 * engine object and event set as the host scanner. Start stores the extension filter and the
 * snapshot-removal flag on VMInfo, then passes VMInfo to WorkingThreadMethod. Pause, Resume and
 * Stop signal the worker through auto-reset events, and Pause and Resume wait up to 30 seconds for
 * a reply. Per-file scanning goes through ScanFileInfo, which drops marked paths, directories and
 * reparse points before handing a file to ScanFile. It logs unexpected failures instead of passing
 * them on.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.ServiceModel;
using LorreTro.ImageTools;
using DiscUtils;
using LorreTro.VirtualFirewall.Diagnostic;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using System.IO;
using LorreTro.CommonHelpers;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LorreTro.VirtualFirewall
{
    #region Guest VM

    public delegate void OnScanCompleteDelegate(Guid vmId);

    public unsafe partial class vFWAntivirus : IDisposable
    {
        Thread WorkingThread;

        EventWaitHandle StopEvent = null;

        EventWaitHandle PauseEvent = null;
        EventWaitHandle PausedEvent = null;

        EventWaitHandle ResumeEvent = null;
        EventWaitHandle ResumedEvent = null;

        Mutex PauseMutex = null;
        Mutex InitMutex = null;

        /// <summary>
        /// Set once by the constructor; it is null if the native allocation returned null.
        /// </summary>
        unsafe Anti.CAntivir* AVEngine;

        /// <summary>
        /// Written by caller threads through Start and Stop.
        /// </summary>
        AVState CurrentState;

        VMInformation VMInfo;

        // Log
        StringBuilder LogBuffer;

        // Events
        public OnScanCompleteDelegate OnScanComplete;

        #region Utility functions

		/// <summary>
		/// Starts the recursive scan at the file system's root directory.
		/// </summary>
		bool ScanFileSystem (IFileSystem fs, string vhd, string volumeIdentity, string Extensions)
		{
			return ScanFileSystem (fs, vhd, volumeIdentity, fs.Root.FullName, Extensions);
		}

        /// <summary>
        /// Returns ScanFile's result for a plain file and true in every other case, including
        /// skipped paths and errors. Only ScanFile can therefore make it return false.
        /// </summary>
        bool ScanFileInfo(string vhd, LorreTro.ImageTools.Ntfs.NtfsFileInfo fileInfo, string extension)
        {
            IFileSystem fs = fileInfo.fs;
            string volumeIdentity = fileInfo.volId;
            string dirpath = fileInfo.path;

            // Any path containing the marker string is skipped without reading its attributes.
            if (dirpath.Contains(QARStorage()))
                return true;

            try
            {
                int attribs = (int)fs.GetAttributes(dirpath);

                // Only plain files are scanned; directories and reparse points count as success.
                if ((attribs & (int)FileAttributes.Directory) == 0
                    && (attribs & (int)FileAttributes.ReparsePoint) == 0)
                {
                    return this.ScanFile(fs, vhd, volumeIdentity, dirpath, extension);
                }

                return true;
            }
            catch (FileNotFoundException)
            {
                // A missing file is not treated as an error.
                return true;
            }
            catch (Exception ex)
            {
                string exceptionMessage;

                // Other failures go to the exception policy, to the shared logger tagged with the
                // VM's name and Id, and to the scan log, then the method returns true.
                ExceptionPolicy.HandleException(ex);
                exceptionMessage = string.Format("Could not scan file {2} on vhd: {0}, volume: {1}", vhd, volumeIdentity, dirpath);

                Logger.Write(string.Format("VM: {0} ({1}). {2}.", VMInfo.Name, VMInfo.Id, exceptionMessage));

                WriteLog(exceptionMessage);
            }

            return true;
        }

        /// <summary>
        /// Same rules as the host scanner: a null or empty filter accepts everything. Otherwise the
        /// text after the last dot is compared with each comma-separated entry, either exactly
        /// (ignoring case) or, for an entry with '?' and equal length, as a regex. Example: "txt,"
        /// against "readme" gives an empty extension, and the trailing empty entry matches it, so
        /// the result is true.
        /// </summary>
        bool CheckExtension(string fileName, string extension)
        {
            if (String.IsNullOrEmpty(extension))
                return true;

            String[] extensions = extension.Split(',');
            int findExt = fileName.LastIndexOf('.');
            String strExtension = "";
            if (findExt > -1)
            {
                strExtension = fileName.Substring(findExt + 1);
            }

            for (int i = 0; i < extensions.Length; i++)
            {
                String extIterator = extensions[i];

                if (string.Compare(extIterator, strExtension, true) == 0)
                {
                    return true;
                }
                else if (extIterator.Contains("?") && extIterator.Length == strExtension.Length)
                {
                    string wildCard = extIterator.Replace('?', '.');
                    if (Regex.IsMatch(strExtension, wildCard, RegexOptions.IgnoreCase))
                        return true;
                }
                else if (String.IsNullOrEmpty(extIterator) && String.IsNullOrEmpty(strExtension))
                {
                    return true;
                }
            }

            
            return false;
        }

        /// <summary>
        /// ScanFileInfo skips any path containing this string.
        /// </summary>
        string QARStorage()
        {
            return "galtavex.QAR";
        }

        #endregion

        /// <summary>
        /// Copies the native text up to its terminating null into LogBuffer.
        /// </summary>
        private unsafe void AddLogString(char* b)
        {
            LogBuffer.Append(new string(b));
        }

        public unsafe vFWAntivirus(VMInformation vmInfo, OnScanCompleteDelegate onCompleteCallback)
        {
            LogBuffer = new StringBuilder();
            VMInfo = vmInfo;

            OnScanComplete = onCompleteCallback;

            Anti.CAntivir* createdAV;
            
            // Allocates 72 bytes with the native allocator and constructs the engine in place. If
            // construction throws, the block is released and the exception is rethrown.
            Anti.CAntivir* item = (Anti.CAntivir*)UnsafeNativeMethods.@new(72u);
            try
            {
                if ((IntPtr)item != (IntPtr)0)
                {
                    createdAV = UnsafeNativeMethods.ConstructAntivir(item);
                }
                else
                    createdAV = (Anti.CAntivir*)0;
            }
            catch
            {
                UnsafeNativeMethods.delete((void*)item);
                throw;
            }
            AVEngine = createdAV;
            AddLogStringDelegate addLogStringDelegate = AddLogString;
            // The GC handle keeps the delegate alive while the engine holds its function pointer,
            // which is written into the engine object at byte offset 4.
            GCHandle.Alloc((object)addLogStringDelegate);
            IntPtr intPtr = Marshal.GetFunctionPointerForDelegate((Delegate)addLogStringDelegate);
            CurrentState = AVState.Ready;
            *(IntPtr*)((byte*)AVEngine + 4) = intPtr;
            // Initialize events
            StopEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            // Every event is auto-reset and starts unsignalled, so each Set releases a single
            // wait.
            PauseEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            ResumeEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            ResumedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
            PausedEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        }

        /// <summary>
        /// The first argument becomes VMInfo.Extensions. A null or empty second argument means
        /// false. Otherwise Boolean.Parse accepts only "true" or "false", ignoring case and
        /// surrounding whitespace, and throws FormatException for anything else. From Running it
        /// returns false, and from Paused it delegates to Resume.
        /// </summary>
        public bool Start(string reason, string removeSnapshot)
        {
            AVState avState = CurrentState;

            if (avState == AVState.Completed || avState == AVState.Ready)
            {
                CurrentState = AVState.Running;
                WorkingThread = new Thread(WorkingThreadMethod);
                VMInfo.Extensions = reason;

                if (String.IsNullOrEmpty(removeSnapshot))
                    VMInfo.RemoveSnapshot = false;
                else
                    VMInfo.RemoveSnapshot = Boolean.Parse(removeSnapshot);
                WorkingThread.Start((object)VMInfo);
                OutputAllLogs("Anti-Malware Scan started.", "");
                return true;
            }

            if (avState == AVState.Running)
            {
                return false;
            }
            if (avState == AVState.Paused)
            {
                return Resume("");
            }
            return false;
        }

        /// <summary>
        /// Signals PauseEvent and waits up to 30 seconds for PausedEvent. On timeout it returns
        /// false without logging. CurrentState is left unchanged.
        /// </summary>
        public bool Pause(string reason)
        {
            bool result = false;

            PauseEvent.Set();

            if (PausedEvent.WaitOne(30000))
            {
                result = true;
                PausedEvent.Reset();
                OutputAllLogs("Anti-Malware Scan paused.", "");
            }

            return result;
        }

        /// <summary>
        /// Mirrors Pause, using ResumeEvent and ResumedEvent.
        /// </summary>
        public bool Resume(string reason)
        {
            bool result = false;

            ResumeEvent.Set();

            if (ResumedEvent.WaitOne(30000))
            {
                result = true;
                ResumedEvent.Reset();

                OutputAllLogs("Anti-Malware Scan resumed.", "");
            }

            return result;
        }

        /// <summary>
        /// Marks Completed immediately, without waiting for the worker thread to end.
        /// </summary>
        public bool Stop(string reason)
        {
            StopEvent.Set();

            CurrentState = AVState.Completed;
            OutputAllLogs("Anti-Malware Scan stopped.", "");
            return true;
        }

        public AVState GetCurrentState()
        {
            return CurrentState;
        }

        /// <summary>
        /// Runs the disposing path, then suppresses finalization since cleanup has already been
        /// done.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
