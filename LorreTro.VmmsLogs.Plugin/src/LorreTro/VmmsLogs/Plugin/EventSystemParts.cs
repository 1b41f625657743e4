using System;
using System.Xml.Serialization;

namespace LorreTro.VmmsLogs.Plugin
{
    // The elements of an event record's <System> element that carry their values in attributes
    // (the Windows event schema).

    [XmlType(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemProvider
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Guid { get; set; }

        [XmlAttribute]
        public string EventSourceName { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemTimeCreated
    {
        [XmlAttribute]
        public DateTime SystemTime { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemExecution
    {
        [XmlAttribute]
        public uint ProcessID { get; set; }

        [XmlAttribute]
        public uint ThreadID { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystemSecurity
    {
        [XmlAttribute]
        public string UserID { get; set; }
    }
}
