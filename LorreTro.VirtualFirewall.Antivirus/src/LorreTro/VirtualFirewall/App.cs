/*
 * Runs an anti-malware scan of a Hyper-V host's drives on a background thread, built around an
 * engine object in unmanaged memory. The constructor creates the engine, hands it a callback into
 * AddLogString, and creates the auto-reset events. Start moves the state to Running and launches
 * WorkingThreadMethod with the extension filter. Pause, Resume and Stop signal the worker through
 * those events, and Pause and Resume wait up to 30 seconds for an acknowledgement. The worker
 * walks each host drive, then sets Completed and calls OnHostScanComplete with the host's
 * ComputerId.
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
using LorreTro.CommonHelpers;
using System.Management;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace LorreTro.VirtualFirewall
{
    /// <summary>
    /// Start treats Ready and Completed alike as states a new scan may begin from.
    /// </summary>
    public enum AVState
    {
        Completed = 3,
        Paused = 2,
        Running = 1,
        Ready = 0,
    }

    /// <summary>
    /// Takes a pointer to a null-terminated UTF-16 string, so AddLogString can be marshalled to a
    /// native function pointer with this signature.
    /// </summary>
    public unsafe delegate void AddLogStringDelegate(char* textData);

    public delegate void OnHostScanCompleteDelegate(Guid hvId);

    #region Host Engine

    public partial class vFWHostAntivirus : IDisposable
    {
        Thread WorkingThreadHost;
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
        /// Written by caller threads (Start, Stop) and by the worker thread when a scan completes.
        /// </summary>
        AVState CurrentState;

        HyperVInformation HVInfo;

        bool Scheduled;

        // Log
        StringBuilder LogBuffer;

        // Events
        public OnHostScanCompleteDelegate OnHostScanComplete;

        #region Utility functions

        /// <summary>
        /// Returns true when extension is null or empty, or when the file's extension matches any
        /// comma-separated entry. The extension is the text after the last dot, or empty if there
        /// is none. An entry matches by case-insensitive equality, or, if it contains '?' and has
        /// the same length, by a regex with each '?' turned into '.'. An empty entry matches only
        /// an empty extension. Example: entries "ex?,txt" against "a.exe" give "exe", and the
        /// pattern "ex." matches it, so the result is true.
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

        string QARStorage()
        {
            return "galtavex.QAR";
        }

        #endregion


        /// <summary>
        /// Copies the native text up to its terminating null into LogBuffer. It runs on whichever
        /// thread makes the call.
        /// </summary>
        private unsafe void AddLogString(char* b)
        {
            LogBuffer.Append(new string(b));
        }

        public unsafe vFWHostAntivirus(
            HyperVInformation hvInfo,
            OnHostScanCompleteDelegate onCompleteCallback)
        {
            LogBuffer = new StringBuilder();
            HVInfo = hvInfo;

            OnHostScanComplete = onCompleteCallback;

            Anti.CAntivir* createdAV;

            // Allocates 72 bytes with the native allocator, then runs the native constructor in
            // place. If construction throws, the block is released and the exception is rethrown.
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
            // The GC handle keeps the delegate alive while the engine holds the function pointer
            // taken from it. That pointer is then written into the engine object at byte offset 4.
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
        /// From Ready or Completed this records the schedule flag and starts a new worker with the
        /// extension filter. It returns false while a scan is Running, and from Paused it delegates
        /// to Resume.
        /// </summary>
        public bool Start(string extensions, bool scheduled)
        {
            AVState avState = CurrentState;

            if (avState == AVState.Ready || avState == AVState.Completed)
            {
                CurrentState = AVState.Running;
                Scheduled = scheduled;
                (WorkingThread = new Thread(WorkingThreadMethod)).Start((object)extensions);
                OutputAllLogs("Anti-Malware Host Scan started.", "");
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
        /// false and logs nothing. CurrentState is not changed here.
        /// </summary>
        public bool Pause(string reason)
        {
            bool result = false;

            PauseEvent.Set();

            if (PausedEvent.WaitOne(30000))
            {
                result = true;
                PausedEvent.Reset();

                OutputAllLogs("Anti-Malware Host Scan paused.", "");
            }

            return result;
        }

        /// <summary>
        /// Mirrors Pause, using ResumeEvent and ResumedEvent with the same 30-second limit.
        /// </summary>
        public bool Resume(string reason)
        {
            bool result = false;

            ResumeEvent.Set();

            if (ResumedEvent.WaitOne(30000))
            {
                result = true;
                ResumedEvent.Reset();

                OutputAllLogs("Anti-Malware Host Scan resumed.", "");
            }

            return result;
        }

        /// <summary>
        /// Signals StopEvent and marks Completed at once, without waiting for the worker thread to
        /// end.
        /// </summary>
        public bool Stop(string reason)
        {
            StopEvent.Set();

            CurrentState = AVState.Completed;
            OutputAllLogs("Anti-Malware Host Scan stopped.", "");
            return true;
        }

        /// <summary>
        /// Scans the host's local fixed drives with the extensions given to Start.
        /// </summary>
        public void WorkingThreadMethod(object obj)
        {
            // Stays true unless a drive scan returns false, which also ends the drive loop.
            bool completed = true;
            FilesScanned = ThreatsFound = 0;
            try
            {
                foreach (string drive in GetHostDrives())
                {
                    string root = HostFiles.LocalPath(HVInfo.Name, drive);
                    if (System.IO.Directory.Exists(root) && !(completed = ScanDirectory(root, root, (string)obj)))
                        break;
                }
            }
            catch (Exception ex)
            {
                // A thread abort leaves at once, skipping the completion state and the callback.
                if (ex is ThreadAbortException) return;
                ExceptionPolicy.HandleException(ex);
                WriteLog("Host scan failed: " + ex.Message);
            }

            // A stopped scan was reported by Stop.
            if (completed)
            {
                CurrentState = AVState.Completed;
                OutputAllLogs("Anti-Malware Host Scan completed.", string.Format("{0} files scanned, {1} threats found.", FilesScanned, ThreatsFound));
            }
            // Runs on every path that reaches here, including after a failed scan or one that
            // ended early.
            if (OnHostScanComplete != null) OnHostScanComplete(HVInfo.ComputerId);
        }

        public AVState GetCurrentState()
        {
            return CurrentState;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    #endregion
}
