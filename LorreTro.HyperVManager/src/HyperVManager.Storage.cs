using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using LorreTro.Helpers;
using LorreTro.Helpers.Storage;
using LorreTro.Manager.Interfaces;
using LorreTro.Manager.Tools;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;
using LorreTro.Virtualization.Exceptions;
using LorreTro.WMI;

namespace LorreTro.HyperVManager
{
    /// <summary>
    /// Virtual disks and host files (info, create, resize, compact, convert, mount, copy,
    /// delete), export, clone and import.
    /// </summary>
    public partial class HyperVManager
    {
        /// <summary>
        /// Raised as each copy of a clone starts; CloneNumber counts the copies from 1.
        /// </summary>
        public event EventHandler<CloneExportStatusChangedEventArgs> CloneExportStatusChanged;

        /// <summary>
        /// How files of this machine reach a host (SettingNames.RemoteFileCopyMethod_WMI, _PS or
        /// _BITS), kept in the user's settings; WMI when none was chosen.
        /// </summary>
        public string RemoteFileCopyMethod
        {
            get => ApplicationData.Current.RoamingSettings.GetValueOrDefault(SettingNames.RemoteFileCopyMethod, SettingNames.RemoteFileCopyMethod_WMI);
            set
            {
                ApplicationData.Current.RoamingSettings.Values[SettingNames.RemoteFileCopyMethod] = value;
                ApplicationData.Current.RoamingSettings.Save();
            }
        }

        private static async Task<ImageManagementService> GetImageManagementServiceAsync(Host host)
        {
            return new ImageManagementService(await host.GetScopeAsync(WmiConnectionType.RootVirtualDefault).ConfigureAwait(false));
        }

        #region Virtual disks

        /// <summary>
        /// Attaches the virtual disk to the VM on a new drive of its first SCSI controller, at the
        /// first free location; false when the VM has no SCSI controller.
        /// </summary>
        public async Task<bool> MountVhdScsiToVmAsync(Host host, Guid vmId, string pathVhd)
        {
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            var addressProperty = VirtCommonHelper.GetAddressProperty(vsms.IsV2);
            using (var vm = host.GetVmById(vsms.Scope, vmId))
            using (var settings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
            using (var resources = VirtualSystemManagementResources.GetGeneralResources(settings))
            {
                var controller = resources.GetResources(ResourceType.ParallelSCSIHBA).FirstOrDefault();
                if (controller == null)
                    return false;

                var used = resources.GetResources(controller)
                                    .Select(d => int.TryParse(d.TryGetPropertyValue<string>(addressProperty), out var a) ? a : -1)
                                    .ToList();
                // A SCSI controller has 64 locations.
                var address = Enumerable.Range(0, 64).First(a => !used.Contains(a));
                // The V2 namespace attaches resources to the settings, the older one to the VM.
                var vmSettingsPath = vsms.IsV2 ? settings.Path.Path : vm.Path.Path;

                string[] drive;
                using (var defaultDrive = vsms.GetDefaultSyntheticDisk())
                {
                    defaultDrive["Parent"] = controller.Path.Path;
                    defaultDrive[addressProperty] = address.ToString(CultureInfo.InvariantCulture);
                    drive = await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, defaultDrive.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                }
                if (drive == null || drive.Length == 0)
                    return false;

                using (var vhd = vsms.GetDefaultVhd())
                {
                    vhd["Parent"] = drive[0];
                    vhd.SetConnection(pathVhd);
                    var media = await vsms.AddVirtualSystemResourcesAsync(vmSettingsPath, vhd.GetText(TextFormat.CimDtd20)).ConfigureAwait(false);
                    return media != null && media.Length > 0;
                }
            }
        }

        /// <summary>
        /// Removes the virtual disk and its drive from the VM's SCSI controllers; false when no
        /// SCSI drive of the VM holds that disk.
        /// </summary>
        public async Task<bool> UnMountVhdFromScsiAsync(Host host, Guid vmId, string pathVhd)
        {
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            using (var vm = host.GetVmById(vsms.Scope, vmId))
            using (var settings = VirtCommonHelper.GetVirtualSystemSettingData(vm, "Microsoft:Hyper-V:System:Realized"))
            using (var resources = VirtualSystemManagementResources.GetGeneralResources(settings))
            {
                foreach (var controller in resources.GetResources(ResourceType.ParallelSCSIHBA).ToList())
                {
                    foreach (var drive in resources.GetResources(controller).ToList())
                    {
                        var vhd = resources.GetStorageResource(drive);
                        if (vhd == null || !string.Equals(vhd.GetConnection(), pathVhd, StringComparison.OrdinalIgnoreCase))
                            continue;

                        // The media goes before its drive.
                        return await vsms.RemoveVirtualSystemResourcesAsync(vm.Path.Path, new[] { vhd.Path.Path, drive.Path.Path }).ConfigureAwait(false);
                    }
                }
            }

            return false;
        }

        /// <exception cref="HyperVException">The host cannot read the disk (it is not there, or
        /// is no virtual hard disk).</exception>
        public async Task<VirtualHardDiskInfo> GetVhdInfoAsync(Host host, string path)
        {
            using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
            {
                try
                {
                    return await ims.GetVirtualHardDiskInfoAsync(path).ConfigureAwait(false);
                }
                catch (COMException ex)
                {
                    throw new HyperVException($"The virtual hard disk '{path}' cannot be read on '{host}'. {ex.GetBaseException().Message}", ex);
                }
            }
        }

        /// <summary>
        /// Gives the disk the new maximum size in bytes (grown when <paramref name="expand"/>,
        /// else shrunk).
        /// </summary>
        public Task ResizeVhdAsync(Host host, string path, VirtualHardDiskType diskType, bool expand, ulong size, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            return ProcessTask(async () =>
            {
                using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
                {
                    await ims.ResizeVirtualHardDiskAsync(path, size, progress, ct).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual disk '{path}' was {(expand ? "expanded" : "shrunk")}", null,
                new List<TaskDetail> { new TaskDetail("Disk type", diskType.ToString()), new TaskDetail("New size", size.ToString(CultureInfo.InvariantCulture)) });
        }

        public Task CompactVhdAsync(Host host, string path, VirtualHardDiskCompactMode compactMode, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            return ProcessTask(async () =>
            {
                using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
                {
                    await ims.CompactVirtualHardDiskAsync(path, compactMode, progress, ct).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual disk '{path}' was compacted", null,
                new List<TaskDetail> { new TaskDetail("Mode", compactMode.ToString()) });
        }

        public Task ConvertVhdAsync(Host host, string sourcePath, ResourceDiskInfo diskInfo, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            return ProcessTask(async () =>
            {
                using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
                {
                    await ims.ConvertVirtualHardDiskAsync(sourcePath, diskInfo, progress, ct).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual disk '{sourcePath}' was converted to '{diskInfo.DiskFullPath}'");
        }

        public async Task<VirtualHardDiskState> GetVirtualHardDiskStateAsync(Host host, string path)
        {
            using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
            {
                return await ims.GetVirtualHardDiskStateAsync(path).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Makes the disk; with <paramref name="verifyFileName"/> a file already at its path is
        /// refused first (CheckPathIfFree).
        /// </summary>
        public Task CreateVirtualDiskAsync(Host host, ResourceDiskInfo diskInfo, bool verifyFileName, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            return ProcessTask(async () =>
            {
                if (verifyFileName)
                    CheckPathIfFree(host, diskInfo.DiskFullPath);
                using (var ims = await GetImageManagementServiceAsync(host).ConfigureAwait(false))
                {
                    await ims.CreateVirtualHardDiskAsync(diskInfo, progress, ct).ConfigureAwait(false);
                }
            }, Guid.Empty, null, host.FqdnName, $"Virtual disk '{diskInfo.DiskFullPath}' was created", null,
                new List<TaskDetail> { new TaskDetail("Disk type", diskInfo.DiskType.ToString()), new TaskDetail("Size (GB)", diskInfo.SizeGb.ToString(CultureInfo.InvariantCulture)) });
        }

        #endregion

        #region Host files

        public string FindFreeFileName(Host host, string path, string initialName = null)
        {
            return FindFreeFileName(host.GetScope(WmiConnectionType.CimV2), path, initialName);
        }

        /// <summary>
        /// The path when no file of the host has it, else the first free "name (n).ext" beside it.
        /// A path that names only a folder (ends with "\") takes <paramref name="initialName"/> as
        /// the file name.
        /// </summary>
        /// <exception cref="ArgumentException">The path is not a full path on a drive of the host.</exception>
        public string FindFreeFileName(ManagementScope cimScope, string path, string initialName = null)
        {
            CheckHostPath(path);
            if (path.EndsWith(@"\", StringComparison.Ordinal) && !string.IsNullOrEmpty(initialName))
                path = initialName.PathRootCombine(path, false);
            return PathHelpers.FindFreeFileName(cimScope, path);
        }

        /// <exception cref="ArgumentException">The path is not a full path on a drive of the host.</exception>
        /// <exception cref="InvalidOperationException">A file of the host has the path.</exception>
        public void CheckPathIfFree(Host host, string path)
        {
            CheckHostPath(path);
            if (host.GetScope(WmiConnectionType.CimV2).CheckFilePath(path))
                throw new InvalidOperationException($"The file '{path}' already exists on '{host}'");
        }

        private static void CheckHostPath(string path)
        {
            if (!PathHelpers.IsLocalPath(path))
                throw new ArgumentException($"'{path}' is not a full path on a drive of the host", nameof(path));
        }

        public async Task<UInt64> GetFileSizeAsync(Host host, string path)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
            return await Task.Run(() => scope.GetFileSize(path)).ConfigureAwait(false);
        }

        /// <summary>
        /// The files of the VM's virtual hard disks, with those of its checkpoints.
        /// </summary>
        public IReadOnlyList<string> GetVirtualDiskPaths(Host host, Guid vmId)
        {
            return VirtCommonHelper.GetVmHardDiskPaths(host.GetScope(WmiConnectionType.RootVirtualDefault), vmId);
        }

        /// <summary>
        /// Deletes those of the files the host has.
        /// </summary>
        public async Task DeleteFiles(Host host, IEnumerable<string> paths)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
            await Task.Run(() =>
            {
                foreach (var path in paths.Where(scope.CheckFilePath))
                    scope.DeleteFile(path);
            }).ConfigureAwait(false);
        }

        public void DeleteFolder(ManagementScope scope, string path)
        {
            PathHelpers.DeleteFolder(scope, path);
        }

        /// <summary>
        /// What a deleted VM leaves: its disks, and its configuration, checkpoint and paging
        /// folders where they are its own (named after it); a folder VMs share stays.
        /// </summary>
        public void ClearVmFolder(VmManagementOptions managementData, Host host, IReadOnlyCollection<string> disks)
        {
            var scope = host.GetScope(WmiConnectionType.CimV2);
            foreach (var disk in disks.Where(scope.CheckFilePath))
                scope.DeleteFile(disk);

            var folders = new[] { managementData.ConfigurationDataRoot, managementData.CheckpointPath, managementData.SwapFilePath }
                .Where(p => !string.IsNullOrEmpty(p))
                .Select(p => p.TrimEnd('\\'))
                .Distinct(StringComparer.OrdinalIgnoreCase);
            foreach (var folder in folders)
            {
                var name = folder.Substring(folder.LastIndexOf('\\') + 1);
                if (string.Equals(name, managementData.VmName, StringComparison.OrdinalIgnoreCase) && scope.CheckDirectoryPath(folder))
                    PathHelpers.DeleteFolder(scope, folder);
            }
        }

        /// <summary>
        /// The VM's virtual hard disks (not its checkpoints'): the object path of each disk's
        /// settings (what replication's IncludedDisks takes) with the disk's file.
        /// </summary>
        public Task<Dictionary<string, string>> GetVhdManagementAndFriendlyPaths(VMInfo vmInfo)
        {
            return Task.Run(() =>
            {
                using (var settings = vmInfo.GetSettings())
                using (var disks = VirtCommonHelper.GetVhdSettingsCollectionFromVirtualMachineSettings(settings))
                {
                    return disks.Where(d => !string.IsNullOrEmpty(d.GetConnection()))
                                .ToDictionary(d => d.Path.Path, d => d.GetConnection());
                }
            });
        }

        #endregion

        #region Copies

        /// <summary>
        /// Copies a file of this machine's library to the host.
        /// </summary>
        public Task LibraryCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            return ProcessTask(() => CopyToHostAsync(host, libraryFile, destinationFile, cts?.Token ?? CancellationToken.None, progress),
                Guid.Empty, null, host.FqdnName, $"Library file '{libraryFile}' was copied to '{destinationFile}'", cts);
        }

        /// <summary>
        /// Copies a file of a template of this machine to the host.
        /// </summary>
        public Task TemplateCopyFileAsync(Host host, string libraryFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            return ProcessTask(() => CopyToHostAsync(host, libraryFile, destinationFile, cts?.Token ?? CancellationToken.None, progress),
                Guid.Empty, null, host.FqdnName, $"Template file '{libraryFile}' was copied to '{destinationFile}'", cts);
        }

        /// <summary>
        /// Copies a disk file of the host to another path of the host; the host does the copy.
        /// </summary>
        public Task CopyDiskFileAsync(Host host, string originalFile, string destinationFile, CancellationTokenSource cts, IProgress<int> progress)
        {
            return ProcessTask(async () =>
            {
                var scope = await host.GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
                await Task.Run(() => scope.CopyFile(originalFile, destinationFile), cts?.Token ?? CancellationToken.None).ConfigureAwait(false);
                progress?.Report(100);
            }, Guid.Empty, null, host.FqdnName, $"Disk file '{originalFile}' was copied to '{destinationFile}'", cts);
        }

        /// <summary>
        /// A file of this machine to a path of the host: the host's files are this machine's own
        /// when it is the host, else reached through its administrative share (X$).
        /// </summary>
        private static async Task CopyToHostAsync(Host host, string sourceFile, string destinationFile, CancellationToken ct, IProgress<int> progress)
        {
            var scope = await host.GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
            CheckHostPath(destinationFile);
            var target = scope.IsLocalScope()
                ? destinationFile
                : $@"\\{host.Address}\{destinationFile[0]}$\{destinationFile.Substring(3)}";
            await Task.Run(() => FileUtilities.CopyFile(new FileInfo(sourceFile), new FileInfo(target), CopyFileFlags.None, ct, progress), ct)
                      .ConfigureAwait(false);
        }

        #endregion

        #region Export, clone, import

        /// <summary>
        /// Exports the VM into a folder named after it under <paramref name="exportPath"/>; with
        /// <paramref name="clearFolderBeforeExport"/> an earlier export there is removed first.
        /// </summary>
        public Task ExportVmAsync(VMInfo vmInfo, string exportPath, bool clearFolderBeforeExport = true, CancellationToken ct = default(CancellationToken), Func<string, int, Task> progressReport = null)
        {
            return ProcessTask(async () =>
            {
                await ExportAsync(vmInfo, exportPath, clearFolderBeforeExport, ct, progressReport).ConfigureAwait(false);
                await _notifier.Notify(new VmStateChangedNotification
                {
                    Type = NotificationType.ExportVM,
                    ActionDescription = "exported",
                    VM = vmInfo
                }).ConfigureAwait(false);
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"VM '{vmInfo.VmName}' was exported to '{exportPath}'");
        }

        /// <summary>
        /// Exports the VM, then imports the export once per copy asked for (each with a new id,
        /// its name and folders; its id is filled in), and removes the export.
        /// </summary>
        public Task CloneVmAsync(VMInfo vmInfo, string exportPath, List<CloneDetails> cloneDetails, CancellationToken ct, Func<string, int, Task> progressReport = null)
        {
            return ProcessTask(async () =>
            {
                var export = await ExportAsync(vmInfo, exportPath, true, ct, progressReport).ConfigureAwait(false);
                var scope = await vmInfo.Host.GetScopeAsync(WmiConnectionType.CimV2).ConfigureAwait(false);
                try
                {
                    for (var i = 0; i < cloneDetails.Count; i++)
                    {
                        var clone = cloneDetails[i];
                        CloneExportStatusChanged?.Invoke(this, new CloneExportStatusChangedEventArgs(vmInfo, i + 1));
                        clone.VmId = await ImportAsync(vmInfo.Host, export.Item1, export.Item2, clone.VmDataRoot, clone.VhdDataRoot,
                            clone.Name, progressReport, ct, null, true).ConfigureAwait(false);
                    }
                }
                finally
                {
                    if (scope.CheckDirectoryPath(export.Item1))
                        PathHelpers.DeleteFolder(scope, export.Item1);
                }
            }, vmInfo.VmId, vmInfo.VmName, vmInfo.Host.FqdnName, $"VM '{vmInfo.VmName}' was cloned", null,
                cloneDetails.Select(c => new TaskDetail("Clone", c.Name)).ToList());
        }

        /// <summary>
        /// Imports the VM exported in <paramref name="importDirectory"/> as a new VM (a new id)
        /// with its data under <paramref name="vmData"/> (null: the host's default folder) and its
        /// disks copied under <paramref name="vhdData"/>.
        /// </summary>
        public Task ImportVmAsync(Host host, string importDirectory, string systemDefinitionFilePath, string vmData, string vhdData, string newName = null, Func<string, int, Task> progressReport = null, CancellationToken ct = default(CancellationToken), Func<ManagementObject, Task> onPlannedSystem = null, bool rootPath = true)
        {
            return ProcessTask(() => ImportAsync(host, importDirectory, systemDefinitionFilePath, vmData, vhdData, newName, progressReport, ct, onPlannedSystem, rootPath),
                Guid.Empty, newName, host.FqdnName, $"VM was imported from '{importDirectory}'");
        }

        /// <summary>
        /// Returns the folder the export went to and the file of the VM's definition in it.
        /// </summary>
        private static async Task<Tuple<string, string>> ExportAsync(VMInfo vmInfo, string exportPath, bool clearFolderBeforeExport,
            CancellationToken ct, Func<string, int, Task> progressReport)
        {
            var host = vmInfo.Host;
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            using (var vm = vmInfo.GetVm())
            {
                var vmName = vm.TryGetPropertyValue<string>("ElementName");
                var folder = vmName.PathRootCombine(exportPath, false);
                if (clearFolderBeforeExport && vsms.Scope.CheckDirectoryPath(folder))
                    PathHelpers.DeleteFolder(vsms.Scope, folder);

                if (!await vsms.ExportVmAsync(vm, exportPath, progressReport, ct).ConfigureAwait(false))
                    throw new InvalidOperationException($"Export of VM '{vmName}' to '{exportPath}' failed on '{host}'");

                // Hyper-V names the definition after the VM's id: .vmcx from Windows Server 2016,
                // .xml before.
                var definition = $@"{folder}\Virtual Machines\{vm.TryGetPropertyValue<string>("Name")}";
                return Tuple.Create(folder, vsms.Scope.CheckFilePath(definition + ".vmcx") ? definition + ".vmcx" : definition + ".xml");
            }
        }

        private async Task<Guid> ImportAsync(Host host, string importDirectory, string systemDefinitionFilePath, string vmData, string vhdData,
            string newName, Func<string, int, Task> progressReport, CancellationToken ct, Func<ManagementObject, Task> onPlannedSystem, bool rootPath)
        {
            var vsms = await host.GetVirtualSystemManagementServiceAsync().ConfigureAwait(false);
            var vmId = await vsms.ImportVmAsync(importDirectory, systemDefinitionFilePath, vhdData,
                vmData ?? new VmmsSettings(vsms.Scope).DefaultExternalDataRoot, newName, progressReport, ct, onPlannedSystem, rootPath).ConfigureAwait(false);
            if (vmId == Guid.Empty)
                throw new InvalidOperationException($"Import of the VM from '{importDirectory}' failed on '{host}'");

            using (var vm = host.GetVmById(vsms.Scope, vmId))
            {
                await _notifier.Notify(new VmStateChangedNotification
                {
                    Type = NotificationType.ImportVM,
                    ActionDescription = "imported",
                    VM = new VMInfo(host, new ComputerSystem(vm))
                }).ConfigureAwait(false);
            }

            return vmId;
        }

        #endregion
    }
}
