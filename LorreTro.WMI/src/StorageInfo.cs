using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace LorreTro.WMI
{
    /// <summary>
    /// A place on a host where files of virtual machines lie: a fixed drive (Caption "C:"), a
    /// cluster shared volume (IsCsv; Caption its path, e.g. C:\ClusterStorage\Volume1) or a share
    /// (Caption its UNC path).
    /// </summary>
    public class StorageInfo
    {
        public StorageInfo(string caption, bool isCsv = false)
        {
            Caption = caption;
            IsCsv = isCsv;
        }

        public string Caption { get; }

        public bool IsCsv { get; }

        /// <summary>
        /// The fixed drives of the host (root\cimv2 Win32_LogicalDisk) and the cluster shared
        /// volumes it reaches.
        /// </summary>
        public static IReadOnlyList<StorageInfo> GetStorageInfo(ManagementScope scope)
        {
            var result = new List<StorageInfo>();
            using (var disks = scope.GetScope(WmiConnectionType.CimV2).GetWmiObjects("Win32_LogicalDisk", "DriveType = 3"))
            {
                foreach (var disk in disks.Cast<ManagementObject>())
                {
                    using (disk)
                        result.Add(new StorageInfo(disk.TryGetPropertyValue<string>("DeviceID")));
                }
            }

            result.AddRange(scope.GetCsvDisksAsync().GetAwaiter().GetResult().Keys.Select(path => new StorageInfo(path, true)));
            return result;
        }

        public override string ToString()
        {
            return Caption;
        }
    }
}
