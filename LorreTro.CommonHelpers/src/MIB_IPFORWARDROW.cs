/*
 * Managed copy of one row of the Windows IPv4 route table as GetIpForwardTable returns it. It has
 * fourteen 4-byte fields in fixed order, so Marshal.SizeOf gives the stride Misc.GetDefaultNetwork
 * uses to step through the rows.
 */
using System.Runtime.InteropServices;

namespace LorreTro.CommonHelpers
{
    public struct MIB_IPFORWARDROW
    {
        /// <summary>
        /// Destination and mask are in network byte order, so the lowest byte is the first octet;
        /// they are unsigned so that Misc can mask and compare them.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardDest;
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardMask;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardPolicy;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardNextHop;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardIfIndex;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardType;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardProto;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardAge;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardNextHopAS;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric1;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric2;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric3;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric4;
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric5;
    }
}
