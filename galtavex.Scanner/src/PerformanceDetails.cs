/*
 * Holds one set of host performance figures as plain public fields: a monitor status, health
 * counts, processor and memory values, and network and storage unit lists, all filled in by
 * callers.
 */
using System.Collections.Generic;

namespace LorreTro.Scanner
{
    public class PerformanceDetails
    {
        public LorreTroVMonitorStatus VMonitorStatus;

        public int HealthSummaryOkStatus;

        public int HealthSummaryCriticalStatus;

        public float VpuLpuRatio;

        public float LpuUsage;

        public float VpuUsage;

        public float MemoryAvailable;

        public int MemoryPressure;

        public List<UnitPerformanceDetails> NetworkDetails;

        public List<UnitPerformanceDetails> StorageDetails;

        public int Issues;

        /// <summary>
        /// Both lists start empty rather than null, so callers can add entries at once.
        /// </summary>
        public PerformanceDetails()
        {
            NetworkDetails = new List<UnitPerformanceDetails>();
            StorageDetails = new List<UnitPerformanceDetails>();
        }
    }
}
