using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// What a shared-nothing or storage migration of one VM does: its kind (flags) and the disks
    /// that move, each from its current path to the destination path.
    /// </summary>
    public class VmMigrationParameters
    {
        public VmMigrationParameters(VmMigrationType migrationType)
        {
            MigrationType = migrationType;
            MovingDisks = new MovingVirtualDisk[0];
        }

        public VmMigrationType MigrationType { get; set; }

        public MovingVirtualDisk[] MovingDisks { get; set; }

        /// <summary>
        /// Destination folders of the VM's configuration, checkpoints and smart paging file; null
        /// keeps the VM's own.
        /// </summary>
        public string VirtualMachinePath { get; set; }

        public string SnapshotPath { get; set; }

        public string SmartPagingFilePath { get; set; }
    }

    /// <summary>
    /// A virtual disk file that a migration moves.
    /// </summary>
    public class MovingVirtualDisk
    {
        public MovingVirtualDisk(string sourcePath, string destinationPath)
        {
            SourcePath = sourcePath;
            DestinationPath = destinationPath;
        }

        public string SourcePath { get; }

        public string DestinationPath { get; }
    }
}
