using LorreTro.Helpers;
using System;
using System.Diagnostics.Eventing.Reader;
using System.IO;
using System.Xml;

namespace LorreTro.Manager.Interfaces
{
    public class LogEntry
    {
        public readonly int EventId;
        public readonly EventLevels Level;
        public readonly string LogName;
        public readonly DateTime Logged;
        public readonly string MachineName;
        public readonly int OpCode;
        public readonly string Description;

        public LogEntry(EventRecord record)
        {
            var xmlRecord = "";
            xmlRecord = record.ToXml();
            using (new CultureChanger(null))
            {
                Description = record.FormatDescription();
            }

            using (var reader = XmlReader.Create(new StringReader(xmlRecord)))
            {
                reader.ReadToFollowing("EventID");
                EventId = reader.ReadElementContentAsInt();

                reader.ReadToFollowing("Level");
                Level = (EventLevels)reader.ReadElementContentAsInt();

                reader.ReadToFollowing("Opcode");
                OpCode = reader.ReadElementContentAsInt();


                reader.ReadToFollowing("TimeCreated");
                reader.MoveToFirstAttribute();
                Logged = DateTime.Parse(reader.Value);

                reader.ReadToFollowing("Channel");
                LogName = reader.ReadElementContentAsString();

                MachineName = reader.ReadElementContentAsString();
            }
        }
    }
}
