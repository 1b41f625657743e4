/*
 * Heartbeat states 0–6; zero means Disabled, and the three Ok states occupy 4–6 together.
 */
namespace LorreTro.Virtualization.Enums
{
    public enum VmHeartbeatStatus : int
    {
        Disabled = 0,
        NoContact = 1,
        Error = 2,
        LostCommunication = 3,
        OkApplicationsUnknown = 4,
        OkApplicationsHealthy = 5,
        OkApplicationsCritical = 6
    }
}
