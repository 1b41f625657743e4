/*
 * Serializable data contract recording a VM identifier, an event time and the ApStatus value
 * reported for it.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract]
    public class APStatusRecord
    {
        [DataMember]
        public Guid VMId { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }

        [DataMember]
        public ApStatus APStatus { get; set; }
    }
}
