using System.Runtime.Serialization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// A virtual hard disk to create or convert to: its file, size in binary gigabytes, format
    /// and type, the parent of a differencing disk, the geometry (0: the host's default) and the
    /// IOPS limits of the drive it goes into.
    /// </summary>
    [DataContract]
    public class ResourceDiskInfo
    {
        public ResourceDiskInfo(string diskFullPath, int sizeGb, VirtualHardDiskFormat format, VirtualHardDiskType diskType, string parent = null)
        {
            DiskFullPath = diskFullPath;
            SizeGb = sizeGb;
            Format = format;
            DiskType = diskType;
            Parent = parent;
        }

        [DataMember]
        public string DiskFullPath { get; set; }

        [DataMember]
        public int SizeGb { get; set; }

        [DataMember]
        public VirtualHardDiskFormat Format { get; set; }

        [DataMember]
        public VirtualHardDiskType DiskType { get; set; }

        [DataMember]
        public string Parent { get; set; }

        [DataMember]
        public uint BlockSize { get; set; }

        [DataMember]
        public uint LogicalSectorSize { get; set; }

        [DataMember]
        public uint PhysicalSectorSize { get; set; }

        [DataMember]
        public IOPSSettings IopsSettings { get; set; }
    }
}
