using LorreTro.Virtualization.Exceptions;
using System;
using System.IO;
using System.Reflection;
using LorreTro.Helpers;
using DiscUtils;
using log4net;

namespace LorreTro.SysPrepUtils
{
    /*
    ARC Path to OS	Operating System 
    multi(0)[disk(0)]rdisk(0)[partition(1)]\WINDOWS	Windows 2000, Server, or XP Home/Professional only installed in partition 1 on SCSI ID 0 
    multi(0)[disk(0)]rdisk(0)[partition(2)]\WINDOWS	Windows 2000, Server, or XP Home/Professional only installed in partition 2 on SCSI ID 0 
    multi(0)disk(0)rdisk(1)partition(1)\WINNT	Windows NT only installed in partition 1 on SCSI ID 1 
    scsi(0)disk(0)rdisk(2)partition(3)\WINDOWS	Windows NT or Windows 2000, Server, or XP Home/Professional installed in partition 3 on SCSI ID 2 
    scsi(0)disk(0)rdisk(2)partition(4)\WINNT	Windows NT only installed in partition 4 on SCSI ID 2 
    scsi(0)disk(0)rdisk(9)partition(9)\WINDOWS	Windows NT only installed in partition 9 on disk 9 where partition 9 = list 9 
    multi(0)disk(0)fdisk(0)\WINDOWS	Windows 95/98/Me/Second Edition (using SCSI driver) 
    multi(0)disk(0)fdisk(1)\WINDOWS	Windows 95/98/Me/Second Edition (using SCSI driver) 
    multi(0)disk(0)fdisk(9)\WINDOWS	Windows 95/98/Me/Second Edition (using SCSI driver) 
    signature(acec52bb)disk(0)rdisk(2)partition(3)\WINDOWS	Windows 2000, Server, or XP Home/Professional (using signature instead of SCSI ID) 
    signature(acec52bb)disk(0)rdisk(0)partition(1)\WINNT	Windows NT 
    signature(acec52bb)disk(0)rdisk(0)partition(2)	MS-DOS 
    multi(0)disk(0)rdisk(0)partition(1)\winsetup\389.wim /dev/sda1	Windows Setup/PE 
     */
    internal class BootINI
    {
        // WinNT could contains more entries like:
        // arcpath [operating system] /switches add a switch for "disable extension of boot disk partitions" -> better to check whole string like: c:\boot.ini /fastdetect
        //multi(0)disk(0)rdisk(0)partition(1)\WINNT="Windows 2000 Server RC3 [VMware]" /fastdetect
        // We need an absolute path on the disk, for example
        //multi(0)[disk(0)]rdisk(0)[partition(1)]\WINDOWS="MyWindows 2003"
        public const string BootIniFile = "boot.ini";

        private const string DefaultArcPathSectionName = "boot loader";
        private const string DefaultArcPathKeyName = "default";

        private const string SysprepSection = "SysprepSection";
        private const string SysprepKey = "SysprepKey";
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly int _defaultWindowsDisk;
        private readonly int _defaultWindowsPartition;
        private readonly string _file;

        /// <summary>
        /// Reads the "default" key of the [boot loader] section and splits it into disk, partition
        /// and Windows directory. For example, multi(0)disk(0)rdisk(0)partition(1)\WINDOWS gives
        /// disk 0 (the rdisk number), partition 1 and directory WINDOWS. A missing entry or a
        /// malformed one throws from the constructor, so an instance always holds parsed values.
        /// </summary>
        public BootINI(string file)
        {
            _file = file;
            DefaultArcPath = ReadEntry(DefaultArcPathSectionName, DefaultArcPathKeyName);
            // Exactly one backslash is accepted. A value with no directory, or with a nested one
            // such as \WINDOWS\sub, fails the length check below.
            var parts = DefaultArcPath.Split('\\');
            // Splitting multi(0)disk(0)rdisk(0)partition(1) on both parentheses gives
            // multi,0,disk,0,rdisk,0,partition,1 and a trailing empty string. Index 5 is the rdisk
            // number and index 7 is the partition number.
            var diskInfo = parts[0].Split('(', ')');

            // The length checks come first, and || short-circuits, so diskInfo[5] and diskInfo[7]
            // are only read when they exist.
            if (parts.Length != 2 || diskInfo.Length < 8 || !int.TryParse(diskInfo[5], out _defaultWindowsDisk) ||
                !int.TryParse(diskInfo[7], out _defaultWindowsPartition))
            {
                Log.DebugFormat("bootINI entry not in correct format, Section = {0}, Key = {1}, Value = {2} in file = {3}",
                    DefaultArcPathSectionName, DefaultArcPathKeyName, DefaultArcPath, file);
                // A malformed value raises the same error code as a missing entry, so callers
                // cannot tell the two apart.
                throw new LorreTroException(
                    new ErrorInfo(ErrorCode.XmlConfigSectionKeyNotFound, SysprepSection, DefaultArcPathSectionName, SysprepKey,
                        DefaultArcPathKeyName));
            }

            DefaultWindowsDir = parts[1];
        }

        public string DefaultArcPath { get; }

        public string DefaultWindowsDir { get; }

        public int DefaultWindowsPartition
        {
            get { return _defaultWindowsPartition; }
        }

        public int DefaultWindowsDisk
        {
            get { return _defaultWindowsDisk; }
        }

        /// <summary>
        /// A null result from Utils.ReadIniEntry is treated as a missing entry and turned into an
        /// exception, so this method never returns null.
        /// </summary>
        private string ReadEntry(string section, string key)
        {
            var arcPath = Utils.ReadIniEntry(_file, section, key, 256);

            if (arcPath != null)
            {
                return arcPath;
            }

            Log.DebugFormat("bootINI entry not found, Section = {0}, Key = {1} in file = {2}", section, key, _file);
            throw new LorreTroException(
                new ErrorInfo(ErrorCode.XmlConfigSectionKeyNotFound, SysprepSection, section, SysprepKey, key));
        }
    }

    public static class Constants
    {
        public static string LogsFolderName = "Logs";
        public static string LogFileName = "SysPrepHelper";
    }
}
