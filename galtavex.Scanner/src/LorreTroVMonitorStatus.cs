/*
 * Whether the monitor service is missing, installed but stopped, or running.
 */
namespace LorreTro.Scanner
{
    public enum LorreTroVMonitorStatus
    {
        NotInstalled,
        NotRunning,
        Running
    }
}
