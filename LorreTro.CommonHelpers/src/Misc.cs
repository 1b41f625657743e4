/*
 * Network helpers. GetDefaultNetwork reads the Windows IPv4 route table through IpHlpApi and
 * returns the first ordinary network route. The other methods convert or format address values,
 * cut a DNS name to its first label, and compute the last address of a masked band.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;

namespace LorreTro.CommonHelpers
{
    public class Misc
    {
        /// <summary>
        /// The Win32 code the first GetIpForwardTable call must return to report the buffer size it
        /// needs.
        /// </summary>
        const int ERROR_INSUFFICIENT_BUFFER = 122;

        [DllImport("IpHlpApi.dll", EntryPoint = "GetIpForwardTable")]
        [return: MarshalAs(UnmanagedType.U4)]
        private static extern int GetIpForwardTable(IntPtr pIpForwardTable, [MarshalAs(UnmanagedType.U4)] ref int pdwSize, bool bOrder);

        /// <summary>
        /// Swaps the byte order of the low 32 bits and drops any higher bits; 0x0A000001 becomes
        /// 0x0100000A.
        /// </summary>
        public static uint ReverseDWORD(long l)
        {
            uint value = (uint)l;
            uint b0 = value & 0xFF;
            uint b1 = (value >> 8) & 0xFF;
            uint b2 = (value >> 16) & 0xFF;
            uint b3 = (value >> 24) & 0xFF;
            return (b0 << 24) | (b1 << 16) | (b2 << 8) | b3;
        }

        public static bool GetDefaultNetwork(out IPAddress address, out IPAddress mask)
        {
            // The out parameters keep these fallback values whenever the method returns false.
            address = new IPAddress(43200L);
            mask = new IPAddress(16777215L);
            try
            {
                int size = 0;
                // Sizing call with no buffer: size receives the number of bytes needed, and any
                // other result ends with false.
                int result = GetIpForwardTable(IntPtr.Zero, ref size, false);
                if (result != ERROR_INSUFFICIENT_BUFFER)
                {
                    return false;
                }

                IntPtr buffer = IntPtr.Zero;
                try
                {
                    buffer = Marshal.AllocCoTaskMem(size);
                    result = GetIpForwardTable(buffer, ref size, false);
                    if (result != 0)
                    {
                        return false;
                    }

                    // The table is a 32-bit row count followed by that many rows, each copied out
                    // at its struct-size offset.
                    int count = Marshal.ReadInt32(buffer);
                    IntPtr rowsStart = new IntPtr(buffer.ToInt64() + Marshal.SizeOf(typeof(int)));
                    MIB_IPFORWARDROW[] rows = new MIB_IPFORWARDROW[count];
                    for (int i = 0; i < count; i++)
                    {
                        rows[i] = (MIB_IPFORWARDROW)Marshal.PtrToStructure(
                            new IntPtr(rowsStart.ToInt64() + i * Marshal.SizeOf(typeof(MIB_IPFORWARDROW))),
                            typeof(MIB_IPFORWARDROW));
                    }

                    for (int i = 0; i < count; i++)
                    {
                        uint firstOctet = rows[i].dwForwardDest & 0xFF;
                        // Picks the first row in table order that is neither a default route (mask
                        // 0) nor a host route (mask all ones), and whose first octet is not 0, 127
                        // (loopback) or 224 (multicast).
                        if (rows[i].dwForwardMask != 0 && rows[i].dwForwardMask != uint.MaxValue &&
                            firstOctet != 0 && firstOctet != 127 && firstOctet != 224)
                        {
                            address = new IPAddress((long)rows[i].dwForwardDest);
                            mask = new IPAddress((long)rows[i].dwForwardMask);
                            return true;
                        }
                    }
                }
                finally
                {
                    // Runs on every exit after allocation, including the early false returns.
                    Marshal.FreeCoTaskMem(buffer);
                }
            }
            catch (Exception ex)
            {
                LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling.ExceptionPolicy.HandleException(ex);
            }
            return false;
        }

        public static string IPToString(uint ipaddr)
        {
            string res = string.Format("{3}.{2}.{1}.{0}",
                ((ipaddr >> 24) & 0xFF).ToString("D3"),
                ((ipaddr >> 16) & 0xFF).ToString("D3"),
                ((ipaddr >> 8) & 0xFF).ToString("D3"),
                (ipaddr & 0xFF).ToString("D3"));
            res = res.Replace("000.", "  0.");
            res = res.Replace(".000", ".  0");
            res = res.Replace(".00", ".  ");
            res = res.Replace(".0", ". ");
            return res;
        }

        /// <summary>
        /// Returns the text before the first dot, so "host1.corp" gives "host1"; null, empty or
        /// dotless names come back unchanged.
        /// </summary>
        public static string GetMachineNameFromDNSName(string DNSName)
        {
            string res = DNSName;
            if (!string.IsNullOrEmpty(DNSName))
            {
                int pos;
                if ((pos = DNSName.IndexOf('.')) > -1)
                {
                    res = DNSName.Substring(0, pos);
                }
            }
            return res;
        }

        public static IPAddress GetBandEndAddress(IPAddress start, IPAddress mask)
        {
            System.Numerics.BigInteger startValue = new System.Numerics.BigInteger(start.GetAddressBytes().ToArray().Reverse().ToArray());
            System.Numerics.BigInteger maskValue = new System.Numerics.BigInteger(mask.GetAddressBytes().ToArray().Reverse().ToArray());
            return new IPAddress((startValue | ~maskValue).ToByteArray().Reverse().ToArray());
        }
    }
}
