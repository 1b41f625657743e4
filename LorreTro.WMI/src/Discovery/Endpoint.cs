using System.Runtime.Serialization;

namespace LorreTro.WMI.Discovery
{
    /// <summary>
    /// An address or address range to discover hosts in. Serialized with IsReference, so an
    /// endpoint shared by several owners is written once.
    /// </summary>
    [DataContract(IsReference = true)]
    public abstract class Endpoint
    {
        /// <summary>
        /// The text that means no restriction.
        /// </summary>
        protected const string Any = "Any";

        [DataMember]
        public AddressType AddrType { get; set; }
    }
}
