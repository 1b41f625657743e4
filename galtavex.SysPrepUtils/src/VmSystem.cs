using System;
using System.IO;
using System.Linq;
using System.Reflection;
using LorreTro.Helpers;
using LorreTro.SysPrepUtils.BCD;
using LorreTro.SysPrepUtils.ConfigHelpers;
using LorreTro.WMI.Bcd;
using log4net;

namespace LorreTro.SysPrepUtils
{
    /// <summary>
    /// Finds the Windows installation on the disks of a VM: a GPT data volume with a Windows
    /// folder, else the default entry of the boot volume's boot configuration (BCD) or boot.ini.
    /// </summary>
    public class VmSystem
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly VmDiskList _diskList;

        public VmSystem(VmDiskList diskList)
        {
            _diskList = diskList;
        }

        public bool IsWindowsDetected { get; private set; }

        public Guid WindowsDiskGuid { get; private set; }

        /// <summary>
        /// The volume in its \??\Volume{...} form.
        /// </summary>
        public string WindowsVolumeGuid { get; private set; }

        /// <summary>
        /// The Windows folder, relative to the root of its volume.
        /// </summary>
        public string WindowsDir { get; private set; }

        /// <exception cref="WindowsNotFoundException">With <paramref name="throwIfNotFound"/>: the disks
        /// hold no file system this can read, or no Windows.</exception>
        public void DiscoverWindows(bool throwIfNotFound)
        {
            var sysInfo = _diskList.GetSysInfo();
            var drives = sysInfo.LogicalDrives.Values.ToList();
            try
            {
                var windows = drives.FirstOrDefault(ld => ld.WindowsExists);
                var windowsDir = "Windows";
                foreach (var boot in drives.Where(ld => windows == null && (ld.BCDExists || !string.IsNullOrEmpty(ld.BootINI))))
                    windows = boot.BCDExists ? FromBcd(sysInfo, boot.BCDFilePath, ref windowsDir) : FromBootIni(sysInfo, boot.BootINI, ref windowsDir);

                IsWindowsDetected = windows != null;
                if (IsWindowsDetected)
                {
                    WindowsDiskGuid = windows.DiskGuid;
                    WindowsVolumeGuid = windows.VolumeGuid;
                    WindowsDir = windowsDir;
                    Log.InfoFormat("Windows found in '{0}' of volume {1} on disk {2:B}", WindowsDir, WindowsVolumeGuid, WindowsDiskGuid);
                }
                else if (throwIfNotFound)
                {
                    if (!drives.Any(ld => ld.IsWindowsFS()))
                        throw new FileSystemNotRecognizedException($"No NTFS or FAT volume on the disks: {string.Join(", ", _diskList.VhdList)}");
                    throw new BootOrSystemVolumeNotFoundException($"No Windows on the disks: {string.Join(", ", _diskList.VhdList)}");
                }
            }
            finally
            {
                // The inventory left each boot configuration it found in a temp file.
                foreach (var bcd in drives.Where(ld => ld.BCDExists && File.Exists(ld.BCDFilePath)))
                    File.Delete(bcd.BCDFilePath);
            }
        }

        /// <summary>
        /// The volume of the OS device of the default boot entry.
        /// </summary>
        private SystemInformation.LogicalDrive FromBcd(SystemInformation sysInfo, string bcdFile, ref string windowsDir)
        {
            try
            {
                var store = new Store(_diskList.Scope, bcdFile);
                var loader = store.OpenObject(store.GetBootManager().DefaultObject);
                var device = loader.GetDevice(BcdOSLoaderElementIds.OsDevice) as BcdDeviceQualifiedPartitionData;
                if (device == null)
                    return null;

                var systemRoot = loader.GetElement(BcdOSLoaderElementIds.SystemRoot)?["String"] as string;
                if (!string.IsNullOrEmpty(systemRoot))
                    windowsDir = systemRoot.Trim('\\');

                // MBR: disk signature and the partition's byte offset; GPT: the partition's id.
                return device.PartitionStyle == 0
                    ? FindDrive(sysInfo, sysInfo.Disks.Values.Where(d => d.Signature == uint.Parse(device.DiskSignature))
                                                   .SelectMany(d => d.Partitions)
                                                   .FirstOrDefault(p => p.StartingOffset == ulong.Parse(device.PartitionIdentifier)))
                    : sysInfo.LogicalDrives.Values.FirstOrDefault(ld => ld.PartitionGuid == new Guid(device.PartitionIdentifier));
            }
            catch (Exception ex) when (!(ex is OperationCanceledException))
            {
                Log.WarnFormat("Boot configuration '{0}' not read: {1}", bcdFile, ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The volume of the default entry of boot.ini: rdisk(n) the n-th disk, partition(m) its
        /// m-th partition.
        /// </summary>
        private static SystemInformation.LogicalDrive FromBootIni(SystemInformation sysInfo, string bootIni, ref string windowsDir)
        {
            using (var file = new TempFile())
            {
                File.WriteAllText(file.Path, bootIni);
                var ini = new BootINI(file.Path);
                windowsDir = ini.DefaultWindowsDir;
                SystemInformation.Disk disk;
                return sysInfo.Disks.TryGetValue(ini.DefaultWindowsDisk, out disk)
                    ? FindDrive(sysInfo, disk.Partitions.FirstOrDefault(p => p.Index == ini.DefaultWindowsPartition - 1))
                    : null;
            }
        }

        private static SystemInformation.LogicalDrive FindDrive(SystemInformation sysInfo, SystemInformation.Partition partition)
        {
            var extent = partition?.LogicalDrives.Values.FirstOrDefault();
            SystemInformation.LogicalDrive drive = null;
            return extent != null && sysInfo.LogicalDrives.TryGetValue(extent.VolumeGuid, out drive) ? drive : null;
        }
    }
}
