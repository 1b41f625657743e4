/*
 * Event arguments reporting that a host's VM list changed, carrying the host and the VmList passed
 * in.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class VmListChangedEventArgs : EventArgs
    {
        public VmListChangedEventArgs(Host host, VmList vmList)
        {
            Host = host;
            VmList = vmList;
        }

        public Host Host { get; }
        public VmList VmList { get; }
    }
}
