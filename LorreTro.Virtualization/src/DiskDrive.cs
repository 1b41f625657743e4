using System;
using System.Runtime.Serialization;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// A physical disk of the host (Msvm_DiskDrive) passed through to a VM, by its object path.
    /// </summary>
    [DataContract]
    public class DiskDrive : ICloneable
    {
        public DiskDrive(string wmiPath)
        {
            WmiPath = wmiPath;
        }

        [DataMember]
        public string WmiPath { get; private set; }

        public object Clone()
        {
            return MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            return obj is DiskDrive other && string.Equals(WmiPath, other.WmiPath, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return WmiPath?.ToUpperInvariant().GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return WmiPath;
        }
    }
}
