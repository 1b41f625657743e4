using LorreTro.Helpers;
using LorreTro.Virtualization.Exceptions;
using System.Reflection;
#region Imports

using LorreTro.ImageTools;
using LorreTro.ImageTools.Ntfs;
using System;
using log4net;
using System.Linq;

#endregion

namespace LorreTro.Virtualization.SysPrepUtils
{
    class BootINI
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        public const string BootINIFile = @"boot.ini";
        private const string DefaultArcPathSectionName = "boot loader";
        private const string DefaultArcPathKeyName     = "default";
		private readonly string _file;

        public string DefaultArcPath { get; private set; }
        public string DefaultWindowsDir { get; private set; }
        public int DefaultWindowsPartition { get { return defaultWindowsPartition; } }
        public int DefaultWindowsDisk { get { return defaultWindowsDisk; } }

        private readonly int defaultWindowsDisk = -1;
        private readonly int defaultWindowsPartition = -1;

		const string SysprepSection = "SysprepSection";
		const string SysprepKey = "SysprepKey";

        /// <summary>
        /// Throws LorreTroException when the entry is missing or malformed. Both cases report
        /// ErrorCode.BootIniEntryNotFound.
        /// </summary>
        public BootINI(string file)
		{
			_file = file;
			//Read out default setting
			//The default entry will be identified from boot.ini.
			//e.g. "default=multi(0)disk(0)rdisk(0)partition(1)\WINDOWS="
			DefaultArcPath = ReadEntry(DefaultArcPathSectionName, DefaultArcPathKeyName);

			// Get disk number and partition number from ARC path.
			var arcPathInfo = DefaultArcPath.Split('\\');
			// Splitting "multi(0)disk(0)rdisk(0)partition(1)" on both parentheses gives
			// multi,0,disk,0,rdisk,0,partition,1,"" so index 5 is the rdisk number and index 7 the
			// partition number.
			var diskPartitionInfo = arcPathInfo[0].Split('(', ')');
            // Exactly one backslash is required, so a path with no directory or a nested one such
            // as \WINDOWS\SYSTEM32 is rejected.
            if (arcPathInfo.Length != 2 || diskPartitionInfo.Length < 8 ||
                !int.TryParse(diskPartitionInfo[5], out defaultWindowsDisk) ||
                !int.TryParse(diskPartitionInfo[7], out defaultWindowsPartition))
            {
                Log.DebugFormat("bootINI entry not in correct format, Section = {0}, Key = {1}, Value = {2} in file = {3}",
                    DefaultArcPathSectionName, DefaultArcPathKeyName, DefaultArcPath, file);
                throw new LorreTroException(new ErrorInfo(ErrorCode.BootIniEntryNotFound, SysprepSection, DefaultArcPathSectionName, SysprepKey, DefaultArcPathKeyName));
            }
		  
			DefaultWindowsDir = arcPathInfo[1];
		}

        private string ReadEntry(string section, string key)
        {
            var str = Utils.ReadIniEntry(_file, section, key);
            // Only null counts as missing. An empty value is returned as is and then fails the
            // format check in the constructor.
            if (null != str) return str;

            Log.DebugFormat("bootINI entry not found, Section = {0}, Key = {1} in file = {2}",
                section, key, _file);
            throw new LorreTroException(new ErrorInfo(ErrorCode.BootIniEntryNotFound, SysprepSection, section, SysprepKey, key));
        }
    }
}
