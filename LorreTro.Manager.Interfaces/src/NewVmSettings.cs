using System.Collections.Generic;
using System.Runtime.Serialization;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Everything a new VM is made of (IHyperVManager.CreateVmAsync): its name and folder, its
    /// processor, memory and integration settings, boot order and notes, whether it becomes a
    /// cluster role, and its disks, network adapters (with the switch each is connected to) and
    /// DVD drives. A VM template keeps one of these in its XML file.
    /// </summary>
    [DataContract]
    public class NewVmSettings
    {
        public NewVmSettings(string displayName, string vmPath, VMSettings settings, VmBootOrder bootOrder, string notes, bool isClustered)
        {
            DisplayName = displayName;
            VmPath = vmPath;
            Settings = settings;
            BootOrder = bootOrder;
            Notes = notes;
            IsClustered = isClustered;
        }

        [DataMember]
        public string DisplayName { get; private set; }

        /// <summary>
        /// The folder the VM's configuration is kept in on its host.
        /// </summary>
        [DataMember]
        public string VmPath { get; private set; }

        [DataMember]
        public VMSettings Settings { get; private set; }

        public VirtualSystemSubType Generation => Settings?.Generation ?? VirtualSystemSubType.Unknown;

        [DataMember]
        public VmBootOrder BootOrder { get; private set; }

        [DataMember]
        public string Notes { get; private set; }

        [DataMember]
        public bool IsClustered { get; private set; }

        [DataMember]
        public List<AddDiskSettings> Disks { get; private set; } = new List<AddDiskSettings>();

        /// <summary>
        /// The switch of each network adapter, in adapter order (NetworkSwitchId.NotConnectedSwitchId
        /// for an adapter that is not connected).
        /// </summary>
        [DataMember]
        public List<NetworkSwitchId> Switches { get; private set; } = new List<NetworkSwitchId>();

        /// <summary>
        /// The settings of each network adapter, in the order of Switches.
        /// </summary>
        [DataMember]
        public List<NetworkAdapterSetting> NetworkAdapters { get; private set; } = new List<NetworkAdapterSetting>();

        [DataMember]
        public List<DvdDriveInfo> Dvds { get; private set; } = new List<DvdDriveInfo>();

        public void AddSwitch(NetworkSwitchId switchId, NetworkAdapterSetting adapterSetting)
        {
            Switches.Add(switchId);
            NetworkAdapters.Add(adapterSetting);
        }

        public void AddDisk(AddDiskSettings disk)
        {
            Disks.Add(disk);
        }

        public void AddDvd(DvdDriveInfo dvd)
        {
            Dvds.Add(dvd);
        }
    }
}
