using System;
using System.Linq;
using System.Management;
using System.Text;
using LorreTro.WMI.Bcd;
using log4net;
using LorreTro.Virtualization.Exceptions;


namespace LorreTro.Virtualization.SysPrepUtils.BCD
{
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/305f9b59-27cc-43c7-ad30-4e7c39df25bd(v=VS.85)#system_device
    /// </summary>
    public class LocateBCDBootOption : BCDBootOption
    {
        /// <summary>
        /// Locate data is exactly 30 bytes. IsLocate rejects any other length, which also keeps the
        /// element read at offset 20 (bytes 20 to 23) inside the array.
        /// </summary>
        private const int       LocateDataLength          = 30;
        private const int       LocateElementLocation     = 20;
        private static readonly byte[]  LocateHeaderByteArray;
        private readonly        uint    _locateElementNumber;

        private string _locateString = string.Empty;
        /// <summary>
        /// LocateString
        /// </summary>
        public string LocateString { get { return _locateString; } }

        /// <summary>
        /// True only when the referenced element holds string data. A header mismatch, a missing
        /// element or non-string data all leave it false.
        /// </summary>
        public override bool IsBootDeviceRecognized
        {
            get { return !string.IsNullOrEmpty(LocateString); }
        }

        public LocateBCDBootOption(OsEntry osEntry, byte[] data) : base(osEntry)
        {
            // When the header does not match, the element number stays 0 and no element lookup
            // happens.
            if (IsLocate(data))
            {
                _locateElementNumber = BitConverter.ToUInt32(data, LocateElementLocation);
                SetLocateString();
            }
        }

        public LocateBCDBootOption(OsEntry osEntry, BcdDeviceLocateElementData device) : base(osEntry)
        {
            // A null device or element 0 counts as no locate reference, so the option stays
            // unrecognized.
            if ((device != null) && (device.Element != 0))
            {
                _locateElementNumber = device.Element;
                SetLocateString();
            }
        }

        private void SetLocateString()
        {
            var locateElement = OsEntry.GetElement(_locateElementNumber);
            if ((locateElement != null) && locateElement.Data is string)
                _locateString = (string)locateElement.Data;
        }

        /// <summary>
        /// Throws on null data. Only the first 16 bytes are compared with the header, and bytes 16
        /// to 29 are not checked.
        /// </summary>
        public static bool IsLocate(byte[] data)
        {
            if (data.Length != LocateDataLength)
                return false;

            return !LocateHeaderByteArray.Where((t, i) => data[i] != t).Any();
        }

        static LocateBCDBootOption()
        {
            // The header is all zeros except byte 0 and byte 8, which must equal the total data
            // length (30).
            LocateHeaderByteArray = new byte[16];
            LocateHeaderByteArray[0x0] = 0x08;
            LocateHeaderByteArray[0x8] = LocateDataLength;
        }
    }

    public abstract class PartitionDeviceBCDBootOption : BCDBootOption
    {
        protected PartitionDeviceBCDBootOption(OsEntry osEntry) : base(osEntry)
        {
        }

        public abstract byte[] GetRegistryByteArray(byte[] oldValue);
    }
    /// <summary>
    /// https://msdn.microsoft.com/en-us/library/305f9b59-27cc-43c7-ad30-4e7c39df25bd(v=VS.85)#device
    /// </summary>
    public sealed class MBRBCDBootOption : PartitionDeviceBCDBootOption
    {
        /// <summary>
        /// BCD device data is 72 bytes, while the registry form is 88 bytes with each field 16
        /// bytes further in.
        /// </summary>
        private const int MbrDataLength         = 72;
        private const int MbrRegistryDataLength = 88;
        private const int DiskSignatureLocation = 40;
        private const int PartOffsetLocation    = 16;

        public uint   DiskSignature;
        public ulong  PartitionStartingOffset;
        private static readonly byte[] MbrHeaderByteArray;

        public MBRBCDBootOption(OsEntry osEntry, byte[] data) : base(osEntry)
        {
            // Recognition is set without checking IsMBR. The data needs at least 44 bytes, or
            // BitConverter throws.
            IsBootDeviceRecognized = true;
            SetDiskProperties(data);
        }

        /// <summary>
        /// oldValue must hold at least 88 bytes. Its first 88 bytes are kept and only the two
        /// fields are overwritten, so the result is always 88 bytes.
        /// </summary>
        public override byte[] GetRegistryByteArray(byte[] oldValue)
        {
            var newValue = new byte[MbrRegistryDataLength];
            for (var i = 0; i < newValue.Length; i++)
                newValue[i] = oldValue[i];
            var diskSignatureData  = BitConverter.GetBytes(DiskSignature);
            var partOffsetData     = BitConverter.GetBytes(PartitionStartingOffset);

            // The signature lands at 40 + 16 = 56 (bytes 56 to 59) and the offset at 16 + 16 = 32
            // (bytes 32 to 39), each 16 bytes past its position in the 72-byte data.
            for (var i = 0; i < diskSignatureData.Length; i++)
                newValue[i + DiskSignatureLocation + PartOffsetLocation] = diskSignatureData[i];
            for (var i = 0; i < partOffsetData.Length; i++)
                newValue[i + PartOffsetLocation + PartOffsetLocation] = partOffsetData[i];
            return newValue;
        }

        private void SetDiskProperties(byte[] data)
        {
            DiskSignature         = BitConverter.ToUInt32(data, DiskSignatureLocation);
            PartitionStartingOffset = BitConverter.ToUInt64(data, PartOffsetLocation);
        }

        public static bool IsMBR(byte[] data)
        {
            if (data.Length != MbrDataLength)
                return false;

            return !MbrHeaderByteArray.Where((t, i) => data[i] != t).Any();
        }

        static MBRBCDBootOption()
        {
            // As with Locate, the header is all zeros except byte 0 and byte 8, which holds the
            // length 72.
            MbrHeaderByteArray = new byte[16];
            MbrHeaderByteArray[0x0] = 0x06;
            MbrHeaderByteArray[0x8] = MbrDataLength;
        }
    }

    public class OsEntry : LorreTro.WMI.Bcd.Object
    {
        public OsEntry(ManagementScope scope, string storePath, Guid id) : base(scope, storePath, id) { }

        public OsEntry(LorreTro.WMI.Bcd.Object src) : base(src) { }

        public Device GetApplicationDevice()
        {
            return GetDevice(LorreTro.WMI.Bcd.BcdOSLoaderElementIds.AppDevice); //285212673 (0x11000001)
        }

        public Device GetOsDevice()
        {
            return GetDevice(LorreTro.WMI.Bcd.BcdOSLoaderElementIds.OsDevice); //553648129 (0x21000001)
        }

        /// <summary>
        /// Stores the DetectKernelAndHal boolean element as true on this entry.
        /// </summary>
        public void SetDetectKernelAndHal()
        {
            var elementDetectHal = new Element(true, LorreTro.WMI.Bcd.BcdOSLoaderBooleanElementIds.DetectKernelAndHal); //637534224 (0x26000010)
            SetElement(elementDetectHal);
        }
    }
}
