using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LorreTro.Clustering.Enums;
using LorreTro.FailoverClustering.ClusterObjects;
using LorreTro.FailoverClustering.EventsHelpers;
using LorreTro.FailoverClustering.Interfaces;
using LorreTro.FailoverClustering.StorageHelpers;
using LorreTro.Helpers;
using LorreTro.Virtualization;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;
using VirtClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiVirtClassNames;

namespace LorreTro.FailoverClustering.ClusterAdapters
{
    /// <summary>
    /// The resources of the cluster (MSCluster_Resource): their names and ids, the cluster shared
    /// volumes, and the storage move of a virtual machine.
    /// </summary>
    internal class ResourceAdapter : AdapterBase, IConnectionAdapterResource
    {
        /// <summary>
        /// Msvm_VirtualSystemMigrationSettingData.MigrationType of a move of the storage only.
        /// </summary>
        private const ushort StorageMigration = 32769;

        public ResourceAdapter(WmiAdapter wmiAdapter) : base(wmiAdapter)
        {
        }

        public void Load()
        {
            WmiAdapter.MappingIdNameResource.Clear();
            WmiAdapter.MappingNameIdResource.Clear();
            foreach (var resource in WmiAdapter.Clusters.Cluster.GetResources())
            {
                WmiAdapter.MappingIdNameResource[resource.Id] = resource.Name;
                WmiAdapter.MappingNameIdResource[resource.Name] = resource.Id;
            }
        }

        /// <summary>
        /// A resource that came or went is added to or dropped from the maps (the role it is in
        /// tells the nodes).
        /// </summary>
        public override bool ProcessEvent(EventObjectParameters eventObject, ManagementBaseObject newEvent)
        {
            if (eventObject.IsObjectAdd && eventObject.ObjectId != Guid.Empty)
            {
                WmiAdapter.MappingIdNameResource[eventObject.ObjectId] = eventObject.ObjectName;
                WmiAdapter.MappingNameIdResource[eventObject.ObjectName] = eventObject.ObjectId;
                return true;
            }
            if (eventObject.IsObjectRemove)
            {
                Guid id;
                WmiAdapter.MappingNameIdResource.TryRemove(eventObject.ObjectName, out id);
                WmiAdapter.MappingIdNameResource.TryRemove(id, out _);
                return true;
            }
            return false;
        }

        public IReadOnlyList<ClusterSharedVolumeInfo> GetCsvVolumes()
        {
            var result = new List<ClusterSharedVolumeInfo>();
            using (var volumes = Scope.GetWmiObjects(ClusterClasses.MSCluster_ClusterSharedVolume.Name))
                foreach (ManagementObject volume in volumes)
                    using (volume)
                    using (var partitions = volume.RetryGetRelated(ClusterClasses.MSCluster_DiskPartition.Name, ClusterClasses.MSCluster_ClusterSharedVolume.ToPartition))
                    {
                        var resourceName = volume.TryGetPropertyValue<string>("Name");
                        var partition = partitions.Cast<ManagementObject>().FirstOrDefault();
                        Guid poolId;
                        using (var resource = Scope.GetFirstOrDefaultWmiObject(ClusterClasses.MSCluster_Resource.Name, "Name = '{0}'".FormatString(resourceName.EscapePath())))
                            poolId = resource != null && Guid.TryParse(new Resource(resource).GetPrivateProperty<string>("VirtualDiskPoolId"), out poolId) ? poolId : Guid.Empty;
                        result.Add(new ClusterSharedVolumeInfo
                        {
                            SharedVolumeResourceName = resourceName,
                            FriendlyVolumeName = volume.TryGetPropertyValue<string>(ClusterClasses.MSCluster_ClusterSharedVolume.VolumeName),
                            Partition = partition == null ? null : new ClusterPartition(partition),
                            PoolId = poolId
                        });
                        partition?.Dispose();
                    }
            return result;
        }

        /// <summary>
        /// Moves the files of the virtual machine of the resource to the folders and disk paths
        /// given, through Hyper-V on the node it runs on (a storage migration; the machine stays
        /// where it is).
        /// </summary>
        public void VirtualMachineMoveStorage(string resourceName, string hostName, VirtualMachineStorageMoveParameters parameters)
        {
            Guid vmId;
            using (var resource = GetObject(ClusterClasses.MSCluster_Resource.Name, resourceName))
                if (!Guid.TryParse(new Resource(resource).GetPrivateProperty<string>(ClusterClasses.MSCluster_Resource.VmId), out vmId))
                    throw new InvalidOperationException("'{0}' is no virtual machine resource".FormatString(resourceName));

            var scope = WmiHelper.GetScope(hostName, WmiConnectionType.VirtualizationV2, Scope.Options);
            var service = new VirtualSystemMigrationService(scope);
            using (var vm = VirtCommonHelper.GetVmById(scope, vmId))
            using (var settings = vm.GetVirtualSystemSettingData("Microsoft:Hyper-V:System:Realized"))
            using (var migrationSettings = scope.CreateClassInstance(VirtClasses.Msvm_VirtualSystemMigrationSettingData.Name))
            using (var disks = settings.RetryGetRelated(VirtClasses.Msvm_StorageAllocationSettingData.Name))
            {
                migrationSettings["MigrationType"] = StorageMigration;
                SetFolder(settings, "ConfigurationDataRoot", parameters.ConfigurationFolder);
                SetFolder(settings, "SnapshotDataRoot", parameters.SnapshotFolder);
                SetFolder(settings, "SwapFileDataRoot", parameters.PageFileFolder);

                var newDisks = new List<string>();
                foreach (ManagementObject disk in disks)
                    using (disk)
                    {
                        var path = (disk["HostResource"] as string[])?.FirstOrDefault();
                        var move = parameters.VirtualHardDisks.FirstOrDefault(d => !string.IsNullOrEmpty(d.DestinationPath)
                            && string.Equals(d.Path, path, StringComparison.OrdinalIgnoreCase));
                        if (move == null)
                            continue;
                        disk["HostResource"] = new[] { move.DestinationPath };
                        if (move.DestinationPoolId != null)
                            disk["PoolID"] = move.DestinationPoolId;
                        newDisks.Add(disk.GetText(TextFormat.CimDtd20));
                    }

                service.MigrateVirtualSystemToHostAsync(vm.Path.Path, hostName, migrationSettings, settings,
                    newDisks.Count == 0 ? null : newDisks.ToArray()).GetResult();
            }
        }

        private static void SetFolder(ManagementObject settings, string property, string folder)
        {
            if (!string.IsNullOrEmpty(folder))
                settings[property] = folder;
        }
    }
}
