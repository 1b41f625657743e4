/*
 * Scans executables for malware with an in-process threat engine, first on the host's local drives
 * and then on every virtual disk attached to local Hyper-V machines. DoWork walks local drives
 * through the USN journal helper. It then opens each VM disk with DiscUtils, mounts each logical
 * volume as NTFS and walks it directory by directory. Every buffer read goes to ScanBuffer, which
 * adds hits to the shared Infected list, and DumpStatistics turns that list into a grouped report.
 * Init must succeed before scanning, and Dispose releases the engine.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.HyperV.PowerShell;
using DiscUtils;
using DiscUtils.Ntfs;
using LorreTro.NtfsTools;

namespace LorreTro.Scanner
{
	using Microsoft.Win32;
	using System.Xml;

	internal class Antivirus : IDisposable
    {
        /// <summary>
        /// Size of every scan buffer allocated here and the most bytes handed to the engine per
        /// read; NTFS files longer than this are skipped entirely.
        /// </summary>
        private const int MaxFileSize = 4 * 1024 * 1024;  // 4mb

		/// <summary>
		/// One engine instance serves all scans of this object; it is created in the constructor
		/// and released in Dispose.
		/// </summary>
		private readonly VIPRE.GfiThreatEngineNet _antivir;

        static Antivirus()
        {
            // The VHD and VHDX formats are assemblies of their own, which VirtualDisk.OpenDisk finds
            // only once registered.
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhd.Disk).Assembly);
            DiscUtils.Setup.SetupHelper.RegisterAssembly(typeof(DiscUtils.Vhdx.Disk).Assembly);
        }

        public Antivirus()
        {
            _antivir = new VIPRE.GfiThreatEngineNet();
            Infected = new List<INFECTED_INFO>();
        }

		/// <summary>
		/// Holds one entry per detected file across all scans on this instance; nothing in this
		/// class clears it, so a second DoWork on the same instance reports the earlier hits as
		/// well.
		/// </summary>
		public List<INFECTED_INFO> Infected { get; private set; }

        /// <summary>
        /// Returns true when any engine result has hr 0, the value this class treats as a
        /// detection; unlike ScanBuffer it records nothing in Infected.
        /// </summary>
        public bool IsMalwareBuffer(byte[] data, int count, string bufName)
        {
            var lstRes = _antivir.ScanBuffer(bufName, data, (uint)count);
            if (lstRes != null && lstRes.Count > 0)
            {
                if (lstRes.Any(p => p.hr == 0))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// On detection (any result with hr 0) it records an INFECTED_INFO with every result's
        /// virus name and returns 0. Otherwise it returns the first result's hr, or 0 for a null or
        /// empty result list, so a 0 alone does not tell a hit from a clean buffer; Infected does.
        /// </summary>
        public int ScanBuffer(string wsVhd, string wsVolume, string wsFindPath, byte[] data, uint count)
        {
            var hr = 0;

            var lstRes = _antivir.ScanBuffer(wsFindPath, data, count);
            if (lstRes != null && lstRes.Count > 0)
            {
                if (lstRes.Any(p => p.hr == 0))
                {
                    var info = new INFECTED_INFO
                               	{
                               		vhdPath = wsVhd,
                               		virusLocation = wsFindPath,
                               		volumeIdentity = wsVolume,
                               		infections = new List<string>()
                               	};
                    // The entry is added before its names are filled in; the loop below fills the
                    // same object that the list holds.
                    Infected.Add(info);

                    foreach (var scanResult in lstRes)
                    {
                        info.infections.Add(scanResult.virusName);
                    }
                }
                else
                {
                    hr = lstRes[0].hr;
                }
            }
            return hr;
        }

        /// <summary>
        /// Starts the engine with definitions, quarantine and log folders under the common
        /// application data folder; any exception is logged and reported as false instead of
        /// thrown.
        /// </summary>
        public bool Init()
        {
            var appDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var wsDefPath = Path.Combine(appDir, @"Gfi\GfiDefinitions");
            var wsQuarantinePath = Path.Combine(appDir, @"Gfi\GfiQuarantine");
            var wsLogPath = Path.Combine(appDir, @"Gfi\GfiLogs");

            try
            {
                _antivir.InitEngine(wsDefPath, wsQuarantinePath, wsLogPath, false);
                return true;
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "Default");
                return false;
            }
            
        }

        public bool IsNeedUpdate()
        {
            // Once 120 or more days have passed since installation, this reports false without
            // asking the engine; a missing or unreadable install key gives DateTime.Now, so 0
            // days, and the engine is asked.
            if ((DateTime.Now - GetInstallationDate()).TotalDays >= 120)
            {
                return false;
            }

            return _antivir.IsNeedUpdate();
        }

        public bool DoUpdate()
        {
            return _antivir.DoUpdate();
        }

        public bool IsVirusDetected()
        {
            return Infected.Count > 0;
        }

        /// <summary>
        /// Sorting by disk, then volume, then file lets the loop print a disk or volume header only
        /// when the value differs from the previous entry; for example (A,1,x), (A,1,y), (A,2,z)
        /// give one A header, volume 1 with two files, then volume 2 with one.
        /// </summary>
        public string DumpStatistics()
        {
            var bld = new StringBuilder("Scan statistics:\r\n");
            if (Infected.Count > 0)
            {
                bld.AppendLine(string.Format("Overall found {0} viruses", Infected.Count));
                var currvhdPath = "";
                var currVolumeId = "";
                foreach (var info in Infected.OrderBy(p => p.vhdPath).ThenBy(p => p.volumeIdentity).ThenBy(p => p.virusLocation))
                {
                    if (currvhdPath != info.vhdPath)
                    {
                        var isVirtualDisk = false;
                        try
                        {
                            // An extension containing vhd (.vhd, .vhdx) marks a virtual disk;
                            // local drive entries hold a drive root such as C:\ with no extension,
                            // so they print as local. If GetExtension throws, the disk is also
                            // labelled local.
                            isVirtualDisk = Path.GetExtension(info.vhdPath).ToLower().Contains("vhd");
                        }
                        catch
                        {
                        }
                        bld.AppendLine();
                        bld.AppendLine("===============================================");
                        bld.AppendLine(string.Format("{1}: {0}", info.vhdPath, isVirtualDisk ? "Virtual disk" : "Local disk"));
                        bld.AppendLine("===============================================");
                        currvhdPath = info.vhdPath;
                    }
                    if (currVolumeId != info.volumeIdentity)
                    {
                        bld.AppendLine();
                        bld.AppendLine(string.Format("Volume: {0}", info.volumeIdentity));
                        currVolumeId = info.volumeIdentity;
                    }
                    bld.AppendLine(string.Format("File: {0}", info.virusLocation));
                    bld.Append("     Virus name: ");
                    // Every name is followed by "; ", including the last.
                    info.infections.ForEach(p => bld.Append(p).Append("; "));
                    bld.AppendLine();
                }
            }
            else
            {
                bld.AppendLine("Infected files not found.");
            }
            return bld.ToString();
        }

        public void Dispose()
        {
            _antivir.Dispose();
        }

        /// <summary>
        /// Returns the text log of what was scanned followed by the statistics report. Progress
        /// goes to callback as a message and a percent. stopEvent is polled between files and after
        /// each volume. If it is set, the method returns early without statistics. Exceptions
        /// outside the per-disk handlers are logged, and their message is returned instead of the
        /// log.
        /// </summary>
        public string DoWork(TrackProgress callback, ManualResetEvent stopEvent)
        {
            var sb = new StringBuilder();
            var iDone = 0;

            try
            {
                // Subst drives are left out, since each is an alias for a folder of another drive.
                foreach (var driveInfo in UsnJournalUtility.GetSupportedDrives().Where(d => !d.IsSubst()))
                {
                    var wsProgress = string.Format("Scanning local disk {0}", driveInfo.Name);
                    callback(wsProgress, 0);
                    sb.AppendLine(wsProgress);

                    var usn = new UsnJournalUtility(driveInfo);
                    var files = usn.EnumerateFiles(new[] { ".exe" }, 128 * 1024);
                    foreach (var file in files)
                    {
                        var fn = usn.GetFilePathAndSize(file);
                        try
                        {
                            using (var s = usn.OpenReadFile(file))
                            {
                                var buff = new byte[MaxFileSize];
                                // One Read of up to MaxFileSize bytes, so only what that call
                                // returns is scanned; unlike the NTFS walk, larger files are not
                                // skipped here.
                                var count = s.Read(buff, 0, buff.Length);
                                // The drive name stands for both disk and volume, so the report
                                // lists local files under a header for that drive.
                                ScanBuffer(driveInfo.Name, driveInfo.Name, fn.Path, buff, (uint)count);
                            }
                        }
                        catch (UsnJournalException jex)
                        {
                            // A file deleted between enumeration and opening is skipped; any other
                            // journal error ends the whole scan through the outer handler.
                            if (jex.ErrorCode != UsnJournalReturnCode.FILE_DELETED)
                            {
                                throw;
                            }
                        }
                    }
                }

                var vms = HyperV.GetVMs("localhost");
                // Used only as the divisor of the progress percent; with no VMs the loop never
                // runs, so a zero count is never divided by.
                var diskCount = vms.Sum(vm => vm.HardDrives.Count);
                foreach (VirtualMachine vm in vms)
                {
                    var hardDrives = vm.HardDrives;
                    try
                    {
                        foreach (var drive in hardDrives)
                        {
                            var wsVhdPath = drive.Path;
                            try
                            {
                                using (var disk = VirtualDisk.OpenDisk(wsVhdPath, FileAccess.Read))
                                {
                                    if (disk == null)
                                    {
                                        continue;
                                    }
                                    var wsVhd = string.Format("Scanning virtual disk {0}", wsVhdPath);
                                    // Percent of the disks of all VMs opened before this one, so
                                    // it stays below 100; for example the third of 4 disks gives 50.
                                    callback(wsVhd, iDone++ * 100 / diskCount);
                                    sb.AppendLine(wsVhd);

                                    // Any exception while opening or walking one volume is logged
                                    // by the handlers below, and the next volume is tried.
                                    var volMgr = new VolumeManager(disk);
                                    var logVolumes = volMgr.GetLogicalVolumes();

                                    foreach (var volume in logVolumes)
                                    {
                                        using (var volStream = volume.Open())
                                        {
                                            try
                                            {
                                                var ntfsFs = new NtfsFileSystem(volStream);
                                                using (ntfsFs)
                                                {
                                                    ScanFileSystem(ntfsFs, wsVhdPath, volume.Identity, stopEvent);
                                                }

                                                // Checked only after a whole volume; the walk itself
                                                // stops at the next file once the event is set, so
                                                // this follows shortly, and the partial log is
                                                // dropped.
                                                if (stopEvent.WaitOne(0))
                                                {
                                                    return "Interrupted by user";
                                                }
                                            }
                                            catch (DivideByZeroException)
                                            {
                                                // May occurs  on files with broken NTFS
                                            }
                                            catch (Exception ex)
                                            {
                                                ExceptionPolicy.HandleException(ex, "Default");
                                            }
                                        }
                                    }
                                }
                            }
                            catch (NotSupportedException)
                            {
                                // A disk that OpenDisk rejects as unsupported is noted in the log
                                // instead of being reported as an error.
                                sb.AppendFormat(@"{0} - not scanned, not supported{1}", wsVhdPath, "\r\n");
                            }
                            catch (Exception ex)
                            {
                                ExceptionPolicy.HandleException(ex, "Default");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures while reading one VM's drive list, so the other VMs are
                        // still scanned.
                        ExceptionPolicy.HandleException(ex, "Default");
                    }
                }
                return sb + "\r\n" + DumpStatistics();
            }
            catch (Exception ex)
            {
                ExceptionPolicy.HandleException(ex, "Default");
                return ex.Message;
            }
        }

        /// <summary>
        /// Scans Users, then Windows, then the rest of the volume, all under one shared one-minute
        /// limit per volume, so the most likely malware locations are covered before time runs out.
        /// </summary>
        private void ScanFileSystem(NtfsFileSystem fs, string vhdPath, string volumeId, ManualResetEvent stopEvent)
        {
            // Hidden and system files are listed too, so executables with those attributes are not
            // missed.
            fs.NtfsOptions.HideHiddenFiles = false;
            fs.NtfsOptions.HideSystemFiles = false;

	        // One buffer is reused for every read on this volume.
	        var buffer = new byte[MaxFileSize];
	        var dir = fs.Root.FullName;
			var cutOffTime = DateTime.Now.AddMinutes(1);
			if (fs.DirectoryExists(Path.Combine(dir, "Users")))
			{
				ScanFileSystem(buffer, fs, vhdPath, volumeId, stopEvent, Path.Combine(dir, "Users"), cutOffTime);
			}
			if (DateTime.Now < cutOffTime)
			{
				if (fs.DirectoryExists(Path.Combine(dir, "Windows")))
				{
					ScanFileSystem(buffer, fs, vhdPath, volumeId, stopEvent, Path.Combine(dir, "Windows"), cutOffTime);
				}
			}
			if (DateTime.Now < cutOffTime)
			{
				// The root's own Users and Windows were scanned above, so the walk of the root
				// leaves them out and reports no file twice.
				ScanFileSystem(buffer, fs, vhdPath, volumeId, stopEvent, dir, cutOffTime, true);
			}
        }

	    /// <summary>
	    /// Recursive walk that scans .exe files in path and then its subdirectories (but for Users
	    /// and Windows when skipUsersAndWindows); the first exception stops the rest of this subtree.
	    /// </summary>
	    private void ScanFileSystem(byte[] buff, NtfsFileSystem fs, string vhdPath, string volumeId, ManualResetEvent stopEvent, string path, DateTime till, bool skipUsersAndWindows = false)
	    {
		    try
		    {
			    var files = new List<string>();
			    files.AddRange(fs.GetFileSystemEntries(path, "*.exe"));

			    foreach (var filePath in files)
			    {
				    // Breaking here still falls through to the directory loop below, but each
				    // subdirectory's file loop breaks at once, so the rest of the tree is only
				    // listed, not scanned.
				    if (stopEvent.WaitOne(0) || DateTime.Now > till) 
				    {
					    break;
				    }

					// The check compares the entry's full path string, case-insensitively, against
					// bare names.
					if (IsReservedNtfsFile(filePath))
					{
						continue;
					}

					var attributes = fs.GetAttributes(filePath);
					// Reparse points are not followed, and directories whose names end in .exe are
					// passed over.
					if (attributes.HasFlag(FileAttributes.ReparsePoint) || attributes.HasFlag(FileAttributes.Directory))
					{
						continue;
					}

					long length = fs.GetFileLength(filePath);

					if (length > MaxFileSize)
					{
						continue;
					}

					uint count;
					// An open or read failure on one file is swallowed so the walk moves on to the
					// next file.
					try
					{
						using (var stream = fs.OpenFile(filePath, FileMode.Open))
						{
							// count is what this Read returned, so the engine sees only this
							// read's bytes and not leftovers in the shared buffer from a longer
							// earlier file.
							while ((count = (uint)stream.Read(buff, 0, buff.Length)) > 0)
							{
								ScanBuffer(vhdPath, volumeId, filePath, buff, count);
							}
						}
					}
					catch
					{
						// ignored
					}
			    }

			    var directories = fs.GetDirectories(path);
			    foreach (var directory in directories)
			    {
				    // A directory whose path contains .QAR anywhere (case-sensitive) is left out
				    // together with its whole subtree.
				    if (directory.Contains(".QAR")) continue;
				    var name = directory.TrimEnd('\\', '/');
				    // Takes the last path segment after trimming a trailing separator; for \Users\
				    // this gives Users.
				    name = name.Substring(name.LastIndexOfAny(new[] { '\\', '/' }) + 1);
				    if (skipUsersAndWindows && (string.Equals(name, "Users", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "Windows", StringComparison.OrdinalIgnoreCase))) continue;
					// The skip flag is not passed down, so only direct children of the starting
					// directory are filtered, and a deeper Windows folder is scanned.
					ScanFileSystem(buff, fs, vhdPath, volumeId, stopEvent, directory, till);
			    }
		    }
		    catch (Exception ex)
		    {
			    // The exception is logged and this call returns, so the caller goes on with its
			    // next sibling directory.
			    ExceptionPolicy.HandleException(ex, "Default");
		    }
	    }

	    /// <summary>
	    /// True for null or empty input, for the listed NTFS metadata names and for the hibernation
	    /// file, compared case-insensitively.
	    /// </summary>
	    private static bool IsReservedNtfsFile(string path)
		{
			return string.IsNullOrEmpty(path) || string.Compare(path, "$MFT", true) == 0 ||
				string.Compare(path, "$Bitmap", true) == 0 ||
				string.Compare(path, "$MFTMirr", true) == 0 ||
				string.Compare(path, "$LogFile", true) == 0 ||
				string.Compare(path, "$AttrDef", true) == 0 ||
				string.Compare(path, "$Boot", true) == 0 ||
				string.Compare(path, "$BadClus", true) == 0 ||
				string.Compare(path, "$Upcase", true) == 0 ||
				string.Compare(path, "$Quota", true) == 0 ||
				string.Compare(path, "hiberfil.sys", true) == 0;
		}

        /// <summary>
        /// Definitions count as present when the core library exists in the same definitions folder
        /// Init passes to the engine.
        /// </summary>
        public bool CheckDefinitions()
        {
            var appDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var wsPath = Path.Combine(appDir, @"Gfi\GfiDefinitions\vcore.dll");

	        return File.Exists(wsPath);
        }

		/// <summary>
		/// Returns default(DateTime) when definitions are missing. Otherwise DefVer.txt must hold
		/// at least two parts split by ", ", and the second is parsed as an XML date-time. A file
		/// without the separator throws IndexOutOfRangeException, and a bad date throws
		/// FormatException; neither is caught here.
		/// </summary>
		public DateTime GetDefinitionsTimestamp()
		{
			if (!CheckDefinitions())
			{
				return default(DateTime);
			}

			var appDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			var fileName = Path.Combine(appDir, @"Gfi\GfiDefinitions\DefVer.txt");

			var content = File.ReadAllText(fileName);
			var dateString = content.Split(new[] { ", " }, StringSplitOptions.None)[1];
			return XmlConvert.ToDateTime(dateString);
		}

	    /// <summary>
	    /// Reads InstallDate in yyyyMMdd form from the product's uninstall entry in the 32-bit
	    /// registry view. A missing key, an access error or a security error gives DateTime.Now,
	    /// while a missing or malformed value throws to the caller.
	    /// </summary>
	    public DateTime GetInstallationDate()
	    {
		    try
		    {
			    using (var localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
			    {
				    using (var appKey = localKey.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{1772A9F5-8359-456A-991E-4493585D7304}"))
				    {
					    if (null == appKey)
					    {
							return DateTime.Now;
					    }

					    var strDate = (string)appKey.GetValue("InstallDate");
					    var installDate = DateTime.ParseExact(strDate,
						    "yyyyMMdd",
						    System.Globalization.CultureInfo.InvariantCulture);
					    return installDate;
				    }
			    }
		    }
		    catch (Exception ex)
		    {
				if (ex is UnauthorizedAccessException || ex is System.Security.SecurityException)
				{
					return DateTime.Now;
				}
				else
				{
					throw;
				}
		    }
	    }



		/// <summary>
		/// One detected file: disk path (or drive root for local drives), volume identity, file
		/// path and every virus name the engine returned.
		/// </summary>
		public class INFECTED_INFO
		{
			public string vhdPath;
			public string virusLocation;
			public List<string> infections;
		    public string volumeIdentity;
		}
	}

	public static class DriveInfoExtension
	{
		/// <summary>
		/// Maps a DOS drive device name to a path in the Object Manager's name space.
		/// </summary>
		/// <param name="lpDeviceName">A MS-DOS device name string specifying the target of the query. The device name cannot have a trailing backslash; for example, use "C:", not "C:\". </param>
		/// <param name="lpTargetPath">A pointer to a buffer that will receive the result of the query. The function fills this buffer with one or more null-terminated strings. The final null-terminated string is followed by an additional NULL.</param>
		/// <param name="ucchMax">The maximum number of TCHARs that can be stored into the buffer pointed to by lpTargetPath. The buffer size, in TCHARs. The maximum possible buffer size is 32767 TCHARs.</param>
		/// <returns>If the function succeeds, the return value is the number of TCHARs stored into the buffer pointed to by lpTargetPath.</returns>
		[System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "QueryDosDevice")]
		static extern uint QueryDosDevice(string lpDeviceName, System.Text.StringBuilder lpTargetPath, int ucchMax);

		#region Is Drive a Subst
		/// <summary>
		/// A drive counts as subst when QueryDosDevice maps its letter, for example "C:" made from
		/// "C:\", to a target starting with \??\; a failed call returns 0 and counts as not subst.
		/// </summary>
		public static bool IsSubst(this DriveInfo driveInfo)
		{
			var pathRoot = driveInfo.RootDirectory.ToString();
			if (string.IsNullOrEmpty(pathRoot))
			{
				throw new ArgumentNullException("pathRoot");
			}
			var lpDeviceName = pathRoot.Replace("\\", "");

			var tFile = new System.Text.StringBuilder(1024);
			return QueryDosDevice(lpDeviceName, tFile, tFile.Capacity) != 0 && tFile.ToString().StartsWith(@"\??\");
		}
		#endregion // Is Drive a Subst
	}

	/// <summary>
	/// Every handler call here passes "Default", which is written in brackets before the exception
	/// text.
	/// </summary>
	internal static class ExceptionPolicy
	{
		/// <summary>
		/// Appends the exception to galtavex.Scanner.Exceptions.log in the folder of the program,
		/// the error report Program's message names.
		/// </summary>
		public static void HandleException(Exception ex, string policy)
		{
			var file = Path.Combine(Path.GetDirectoryName(typeof(ExceptionPolicy).Assembly.Location), "galtavex.Scanner.Exceptions.log");
			// A lock on the type keeps entries from concurrent handlers from interleaving; IO and
			// access errors while writing are swallowed, so a failed log write does not throw.
			try
			{
				lock (typeof(ExceptionPolicy))
					File.AppendAllText(file, string.Format("{0:u} [{1}] {2}{3}{3}", DateTime.Now, policy, ex, Environment.NewLine));
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
		}
	}
}
