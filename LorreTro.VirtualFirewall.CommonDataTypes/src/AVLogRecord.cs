/*
 * Serializable data contract pairing a VM identifier with a timestamp and a free-text log record
 * body.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract]
    public class AVLogRecord
    {
        [DataMember]
        public Guid VMId { get; set; }
        
        [DataMember]
        public DateTime Time { get; set; }
        
        [DataMember]
        public string RecordBody { get; set; }
    }
}
