using System;
using System.Runtime.Serialization;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    /// <summary>
    /// Represents version of definitions on the host
    /// </summary>
    [DataContract]
    public class HostDefinitionsInfo
    {
        /// <summary>
        /// Both members are plain data-contract values exchanged with the host.
        /// </summary>
        [DataMember]
        public string DefinitionsVersion
        {
            get;
            set;
        }

        [DataMember]
        public DateTime LastUpdate
        {
            get;
            set;
        }
    }
}
