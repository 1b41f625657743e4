/*
 * Starts and stops per-host watchers asynchronously and exposes IDCInfo.
 */
using System.Threading.Tasks;

namespace LorreTro.Manager.Interfaces
{
    public interface IVmUpdateManager
    {
        IDCInfo Info { get; }

        Task StartWatcher(Host host);
        Task StopWatcher(Host host);
    }
}
