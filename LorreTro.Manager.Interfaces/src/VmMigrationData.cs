/*
 * Collects, for one VM, its management options, the free space of each fixed logical disk on its
 * host and the size of each virtual hard disk file it attaches. InitDataAsync fills all three
 * properties on this instance and returns it, so creation and loading can be one awaited
 * expression; until then they are null. Host disk and file queries run on a CIMv2 clone of the
 * host's management scope.
 */
using System.Collections.Generic;
using System.Management;
using System.Threading.Tasks;
using LorreTro.Virtualization;
using LorreTro.WMI;
using Extensions = LorreTro.WMI.Extensions;

namespace LorreTro.Manager.Interfaces
{
    public class VmMigrationData
    {
        public VmManagementOptions ManagementOptions { get; private set; }

        public Dictionary<string, ulong> DisksFreeSpace { get; private set; }

        public Dictionary<string, ulong> VmDisks { get; private set; }

        public async Task<VmMigrationData> InitDataAsync(IHyperVManager hyperVManager, VMInfo vmInfo)
        {
            var scope = await hyperVManager.GetManagementScopeAsync(vmInfo.Host).ConfigureAwait(false);
            var cimv2Scope = scope.CloneScope(WmiConnectionType.Cimv2);

            ManagementOptions = vmInfo.GetManagementOptions();
            var hostDisks = await cimv2Scope.GetFixedServerLogicalDisksAsync().ConfigureAwait(false);
            DisksFreeSpace = new Dictionary<string, ulong>();
            foreach (var disk in hostDisks)
                DisksFreeSpace.Add(disk.Key, disk.Value.FreeSpace);

            VmDisks = new Dictionary<string, ulong>();
            using (var vmSettings = vmInfo.GetSettings())
            {
                using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(vmSettings))
                {
                    foreach (ManagementObject disk in disks)
                    {
                        string connection = disk.GetConnection();
                        ulong size = 0;
                        // Drives with no connection are skipped; a path whose size lookup throws
                        // ArgumentException is still listed, with size 0.
                        if (!string.IsNullOrEmpty(connection))
                        {
                            try
                            {
                                size = cimv2Scope.GetFileSize(connection);
                            }
                            catch (System.ArgumentException)
                            {
                                //if filename is fully qualified -> return filesize else return 0
                            }
                            // This is outside the try, so a second drive with the same path makes
                            // Add throw and ends the whole call.
                            VmDisks.Add(connection, size);
                        }
                    }
                }
            }

            return this;
        }
    }
}
