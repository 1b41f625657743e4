using System.Collections.Generic;
using System.Threading;

namespace LorreTro.WMI.Discovery
{
    /// <summary>
    /// A host discovery run on a worker thread: StartScan prepares the collector and scans,
    /// StopScan stops it, and DiscoveryComplete is raised when a scan finished.
    /// </summary>
    public abstract class DiscoveryBase
    {
        protected DiscoveryBase(Credential credential)
        {
            Credential = credential;
        }

        public Credential Credential { get; }

        /// <summary>
        /// The hosts found; written under SyncScanResult.
        /// </summary>
        public List<DiscoveryResult> ScanResult { get; protected set; } = new List<DiscoveryResult>();

        public object SyncScanResult { get; } = new object();

        public event DiscoveryCompleteDelegate DiscoveryComplete;

        protected abstract string Name { get; }

        protected abstract string FullName { get; }

        public override string ToString()
        {
            return FullName;
        }

        protected abstract void InitializeCollector();

        protected abstract void ScanCore();

        protected abstract void StopScanCore();

        /// <summary>
        /// Raised on the thread that finished the scan.
        /// </summary>
        protected void CompleteDiscovery()
        {
            DiscoveryComplete?.Invoke(this);
        }

        /// <summary>
        /// InitializeCollector runs on the caller's thread, ScanCore on a new one.
        /// </summary>
        public void StartScan()
        {
            InitializeCollector();
            new Thread(ScanCore) { Name = Name, IsBackground = true }.Start();
        }

        /// <summary>
        /// Returns without waiting for the scan to stop.
        /// </summary>
        public void StopScan()
        {
            new Thread(StopScanCore) { IsBackground = true }.Start();
        }
    }
}
