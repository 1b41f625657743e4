/*
 * Declares P/Invoke entry points into the Windows failover clustering utility library for Cluster
 * Shared Volume checks, volume name lookups, and backup preparation and cleanup. Every import uses
 * Unicode strings and returns output strings through StringBuilder buffers sized by the caller.
 */
using System.Text;
using System.Runtime.InteropServices;

namespace LorreTro.Clustering
{
    internal static class NativeMethods
    {
        private const string ResUtils = "ResUtils.dll";

        /// <summary>
        /// When this returns false, SetLastError lets callers read the cause through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport(ResUtils, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ClusterIsPathOnSharedVolume([In][MarshalAs(UnmanagedType.LPWStr)] string pathName);

        /// <summary>
        /// bufferLength is counted in characters and should match volumePathName's capacity.
        /// </summary>
        [DllImport(ResUtils, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ClusterGetVolumePathName(
            [In][MarshalAs(UnmanagedType.LPWStr)] string fileName,
            [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder volumePathName,
            [In]int bufferLength);

        /// <summary>
        /// Returns a Win32 error code rather than a bool; both counts go in as buffer sizes in
        /// characters.
        /// </summary>
        [DllImport(ResUtils, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int ClusterPrepareSharedVolumeForBackup(
            [In][MarshalAs(UnmanagedType.LPWStr)] string fileName,
            [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder volumePathName,
            [In][Out] ref int cchVolumePathName,
            [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder volumeName,
            [In][Out] ref int cchVolumeName);

        /// <summary>
        /// Pairs with ClusterPrepareSharedVolumeForBackup; a zero result means success.
        /// </summary>
        [DllImport(ResUtils, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern int ClusterClearBackupStateForSharedVolume(
            [In][MarshalAs(UnmanagedType.LPWStr)] string volumePathName);

        /// <summary>
        /// cchBufferLength is in characters and capped by lpszVolumeName's
        /// capacity.
        /// </summary>
        [DllImport(ResUtils, SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern bool ClusterGetVolumeNameForVolumeMountPoint(
            [In][MarshalAs(UnmanagedType.LPWStr)] string lpszVolumeMountPoint,
            [Out][MarshalAs(UnmanagedType.LPWStr)] StringBuilder lpszVolumeName,
            [In] int cchBufferLength);
    }
}
