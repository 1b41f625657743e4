using System.Collections.Generic;
using System.Threading.Tasks;
using LorreTro.UI;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// The Manager's tree of datacenters, clusters, hosts and VMs as the plug-ins see it: the
    /// view of LorreTro.UI plus what needs the Manager's model.
    /// </summary>
    public interface IManagerObjectView : IObjectView
    {
        /// <summary>
        /// The hosts the selection covers (the host of a selected VM, a selected host, the nodes of
        /// a selected cluster, all hosts of a selected datacenter).
        /// </summary>
        Host[] SelectedHosts { get; }

        /// <summary>
        /// The VM selected in the tree, or null.
        /// </summary>
        VMInfo SelectedVm { get; }

        /// <summary>
        /// The VMs the selection covers.
        /// </summary>
        Task<IReadOnlyList<VMInfo>> GetSelectedVmInfoListAsync();

        /// <summary>
        /// Tells the view that the VM list of a host changed.
        /// </summary>
        void UpdateVmList(VmListChangedEventArgs e);

        /// <summary>
        /// Shows the new state of a VM in the view; gives the VM as the view holds it.
        /// </summary>
        VMInfo UpdateVm(VMInfo vmInfo);
    }
}
