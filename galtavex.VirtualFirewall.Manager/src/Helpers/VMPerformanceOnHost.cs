/*
 * Runs on a BackgroundWorker thread to take one performance sample from each VM in a host's list
 * and feed it into short-term trend data. Each run connects to the host's virtualization WMI
 * scope, reads every VM's guest KVP exchange items, parses four load percentages, passes complete
 * samples to ShortTermTrendBuilder.Update and commits the MonitoringModel once after the loop.
 * Cancellation is checked before connecting, before each VM and after each KVP read; a cancelled
 * or unconnected run returns before SubmitChanges, so nothing from it is committed there. A
 * failure on one VM is logged and the loop moves on, and ThreadAbortException is rethrown by every
 * handler.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Globalization;
using System.Threading;
using LorreTro.CommonHelpers;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.RulesManagement;
using System.ComponentModel;
using KvpItemsClass = LorreTro.Virtualization.KvpItemsClass;

namespace LorreTro.VirtualFirewall.Helpers
{
    /// <summary>
    /// Collects performance on the specified VM. 
    /// </summary>
    internal class VMPerformanceOnHost : BackgroundWorker
    {
        /// <summary>
        /// The host whose VMs are sampled; its IsAccessible flag decides whether a run connects or
        /// only probes the connection.
        /// </summary>
        private HyperVInformationEx hvInfo;
        /// <summary>
        /// Held by reference and enumerated on the worker thread on each run.
        /// </summary>
        private List<VMInformationEx> vmList;
        /// <summary>
        /// Shared by all instances, so the start delays of workers on different hosts come from one
        /// sequence.
        /// </summary>
        private static Random r = new Random();

        internal VMPerformanceOnHost(HyperVInformationEx hvInfo, List<VMInformationEx> vmList)
        {
            this.hvInfo = hvInfo;
            this.vmList = vmList;
            this.DoWork += VMPerformanceOnHost_DoWork;
            this.WorkerSupportsCancellation = true;
        }

        void VMPerformanceOnHost_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The worker passes itself as sender; bgw serves the cancellation checks and is
                // handed to KvpItemsClass. The delay below is 0 to 99 ms.
                BackgroundWorker bgw = sender as System.ComponentModel.BackgroundWorker;
                //Random delay when we service works on different hosts.
                //By doing that we will avoid connection storm.
                Thread.Sleep(r.Next(100));

                // Setting e.Cancel marks the run as cancelled for the BackgroundWorker's
                // completion result.
                if (bgw.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }

                using (MonitoringModel mModel = new MonitoringModel())
                {
                    // One trend builder per run, writing into this run's model, whose changes are
                    // committed only by SubmitChanges after the loop.
                    ShortTermTrendBuilder trend = new ShortTermTrendBuilder(mModel);

                    try
                    {
                        //0. Connect to host
                        ManagementScope hostScope = null;
                        try
                        {
                            // For a host flagged inaccessible the run only logs and calls
                            // CanConnect with the configured timeout, leaving hostScope null, so
                            // sampling waits for a later run.
                            if (this.hvInfo.IsAccessible == true)
                            {
                                hostScope = this.hvInfo.GetVirtualizationV2Scope();
                            }
                            else
                            {
                                Logger.Write(
                                    string.Format(CultureInfo.InvariantCulture,
                                        "VMPerformanceOnHost: Host {0} is not accessible", this.hvInfo.Name), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                                this.hvInfo.CanConnect(ConfigParameters.CheckConnectionTimeout);
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ex is System.Threading.ThreadAbortException)
                            {
                                throw;
                            }
                            // Errors for which HandleGetScopeExceptionAsWarning returns true skip
                            // the exception policy; either way hostScope stays null and the run
                            // ends below.
                            if (!WMIHelper.HandleGetScopeExceptionAsWarning(ex,
                                    string.Format(CultureInfo.InvariantCulture,
                                        "VMPerformanceMonitoring can't connect to: {0}", this.hvInfo.Name)))
                            {
                                ExceptionPolicy.HandleException(ex);
                            }
                        }

                        if (hostScope == null)
                        {
                            //We keep trying to connect to host
                            return;
                        }

                        //1. Get VM list from host
                        foreach (VMInformationEx vmInfo in this.vmList)
                        {
                            if (bgw.CancellationPending)
                            {
                                e.Cancel = true;
                                return;
                            }
                            try
                            {
                                // vmObj and the KVP reader are disposed at the end of each VM,
                                // including when continue skips to the next one.
                                using (ManagementObject vmObj = CommonHelper.GetVM(hostScope, vmInfo.Id))
                                {
                                    //2. Get VFW performance counters, load to Structs. WMI event is possible to create
                                    MonitoringData MD = new MonitoringData();
                                    int VfwCpu= -1;
                                    int VfwMemory = -1;
                                    int VfwStorage = -1;
                                    int VfwNetwork = -1;

                                    Dictionary<string, string> GuestExchangeItems = null;
                                    // Listen to Key Value Pair (KVP) Exchange data being changed in the Guest. 
                                    using (KvpItemsClass HyperVKeyValuePair = new KvpItemsClass(hostScope, vmObj, bgw))
                                    {
                                        //Wait for up to 2 seconds for KVP exchange to be ready.  
                                        bool isKVPReady = false;
                                        // Waits up to 2000 ms; the VM is used only if the reader
                                        // became ready and had received guest items.
                                        if (HyperVKeyValuePair.WaitForReady(2000) == true)
                                        {
                                            // This reference is kept after the reader is disposed
                                            // at the end of the using block and is read below.
                                            GuestExchangeItems = HyperVKeyValuePair.LastGuestExchangeItems;
                                            if (GuestExchangeItems != null)
                                            {
                                                isKVPReady = true;
                                            }
                                        }

                                        if (!isKVPReady)
                                        {
                                            Logger.Write(
                                                string.Format(CultureInfo.InvariantCulture,
                                                    "Can not get VM performance for {0}. KVP is not ready.", vmInfo.InfoText), "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                                            //Try next VM
                                            continue;
                                        }
                                    }
                                    if (bgw.CancellationPending)
                                    {
                                        e.Cancel = true;
                                        return;
                                    }
                                    string strCount;
                                    // Each key is optional. CPU is stored in MD when it parses to
                                    // 0 or more, the other three only when above 0, but acceptance
                                    // below tests the parsed variables, not MD.
                                    if (GuestExchangeItems.TryGetValue("vFWCPUUsage", out strCount))
                                    {
                                        // int.TryParse sets its out value to 0 on failure, so a
                                        // present but non-numeric value leaves the variable at 0
                                        // rather than -1.
                                        if (int.TryParse(strCount, out VfwCpu) && VfwCpu >= 0)
                                        {
                                            MD.CpuUtilization = VfwCpu;
                                        }
                                    }
                                    if (GuestExchangeItems.TryGetValue("vFWMemoryUsage", out strCount))
                                    {
                                        if (int.TryParse(strCount, out VfwMemory) && VfwMemory > 0)
                                        {
                                            MD.MemoryUtilization = VfwMemory;
                                        }
                                    }
                                    if (GuestExchangeItems.TryGetValue("vFWDiskUsage", out strCount))
                                    {
                                        if (int.TryParse(strCount, out VfwStorage) && VfwStorage > 0)
                                        {
                                            MD.StorageUtilization = VfwStorage;
                                        }
                                    }
                                    if (GuestExchangeItems.TryGetValue("vFWNetworkUsage", out strCount))
                                    {
                                        if (int.TryParse(strCount, out VfwNetwork) && VfwNetwork > 0)
                                        {
                                            MD.NetworkUtilization = VfwNetwork;
                                        }
                                    }
                                    // A sample is pushed only when all four values lie in 0 to
                                    // 100; a missing key keeps -1 and drops it. For example CPU
                                    // 35, memory 60, disk 101, network 5 drops the whole sample
                                    // because of the disk value, while memory 0 passes here though
                                    // MD.MemoryUtilization was not set.
                                    if(IsValidPercent(VfwCpu) && 
                                        IsValidPercent(VfwMemory) && 
                                       IsValidPercent(VfwStorage) && 
                                      IsValidPercent(VfwNetwork))
                                    {
                                        // The sample is stamped with local time and tagged with
                                        // the VM id.
                                        MD.TimeStamp = DateTime.Now;
                                        MD.ComputerId = vmInfo.Id;

                                        //3. Push Structs to model
                                        trend.Update(MD);
                                    }
                                }
                            }
                            catch (InvalidOperationException ex)
                            {
                                Logger.Write(
                                    string.Format(CultureInfo.InvariantCulture, "VMPerformanceOnHost_DoWork invalid operation: {0}", ex.Message),
                                    "Diagnostic", System.Diagnostics.TraceEventType.Verbose);
                            }
                            catch (Exception ex)
                            {
                                // Other per-VM failures are logged as warnings and given to the
                                // policy without stopping the loop.
                                if (ex is System.Threading.ThreadAbortException)
                                {
                                    throw;
                                }
                                Logger.Write(
                                string.Format(CultureInfo.InvariantCulture,
                                "Failed to collect VM performance for {0}", vmInfo.InfoText), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                                ExceptionPolicy.HandleException(ex);
                            }
                        }

                        //4. Commit changes
                        mModel.SubmitChanges();
                    }
                    catch (Exception ex)
                    {
                        // Errors outside the per-VM handlers, such as from SubmitChanges, land
                        // here; an abort is logged for the host before it is rethrown.
                        if (ex is System.Threading.ThreadAbortException)
                        {
                            Logger.Write(
                                string.Format(CultureInfo.InvariantCulture,
                                    "Aborted VM performance collection on {0}", this.hvInfo.Name), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                            throw;
                        }
                        Logger.Write(
                            string.Format(CultureInfo.InvariantCulture,
                                "Failed to collect VM performance on {0}", this.hvInfo.Name), "Diagnostic", System.Diagnostics.TraceEventType.Warning);
                        ExceptionPolicy.HandleException(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches anything raised outside the host-level handler, such as creating or
                // disposing the MonitoringModel.
                if (ex is System.Threading.ThreadAbortException)
                {
                    throw;
                }
                ExceptionPolicy.HandleException(ex);
            }
        }

        /// <summary>
        /// Inclusive range: 0 and 100 pass, -1 and 101 fail.
        /// </summary>
        private bool IsValidPercent(int LoadPercent)
        {
            return LoadPercent >= 0 && LoadPercent <= 100;
        }
    }
}
