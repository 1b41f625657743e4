/*
 * Event arguments for a status change of one VM on a host, identified by its Guid. They carry the
 * status text and a job path exactly as the caller passed them.
 */
using System;

namespace LorreTro.Manager.Interfaces
{
    public class VmStatusChangedEventArgs : EventArgs
    {
        public VmStatusChangedEventArgs(Host host, Guid vmId, string status, string jobPath)
        {
            Host = host;
            VmId = vmId;
            Status = status;
            JobPath = jobPath;
        }

        public Host Host { get; }
        public Guid VmId { get; }
        public string Status { get; }
        public string JobPath { get; }
    }
}
