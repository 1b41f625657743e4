/*
 * Serializable data contract for one audited operation: the user, the time and whether it
 * succeeded, with error text and parameters carried as plain strings.
 */
using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [DataContract]
    public class AuditEvent
    {
        [DataMember]
        public Guid UserId { get; set; }

        [DataMember]
        public AuditOperation Operation { get; set; }

        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public string Error { get; set; }

        [DataMember]
        public string Parameters { get; set; }

        [DataMember]
        public DateTime EventTime { get; set; }

    }
}
