using System.Management;

namespace LorreTro.VirtualFirewall.CommonHelper
{
    /// <summary>
    /// Локальная версия ImageManagementService
    /// </summary>
    public sealed class ImageManagementService : ManagementServiceBase
    {
        /// <summary>
        /// The service object is resolved once, in the constructor, through this class name.
        /// </summary>
        private const string WmiClassName = "Msvm_ImageManagementService";
        private const string MountedStorageImageClassName = "Msvm_MountedStorageImage";
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ImageManagementService"/> class.
        /// </summary>
        public ImageManagementService() : base(LocalHyperVManager.GetServiceObject(WmiClassName))
        {
        }

        /// <summary>
        /// Mounts the storage image stored as an ISO file as a CD/DVD drive partition (a read-only drive) in the root/OSVMM namespace. 
        /// On mounting, all the components of the image are accessible as if a real CD/DVD was inserted to the drive.
        /// </summary>
        /// <param name="path">Specifies the name and path for the ISO image file.</param>
        public void Mount(string path)
        {
            using (var inParams = ManagementServiceInstance.GetMethodParameters("Mount"))
            {
                inParams["Path"] = path;

                // The third argument is true, so the call goes through the base class helper with
                // DefaultTimeout instead of returning as soon as the service accepts it.
                InvokeMethod("Mount", inParams, true, DefaultTimeout);
            }
        }

        /// <summary>
        /// Unmounts the storage image. 
        /// The image is no longer accessible as a drive. 
        /// The image can be remounted so it is accessible again.
        /// </summary>
        /// <param name="path">Specifies the fully qualified path of the ISO image file.</param>
        public void Unmount(string path)
        {
            using (var disk = GetVirtualDiskObject(path))
            {
                // A path with no matching Msvm_MountedStorageImage yields null here, so unmounting
                // an image that is not mounted is silently a no-op.
                if (disk != null)
                {
                    disk.InvokeMethod("Unmount", new object[0]);
                }
            }
        }

        /// <summary>
        /// Attaches a virtual hard disk for teh root instance.
        /// </summary>
        /// <param name="path">Name, including the path, of the virtual disk image to be attached for the root instance.</param>
        /// <param name="assignDriveLetter">A Boolean value that is true if a drive letter needs to be assigned to the disk to be attached. 
        /// If this parameter is false the disk is exposed as a volume.</param>
        /// <param name="readOnly">A Boolean value that is true if the virtual hard disk is to be exposed as read-only. 
        /// The virtual disk is not available in read-write mode if AssignDriveLetter is set to true.</param>
        public void AttachVirtualHardDisk(string path, bool assignDriveLetter = true, bool readOnly = false)
        {
            using (var inParams = ManagementServiceInstance.GetMethodParameters("AttachVirtualHardDisk"))
            {
                inParams["Path"] = path;
                // When this is true, the readOnly flag below does not give read-write access, as
                // the parameter notes state.
                inParams["AssignDriveLetter"] = assignDriveLetter;
                inParams["ReadOnly"] = readOnly;

                InvokeMethod("AttachVirtualHardDisk", inParams, true, DefaultTimeout);
            }
        }

        /// <summary>
        /// Detaches a virtual disk attached using AttachVirtualHardDisk.
        /// </summary>
        /// <param name="path">The name, including path, of the virtual disk to be detached.</param>
        public void DetachVirtualHardDisk(string path)
        {
            // Detaching goes through the mounted image object rather than the service, so a disk
            // that is not attached is skipped without an error.
            using (var disk = GetVirtualDiskObject(path))
            {
                if (disk != null)
                {
                    // Unlike Unmount, this overload returns the output parameters object, which is
                    // disposed straight away because nothing in it is read.
                    using (disk.InvokeMethod("DetachVirtualHardDisk", null, null))
                    {
                    }
                }
            }
        }

        private static ManagementObject GetVirtualDiskObject(string path)
        {
            // Backslashes are doubled and single quotes escaped so the path fits inside the quoted
            // Name literal of the WQL filter; for example C:\img\a'b.iso becomes
            // C:\\img\\a\'b.iso.
            return LocalHyperVManager.GetFirstWmiObject(MountedStorageImageClassName,
                string.Format("Name='{0}'", path.Replace(@"\", @"\\").Replace("'", @"\'")));
        }
    }
}
