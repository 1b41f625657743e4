/*
 * Declares two callback signatures: one takes a WMI change record, the other the exception that
 * stopped a watcher.
 */
using System;
using LorreTro.WMI;

namespace LorreTro.Manager.Interfaces
{
    public delegate void VmComputerSystemUpdated(WmiChangeInfo change);

    public delegate void VmWatcherStopped(Exception stopReason);
}
