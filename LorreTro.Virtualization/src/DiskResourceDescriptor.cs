using System;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// A virtual disk of an existing VM: the disk file's description plus the id of the disk, which
    /// keeps two disks with the same file name apart (e.g. in a VM template's folder).
    /// </summary>
    [DataContract]
    public class DiskResourceDescriptor : ResourceDiskInfo
    {
        public DiskResourceDescriptor(Guid diskId, string diskFullPath, int sizeGb, VirtualHardDiskFormat format, VirtualHardDiskType diskType, string parent = null)
            : base(diskFullPath, sizeGb, format, diskType, parent)
        {
            DiskId = diskId;
        }

        [DataMember]
        public Guid DiskId { get; set; }
    }
}
