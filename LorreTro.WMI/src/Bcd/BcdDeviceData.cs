using System.Management;

namespace LorreTro.WMI.Bcd
{
    /// <summary>
    /// The device of a BCD device element (BcdDeviceData and its kinds).
    /// </summary>
    public class BcdDeviceData
    {
        public enum DeviceTypeValues : uint
        {
            Boot = 1,
            Partition = 2,
            File = 3,
            Ram = 4,
            Unknown = 5,
            /// <summary>
            /// A partition named by its disk and place on it (BcdDeviceQualifiedPartitionData), as
            /// for a disk the host does not have attached.
            /// </summary>
            QualifiedPartition = 6,
            Locate = 7,
            LocateEx = 8
        }

        protected readonly ManagementBaseObject Data;

        public BcdDeviceData(ManagementBaseObject data)
        {
            Data = data;
        }

        public DeviceTypeValues DeviceType => (DeviceTypeValues)(uint)Data["DeviceType"];
    }

    /// <summary>
    /// A partition by its disk: PartitionStyle 0 (MBR: disk signature, partition byte offset) or
    /// 1 (GPT: disk and partition GUIDs).
    /// </summary>
    public class BcdDeviceQualifiedPartitionData : BcdDeviceData
    {
        public BcdDeviceQualifiedPartitionData(ManagementBaseObject data) : base(data)
        {
        }

        public uint PartitionStyle => (uint)Data["PartitionStyle"];

        public string DiskSignature => (string)Data["DiskSignature"];

        public string PartitionIdentifier => (string)Data["PartitionIdentifier"];
    }

    public static class BcdOSLoaderElementIds
    {
        public const uint AppDevice = 0x11000001;
        public const uint OsDevice = 0x21000001;
        /// <summary>
        /// BcdOSLoaderString_SystemRoot: the Windows folder on the OS device, e.g. "\Windows".
        /// </summary>
        public const uint SystemRoot = 0x22000002;
    }
}
