/*
 * Periodically samples the performance of the VMs listed in HostsMonitoring.PerfMonVMList. A
 * dedicated thread wakes every ConfigParameters.VMPerformanceQueryPeriod and cancels the previous
 * round's workers. It then gathers the listed VMs that are running and starts one
 * VMPerformanceOnHost worker per Hyper-V host, with that host's VMs. Finished workers remove
 * themselves from performanceWorkers and are disposed. StartWatcher launches the thread, and
 * StopWatcher signals it, cancels the workers and aborts the thread if it has not ended within
 * three seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Management;
using System.Diagnostics;
using System.Globalization;
using LorreTro.VirtualFirewall.Diagnostic.Logging;
using LorreTro.VirtualFirewall.Diagnostic.ExceptionHandling;
using LorreTro.VirtualFirewall.Helpers;
using LorreTro.CommonHelpers;
using LorreTro.CommonHelpers.Watchers;

namespace LorreTro.VirtualFirewall.Watchers
{
    internal class VMPerformanceWatcher : IWatcher
    {
        private HostsMonitoring hostMonitors;
        /*synchronization object */
        private ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread watcherThread;

        private LockedList<VMPerformanceOnHost> performanceWorkers = new LockedList<VMPerformanceOnHost>();
        private Guid computerId = Guid.Empty;

        public VMPerformanceWatcher(HostsMonitoring hostMonitors)
        {
            this.hostMonitors = hostMonitors;
        }

        private static Random r = new Random();

        private void VMPerformanceMonitoring()
        {
            try
            {
                // Waits a random 0 to 999 ms before the first round; the Random is static and
                // shared by all instances.
                Thread.Sleep(r.Next(1000));
                do
                {
                    try
                    {
                        // With an empty list, no workers are cancelled or started, and the loop
                        // simply waits for the next period.
                        if (hostMonitors.PerfMonVMList.Any())
                        {
                            // Cancels any workers left over from the previous round before
                            // starting new ones.
                            AbortPerformanceWorkers();
                            //get list of VM to monitoring
                            List<VMInformationEx> vmList = new List<VMInformationEx>();
                            foreach (Guid vmId in hostMonitors.PerfMonVMList)
                            {
                                VMInformationEx vm = hostMonitors.GetVMById(vmId);
                                // VMs that can no longer be found, or are not running, are
                                // skipped.
                                if (null != vm && vm.Running)
                                {
                                    vmList.Add(vm);
                                }
                            }
                            
                            // Groups the VMs by host. Example: if a1 and a2 run on host A and b1
                            // runs on host B, two workers start, one with [a1, a2] and one with
                            // [b1].
                            foreach (HyperVInformationEx hvInfo in vmList.Select(vm => vm.HVInfo).Distinct())
                            {
                                // Copied into a local so that the Where lambda refers to this
                                // iteration's host.
                                HyperVInformationEx hvInfoLocal = hvInfo;
                                VMPerformanceOnHost performanceOnHost = new VMPerformanceOnHost(hvInfo, vmList.Where(vm => vm.HVInfo == hvInfoLocal).ToList());
                                    
                                // The handler is attached before RunWorkerAsync, so the completion
                                // of a fast worker is not missed.
                                performanceOnHost.RunWorkerCompleted += VMPerformanceOnHost_RunWorkerCompleted;
                                performanceWorkers.Add(performanceOnHost);
                                performanceOnHost.RunWorkerAsync();
                            }
                        }
                    }
                    //thread aborting is expected
                    catch (ThreadAbortException)
                    {
                        // Rethrown so that an abort leaves the loop and reaches the outer catch,
                        // instead of being logged and letting the loop go on.
                        throw;
                    }
                    catch (Exception exc)
                    {
                        ExceptionPolicy.HandleException(exc);
                    }
                } while (!stopEvent.WaitOne(ConfigParameters.VMPerformanceQueryPeriod));
            }
            //thread instance aborting is expected
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                ExceptionPolicy.HandleException(exc);
            }
        }

        private void VMPerformanceOnHost_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            VMPerformanceOnHost host = sender as VMPerformanceOnHost;
            if (null != host)
            {
                try
                {
                    // Removing finished workers is what lets AbortPerformanceWorkers see the list
                    // drain; the finally block disposes the worker even if removal throws.
                    performanceWorkers.Remove(host);
                }
                finally
                {
                    host.Dispose();
                }
            }
        }

        private void AbortPerformanceWorkers()
        {
            if (null != performanceWorkers && performanceWorkers.Count > 0)
            {
                Logger.Write(String.Format(CultureInfo.InvariantCulture, "Canceled performance workers count: {0}", performanceWorkers.Count), "Diagnostic", TraceEventType.Verbose);

                // This only requests cancellation; each worker ends on its own, and its completion
                // handler removes it from the list.
                performanceWorkers.PerformAction(vmPerf => vmPerf.CancelAsync());
                Stopwatch timer = Stopwatch.StartNew();
                // Polls every 100 ms for about one second while the list still has a worker, then
                // clears whatever remains.
                while(timer.ElapsedMilliseconds < 1000 && null != performanceWorkers.FirstOrDefault)
                {
                    Thread.Sleep(100);
                }
                timer.Stop();
                performanceWorkers.Clear();
            }
        }

        public void StartWatcher()
        {
            // Creates a new thread on each call; StopWatcher joins the one created last.
            watcherThread = new Thread(VMPerformanceMonitoring);
            watcherThread.Start();
        }

        public void StopWatcher()
        {
            // Setting the event ends the wait in the loop condition, so the thread exits after its
            // current round.
            stopEvent.Set();
            try
            {
                AbortPerformanceWorkers();
            }
            catch
            { }
            try
            {
                // Gives the thread three seconds to finish before aborting it; errors here are
                // swallowed so that stopping always returns.
                if (!watcherThread.Join(3000))
                {
                    watcherThread.Abort();
                }
            }
            catch
            {
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Dispose of the managed and unmanaged resources
            Dispose(true);

            // Tell the garbage collector that the object doesn't require finalization,
            // because disposal logic was executed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // Only the stop event is closed; StopWatcher must run first, because the
                    // monitoring thread waits on this event.
                    if (null != stopEvent)
                    {
                        stopEvent.Close();
                        stopEvent = null;
                    }
                }

                disposed = true;
            }
        }

        private bool disposed;

        ~VMPerformanceWatcher()
        {
            Dispose(false);
        }
        #endregion
    }
}
