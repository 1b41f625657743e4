/*
 * Mirrors a native cluster version record for interop, with sequential Unicode layout padded to a
 * fixed 284 bytes.
 */
using System.Runtime.InteropServices;

namespace LorreTro.FailoverClustering.ClusterHelpers
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Size = 284)]
    internal struct ClusterVersionInfo
    {
        public uint dwVersionInfoSize;
        public ushort MajorVersion;
        public ushort MinorVersion;
        public ushort BuildNumber;
        /// <summary>
        /// Each string is 64 UTF-16 characters inline (128 bytes). Four bytes, three ushorts and
        /// two strings reach 266 bytes, padding brings that to 268, and four uints add 16, giving
        /// 284.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szVendorId;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
        public string szCSDVersion;
        public uint dwClusterHighestVersion;
        public uint dwClusterLowestVersion;
        public uint dwFlags;
        public uint dwReserved;
    }
}
