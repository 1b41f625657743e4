/*
 * Lists Hyper-V cluster objects by querying the WMI class Msvm_ComputerSystem through one shared
 * helper. Each public method passes a different Caption value: compute cluster, cluster node or
 * virtual machine. The helper wraps each result in a ComputerSystem and disposes the raw WMI
 * object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading.Tasks;
using LorreTro.WMI;

namespace LorreTro.Virtualization.HyperVCluster
{
	using CIMObjects;

	public class HyperVClusterManager {
        public static async Task<ComputerSystem> GetClusterAsync(ManagementScope hypervClusterScope)
        {
            var res = await GetComputerSystems(hypervClusterScope, "Hyper-V Compute Cluster").ConfigureAwait(false);
            // First throws InvalidOperationException when no object has the cluster caption.
            return res.First();
        }

        public static Task<IReadOnlyList<ComputerSystem>> GetNodesAsync(ManagementScope hypervClusterScope)
        {
            return GetComputerSystems(hypervClusterScope, "Cluster Node Computer System");
        }


        public static Task<IReadOnlyList<ComputerSystem>> ListVmAsync(ManagementScope hypervClusterScope)
        {
            return GetComputerSystems(hypervClusterScope, "Virtual Machine");
        }

        private static async Task<IReadOnlyList<ComputerSystem>> GetComputerSystems(ManagementScope hypervClusterScope, string captionFilter = null)
        {
            var res = new List<ComputerSystem>();
            // The caption is placed inside single quotes in the condition text. A null caption
            // passes no condition at all.
            var vmObjects = await WmiHelper.GetWmiObjectsAsync(hypervClusterScope, "Msvm_ComputerSystem", captionFilter != null ? $"Caption = '{captionFilter}'" : null).ConfigureAwait(false);
            foreach (var node in vmObjects)
            {
                // Each WMI object is disposed as soon as its wrapper is built, so the returned
                // list holds only ComputerSystem instances.
                using (node)
                {
                    res.Add(new ComputerSystem(node));
                }
            }

            return res;
        }

    }
}
