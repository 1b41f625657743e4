/*
 * Samples host load on its own thread and feeds it to a short-term trend builder backed by a
 * MonitoringModel. After a random start delay, each period first checks whether any VM on the host
 * has antivirus enabled. Only then does it read CPU, memory, disk and network utilization over WMI
 * on the host's CIM scope, keeping the sample when all four lie from 0 to 100. StartWatcher starts
 * the thread and StopWatcher signals stopEvent, waiting up to 3000 ms before aborting. Dispose
 * closes stopEvent and sets it to null, so StopWatcher has to come first.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Threading;
using System.Security.Permissions;

using LorreTro.VirtualFirewall.Helpers;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using System.Management;
using System.Collections.Generic;
using LorreTro.RulesManagement;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.CommonData;
using CommonData = LorreTro.CommonHelpers.CommonData;
using LorreTro.CommonHelpers.Watchers;

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class HostPerformanceWatcher : IWatcher, IDisposable
    {

        public HostPerformanceWatcher(HyperVInformationEx hvInfo)
        {
            this.hvInfo = hvInfo;
        }

        /// <summary>
        /// The worker runs once after the delay, then again after each HostPerformanceQueryPeriod
        /// wait that stopEvent does not end. An exception escaping the worker ends the thread after
        /// going to ExceptionPolicy; an abort ends it silently.
        /// </summary>
        private void HostPerformanceMonitoring()
        {
            try
            {
                // since all hosts collecting statistics at the same time starting point
                Thread.Sleep(r.Next(1000));
                // The delay is 0 to 999 ms.
                do
                {
                    HostPerformanceMonitoringWorker();
                }
                while (!stopEvent.WaitOne(ConfigParameters.HostPerformanceQueryPeriod));
            }
            catch (Exception except)
            {
                // nothing to do, just exit
                if (except is ThreadAbortException) { return; }
                ExceptionPolicy.HandleException(except);
            }
        }

        /// <summary>
        /// Fetches the AntivirusEnabled flag of all machines, then scans the host's current VM
        /// list, queried with CheckConnectTimeout. Returns true at the first VM whose id is in the
        /// map with a true flag; VMs absent from the map count as disabled, and an empty VM list
        /// gives false.
        /// </summary>
        bool IsAVVMsExists()
        {
            bool ret = false;

            Dictionary<Guid, bool> vmCheckState = null;
            using (VMStateModel stateModel = new VMStateModel())
            {
                vmCheckState = RulesManagementAPI.GetCheckState(stateModel, Constant.AllMachinesId, CommonData.VMStates.AntivirusEnabled);
            }

            List<VMInformation> curVMList = hvInfo.GetVMList(ConfigParameters.CheckConnectTimeout);
            foreach (VMInformation vmInfo in curVMList)
            {
                if(vmCheckState.ContainsKey(vmInfo.Id)&&vmCheckState[vmInfo.Id])
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Does nothing when no VM has antivirus enabled. The CIM scope is read only if the host
        /// reports itself accessible; a failure to get it is logged and CanConnect is called again,
        /// leaving the scope null so nothing is collected this round. Samples go to a new
        /// MonitoringModel whose changes are submitted after GetHostPerformance and which is
        /// disposed either way.
        /// </summary>
        private void HostPerformanceMonitoringWorker()
        {
            try
            {
                if (!IsAVVMsExists())
                    return;

                ManagementScope cimScope = null;
                if (hvInfo.IsAccessible)
                {
                  try
                  {
                      cimScope = hvInfo.CIMScope;
                  }
                  catch (Exception ex)
                  {
                      if (ex is ThreadAbortException)
                      {
                          throw;
                      }
                      if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex,
                          string.Format(CultureInfo.InvariantCulture, "HostPerformanceMonitoring can't connect to: {0}",
                                        hvInfo.Name)))
                          ExceptionPolicy.HandleException(ex);

                      hvInfo.CanConnect(ConfigParameters.CheckConnectionTimeout);
                  }
                }

                // WaitOne(0) polls the stop signal without blocking, so a stop during scope lookup
                // ends the round before any query.
                if (stopEvent.WaitOne(0))
                    return;

                if(cimScope!=null)
                {
                    MonitoringModel monModel = new MonitoringModel();
                    try
                    {
                        ShortTermTrendBuilder trendBuilder = new ShortTermTrendBuilder(monModel);
                        GetHostPerformance(cimScope, trendBuilder);
                        monModel.SubmitChanges();
                    }
                    finally
                    {
                        if (monModel != null) ((IDisposable)monModel).Dispose();
                    }
                }
            }
            catch (Exception except)
            {
                if (except is ThreadAbortException) { throw; }
                ExceptionPolicy.HandleException(except);
            }
        }
        /// <summary>
        /// Both bounds are inclusive; GetHostPerformance drops the whole sample when any of its
        /// four values falls outside.
        /// </summary>
        private bool IsValidPercent(double LoadPercent)
        {
            return (LoadPercent >= 0 && LoadPercent <= 100);
        }

        /// <summary>
        /// A host whose ComputerId is empty is skipped. Five WMI queries run in order, and curQuery
        /// is set before each so a failure log names the query that failed. On success the sample
        /// is stamped and handed to trendBuilder. On any failure except an abort the sample is
        /// dropped and a warning logged; COM and WMI errors stop there, while others also go to
        /// ExceptionPolicy.
        /// </summary>
        void GetHostPerformance(ManagementScope scope, ShortTermTrendBuilder trendBuilder)
        {
            Guid hostId = hvInfo.ComputerId;
            if (hostId == Guid.Empty) return;

            Logger.Write(string.Format("GetHostPerformance on host {0}; name {1}", hostId, hvInfo.Name),
                         "Diagnostic", TraceEventType.Verbose);

            string curQuery = null;
            try
            {
                MonitoringData data = new MonitoringData();

                curQuery = "SELECT PercentTotalRunTime FROM Win32_PerfFormattedData_HvStats_HyperVHypervisorLogicalProcessor WHERE Name='_Total'";
                ObjectQuery query = new ObjectQuery(curQuery);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection search = searcher.Get())
                {
                    foreach (ManagementObject item in search)
                    {
                        // The value is read as a boxed UInt64; null or any other type gives 0.
                        // Only the first row is used.
                        data.CpuUtilization = Convert.ToInt32(item.GetPropertyValue("PercentTotalRunTime") as ulong? ?? 0);
                        break;
                    }
                }

                curQuery = "SELECT FreePhysicalMemory, TotalVisibleMemorySize FROM Win32_OperatingSystem";
                query = new ObjectQuery(curQuery);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection search = searcher.Get())
                foreach (ManagementObject item in search)
                {
                    ulong FreePhysicalMemory = item.GetPropertyValue("FreePhysicalMemory") as ulong? ?? 0;
                    ulong TotalVisibleMemorySize = item.GetPropertyValue("TotalVisibleMemorySize") as ulong? ?? 0;

                    if (TotalVisibleMemorySize > 0)
                    {
                        // Example: TotalVisibleMemorySize 8,000,000 and FreePhysicalMemory
                        // 2,000,000 give (6,000,000 × 100) / 8,000,000 = 75; integer division
                        // truncates.
                        data.MemoryUtilization = Convert.ToInt32(((TotalVisibleMemorySize - FreePhysicalMemory) * 100) / TotalVisibleMemorySize);
                        break;
                    }

                    // Reached only when the first row reports a total of 0; the throw is caught
                    // below, so the whole sample is dropped.
                    throw new InvalidOperationException("TotalVisibleMemorySize must be greater than 0");
                }

                curQuery = "SELECT PercentDiskTime FROM Win32_PerfFormattedData_PerfDisk_PhysicalDisk WHERE Name='_Total'";
                query = new ObjectQuery(curQuery);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection search = searcher.Get())
                {
                    foreach (ManagementObject item in search)
                    {
                        // some values in report are greater than 100%                         
                        data.StorageUtilization = Convert.ToInt32(item.GetPropertyValue("PercentDiskTime") as ulong? ?? 0);
                        break;
                    }
                }

                // first we need to get name of "physical" network card (not "software NICs") 
                curQuery = "SELECT Name FROM Win32_NetworkAdapter WHERE " +
                            // adapter type Ethernet
                           @"(AdapterType = 'Ethernet 802.3' " +
                            /* adapter connected, connecting, disconnecting or hardware not present
                             * for more, see: http://social.technet.microsoft.com/Forums/en-US/winserverhyperv/thread/0451b3c4-ed24-4208-95f8-b37b2c4f1589  */
                           @"OR NetConnectionStatus = 0 OR NetConnectionStatus = 4 OR NetConnectionStatus = 5) " +
                           @"AND PNPDeviceID <> '' AND NOT PNPDeviceID LIKE 'ROOT%' AND NOT PNPDeviceID LIKE 'SW%'";
                // Adapters whose PNPDeviceID is empty or starts with ROOT or SW are left out.
                query = new ObjectQuery(curQuery);

                // remember adapters names
                Dictionary<string, int> utilizations = new Dictionary<string, int>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection search = searcher.Get())
                {
                    foreach (ManagementObject item in search)
                    {
                        string itemname = item.GetPropertyValue("Name") as string;
                        if (!string.IsNullOrEmpty(itemname))
                        {
                            // The rewritten names become the keys that the performance rows below
                            // are looked up by.
                            itemname = itemname.Replace('/', '_');
                            itemname = itemname.Replace('(', '[');
                            itemname = itemname.Replace(')', ']');

                            // Names that coincide after rewriting share one entry.
                            if (!utilizations.ContainsKey(itemname))
                            {
                                utilizations.Add(itemname, 0);
                            }
                        }
                    }
                }

                // check if we got data from at least one NIC
                curQuery = "SELECT Name, BytesTotalPerSec, CurrentBandwidth FROM Win32_PerfFormattedData_TCPIP_NetworkInterface WHERE CurrentBandwidth <> 0";
                query = new ObjectQuery(curQuery);

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query))
                using (ManagementObjectCollection search = searcher.Get())
                {
                    foreach (ManagementObject item in search)
                    {
                        string itemname = item.GetPropertyValue("Name") as string;
                        if (!string.IsNullOrEmpty(itemname))
                        {
                            // Rows matching no adapter from the query above are ignored; a matched
                            // adapter with zero bandwidth keeps 0.
                            if (utilizations.Keys.Contains(itemname))
                            {
                                // BytesTotalPerSec
                                ulong itemutilization = item.GetPropertyValue("BytesTotalPerSec") as ulong? ?? 0;
                                // CurrentBandwidth
                                ulong itembandwidth = item.GetPropertyValue("CurrentBandwidth") as ulong? ?? 0;

                                if (itembandwidth > 0)
                                {
                                    // Integer percent of link speed. Example: 25,000,000 B/s on a
                                    // 1,000,000,000 bit/s link gives 20.
                                    utilizations[itemname] = (int)((itemutilization * 8 * 100) / itembandwidth);
                                }
                            }
                        }
                    }
                }
                

                // Integer mean over all adapters found, including those with no matching
                // performance row, which count as 0. Example: values 20 and 0 give 10. With no
                // adapters, NetworkUtilization is not assigned.
                if (utilizations.Count > 0)
                {
                    data.NetworkUtilization = utilizations.Values.Sum() / utilizations.Count;
                }

                // put data for check
                if (IsValidPercent(data.CpuUtilization) &&    
                    IsValidPercent(data.MemoryUtilization) &&
                    IsValidPercent(data.StorageUtilization) &&
                    IsValidPercent(data.NetworkUtilization))
                {
                    data.TimeStamp = DateTime.Now;
                    data.ComputerId = hostId;

                    if (trendBuilder != null)
                    {
                        trendBuilder.Update(data);
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is ThreadAbortException) {throw;}
                Logger.Write(string.Format(CultureInfo.InvariantCulture,
                                           "Failed to collect performance for HV: {0}. Error {1}{2}",
                                           hvInfo.Name, ex.Message, String.IsNullOrEmpty(curQuery) ? "" : string.Format(" during query: {0}", curQuery)),
                                           "Diagnostic", TraceEventType.Warning);
                // don't create ExceptionHandling for programmer's errors
                if (!(ex is COMException || ex is ManagementException))
                    ExceptionPolicy.HandleException(ex);
            }
        }
        #region IWatcher Members

        /// <summary>
        /// Each call creates and starts a new thread running HostPerformanceMonitoring.
        /// </summary>
        public void StartWatcher()
        {
            watcherThread = new Thread(this.HostPerformanceMonitoring);
            watcherThread.Start();
        }

        /// <summary>
        /// Signals, then waits up to 3000 ms for the thread before aborting it; any exception here,
        /// for example when StartWatcher never ran and watcherThread is null, is swallowed.
        /// </summary>
        public void StopWatcher()
        {
            try
            {

                stopEvent.Set();

                if (!watcherThread.Join(3000))
                    watcherThread.Abort();
            }
            catch
            {
                return;
            }
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Only an explicit Dispose closes stopEvent; the finalizer path touches no managed
        /// objects.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (stopEvent != null)
                    {
                        stopEvent.Close();
                        stopEvent = null;
                    }
                }
                disposed = true;
            }
        }
        ~HostPerformanceWatcher()
        {
            Dispose(false);
        }

        #endregion
        /// <summary>
        /// A ManualResetEvent stays signalled once set, so both the period wait and the poll at the
        /// start of each round see the stop.
        /// </summary>
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private HyperVInformationEx hvInfo;

        private Thread watcherThread;
        private bool disposed = false;

        /// <summary>
        /// Static, so every watcher instance draws its start delay from one generator.
        /// </summary>
        private static Random r = new Random();
    }
}
