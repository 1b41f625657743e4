/*
 * Event arguments carrying the VMInfo whose state changed, exposed read-only.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class VmStateChangedEventArgs : EventArgs
    {
        public VmStateChangedEventArgs(VMInfo vmInfo)
        {
            VmInfo = vmInfo;
        }

        public VMInfo VmInfo { get; }
    }
}
