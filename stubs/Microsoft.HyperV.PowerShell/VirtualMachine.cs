// Stands in for the object model of the Hyper-V PowerShell module (Microsoft.HyperV.PowerShell):
// a virtual machine and its hard drives.
using System.Collections.Generic;

namespace Microsoft.HyperV.PowerShell
{
    public class VirtualMachine
    {
        internal VirtualMachine(IList<HardDiskDrive> hardDrives)
        {
            HardDrives = hardDrives;
        }

        public IList<HardDiskDrive> HardDrives { get; }
    }

    public class HardDiskDrive
    {
        internal HardDiskDrive(string path)
        {
            Path = path;
        }

        /// <summary>The file of the virtual hard disk in the drive.</summary>
        public string Path { get; }
    }
}
