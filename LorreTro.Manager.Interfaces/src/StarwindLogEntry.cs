using LorreTro.Helpers;
using System;
using System.Diagnostics.Eventing.Reader;

namespace LorreTro.Manager.Interfaces
{
    public class StarwindLogEntry
    {
        public Guid HostUuid { get; }

        /// <summary>
        /// Get the event identifier
        /// </summary>
        public int EventId { get; }
        /// <summary>
        /// Gets the severity level of the event.
        /// </summary>
        public StandardEventLevel Level { get; }
        /// <summary>
        /// Gets the date and time that the event log service published the event.
        /// </summary>
        public DateTime TimeCreated { get; }
        /// <summary>
        /// Gets the name of the event source.
        /// </summary>
        public string ProviderName { get; }
        /// <summary>
        /// Gets the date and time that the event was logged.
        /// </summary>
        public DateTime Logged { get; }
        /// <summary>
        /// Gets the name of the computer that generated the event.
        /// </summary>
        public string MachineName { get; }
        /// <summary>
        /// Gets the description for the event
        /// </summary>
        public string Description { get; }

        public StarwindLogEntry(Guid hostUuid, EventRecord record)
        {
            HostUuid = hostUuid;
            using(new CultureChanger(null))
            {
                TimeCreated = record.TimeCreated ?? DateTime.Now;
                EventId = record.Id;
                Level = (StandardEventLevel)(record.Level ?? 0);
                ProviderName = record.ProviderName;
                Logged = record.TimeCreated ?? DateTime.MinValue;
                MachineName = record.MachineName;
                Description = record.FormatDescription();
            }
        }
    }
}
