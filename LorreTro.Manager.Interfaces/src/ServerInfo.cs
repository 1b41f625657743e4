/*
 * Holds a server's resource figures: logical and physical processor counts, total and available
 * memory, uptime, and disk information keyed by string.
 */
using System;
using System.Collections.Generic;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    public class ServerInfo
    {
        public ServerInfo()
        {
            // The dictionary starts empty and the property has no setter, so callers fill this one
            // instance instead of replacing it.
            ServerFreeSpace = new Dictionary<string, DiskInfo>();
        }

        public int ServerProcessors { get; set; }
        public int ServerPhysicalProcessors { get; set; }
        public ulong ServerTotalMemory { get; set; }
        public ulong ServerAvailableMemory { get; set; }
        public TimeSpan ServerUpTime { get; set; }
        public Dictionary<string, DiskInfo> ServerFreeSpace { get; }
    }
}
