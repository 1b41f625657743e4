/*
 * Builds a descriptive operation name from the operation and optional VM and host details, then
 * passes it to the TimeMeter base.
 */
using System;
using LorreTro.Helpers;

namespace LorreTro.Manager.Interfaces
{
    public sealed class VmTimeMeter : TimeMeter
    {
        /// <summary>
        /// Without a host the text "&lt;&lt;Unknown&gt;&gt;" stands in, so the name still gets a
        /// host part.
        /// </summary>
        public VmTimeMeter(string operationName, Host host = null, string vmName = null, Guid vmId = default(Guid))
            : base(GetOperationInfo(operationName, Tuple.Create(vmId, vmName, host == null ? "<<Unknown>>" : host.ToString())))
        {
        }
        /// <summary>
        /// vmInfo and its Host must both be non-null.
        /// </summary>
        public VmTimeMeter(string operationName, VMInfo vmInfo):
            base(GetOperationInfo(operationName, Tuple.Create(vmInfo.VmId, vmInfo.VmName, vmInfo.Host.ToString())))
        {
        }

        private static string GetOperationInfo(string operationName, Tuple<Guid, string, string> vmInfo)
        {
            var vmId = vmInfo.Item1;
            var vmName = vmInfo.Item2;
            var hostName = vmInfo.Item3;
            // With host "H1" and no VM name or id, "Copy" becomes "Copy on 'H1'"; a missing name
            // or an empty id alone also gives this short form, and only both together give the
            // full form.
            if (hostName == null && vmName == null && vmId == default(Guid))
                return operationName;
            else if (!string.IsNullOrEmpty(hostName) && (vmName == null || vmId == default(Guid)))
                return string.Format("{0} on '{1}'", operationName, hostName);

            return string.Format("{0} on Host: '{1}' VmId: '{2}' VmName: '{3}'", operationName, hostName, vmId, vmName ?? string.Empty);
        }
    }
}
