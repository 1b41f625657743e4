/*
 * Wraps the Hyper-V Msvm_ImageManagementService WMI object to create, resize, compact, convert,
 * copy, query, mount and attach virtual hard disks. Each call fetches method parameters with
 * RetryGetMethodParameters, fills them, and returns the task from the base's InvokeMethodAsync.
 * Many methods branch on the base's IsV2 flag and pick a different WMI method name or parameter
 * set. V2 paths build an Msvm_VirtualHardDiskSettingData instance and pass it as text from
 * GetCimText. Mount and Unmount are for V1, while attach, detach and state are for V2. Mounted
 * images are found through Msvm_MountedStorageImage.
 */
using LorreTro.Helpers;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;
using log4net;
using System;
using System.Management;
using System.Threading;
using System.Threading.Tasks;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// Msvm_ImageManagementService
    /// </summary>
    public sealed class ImageManagementService : ManagementServiceBase
    {
        /// <summary>
        /// Resolves the service object in the given scope and passes it to the base. Every method
        /// below uses the base's ManagementServiceInstance.
        /// </summary>
        public ImageManagementService(ManagementScope scope)
            : base(VirtCommonHelper.GetServiceObject(scope, "Msvm_ImageManagementService"))
        {
        }

        /// <summary>
        /// Creates a fixed-size disk of maxInternalSize bytes at path. It also serves as the
        /// FixedSize branch of the V1 create path.
        /// </summary>
        public Task<InvokeResult> CreateFixedVirtualHardDiskAsync(string path, ulong maxInternalSize,
            IProgress<int> progress = null)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateFixedVirtualHardDisk"))
            {
                inParams["Path"] = path;
                inParams["MaxInternalSize"] = maxInternalSize;
                return InvokeMethodAsync("CreateFixedVirtualHardDisk", inParams, progress);
            }
        }

        public Task<InvokeResult> SetParentVirtualHardDiskAsync(string childPath, string parentPath)
        {
            // V1 names this method ReconnectParentVirtualHardDisk and takes Force where V2 takes
            // IgnoreIDMismatch. Whichever flag applies is set to true.
            var methodName = IsV2 ? "SetParentVirtualHardDisk" : "ReconnectParentVirtualHardDisk";

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["ChildPath"] = childPath;
                inParams["ParentPath"] = parentPath;
                inParams[IsV2 ? "IgnoreIDMismatch" : "Force"] = true;
                return InvokeMethodAsync(methodName, inParams);
            }
        }

        /// <summary>
        /// Creates a child disk at path backed by parentPath; no size is passed.
        /// </summary>
        public Task<InvokeResult> CreateDifferencingVirtualHardDiskAsync(string path, string parentPath,
            IProgress<int> progress = null)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateDifferencingVirtualHardDisk"))
            {
                inParams["Path"] = path;
                inParams["ParentPath"] = parentPath;

                return InvokeMethodAsync("CreateDifferencingVirtualHardDisk", inParams, progress);
            }
        }

        /// <summary>
        /// This private method is reached only from the V1 branch of CreateVirtualHardDiskAsync.
        /// The V2 route builds setting data instead.
        /// </summary>
        private Task<InvokeResult> CreateDynamicVirtualHardDiskAsync(string path, ulong maxInternalSize,
            IProgress<int> progress = null)
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateDynamicVirtualHardDisk"))
            {
                inParams["Path"] = path;
                inParams["MaxInternalSize"] = maxInternalSize;

                return InvokeMethodAsync("CreateDynamicVirtualHardDisk", inParams, progress);
            }
        }

        public Task<InvokeResult> ResizeVirtualHardDiskAsync(string path, ulong maxInternalSize,
            IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            // V1 offers ExpandVirtualHardDisk and V2 names it ResizeVirtualHardDisk. Both take the
            // same Path and MaxInternalSize.
            var methodName = IsV2 ? "ResizeVirtualHardDisk" : "ExpandVirtualHardDisk";

            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["Path"] = path;
                inParams["MaxInternalSize"] = maxInternalSize;

                return InvokeMethodAsync(methodName, inParams, progress, ct);
            }
        }

        public Task<InvokeResult> CompactVirtualHardDiskAsync(string vhdPath,
            VirtualHardDiskCompactMode compactMode,
            IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CompactVirtualHardDisk"))
            {
                inParams["Path"] = vhdPath;
                // Mode is sent only on V2; on V1 compactMode is ignored.
                if (IsV2)
                    inParams["Mode"] = compactMode;

                return InvokeMethodAsync("CompactVirtualHardDisk", inParams, progress, ct);
            }
        }

        public Task<InvokeResult> ConvertVirtualHardDiskAsync(string sourcePath, ResourceDiskInfo diskInfo,
           IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            // On V2 the target is described by a setting-data instance. Only path, type and format
            // come from diskInfo, while the sizes, block and sector sizes are written as 0 and
            // ParentPath as null.
            if (IsV2)
            {
                using (var vhdSettingDataInstance = Scope.CreateClassInstance("Msvm_VirtualHardDiskSettingData"))
                {
                    // Returns null, not a task, when the class instance can't be created, so
                    // callers must check before awaiting.
                    if (vhdSettingDataInstance == null) return null;
                    vhdSettingDataInstance["Path"] = diskInfo.DiskFullPath;
                    vhdSettingDataInstance["Type"] = (ushort)diskInfo.DiskType;
                    vhdSettingDataInstance["Format"] = (ushort)diskInfo.Format;
                    vhdSettingDataInstance["ParentPath"] = null;
                    vhdSettingDataInstance["MaxInternalSize"] = 0;
                    vhdSettingDataInstance["BlockSize"] = 0;
                    vhdSettingDataInstance["LogicalSectorSize"] = 0;
                    vhdSettingDataInstance["PhysicalSectorSize"] = 0;
                    using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ConvertVirtualHardDisk"))
                    {
                        inParams["SourcePath"] = sourcePath;
                        // The instance is passed as its CIM text, not as an object reference.
                        inParams["VirtualDiskSettingData"] = vhdSettingDataInstance.GetCimText();
                        return InvokeMethodAsync("ConvertVirtualHardDisk", inParams, progress, ct);
                    }
                }
            }

            // In the V1 form, the destination path and type go directly as method parameters.
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ConvertVirtualHardDisk"))
            {
                inParams["SourcePath"] = sourcePath;
                inParams["DestinationPath"] = diskInfo.DiskFullPath;
                inParams["Type"] = (ushort)diskInfo.DiskType;
                return InvokeMethodAsync("ConvertVirtualHardDisk", inParams, progress, ct);
            }
        }

        /// <summary>
        /// Copies through ConvertVirtualHardDisk and points Path at the destination. Size, block
        /// and sector sizes, format, type and the descriptive text are carried over from diskInfo.
        /// </summary>
        public Task<InvokeResult> CopyVirtualHardDiskAsync(VirtualHardDiskInfo diskInfo, string destinationPath,
            IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            using (var vhdSettingDataInstance = Scope.CreateClassInstance("Msvm_VirtualHardDiskSettingData"))
            {
                if (vhdSettingDataInstance == null) return null;

                vhdSettingDataInstance["Path"] = destinationPath;
                vhdSettingDataInstance["MaxInternalSize"] = diskInfo.MaxInternalSize;
                vhdSettingDataInstance["BlockSize"] = diskInfo.BlockSize;
                vhdSettingDataInstance["Caption"] = diskInfo.Caption;
                vhdSettingDataInstance["Description"] = diskInfo.Description;
                vhdSettingDataInstance["ElementName"] = diskInfo.ElementName;
                vhdSettingDataInstance["Format"] = diskInfo.Format;
                vhdSettingDataInstance["Type"] = (ushort)diskInfo.DiskType;
                // A null or empty parent passes through unchanged. Otherwise the parent's file
                // name is combined with the destination's directory via PathRootCombine. For
                // example, parent D:\a\base.vhdx with destination E:\b\child.vhdx combines
                // base.vhdx with E:\b.
                vhdSettingDataInstance["ParentPath"] = string.IsNullOrEmpty(diskInfo.ParentPath)
                    ? diskInfo.ParentPath
                    : PathHelpers.PathRootCombine(System.IO.Path.GetFileName(diskInfo.ParentPath), System.IO.Path.GetDirectoryName(destinationPath), false);
                vhdSettingDataInstance["BlockSize"] = diskInfo.BlockSize;
                vhdSettingDataInstance["LogicalSectorSize"] = diskInfo.LogicalSectorSize;
                vhdSettingDataInstance["PhysicalSectorSize"] = diskInfo.PhysicalSectorSize;
                using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("ConvertVirtualHardDisk"))
                {
                    inParams["SourcePath"] = diskInfo.Path;
                    inParams["VirtualDiskSettingData"] = vhdSettingDataInstance.GetCimText();
                    return InvokeMethodAsync("ConvertVirtualHardDisk", inParams, progress, ct);
                }
            }
        }

        public Task<InvokeResult> CreateVirtualHardDiskAsync(ResourceDiskInfo diskInfo, IProgress<int> progress = null, CancellationToken ct = default(CancellationToken))
        {
            // SizeGb is converted at 1073741824 bytes (2^30) per unit, so 40 gives 42949672960.
            // The same byte count feeds both the V1 and V2 paths.
            var diskSizeBytes = 1073741824ul * (ulong)diskInfo.SizeGb;

            if (IsV2)
            {
                using (var vhdSettingDataInstance = Scope.CreateClassInstance("Msvm_VirtualHardDiskSettingData"))
                {
                    if (vhdSettingDataInstance == null) return null;
                    // Zero block or sector sizes are left unset on the instance rather than
                    // written as 0.
                    if (diskInfo.BlockSize != 0) vhdSettingDataInstance["BlockSize"] = diskInfo.BlockSize;
                    if (diskInfo.LogicalSectorSize != 0) vhdSettingDataInstance["LogicalSectorSize"] = diskInfo.LogicalSectorSize;
                    if (diskInfo.PhysicalSectorSize != 0) vhdSettingDataInstance["PhysicalSectorSize"] = diskInfo.PhysicalSectorSize;
                    vhdSettingDataInstance["Path"] = diskInfo.DiskFullPath;
                    vhdSettingDataInstance["MaxInternalSize"] = diskSizeBytes;
                    vhdSettingDataInstance["Format"] = (ushort)diskInfo.Format;
                    vhdSettingDataInstance["Type"] = (ushort)diskInfo.DiskType;
                    vhdSettingDataInstance["ParentPath"] = diskInfo.Parent;
                    using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("CreateVirtualHardDisk"))
                    {
                        // Only the serialized setting data is passed; path, size, format, type and
                        // parent all travel inside it.
                        inParams["VirtualDiskSettingData"] = vhdSettingDataInstance.GetCimText();
                        return InvokeMethodAsync("CreateVirtualHardDisk", inParams, progress, ct);
                    }
                }
            }

            // V1 has no single create method, so the disk type picks one of three. Differencing
            // ignores the size, and any other type returns null instead of a task.
            switch (diskInfo.DiskType)
            {
                case VirtualHardDiskType.DynamicallyExpanding:
                    return CreateDynamicVirtualHardDiskAsync(diskInfo.DiskFullPath, diskSizeBytes);
                case VirtualHardDiskType.FixedSize:
                    return CreateFixedVirtualHardDiskAsync(diskInfo.DiskFullPath, diskSizeBytes);
                case VirtualHardDiskType.Differencing:
                    return CreateDifferencingVirtualHardDiskAsync(diskInfo.DiskFullPath, diskInfo.Parent);

                default: return null;
            }
        }

        /// <summary>
        /// Parses the disk's settings from the SettingData out parameter on V2 or from Info on V1.
        /// </summary>
        public async Task<VirtualHardDiskInfo> GetVirtualHardDiskInfoAsync(string path)
        {
            var methodName = IsV2 ? "GetVirtualHardDiskSettingData" : "GetVirtualHardDiskInfo";
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters(methodName))
            {
                inParams["Path"] = path;

                // ConfigureAwait(false) keeps the continuation off the caller's context, so the
                // parsing below may run on a pool thread.
                var result = await InvokeMethodAsync(methodName, inParams).ConfigureAwait(false);

                var vhdInfo = new VirtualHardDiskInfo(result.OutParameters[IsV2 ? "SettingData" : "Info"].Value.ToString());
                if (!IsV2) vhdInfo.SetPath(path); // in V1 Path isn't set, set it manually
                return vhdInfo;
            }
        }

        /// <summary>
        /// V2 only
        /// </summary>
        public async Task<string> GetVirtualHardDiskSettingDataAsync(string path)
        {
            // Returns the raw embedded-instance text rather than a parsed VirtualHardDiskInfo.
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("GetVirtualHardDiskSettingData"))
            {
                inParams["Path"] = path;
                var result = await InvokeMethodAsync("GetVirtualHardDiskSettingData", inParams).ConfigureAwait(false);
                return result.OutParameters["SettingData"].Value.ToString();
            }
        }

        /// <summary>
        /// V2 only
        /// </summary>
        public async Task<VirtualHardDiskState> GetVirtualHardDiskStateAsync(string path)
        {
            // This check runs against the service instance before any WMI work starts.
            WmiHelper.ThrowNotSupportedExceptionIfNotV2(ManagementServiceInstance);
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("GetVirtualHardDiskState"))
            {
                inParams["Path"] = path;

                var result = await InvokeMethodAsync("GetVirtualHardDiskState", inParams).ConfigureAwait(false);

                // The State out parameter is text that VirtualHardDiskState parses.
                return new VirtualHardDiskState(result.OutParameters["State"].Value.ToString());
            }
        }

        /// <summary>
        /// V1 only
        /// </summary>
        public Task MountAsync(string path)
        {
            // This check runs against the scope rather than the service instance.
            WmiHelper.ThrowNotSupportedExceptionIfV2(Scope);
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("Mount"))
            {
                inParams["Path"] = path;
                return InvokeMethodAsync("Mount", inParams);
            }
        }

        /// <summary>
        /// V1 only
        /// </summary>
        public void Unmount(string path)
        {
            WmiHelper.ThrowNotSupportedExceptionIfV2(Scope);
            // The mounted image is found by its escaped path. A path with no matching image
            // returns quietly with nothing done.
            using (var vhdObject = GetVirtualDiskObject(path))
            {
                if (vhdObject == null) return;
                vhdObject.RetryInvokeMethod("Unmount");
            }
        }

        // http://blogs.msdn.com/b/virtual_pc_guy/archive/2012/07/13/mounting-a-vhd-without-mounting-the-vhd-in-windows-server-8.aspx
        /// <summary>
        /// V2 only
        /// </summary>
        public Task AttachVirtualHardDiskAsync(string path, bool assignDriveLetter = true, bool readOnly = false)
        {
            WmiHelper.ThrowNotSupportedExceptionIfNotV2(Scope);
            using (var inParams = ManagementServiceInstance.RetryGetMethodParameters("AttachVirtualHardDisk"))
            {
                inParams["Path"] = path;
                inParams["AssignDriveLetter"] = assignDriveLetter;
                inParams["ReadOnly"] = readOnly;
                return InvokeMethodAsync("AttachVirtualHardDisk", inParams);
            }
        }

        public ManagementObject GetVirtualDiskObject(string path)
        {
            // Escapes the path for the WQL string literal and takes the first
            // Msvm_MountedStorageImage whose Name matches. Unmount and DetachVirtualHardDisk treat
            // a null result as not mounted.
            return WmiHelper.GetFirstWmiObject(Scope, "Msvm_MountedStorageImage", $"Name='{path.EscapePath()}'");
        }

        //http://blogs.msdn.com/b/virtual_pc_guy/archive/2012/07/13/mounting-a-vhd-without-mounting-the-vhd-in-windows-server-8.aspx
        /// <summary>
        /// V2 only
        /// </summary>
        public void DetachVirtualHardDisk(string path)
        {
            WmiHelper.ThrowNotSupportedExceptionIfNotV2(Scope);
            using (var vhdObject = GetVirtualDiskObject(path))
            {
                if (vhdObject == null) return;
                // The result of the WMI call is disposed at once and never inspected.
                using (vhdObject.RetryInvokeMethod("DetachVirtualHardDisk")) { /*do nothing*/ }
            }
        }

        /// <summary>
        /// These properties are read fresh from the service object on each access. The
        /// string-valued ones throw NullReferenceException when the WMI value is null.
        /// </summary>
        public string ElementName => ManagementServiceInstance.Properties["ElementName"].Value.ToString();
        public ushort[] OperationalStatus => (ushort[])ManagementServiceInstance.Properties["OperationalStatus"].Value;
        public string[] StatusDescriptions => (string[])ManagementServiceInstance.Properties["StatusDescriptions"].Value;
        public string PrimaryOwnerName => ManagementServiceInstance.Properties["PrimaryOwnerName"].Value.ToString();
        public string PrimaryOwnerContact => ManagementServiceInstance.Properties["PrimaryOwnerContact"].Value.ToString();
    }
}
