using System.Threading;
using System.Threading.Tasks;

// Defines delegates for partially updating host info.
// Currently used by the Optimizer to update the state of the host
// and the information about its VM's
// The Optimizer uses delegates to avoid SQL and interface dependencies
namespace LorreTro.Manager.Interfaces
{
    using Clustering.Enums;
    /// <summary>
    /// Asynchornously update the state of hyper-v host in the application
    /// Specify the current when calling this delegate to compare it to the host state in clustering model. 
    /// This is used to avoid wrong update order. For example the host may be in the process 
    /// of going to maintenance mode but the event of leaving cluster comes faster then we get response from host.
    /// If we specify that we are updating leaving event when  host is already in maintenance mode in clustering model the event will be ignored
    /// </summary>
    /// <param name="host">The Hyper-V host record</param>
    /// <param name="state">Current host state, NodeState.All means the event will be handled no matter what the current state is</param>
    public delegate void UpdateHostStateDelegate(Host host, NodeState state);

    /// <summary>
    /// Asynchronously update the saved host with the VM configuration
    /// </summary>
    /// <param name="host">The host to update</param> 
    /// <param name="ct">Cancellation token</param>
    public delegate Task UpdateHostVmListDelegate(Host host, CancellationToken ct = default(CancellationToken));
}
