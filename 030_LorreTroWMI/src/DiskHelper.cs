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
