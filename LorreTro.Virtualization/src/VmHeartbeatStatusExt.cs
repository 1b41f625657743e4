using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Display texts of the heartbeat of a VM, as Hyper-V Manager shows them.
    /// </summary>
    public static class VmHeartbeatStatusExt
    {
        public static string AsString(this VmHeartbeatStatus status)
        {
            switch (status)
            {
                case VmHeartbeatStatus.NoContact:
                    return "No Contact";
                case VmHeartbeatStatus.LostCommunication:
                    return "Lost Communication";
                case VmHeartbeatStatus.OkApplicationsUnknown:
                    return "OK (Applications Unknown)";
                case VmHeartbeatStatus.OkApplicationsHealthy:
                    return "OK (Applications Healthy)";
                case VmHeartbeatStatus.OkApplicationsCritical:
                    return "OK (Applications Critical)";
                default:
                    return status.ToString();
            }
        }
    }
}
