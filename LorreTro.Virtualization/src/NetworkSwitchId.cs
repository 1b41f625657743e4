using System;
using System.Runtime.Serialization;
using System.Management;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Identifies a virtual switch: its Name (the switch id), display name and object path.
    /// <see cref="NotConnectedSwitchId"/> stands for "no switch".
    /// </summary>
    [DataContract]
    public class NetworkSwitchId
    {
        public static readonly NetworkSwitchId NotConnectedSwitchId = new NetworkSwitchId(string.Empty, "Not connected", string.Empty);

        public NetworkSwitchId(ManagementObject virtualSwitch)
            : this(virtualSwitch.TryGetPropertyValue<string>("Name"),
                   virtualSwitch.TryGetPropertyValue<string>("ElementName"),
                   virtualSwitch.Path.Path)
        {
        }

        public NetworkSwitchId(string id, string elementName, string wmiPath)
        {
            Id = id;
            ElementName = elementName;
            WmiPath = wmiPath;
        }

        [DataMember]
        public string Id { get; private set; }

        [DataMember]
        public string ElementName { get; private set; }

        [DataMember]
        public string WmiPath { get; private set; }

        public override string ToString()
        {
            return ElementName;
        }

        /// <summary>
        /// The same switch: equal ids, ignoring case.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NetworkSwitchId other && string.Equals(Id, other.Id, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return Id?.ToUpperInvariant().GetHashCode() ?? 0;
        }
    }
}
