/*
 * Data contract with three serialized members: a Guid VMId, a DateTime Time and a string
 * RecordBody, each a plain get/set property.
 */
using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace LorreTro.CommonHelpers.CommonData
{
    [DataContract]
    public class AVLogRecord
    {
        [DataMember]
        public Guid VMId
        {
            get;
            set;
        }

        [DataMember]
        public DateTime Time
        {
            get;
            set;
        }

        [DataMember]
        public String RecordBody
        {
            get;
            set;
        }
    }
}
