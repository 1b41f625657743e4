using System;
using System.Collections.Generic;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Clustering.ClusterObjects;
using LorreTro.Clustering.Enums;
using LorreTro.Helpers;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Interfaces.ClusterDefinitions;
using LorreTro.Manager.Interfaces.Optimizer;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Performance;
using LorreTro.Virtualization.Replication;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Virtual disks and host files (info, create, resize, compact, convert, mount, copy,
    /// delete), export, clone and import.
    /// </summary>
    public partial class HyperVManager
    {
        public event EventHandler<CloneExportStatusChangedEventArgs> CloneExportStatusChanged;

        public string RemoteFileCopyMethod { get => throw new NotImplementedException("phase 2: storage"); set => throw new NotImplementedException("phase 2: storage"); }

        public Task<bool> MountVhdScsiToVmAsync(Host host, Guid vmId, string pathVhd)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task<bool> UnMountVhdFromScsiAsync(Host host, Guid vmId, string pathVhd)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task<VirtualHardDiskInfo> GetVhdInfoAsync(Host host, string path)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task ResizeVhdAsync(Host host, string path, LorreTro.Virtualization.Enums.VirtualHardDiskType diskType, bool expand, ulong size, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task CompactVhdAsync(Host host, string path, LorreTro.Virtualization.Enums.VirtualHardDiskCompactMode compactMode, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task ConvertVhdAsync(Host host, string sourcePath, ResourceDiskInfo diskInfo, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task<VirtualHardDiskState> GetVirtualHardDiskStateAsync(Host host, string path)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task CreateVirtualDiskAsync(Host host, ResourceDiskInfo diskInfo, bool verifyFileName, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public string FindFreeFileName(Host host, string path, string initialName = null)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public string FindFreeFileName(ManagementScope cimScope, string path, string initialName = null)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public void CheckPathIfFree(Host host, string path)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task<UInt64> GetFileSizeAsync(Host host, string path)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task ExportVmAsync(VMInfo vmInfo, string exportPath, bool clearFolderBeforeExport = true, CancellationToken ct = default(CancellationToken), Func<string, int, Task> progressReport = null)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task CloneVmAsync(VMInfo vmInfo, string exportPath, List<CloneDetails> cloneDetails, CancellationToken ct, Func<string, int, Task> progressReport = null)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task ImportVmAsync(Host host, string importDirectory, string systemDefinitionFilePath, string vmData, string vhdData, string newName = null, Func<string, int, Task> progressReport = null, CancellationToken ct = default(CancellationToken), Func<ManagementObject, Task> onPlannedSystem = null, bool rootPath = true)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public IReadOnlyList<string> GetVirtualDiskPaths(Host host, Guid vmId)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task DeleteFiles(Host host, IEnumerable<string> paths)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public void DeleteFolder(ManagementScope scope, string path)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public void ClearVmFolder(VmManagementOptions managementData, Host host, IReadOnlyCollection<string> disks)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task<Dictionary<string, string>> GetVhdManagementAndFriendlyPaths(VMInfo vmInfo)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task LibraryCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task TemplateCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            throw new NotImplementedException("phase 2: storage");
        }

        public Task CopyDiskFileAsync(Host host, string originalFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            throw new NotImplementedException("phase 2: storage");
        }
    }
}
