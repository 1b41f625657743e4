/*
 * Holds KVP status message texts and tag bases, plus two string helpers: GetTag builds numbered
 * tag names from a base, and SplitStringByLength cuts a string into fixed-size pieces. The members
 * share no state.
 */
using System;
using System.Management;
using System.Globalization;
using System.Threading;

namespace LorreTro.VirtualFirewall.Helpers
{
    internal static class KVPHelper
    {
        /// <summary>  
        /// Return KVP operation message.  
        /// </summary>  

        internal const string HostIsNotAccessible = "Host is not accessible";
        internal const string VMIsNotAccessible = "VM is not accessible";
        internal const string VMIsNotRunning = "VM is not running";
        internal const string AgentNotInstalled = "Agent is not installed";
        internal const string KVPOperationFailed = "KVP is not working correctly";

        internal const string Canceled = "Canceled";
        internal const string PrepareQueryFailed = "Prepare query failed";
        internal const string Failed = "Operation failed";
        internal const string TimeoutExceeded = "Timeout exceeded";



        internal const string tagAgentInfo = "vFWAgentInfo";
        internal const string tagHeartBeatValueName = "HeartBeat";

        internal const string tagCPUUsage = "vFWCPUUsage";
        internal const string tagMemoryUsage = "vFWMemoryUsage";
        internal const string tagDiskUsage = "vFWDiskUsage";
        internal const string tagNetworkUsage = "vFWNetworkUsage";

        /// <summary>
        /// The index is padded with zeros to at least three digits, so tagCPUUsage with 7 gives
        /// "vFWCPUUsage007"; indexes above 999 keep all their digits.
        /// </summary>
        internal static string GetTag(string tagBase, int index)
        {
            const string tagFormat = "{0}{1:d3}";
            return string.Format(CultureInfo.InvariantCulture, tagFormat, tagBase, index);
        }
               
        internal static string[] SplitStringByLength(String str, int length)
        {
            // Rounds the piece count up, so a 10-character string with length 4 gives 3 pieces; an
            // empty string gives an empty array, and length must be positive.
            int numElements = str.Length % length == 0 ? str.Length / length : str.Length / length + 1;
            string[] elements = new string[numElements];
            for (int i = 0; i < numElements; i += 1)
            {
                // The last piece may be shorter: for 10 and 4, i = 2 takes the remaining 2
                // characters.
                if ((i + 1) * length > str.Length)
                {
                    elements[i] = str.Substring(i * length);
                    break;
                }
                elements[i] = str.Substring(i * length, length);
            }
            return elements;
        }
        
    }
}
