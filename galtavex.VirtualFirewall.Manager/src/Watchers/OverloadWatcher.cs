/*
 * Runs a background thread that periodically compares recent load trends of the VMs under
 * performance monitoring, and of the hosts running them, with configured overload thresholds. Each
 * pass looks up every monitored VM id, collects the distinct hosts of those found, reports VMs
 * with overloaded resources to HostsMonitoring and stores each host's overloaded resources on its
 * host object. StartWatcher creates the thread, StopWatcher signals stopEvent and waits up to
 * three seconds before aborting, and Dispose closes the event, so StopWatcher has to run before
 * Dispose.
 */
using System;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Helpers;
using System.Collections.Generic;
using LorreTro.RulesManagement;

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class OverloadWatcher : LorreTro.CommonHelpers.Watchers.IWatcher
    {
        private HostsMonitoring hostMonitors;
        private Thread watcherThread;
        /// <summary>
        /// Signalled only by StopWatcher; the loop waits on it between passes, so setting it ends
        /// the wait at once and stops the loop.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private static Random r = new Random();

        public OverloadWatcher(HostsMonitoring hostMonitors)
        {
            this.hostMonitors = hostMonitors;
        }

        private void HostOverloadMonitoring()
        {
            // Random delay at the start
            try
            {
                // Start delay of 0 to 999 ms, drawn from the generator shared by all instances.
                Thread.Sleep(r.Next(1000));

                // The first pass runs right after the delay, then one pass per OverloadCheckPeriod
                // until stopEvent is set.
                do
                {
                    try
                    {
                        // Collect hosts, that need further overload monitoring
                        List<HyperVInformationEx> hostInfoList = new List<HyperVInformationEx>();
                        Dictionary<Guid, List<ResourceType>> vmOverloadedResources =
                            new Dictionary<Guid, List<ResourceType>>();

                        foreach (Guid VMid in this.hostMonitors.PerfMonVMList)
                        {
                            VMInformationEx VMInfo = this.hostMonitors.HostsVMs.FindVMById(VMid);
                            if (VMInfo != null)
                            {
                                // Hosts are deduplicated by ComputerId, so two VMs on one host add
                                // it once. Ids no host list knows are still checked for overload
                                // below.
                                if (!hostInfoList.Exists(o => o.ComputerId == VMInfo.HVInfo.ComputerId))
                                {
                                    hostInfoList.Add(VMInfo.HVInfo);
                                }
                            }

                            List<ResourceType> overloadedResources = CheckOverload(VMid);
                            if (overloadedResources.Count > 0)
                            {
                                // Only VMs with at least one overloaded resource enter the map;
                                // Dictionary.Add throws on a repeated id, which ends the pass in
                                // the catch below before UpdateOverloadedVMList runs.
                                vmOverloadedResources.Add(VMid, overloadedResources);
                            }
                        }
                        this.hostMonitors.UpdateOverloadedVMList(vmOverloadedResources);

                        // Check overload on hosts
                        foreach (HyperVInformationEx hostInfo in hostInfoList)
                        {
                            // Replaced on every pass, so an empty list clears an earlier overload.
                            hostInfo.OverloadResources = CheckOverload(hostInfo.ComputerId);
                        }

                    }
                    catch (Exception ex)
                    {
                        // Any other error ends only this pass; the loop still waits and runs the
                        // next one.
                        if (ex is System.Threading.ThreadAbortException)
                        {
                            throw;
                        }
                        ExceptionPolicy.HandleException(ex);
                    }
                } while (!stopEvent.WaitOne(ConfigParameters.OverloadCheckPeriod));
            }
            catch (Exception ex)
            {
                if (ex is System.Threading.ThreadAbortException)
                {
                    // An abort from StopWatcher ends the thread without reaching the exception
                    // policy.
                    return;
                }
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Returns an empty list for Guid.Empty or when the returned trends lack this id.
        /// </summary>
        private List<ResourceType> CheckOverload(Guid machineId)
        {
            List<ResourceType> overloadedResources = new List<ResourceType>();
            if (machineId != Guid.Empty)
            {
                Dictionary<Guid, Dictionary<ResourceType, int>> trends = RulesManagementAPI.GetTrends(machineId, DateTime.Now);
                Dictionary<ResourceType, int> resourcesUtilizationLoad;
                if (trends.TryGetValue(machineId, out resourcesUtilizationLoad))
                {
                    int cpuUtilization;
                    if (resourcesUtilizationLoad.TryGetValue(ResourceType.CPU, out cpuUtilization))
                    {
                        // A resource counts only when strictly above its threshold and the
                        // threshold is below 100: with ProcessorOverload 80, a load of 85 is
                        // overloaded but 80 is not, and a threshold of 100 turns the CPU check
                        // off. The other three resources follow the same rule.
                        if (cpuUtilization > ConfigParameters.ProcessorOverload &&
                            ConfigParameters.ProcessorOverload < 100)
                        {
                            overloadedResources.Add(ResourceType.CPU);
                        }
                    }

                    int memoryUtilization;
                    if (resourcesUtilizationLoad.TryGetValue(ResourceType.RAM, out memoryUtilization))
                    {
                        if (memoryUtilization > ConfigParameters.MemoryOverload &&
                            ConfigParameters.MemoryOverload < 100)
                        {
                            overloadedResources.Add(ResourceType.RAM);
                        }
                    }

                    int diskUtilization;
                    if (resourcesUtilizationLoad.TryGetValue(ResourceType.HDD, out diskUtilization))
                    {
                        if (diskUtilization > ConfigParameters.DiskOverload &&
                            ConfigParameters.DiskOverload < 100)
                        {
                            overloadedResources.Add(ResourceType.HDD);
                        }
                    }

                    int networkUtilization;
                    if (resourcesUtilizationLoad.TryGetValue(ResourceType.NET, out networkUtilization))
                    {
                        if (networkUtilization > ConfigParameters.NetworkOverload &&
                            ConfigParameters.NetworkOverload < 100)
                        {
                            overloadedResources.Add(ResourceType.NET);
                        }
                    }
                }
            }
            return overloadedResources;
        }

        #region IWatcher Members

        public void StartWatcher()
        {
            this.watcherThread = new Thread(new ThreadStart(HostOverloadMonitoring));
            watcherThread.Start();
        }

        public void StopWatcher()
        {
            // Any failure here, for example when StartWatcher never ran and watcherThread is null,
            // is swallowed.
            try
            {
                this.stopEvent.Set();
                // Gives the loop up to 3000 ms to finish its current pass before aborting the
                // thread.
                if (!watcherThread.Join(3000))
                {
                    watcherThread.Abort();
                }
            }
            catch
            {
                //No exception handling
            }
        }

        #endregion

        #region IDisposable Members
        private bool disposed;
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Only stopEvent is released, and only on an explicit Dispose; the finalizer path just
        /// sets the disposed flag.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                //Managed objects
                if (disposing)
                {
                    if (this.stopEvent != null)
                    {
                        this.stopEvent.Close();
                        this.stopEvent = null;
                    }
                }
                this.disposed = true;
            }
        }
        ~OverloadWatcher()
        {
            this.Dispose(false);
        }
        #endregion

    }
}
