using System.Collections.Generic;
using LorreTro.Virtualization;

namespace LorreTro.HyperVManager.Plugin
{
    /// <summary>
    /// Picks one of the VM's connected network adapters.
    /// </summary>
    public class SelectNetworkAdapter : SelectItemForm
    {
        public SelectNetworkAdapter(IEnumerable<NetworkAdapterId> adapters)
            : base("Select Network Adapter", "Set the IP address of the network adapter:", adapters)
        {
        }

        public NetworkAdapterId SelectedAdapter => (NetworkAdapterId)SelectedItem;
    }
}
