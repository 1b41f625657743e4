/*
 * Base for host scanners. StartScan runs InitializeCollector on the caller's thread and then
 * ScanCore on a new thread. StopScan runs StopScanCore on yet another thread. Subclasses fill
 * ScanResult and call CompleteDiscovery, which invokes DiscoveryComplete on whatever thread calls
 * it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using LorreTro.VirtualFirewall.Diagnostic.Logging;

namespace LorreTro.CommonHelpers.Discovery
{
    public abstract class DiscoveryBase
    {
        protected Collection<HVCheckResult> ScanResult = new Collection<HVCheckResult>();

        /// <summary>
        /// Exposes the same collection the scan writes into, not a copy.
        /// </summary>
        public Collection<HVCheckResult> DiscoveredHosts { get { return this.ScanResult; } }
        public String UserName;
        public String Password;
        public DiscoveryCompleteDelegate DiscoveryComplete;
      
        public DiscoveryBase(String userName, String password)
        {
            this.UserName = userName;
            this.Password = password;
        }

        protected abstract void InitializeCollector();
        protected abstract void ScanCore();
        protected abstract void StopScanCore();

        protected void CompleteDiscovery()
        {
            // With no handler attached, completion does nothing.
            if (this.DiscoveryComplete != null)
            {
                this.DiscoveryComplete(this);
            }
        }
        
        public void StartScan()
        {
            Logger.Write("IPDiscovery. Start scan.", "Diagnostic", TraceEventType.Verbose);

            // Runs before the thread starts, so setup is finished before ScanCore begins.
            this.InitializeCollector();
            var asynchScan = new Thread(ScanCore);
            asynchScan.Start();
        }

        public void StopScan()
        {
            var asynchScan = new Thread(StopScanCore);
            asynchScan.Start();
        }
    }
}
