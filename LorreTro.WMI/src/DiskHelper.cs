using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.WMI.Exceptions;

namespace LorreTro.WMI
{
    /// <summary>
    /// The volumes of a host, read through WMI (Win32_Volume of its root\cimv2).
    /// </summary>
    public static class DiskHelper
    {
        /// <summary>
        /// Win32_Volume.DriveType of a local fixed disk.
        /// </summary>
        private const uint FixedDriveType = 3;

        /// <summary>
        /// The host's fixed volumes that have a drive letter, by drive letter (e.g. "C:").
        /// </summary>
        public static Task<Dictionary<string, DiskInfo>> GetFixedServerLogicalDisksAsync(this ManagementScope scope, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                var result = new Dictionary<string, DiskInfo>(StringComparer.OrdinalIgnoreCase);
                using (var volumes = scope.GetScope(WmiConnectionType.CimV2).GetWmiObjects("Win32_Volume", $"DriveType = {FixedDriveType}"))
                {
                    foreach (var volume in volumes.Cast<ManagementObject>())
                    {
                        using (volume)
                        {
                            ct.ThrowIfCancellationRequested();
                            var driveLetter = volume.TryGetPropertyValue<string>("DriveLetter");
                            if (string.IsNullOrEmpty(driveLetter))
                                continue;

                            result[driveLetter] = new DiskInfo(driveLetter, GetVolumeGuid(volume.TryGetPropertyValue<string>("DeviceID")),
                                volume.TryGetPropertyValue<ulong>("Capacity"), volume.TryGetPropertyValue<ulong>("FreeSpace"));
                        }
                    }
                }

                return result;
            }, ct);
        }

        /// <summary>
        /// The cluster shared volumes the host (or the cluster) reaches, by path (e.g.
        /// C:\ClusterStorage\Volume1), from root\MSCluster: each MSCluster_ClusterSharedVolume with
        /// the sizes of its partition (given in MB); none on a host without the failover cluster
        /// provider.
        /// </summary>
        public static Task<Dictionary<string, DiskInfo>> GetCsvDisksAsync(this ManagementScope scope, CancellationToken ct = default(CancellationToken))
        {
            return Task.Run(() =>
            {
                var result = new Dictionary<string, DiskInfo>(StringComparer.OrdinalIgnoreCase);
                try
                {
                    using (var volumes = scope.GetScope(WmiConnectionType.Cluster).GetWmiObjects("MSCluster_ClusterSharedVolume"))
                    {
                        foreach (var volume in volumes.Cast<ManagementObject>())
                        {
                            using (volume)
                            using (var partitions = volume.RetryGetRelated("MSCluster_DiskPartition", "MSCluster_ClusterSharedVolumeToPartition"))
                            {
                                ct.ThrowIfCancellationRequested();
                                var path = volume.TryGetPropertyValue<string>("VolumeName");
                                foreach (var partition in partitions.Cast<ManagementObject>())
                                {
                                    using (partition)
                                    {
                                        Guid.TryParse(partition.TryGetPropertyValue<string>("VolumeGuid"), out var volumeGuid);
                                        result[path] = new DiskInfo(path, volumeGuid, partition.TryGetPropertyValue<uint>("TotalSize") * 1048576UL,
                                            partition.TryGetPropertyValue<uint>("FreeSpace") * 1048576UL, true);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (WmiManagementException ex) when (ex.ErrorCode == ManagementStatus.InvalidNamespace)
                {
                }

                return result;
            }, ct);
        }

        /// <summary>
        /// Free bytes of the host's drive that holds <paramref name="path"/> (X:\...), from its
        /// Win32_LogicalDisk; 0 when the path is on no drive of the host (a UNC path).
        /// </summary>
        public static ulong GetPathFreeSpace(this ManagementScope scope, string path)
        {
            if (!PathHelpers.IsLocalPath(path))
                return 0;

            using (var disks = scope.GetScope(WmiConnectionType.CimV2).GetWmiObjects("Win32_LogicalDisk", $"DeviceID = '{path.Substring(0, 2)}'"))
            {
                foreach (var disk in disks.Cast<ManagementObject>())
                {
                    using (disk)
                        return disk.TryGetPropertyValue<ulong>("FreeSpace");
                }
            }

            return 0;
        }

        /// <summary>
        /// The GUID of a volume device id such as \\?\Volume{guid}\; Guid.Empty when there is none.
        /// </summary>
        private static Guid GetVolumeGuid(string deviceId)
        {
            if (string.IsNullOrEmpty(deviceId))
                return Guid.Empty;

            var start = deviceId.IndexOf('{');
            var end = deviceId.IndexOf('}', start + 1);
            return start >= 0 && end > start && Guid.TryParse(deviceId.Substring(start, end - start + 1), out var guid) ? guid : Guid.Empty;
        }
    }
}
