/*
 * Turns trend data into flat rows, one per trend, each pairing the trend with its host and, for VM
 * rows, the VM. The Utilization text combines the trend's current value with a unit suffix, which
 * comes from the VM or the host suffix set depending on whether the trend has a VmId.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.Optimizer;

namespace LorreTro.CapacityPlanning.Plugin
{
    internal class CapacityData
    {
        /// <summary>
        /// Gives one entry per TrendInfo across all hosts, so two hosts with 3 and 2 trends give 5
        /// entries; an empty dictionary gives an empty list.
        /// </summary>
        public static List<CapacityData> HostTrendsToCapacityData(Dictionary<Host, TrendInfo[]> hostTrends)
        {
            var retval = new List<CapacityData>();

            if (hostTrends.Keys.Any())
            {
                foreach (Host host in hostTrends.Keys)
                {
                    retval.AddRange(hostTrends[host].Select(ti => new CapacityData(host, ti)));
                }
            }

            return retval;
        }

        public CapacityData(Host host, TrendInfo trendInfo)
        {
            Host = host;
            TrendInfo = trendInfo;
        }

        /// <summary>
        /// Host is copied from the VM, so VM rows also carry a host.
        /// </summary>
        public CapacityData(VMInfo vm, TrendInfo trendInfo)
        {
            Host = vm.Host;
            VmInfo = vm;
            TrendInfo = trendInfo;
        }

        public Host Host { get; private set; }

        public VMInfo VmInfo { get; private set; }

        public TrendInfo TrendInfo { get; }

        public string Utilization
        {
            get
            {
                PerformanceCounterValue currUtilization = TrendInfo.CurrentUtilization;
                string counterType = TrendInfo.VmId != Guid.Empty ? MonitorNotification.GetVmCounterTypeSuffix(TrendInfo.CounterType) : MonitorNotification.GetHostCounterTypeSuffix(TrendInfo.CounterType);

                // A trend with no current value shows 0 followed by the suffix.
                return $"{(currUtilization != null ? Convert.ToInt64(currUtilization.PerfValue) : 0)} {counterType}";
            }
        }
    }
}
