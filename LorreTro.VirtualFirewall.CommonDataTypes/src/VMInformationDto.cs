/*
 * Data contracts for a VM list serialized as VirtualMachines with VirtualMachine items, each
 * carrying an id, a name, monitoring and AV flags and a state array.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    [CollectionDataContract(Name = "VirtualMachines", ItemName = "VirtualMachine")]
    public class VMInformationDtoList : List<VMInformationDto>, IExtensibleDataObject
    {
        /// <summary>
        /// Holds elements the contract does not know, so they survive a read and write round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData { get; set; }
    }

    [DataContract(Name = "VirtualMachine")]
    public class VMInformationDto
    {
        [DataMember]
        public Guid Id { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public bool Monitoring { get; set; }
        [DataMember]
        public bool AV { get; set; }
        [DataMember]
        public ushort[] States { get; set; }
    }
}
