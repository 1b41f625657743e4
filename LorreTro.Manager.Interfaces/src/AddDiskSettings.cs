/*
 * Holds the settings for adding a disk to a machine: whether to create a new VHD, whether to check
 * the file name, the controller's type, index and address, and the disk's resource info.
 */
using System.Runtime.Serialization;
using LorreTro.Virtualization;
using LorreTro.Virtualization.Enums;

namespace LorreTro.Manager.Interfaces
{
    /// <summary>
    /// Every field is public and marked DataMember, so all six are serialized through the data
    /// contract.
    /// </summary>
    [DataContract]
    public class AddDiskSettings
    {
        [DataMember]
        public bool IsCreateNewVhd;
        [DataMember]
        public bool VerifyFileName;
        [DataMember]
        public int ControllerIndex;
        [DataMember]
        public int ControllerAddress;
        [DataMember]
        public ControllerType ControllerType;
        [DataMember]
        public ResourceDiskInfo DiskInfo;
    }
}
