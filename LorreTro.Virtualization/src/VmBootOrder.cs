using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using LorreTro.Virtualization.Enums;
using LorreTro.WMI;

namespace LorreTro.Virtualization
{
    /// <summary>
    /// The boot configuration of a VM's settings: the BIOS device order of a generation 1 VM, the
    /// UEFI boot entries of a generation 2 VM, secure boot (null where the VM has none) and NumLock.
    /// </summary>
    [DataContract]
    public class VmBootOrder : ICloneable
    {
        public VmBootOrder(BootOrder[] order, IEnumerable<VmBootSource> uefiOrder, bool? secureBoot, bool biosNumLock)
        {
            Order = order ?? new BootOrder[0];
            UefiOrder = uefiOrder?.ToList() ?? new List<VmBootSource>();
            SecureBoot = secureBoot;
            BiosNumLock = biosNumLock;
        }

        /// <summary>
        /// Reads BootOrder, the boot sources of BootSourceOrder, SecureBootEnabled and BIOSNumLock.
        /// </summary>
        public VmBootOrder(ManagementObject vmSettings)
            : this((vmSettings.TryGetPropertyValue<ushort[]>("BootOrder") ?? new ushort[0]).Select(b => (BootOrder)b).ToArray(),
                   GetBootSources(vmSettings),
                   vmSettings.ContainProperty("SecureBootEnabled") ? vmSettings.TryGetPropertyValue<bool>("SecureBootEnabled") : (bool?)null,
                   vmSettings.TryGetPropertyValue<bool>("BIOSNumLock"))
        {
        }

        [DataMember]
        public BootOrder[] Order { get; set; }

        [DataMember]
        public List<VmBootSource> UefiOrder { get; set; }

        [DataMember]
        public bool? SecureBoot { get; set; }

        [DataMember]
        public bool BiosNumLock { get; set; }

        private static IEnumerable<VmBootSource> GetBootSources(ManagementObject vmSettings)
        {
            var paths = vmSettings.TryGetPropertyValue<string[]>("BootSourceOrder") ?? new string[0];
            foreach (var path in paths)
            {
                using (var source = vmSettings.Scope.CreateManagementObject(path))
                {
                    source.RetryGet();
                    yield return new VmBootSource(path, source.TryGetPropertyValue<string>("BootSourceDescription"),
                        (BootSourceType)source.TryGetPropertyValue<uint>("BootSourceType"));
                }
            }
        }

        public object Clone()
        {
            return new VmBootOrder((BootOrder[])Order.Clone(), UefiOrder, SecureBoot, BiosNumLock);
        }

        public override bool Equals(object obj)
        {
            return obj is VmBootOrder other &&
                   Order.SequenceEqual(other.Order) &&
                   UefiOrder.Select(s => s.BootItemPath).SequenceEqual(other.UefiOrder.Select(s => s.BootItemPath), StringComparer.OrdinalIgnoreCase) &&
                   SecureBoot == other.SecureBoot && BiosNumLock == other.BiosNumLock;
        }

        public override int GetHashCode()
        {
            return Order.Length ^ UefiOrder.Count ^ SecureBoot.GetHashCode() ^ BiosNumLock.GetHashCode();
        }
    }

    /// <summary>
    /// A UEFI boot entry of a VM (Msvm_BootSourceSettingData), by its object path.
    /// </summary>
    [DataContract]
    public class VmBootSource
    {
        public VmBootSource(string bootItemPath, string description, BootSourceType type)
        {
            BootItemPath = bootItemPath;
            Description = description;
            Type = type;
        }

        [DataMember]
        public string BootItemPath { get; private set; }

        [DataMember]
        public string Description { get; private set; }

        [DataMember]
        public BootSourceType Type { get; private set; }

        public override string ToString()
        {
            return Description;
        }
    }
}
