/*
 * Declares what a watcher must do: start, stop, report its state and be disposable. Also declares
 * how a caller obtains the client for the current management server.
 */
using System;
using System.Management;
using log4net;
using LorreTro.VirtualFirewall.CommonDataTypes.VirtualizationObjectsData;
using LorreTro.VirtualFirewall.WCFClientHelper;

namespace LorreTro.VirtualFirewall.CommonHelper.Watchers
{
    public interface IManagementServerSelector
    {
        InternalServiceClient GetActualServerClient();
    }

    public interface IWatcher : IDisposable
    {
        void StartWatcher();
        void StopWatcher();

        WatcherState GetState();
    }

    /// <summary>
    /// None is the zero value, so an unset WatcherState reads as None.
    /// </summary>
    public enum WatcherState { None = 0, Starting, Running, Stopping, Stopped }
}
