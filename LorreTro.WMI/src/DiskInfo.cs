using System;

namespace LorreTro.WMI
{
    /// <summary>
    /// A volume of a host: its name (the drive letter, e.g. "C:", or the path of a cluster shared
    /// volume), its volume GUID and its size and free space in bytes. IsPool marks a volume that
    /// belongs to a storage pool (a cluster shared volume) rather than to the host alone.
    /// </summary>
    [Serializable]
    public class DiskInfo
    {
        public DiskInfo(string name, Guid volumeGuid, ulong size, ulong freeSpace, bool isPool = false)
        {
            Name = name;
            VolumeGuid = volumeGuid;
            Size = size;
            FreeSpace = freeSpace;
            IsPool = isPool;
        }

        public string Name { get; }

        public Guid VolumeGuid { get; }

        public ulong Size { get; }

        public ulong FreeSpace { get; }

        public bool IsPool { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
