// Stands in for the object model of the Hyper-V PowerShell module (Microsoft.HyperV.PowerShell):
// the module's (non-public) object manager, which reads the virtual machines of a host from its
// WMI model (root\virtualization\v2). The host's files are those of its model: a virtual hard disk
// the host keeps at D:\Hyper-V\x.vhd is the file <host>.files/D/Hyper-V/x.vhd beside the host's
// file in the WMI stand-in's hosts folder (LORRETRO_WMI_HOSTS, else wmi-hosts beside
// System.Management.dll); "localhost", "." and this machine's name are the host localhost.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;

namespace Microsoft.HyperV.PowerShell
{
    internal static class ObjectManager
    {
        private const string VirtualHardDisk = "Microsoft:Hyper-V:Virtual Hard Disk";

        /// <summary>
        /// The virtual machines of the host (not the host itself), each with the virtual hard disks
        /// of its current settings.
        /// </summary>
        internal static IEnumerable<VirtualMachine> GetAllVM(string computerName)
        {
            var scope = new ManagementScope(@"\\" + (string.IsNullOrEmpty(computerName) ? "." : computerName) + @"\root\virtualization\v2");
            var list = new List<VirtualMachine>();
            using (var searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM Msvm_ComputerSystem WHERE Caption = 'Virtual Machine'")))
            using (var vms = searcher.Get())
            {
                foreach (ManagementObject vm in vms)
                {
                    var drives = new List<HardDiskDrive>();
                    foreach (ManagementObject settings in vm.GetRelated("Msvm_VirtualSystemSettingData", "Msvm_SettingsDefineState", null, null, null, null, false, null))
                        foreach (ManagementObject disk in settings.GetRelated("Msvm_StorageAllocationSettingData", "Msvm_VirtualSystemSettingDataComponent", null, null, null, null, false, null))
                            if ((string)disk["ResourceSubType"] == VirtualHardDisk && disk["HostResource"] is string[] files && files.Length > 0)
                                drives.Add(new HardDiskDrive(HostFile(computerName, files[0])));
                    list.Add(new VirtualMachine(drives));
                }
            }
            return list;
        }

        /// <summary>The file on this machine that holds the host's file of this path.</summary>
        private static string HostFile(string computerName, string hostPath)
        {
            string folder = Environment.GetEnvironmentVariable("LORRETRO_WMI_HOSTS");
            if (string.IsNullOrEmpty(folder))
            {
                var asm = typeof(ManagementScope).Assembly;
                string dll = asm.Location;
                if (Uri.TryCreate(asm.CodeBase, UriKind.Absolute, out var uri) && uri.IsFile) dll = uri.LocalPath;
                folder = Path.Combine(Path.GetDirectoryName(dll) ?? ".", "wmi-hosts");
            }
            bool local = string.IsNullOrEmpty(computerName) || computerName == "." ||
                computerName.Equals("localhost", StringComparison.OrdinalIgnoreCase) ||
                computerName.Equals(Environment.MachineName, StringComparison.OrdinalIgnoreCase);
            var parts = new[] { Path.GetFullPath(folder), (local ? "localhost" : computerName) + ".files" }
                .Concat(hostPath.Replace(":", "").Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries));
            return Path.Combine(parts.ToArray());
        }
    }
}
