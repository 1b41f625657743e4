using LorreTro.Helpers;
using System;
using System.Diagnostics.Eventing.Reader;
using System.Linq;

namespace LorreTro.Manager.Interfaces
{
    public class CylenoLogEntry
    {
        private const int DataCount = 20;

        public Guid HostUuid { get; }
        public int EventId { get; }
        public global::System.Diagnostics.Eventing.Reader.StandardEventLevel Level { get; }
        public DateTime TimeCreated { get; }
        public string TaskDisplayName { get; }
        public string[] KeywordsDisplayNames { get; }
        public string ProviderName { get; }
        public DateTime Logged { get; }
        public string MachineName { get; }
        public string Description { get; }

        public string[] Data = new string[DataCount];

        public CylenoLogEntry(Guid hostUuid, EventRecord record)
        {
            HostUuid = hostUuid;
            using (new CultureChanger(null))
            {
                TimeCreated = record.TimeCreated ?? DateTime.Now;
                ProviderName = record.ProviderName;
                EventId = record.Id;
                Level = (StandardEventLevel)(record.Level ?? 0);
                TaskDisplayName = record.TaskDisplayName;
                KeywordsDisplayNames = record.KeywordsDisplayNames.ToArray();
                Logged = record.TimeCreated ?? DateTime.MinValue;
                MachineName = record.MachineName;
                for (int i = 0; i < DataCount; i++)
                {
                    if (record.Properties.Count > i)
                        Data[i] = record.Properties[i].Value?.ToString();
                    else
                    {
                        break;
                    }
                }
                Description = record.FormatDescription();
            }
        }
    }
}
