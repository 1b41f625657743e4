/*
 * Event arguments that carry the VM and the clone number for a clone or export status change. Both
 * values are set once, in the constructor.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class CloneExportStatusChangedEventArgs : EventArgs
    {
        public CloneExportStatusChangedEventArgs(VMInfo vmInfo, int cloneNumber)
        {
            VmInfo = vmInfo;
            CloneNumber = cloneNumber;
        }

        public int CloneNumber { get; }
        public VMInfo VmInfo { get; }
    }
}
