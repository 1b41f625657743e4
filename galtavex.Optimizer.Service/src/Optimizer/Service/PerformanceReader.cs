using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.PSAdapter;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Performance;
using LorreTro.WMI;

namespace LorreTro.Optimizer.Service
{
    /// <summary>
    /// Reads one sample of a host's load over WMI, in the slots of CounterType: the host's
    /// formatted performance counters of root\cimv2 (processor time, committed memory, disk and
    /// network bytes per second, guest run time), and each running VM's processor load and memory
    /// (MB) from the virtualization service's summary, with its virtual disks' (KB/s) and network
    /// adapters' (bytes/s) counters, told by the VM's name as Hyper-V names them.
    /// </summary>
    internal sealed class PerformanceReader : IDisposable
    {
        private const string Total = "_Total";
        private const double BytesInKb = 1024.0;

        /// <summary>
        /// The summary's Name, ElementName, EnabledState, ProcessorLoad and MemoryUsage.
        /// </summary>
        private static readonly uint[] RequestedInformation = { 0, 1, 100, 101, 103 };

        private readonly ManagementScope _scope;
        private readonly CancellationToken _ct;
        private ManagementScope _cimV2Scope;
        private VirtualSystemManagementService _vsms;

        /// <param name="scope">The host's virtualization scope.</param>
        public PerformanceReader(ManagementScope scope, CancellationToken ct)
        {
            _scope = scope;
            _ct = ct;
        }

        /// <summary>
        /// Connects the host's root\cimv2 and finds its virtualization service.
        /// </summary>
        public void InitializeFields()
        {
            _cimV2Scope = _scope.GetScope(WmiConnectionType.CimV2);
            _vsms = new VirtualSystemManagementService(_scope);
        }

        public MonitorPerfContainer GetData()
        {
            var hostData = new float[(int)CounterType.Length];
            hostData[(int)CounterType.CPU] = (float)Read("Win32_PerfFormattedData_PerfOS_Processor", "PercentProcessorTime", Total);
            hostData[(int)CounterType.Memory] = (float)Read("Win32_PerfFormattedData_PerfOS_Memory", "PercentCommittedBytesInUse");
            hostData[(int)CounterType.Disk] = (float)Read("Win32_PerfFormattedData_PerfDisk_PhysicalDisk", "DiskBytesPersec", Total);
            hostData[(int)CounterType.Network] = (float)Read("Win32_PerfFormattedData_Tcpip_NetworkInterface", "BytesTotalPersec");
            hostData[(int)CounterType.CpuGuest] = (float)Read("Win32_PerfFormattedData_HvStats_HyperVHypervisorLogicalProcessor", "PercentGuestRunTime", Total);

            var storage = ReadAll("Win32_PerfFormattedData_Counters_HyperVVirtualStorageDevice", "ReadBytesPersec", "WriteBytesPersec");
            var adapters = ReadAll("Win32_PerfFormattedData_NvspNicStats_HyperVVirtualNetworkAdapter", "BytesPersec");
            // Out of this thread's context: the summary's awaits need not come back to it.
            var summaries = Task.Run(() => _vsms.GetVmSummaryInformationAsync(null, RequestedInformation, _ct), _ct).GetResult()
                            ?? new List<VmSummaryInformation>();

            var vmData = new List<VmMonitorData>();
            foreach (var summary in summaries.Where(p => p.EnabledState == EnabledState.Enabled))
            {
                var name = summary.ElementName ?? string.Empty;
                var performance = new double[(int)CounterType.Length];
                performance[(int)CounterType.CPU] = summary.ProcessorLoad;
                performance[(int)CounterType.Memory] = summary.MemoryUsage;
                performance[(int)CounterType.Disk] = storage.Where(p => p.Key.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0).Sum(p => p.Value) / BytesInKb;
                performance[(int)CounterType.Network] = adapters.Where(p => p.Key.StartsWith(name + "_", StringComparison.OrdinalIgnoreCase)).Sum(p => p.Value);
                vmData.Add(new VmMonitorData(summary.Name, performance));
            }

            return new MonitorPerfContainer { HostData = hostData, VmData = vmData };
        }

        /// <summary>
        /// The counter summed over the instances (those named <paramref name="instance"/>).
        /// </summary>
        private double Read(string className, string counter, string instance = null)
        {
            return ReadAll(className, counter).Where(p => instance == null || p.Key == instance).Sum(p => p.Value);
        }

        /// <summary>
        /// The sum of the counters of each instance, by its name.
        /// </summary>
        private List<KeyValuePair<string, double>> ReadAll(string className, params string[] counters)
        {
            _ct.ThrowIfCancellationRequested();
            var result = new List<KeyValuePair<string, double>>();
            using (var instances = _cimV2Scope.GetWmiObjects(className))
            {
                foreach (var instance in instances.Cast<ManagementObject>())
                {
                    using (instance)
                        result.Add(new KeyValuePair<string, double>(instance.TryGetPropertyValue<string>("Name", true) ?? string.Empty,
                            counters.Sum(p => instance.TryGetPropertyValue<double>(p))));
                }
            }
            return result;
        }

        public void Dispose()
        {
            _vsms?.Dispose();
        }
    }
}
