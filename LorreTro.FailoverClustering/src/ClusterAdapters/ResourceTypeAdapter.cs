using System;
using System.Collections.Generic;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.Interfaces;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// The kinds of cluster resources, known by the names the cluster gives them.
    /// </summary>
    internal class ResourceTypeAdapter : AdapterBase, IConnectionAdapterResourceType
    {
        private static readonly Dictionary<string, ResourceKind> Kinds = new Dictionary<string, ResourceKind>(StringComparer.OrdinalIgnoreCase)
        {
            ["Generic Application"] = ResourceKind.GenericApplication,
            ["Generic Service"] = ResourceKind.GenericService,
            ["Generic Script"] = ResourceKind.GenericScript,
            ["Physical Disk"] = ResourceKind.PhysicalDisk,
            ["IP Address"] = ResourceKind.IPAddress,
            ["IPv6 Address"] = ResourceKind.IPv6Address,
            ["IPv6 Tunnel Address"] = ResourceKind.IPv6TunnelAddress,
            ["Network Name"] = ResourceKind.NetName,
            ["Distributed Network Name"] = ResourceKind.DistributedNetworkName,
            ["File Server"] = ResourceKind.FileServer,
            ["File Share Witness"] = ResourceKind.FileShareWitness,
            ["Virtual Machine"] = ResourceKind.VirtualMachine,
            ["Virtual Machine Configuration"] = ResourceKind.VirtualMachineConfiguration,
            ["Virtual Machine Replication Broker"] = ResourceKind.VMReplicaBroker,
            ["Storage Pool"] = ResourceKind.StoragePool
        };

        public ResourceTypeAdapter(WmiAdapter wmiAdapter) : base(wmiAdapter)
        {
        }

        /// <summary>
        /// Nothing to read: the kinds are known by name.
        /// </summary>
        public void Load()
        {
        }

        public ClusterResourceType GetResourceType(string resourceTypeName)
        {
            ResourceKind kind;
            return new ClusterResourceType(resourceTypeName, resourceTypeName != null && Kinds.TryGetValue(resourceTypeName, out kind) ? kind : ResourceKind.Other);
        }
    }
}
