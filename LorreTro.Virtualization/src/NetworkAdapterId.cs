namespace LorreTro.Virtualization
{
    /// <summary>
    /// A VM's network adapter by its id, name and object path, with the switch it is connected
    /// to (NetworkSwitchId.NotConnectedSwitchId when it is not connected).
    /// </summary>
    public class NetworkAdapterId
    {
        public NetworkAdapterId(string id, string elementName, string wmiPath, NetworkSwitchId switchId)
        {
            Id = id;
            ElementName = elementName;
            WmiPath = wmiPath;
            SwitchId = switchId ?? NetworkSwitchId.NotConnectedSwitchId;
        }

        public string Id { get; }

        public string ElementName { get; }

        public string WmiPath { get; }

        public NetworkSwitchId SwitchId { get; }

        public override string ToString()
        {
            return ElementName;
        }
    }
}
