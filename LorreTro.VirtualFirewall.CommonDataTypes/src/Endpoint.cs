using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Base of the address endpoints; addrType says which kind of address the endpoint holds.
    /// Serialized with IsReference, so an endpoint shared by several owners is written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class Endpoint
    {
        protected const string Any = "Any";
        [DataMember]
        public AddressType addrType { get; set; }
    }
}
