using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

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
