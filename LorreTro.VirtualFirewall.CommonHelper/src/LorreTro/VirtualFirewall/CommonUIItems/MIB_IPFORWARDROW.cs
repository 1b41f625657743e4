using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace LorreTro.VirtualFirewall.CommonUIItems
{
    /// <summary>
    /// Define the MIB_IPFORWARDROW struct
    /// it represents Information for an IP route entry.
    /// struct definition here: http://msdn.microsoft.com/en-us/library/aa366314(VS.85).aspx
    /// uint definition here: http://msdn.microsoft.com/en-us/library/cc230318.aspx
    /// Definitions:
    /// DWORD -> uInt32 (winapi definitions please visit http://msdn.microsoft.com/en-us/library/windows/desktop/aa383751%28v=vs.85%29.aspx)
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct MIB_IPFORWARDROW
    {
        /// <summary>
        /// Field order and 4-byte size must match the native row for sequential marshalling;
        /// reordering or resizing fields breaks interop.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardDest;      // destination IP address
        /// <summary>
        /// Each field is marshalled as an unsigned 32-bit value, so signed fields read large values
        /// as negative numbers.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public uint dwForwardMask;      // destination IP address mask
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardPolicy;     // the conditions under which the route was chosen 
        /// <summary>
        /// The next hop address is a 32-bit value stored in network byte order like the
        /// destination.
        /// </summary>
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardNextHop;    // the IP address of the next hop of the route
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardIfIndex;    // index of the local intrrface through which the next hop of the route should be reach
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardType;       // route type
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardProto;      // how the route was learned
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardAge;        // age of the route
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardNextHopAS;  // autonomous system number of the next hop
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric1;    // protocol-specific routing metric
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric2;    // protocol-specific routing metric
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric3;    // protocol-specific routing metric
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric4;    // protocol-specific routing metric
        [MarshalAs(UnmanagedType.U4)]
        public int dwForwardMetric5;    // protocol-specific routing metric
    }
}
