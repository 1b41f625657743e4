/*
 * Event data that hands the affected VMInfo to handlers of the guest items change event.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class VmKvpGuestItemsChangedEventArgs : EventArgs
    {
        public VmKvpGuestItemsChangedEventArgs(VMInfo vmInfo)
        {
            VmInfo = vmInfo;
        }
        public VMInfo VmInfo { get; }
    }
}
