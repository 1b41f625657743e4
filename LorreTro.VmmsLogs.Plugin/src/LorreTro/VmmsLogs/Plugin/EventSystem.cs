/*
 * Models the System section of a Windows event record for XmlSerializer, with one property per
 * child element; nested types hold the Provider, TimeCreated, Execution and Security parts.
 */
using System;
using System.Xml.Serialization;

namespace LorreTro.VmmsLogs.Plugin
{
    /// <summary>
    /// AnonymousType and the event namespace let the serializer bind this class to the unnamed type
    /// of that schema's System element.
    /// </summary>
    [XmlTypeAttribute(AnonymousType = true, Namespace = "http://schemas.microsoft.com/win/2004/08/events/event")]
    public class EventSystem
    {
        public EventSystemProvider Provider { get; set; }

        public ushort EventID { get; set; }

        public byte Version { get; set; }

        public byte Level { get; set; }

        public ushort Task { get; set; }

        public byte Opcode { get; set; }

        public string Keywords { get; set; }

        public EventSystemTimeCreated TimeCreated { get; set; }

        /// <summary>
        /// The record's number in its log, which runs past 65535 (a UInt64 in the event schema).
        /// </summary>
        public ulong EventRecordID { get; set; }

        public object Correlation { get; set; }

        public EventSystemExecution Execution { get; set; }

        public string Channel { get; set; }

        public string Computer { get; set; }

        public EventSystemSecurity Security { get; set; }
    }
}
