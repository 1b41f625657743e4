using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LorreTro.Helpers;
using LorreTro.WMI;
using ClusterClasses = LorreTro.FailoverClustering.ClusterHelpers.WmiClusterClassNames.Properties;

namespace LorreTro.FailoverClustering.StorageHelpers
{
    /// <summary>
    /// A disk of a physical disk resource (MSCluster_Disk through MSCluster_ResourceToDisk) and
    /// its partitions; sizes in bytes.
    /// </summary>
    internal class ClusterDisk
    {
        public ulong Size { get; private set; }
        public List<ClusterPartition> Partitions { get; } = new List<ClusterPartition>();

        /// <summary>
        /// The disk of the resource; null when it has none.
        /// </summary>
        public static ClusterDisk Read(ManagementScope scope, string resourceName)
        {
            using (var resource = scope.GetFirstOrDefaultWmiObject(ClusterClasses.MSCluster_Resource.Name, "Name = '{0}'".FormatString(resourceName.EscapePath())))
            using (var disks = resource?.RetryGetRelated(ClusterClasses.MSCluster_Disk.Name, ClusterClasses.MSCluster_Disk.ResourceToDisk))
            {
                var disk = disks?.Cast<ManagementObject>().FirstOrDefault();
                if (disk == null)
                    return null;
                using (disk)
                using (var partitions = disk.RetryGetRelated(ClusterClasses.MSCluster_DiskPartition.Name, ClusterClasses.MSCluster_Disk.ToDiskPartition))
                {
                    var result = new ClusterDisk { Size = disk.TryGetPropertyValue<ulong>(ClusterClasses.MSCluster_Disk.Size) };
                    foreach (ManagementObject partition in partitions)
                        using (partition)
                            result.Partitions.Add(new ClusterPartition(partition));
                    return result;
                }
            }
        }
    }

    /// <summary>
    /// A partition of a cluster disk (MSCluster_DiskPartition, whose sizes are in MB).
    /// </summary>
    internal class ClusterPartition
    {
        private const ulong Mb = 1024 * 1024;

        public ClusterPartition(ManagementBaseObject partition)
        {
            Guid volumeGuid;
            VolumeGuid = Guid.TryParse(partition.TryGetPropertyValue<string>(ClusterClasses.MSCluster_DiskPartition.VolumeGuid), out volumeGuid) ? volumeGuid : Guid.Empty;
            Name = partition.TryGetPropertyValue<string>(ClusterClasses.MSCluster_DiskPartition.Path);
            Label = partition.TryGetPropertyValue<string>(ClusterClasses.MSCluster_DiskPartition.VolumeLabel);
            FileSystem = partition.TryGetPropertyValue<string>(ClusterClasses.MSCluster_DiskPartition.FileSystem);
            Size = partition.TryGetPropertyValue<uint>(ClusterClasses.MSCluster_DiskPartition.TotalSize) * Mb;
            FreeSpace = (long)(partition.TryGetPropertyValue<uint>(ClusterClasses.MSCluster_DiskPartition.FreeSpace) * Mb);
            PercentFree = Size == 0 ? 0f : (float)(FreeSpace * 100.0 / Size);
        }

        public Guid VolumeGuid { get; }
        public string Name { get; }
        public string Label { get; }
        public string FileSystem { get; }
        public ulong Size { get; }
        public long FreeSpace { get; }
        public float PercentFree { get; }
    }

    /// <summary>
    /// A cluster shared volume (MSCluster_ClusterSharedVolume: Name is its disk resource's name,
    /// VolumeName the path it is reached at on every node) with its partition.
    /// </summary>
    internal class ClusterSharedVolumeInfo
    {
        public string SharedVolumeResourceName { get; set; }
        public string FriendlyVolumeName { get; set; }
        public ClusterPartition Partition { get; set; }
        public Guid PoolId { get; set; }
    }

    /// <summary>
    /// The disks the cluster could take in (MSCluster_AvailableDisk).
    /// </summary>
    internal class ClusterableDisks
    {
        public List<string> Disks { get; } = new List<string>();

        public void DetermineClusterableDisks(ClusterObjects.Cluster cluster)
        {
            Disks.Clear();
            using (var disks = cluster.GetClusterScope().GetWmiObjects("MSCluster_AvailableDisk"))
                foreach (ManagementObject disk in disks)
                    using (disk)
                        Disks.Add(disk.TryGetPropertyValue<string>("Name"));
        }
    }
}
