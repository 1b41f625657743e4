using System;
using System.Globalization;
using System.Linq;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// An alarm of the monitor: when it was raised, the host it is about (its UUID, and the Host
    /// once known), and either a custom alarm (CustomAlarm) or the sample whose counters went over
    /// their thresholds (Data).
    /// </summary>
    public class MonitorNotification : INotificationBase
    {
        public MonitorNotification(DateTime eventTime)
        {
            EventTime = eventTime;
        }

        public NotificationType Type => NotificationType.MonitorNotification;

        public DateTime EventTime { get; }

        public Guid HostUuid { get; set; }

        public Host Source { get; set; }

        public CustomAlarmInfo CustomAlarm { get; set; }

        public MonitorData Data { get; set; }

        /// <summary>
        /// The unit of a host counter: processor and memory in percent of the host's, disk and
        /// network in bytes per second.
        /// </summary>
        public static string GetHostCounterTypeSuffix(CounterType counterType)
        {
            return counterType == CounterType.Disk || counterType == CounterType.Network || counterType >= CounterType.DiskStart
                ? " B/s" : "%";
        }

        /// <summary>
        /// The unit of a VM counter: processor in percent, memory in MB, disk in KB and network in
        /// bytes per second.
        /// </summary>
        public static string GetVmCounterTypeSuffix(CounterType counterType)
        {
            switch (counterType)
            {
                case CounterType.Memory:
                    return " MB";
                case CounterType.Disk:
                    return " KB/s";
                case CounterType.Network:
                    return " B/s";
                default:
                    return "%";
            }
        }

        /// <summary>
        /// E.g. "CPU: 95%" for the host's processor in the sample.
        /// </summary>
        public string GetHostDescription(CounterType counterType)
        {
            var values = Data?.PerformanceData;
            var index = (int)counterType;
            return values == null || index >= values.Length
                ? counterType.ToString()
                : $"{counterType}: {values[index].ToString(CultureInfo.CurrentCulture)}{GetHostCounterTypeSuffix(counterType)}";
        }

        /// <summary>
        /// E.g. "Memory: 2048 MB" for the VM's memory in the sample.
        /// </summary>
        public string GetVmDescription(Guid vmId, CounterType counterType)
        {
            var values = Data?.VmData?.FirstOrDefault(v => v.VmId == vmId)?.Performance;
            var index = (int)counterType;
            return values == null || index >= values.Length
                ? counterType.ToString()
                : $"{counterType}: {values[index].ToString(CultureInfo.CurrentCulture)}{GetVmCounterTypeSuffix(counterType)}";
        }
    }
}
