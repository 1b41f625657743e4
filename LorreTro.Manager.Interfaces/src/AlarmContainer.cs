/*
 * Wraps one monitor notification as an alarm entry for display. The public constructors share a
 * private one. One takes the VM id, level, source and description from the notification's custom
 * alarm. The other takes them from the caller and builds the description for a counter from the VM
 * or host text. ToListViewItem and GetInfo render the entry, and the settable RepeatCount and
 * FirstEventTime let callers fold repeated alarms into one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization.Performance;

namespace LorreTro.Manager.Interfaces
{
    public class AlarmContainer
    {
        private readonly string _source;

        private AlarmContainer(MonitorNotification notification, Guid vmId, EventLevels level, string source)
        {
            Notification = notification;
            // FirstEventTime starts as the notification's time but, unlike EventTime, can be
            // reassigned later.
            FirstEventTime = notification.EventTime;
            VmId = vmId;
            // Guid.Empty marks a host alarm, which picks the host description for counter alarms.
            IsVm = VmId != Guid.Empty;
            Level = level;
            _source = source;
        }

        public AlarmContainer(MonitorNotification notification) : this(notification, notification.CustomAlarm.AlarmVmId, notification.CustomAlarm.Level, notification.CustomAlarm.Source)
        {
            Description = Notification.CustomAlarm.Description;
        }

        public AlarmContainer(MonitorNotification notification, Guid vmId, EventLevels level, CounterType counterType, string source = null)
            : this(notification, vmId, level, source)
        {
            CounterType = counterType;
            // CounterType.Value is safe here because it was just assigned a non-null value.
            Description = IsVm ? Notification.GetVmDescription(VmId, CounterType.Value) : Notification.GetHostDescription(CounterType.Value);
        }

        public string Host { get { return Notification.Source?.ToString() ?? string.Empty; } }
        /// <summary>
        /// Custom alarms have no counter type and take their full text from the custom alarm.
        /// Counter alarms reuse Description, so GetInfo shows Description alone.
        /// </summary>
        public string FullDescription { get { return !CounterType.HasValue ? Notification.CustomAlarm.FullDescription : Description; } }

        public DateTime EventTime { get { return Notification.EventTime; } }
        public DateTime FirstEventTime { get; set; }
        public CounterType? CounterType { get; }
        public EventLevels Level { get; }
        /// <summary>
        /// The explicit source wins, then the notification's source text, then an empty string.
        /// </summary>
        public string Source { get { return _source ?? Notification.Source?.ToString() ?? string.Empty; } }
        public string Description { get; }
        public int RepeatCount { get; set; }
        public bool IsVm { get; }
        public MonitorNotification Notification { get; }
        public Guid VmId { get; }

        public string GetInfo()
        {
            // Example: Description "CPU high" with FullDescription "CPU 95%" gives "CPU high (CPU
            // 95%)". A null or equal FullDescription gives just "CPU high".
            return FullDescription != null && FullDescription != Description ? string.Format("{0} ({1})", Description, FullDescription) : Description;
        }

        /// <summary>
        /// The alarm as a row of an alarm list: time, level, [host,] source, description (GetInfo)
        /// and how often it repeated; the container is the row's Tag.
        /// </summary>
        public ListViewItem ToListViewItem(bool withHost)
        {
            var columns = new List<string> { EventTime.ToString("G"), Level.ToString() };
            // With a host, the row has six columns instead of five, so the list's columns must
            // match withHost.
            if (withHost)
                columns.Add(Host);
            columns.AddRange(new[] { Source, GetInfo(), RepeatCount.ToString() });
            return new ListViewItem(columns.ToArray()) { Tag = this };
        }
    }
}
