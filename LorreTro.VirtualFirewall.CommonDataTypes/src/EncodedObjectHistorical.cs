using System;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents encoded object that contains Modification date
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class EncodedObjectHistorical<T> : EncodedObjectBase<T>
        where T: IEncodedObject, new()
    {
        /// <summary>
        /// Carried only by the data contract; none of the binary encoding helpers here write it.
        /// </summary>
        [DataMember]
        public DateTime ModificationDate { get; set; }
    }
}
